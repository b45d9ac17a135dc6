/*
 * Keeps per-player match totals in three dictionaries keyed by the player object. Each Add method
 * treats a missing key as zero and writes back the new sum, and ResetScores empties all three.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each player object's score (damage dealt), kills and deaths for the match.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    public static ScoreManager instance;
    public bool gameRunning;
    public Dictionary<GameObject, float> scores = new Dictionary<GameObject, float>();
    public Dictionary<GameObject, int> kills = new Dictionary<GameObject, int>();
    public Dictionary<GameObject, int> deaths = new Dictionary<GameObject, int>();

    void Awake()
    {
        instance = this;
    }

    public void AddScore(GameObject player, float amount)
    {
        // The first AddScore(p, 12.5) finds no entry, so TryGetValue leaves score at 0 and
        // scores[p] becomes 12.5; a second call with 5 makes it 17.5.
        float score;
        scores.TryGetValue(player, out score);
        scores[player] = score + amount;
    }

    public void AddKill(GameObject player)
    {
        int count;
        kills.TryGetValue(player, out count);
        kills[player] = count + 1;
    }

    public void AddDeath(GameObject player)
    {
        int count;
        deaths.TryGetValue(player, out count);
        deaths[player] = count + 1;
    }

    public void ResetScores()
    {
        scores.Clear();
        kills.Clear();
        deaths.Clear();
    }
}
