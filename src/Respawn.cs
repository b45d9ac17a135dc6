/*
 * Spawns a ship for each player slot held by PlayerManager, tracks each slot's live ship, and
 * respawns a slot a set time after PlayerDead clears it. Start must run in order: collect spawn
 * points, then size the arrays (creating a PlayerManager with one player per gamepad plus one
 * keyboard player if none exists), then spawn and reset scores. Spawn points are picked at random,
 * avoiding any with a player or spawn pusher nearby.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Input;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class Respawn : MonoBehaviour
{
    /// <summary>
    /// Live ship per slot, resized in GetPlayers to match PlayerManager's slots; null means no ship
    /// is present and a respawn is due.
    /// </summary>
    public GameObject[] players = new GameObject[4];
    public float respawnTime;
    public GameObject[] spawnPoints;
    /// <summary>
    /// -100 means no countdown is running; any other value is the seconds left before that slot
    /// respawns.
    /// </summary>
    private float[] respawnTimers;
    public static Respawn instance;
    public CameraControlAutoZoom cameraControlAutoZoom;

    /// <summary>
    /// When true, newly spawned ships start with controls disabled; StopPlayerControls sets it.
    /// </summary>
    public bool spawnWithoutControls = false;

    public PlayerManager playerManager;
    void Start()
    {
        // Only the first Respawn in the scene registers. Later ones switch off, remove this
        // component and do nothing more.
        if (instance != null)
        {
            enabled = false;
            Destroy(this);
            return;
        }
        else
        {
            instance = this;
        }
        
        spawnPoints = GetRespawnPoints();
        GetPlayers();
        SpawnPlayers();
        Debug.Log("Should reset scores now");
        ScoreManager.instance.ResetScores();
    }

    /// <summary>
    /// Spawns every filled slot at once and leaves its timer idle at -100, so Update does not start
    /// a countdown for it.
    /// </summary>
    private void SpawnPlayers()
    {
        for (int rt = 0; rt < respawnTimers.Length; rt++)
        {
            if (PlayerManager.instance.players[rt] == null)
            {
                continue;
            }
            SpawnPlayer(rt);
            respawnTimers[rt] = -100;
        }
    }

    /// <summary>
    /// If no PlayerManager exists, instantiating the prefab runs its Awake straight away, which
    /// sets instance before the calls below. Every gamepad gets a slot, then one keyboard player is
    /// added to the first free slot unless a keyboard player already exists.
    /// </summary>
    private void GetPlayers()
    {
        if (PlayerManager.instance == null)
        {
            Instantiate(playerManager);
            foreach (var gamepad in Gamepad.all)
            {
                PlayerManager.instance.AddPlayer(gamepad);
            }

            bool keyboardFound = false;
            for (int p = 0; p < PlayerManager.instance.players.Length; p++)
            {
                if (PlayerManager.instance.players[p] == null)
                {
                    continue;
                }
                if (PlayerManager.instance.players[p].GetComponent<PlayerInput>().assignedKeyboard != null)
                {
                    keyboardFound = true;
                    break;
                }
            }

            if (!keyboardFound)
            {
                for (int p = 0; p < PlayerManager.instance.players.Length; p++)
                {
                    if (PlayerManager.instance.players[p] == null)
                    {
                        PlayerManager.instance.AddPlayer(Keyboard.current);
                        break;
                    }
                    
                }
            }
        }

        players = new GameObject[PlayerManager.instance.players.Length];
        respawnTimers = new float[PlayerManager.instance.players.Length];

        for (int rt = 0; rt < respawnTimers.Length; rt++)
        {
            respawnTimers[rt] = -100f;
        }
    }

    private GameObject[] GetRespawnPoints()
    {
        return GameObject.FindGameObjectsWithTag("Respawn");
    }

    /// <summary>
    /// For a filled slot with no ship, the first frame starts the countdown and later frames
    /// subtract time until it drops below zero. With respawnTime 3, the ship returns after about
    /// three seconds plus one frame, and the timer goes back to -100.
    /// </summary>
    void Update()
    {
        for (int p = 0; p < respawnTimers.Length; p++)
        {
            if (PlayerManager.instance.players[p] == null)
            {
                continue;
            }
            if (players[p] == null)
            {
                if (respawnTimers[p] == -100)
                {
                    respawnTimers[p] = respawnTime;
                }
                else
                {
                    respawnTimers[p] -= Time.deltaTime;
                    if (respawnTimers[p] < 0)
                    {
                        SpawnPlayer(p);
                        respawnTimers[p] = -100;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only clearing the reference matters; Update notices the null on the next frame and starts
    /// the countdown.
    /// </summary>
    public void PlayerDead(int index)
    {
        if (index < players.Length)
        {
            players[index] = null;
        }
    }

    /// <summary>
    /// The ship prefab is chosen by slot index, so availableShipPrefabs needs an entry for every
    /// slot in use. The ship's transform is also stored at that index in the camera's target array.
    /// </summary>
    private void SpawnPlayer(int index)
    {
        
        int random = Random.Range(0, PlayerManager.instance.availableShipPrefabs.Length);
        GameObject currentPlayer = Instantiate(PlayerManager.instance.availableShipPrefabs[index], GetSpawnPoint(), Quaternion.identity);
        
        cameraControlAutoZoom.m_Targets[index] = currentPlayer.transform;

        players[index] = currentPlayer;

        PlayerController playerController = currentPlayer.GetComponent<PlayerController>();
        // Links the ship's controller to the persistent player object in the same slot, which
        // holds that player's input and identity.
        playerController.currentPlayer = PlayerManager.instance.players[index];
        
        playerController.Init();

        if (spawnWithoutControls)
        {
            playerController.DisableControls();
        }
        else
        {
            playerController.EnableControls();
        }
    }

    /// <summary>
    /// Tries random spawn points until one has no "Player" or "SpawnPusher" collider within radius
    /// 2. After 51 blocked attempts it gives up and returns the last point tried, even though it is
    /// blocked.
    /// </summary>
    private Vector3 GetSpawnPoint()
    {
        int i = 0;
        int o = 0;
        while (true)
        {
            if (o > 50)
            {
                break;
            }
            bool isBlocked = false;
            i = Random.Range(0, spawnPoints.Length);
            Collider2D[] possibleCollider = Physics2D.OverlapCircleAll(
                new Vector2(spawnPoints[i].transform.position.x, spawnPoints[i].transform.position.y), 2);
            for (int c = 0; c < possibleCollider.Length; c++)
            {
                if (possibleCollider[c].tag == "Player" || possibleCollider[c].tag == "SpawnPusher")
                {
                    isBlocked = true;
                }
            }

            if (!isBlocked)
            {
                break;
            }
            o++;
        }
        

        return spawnPoints[i].transform.position;
    }

    /// <summary>
    /// Turns off controls and rumble on every live ship. An empty slot or one without a
    /// PlayerController sets spawnWithoutControls, so ships spawned later also start disabled.
    /// </summary>
    public void StopPlayerControls()
    {
        foreach (GameObject player in players)
        {
            if (player == null)
            {
                spawnWithoutControls = true;
                continue;
            }
            if (player.GetComponent<PlayerController>() == null)
            {
                spawnWithoutControls = true;
                continue;
            }
            
            player.GetComponent<PlayerController>().controlsEnabled = false;
            player.GetComponent<PlayerController>().StopRumble();
        }
    }
}
