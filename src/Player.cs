using UnityEngine;

/// <summary>
/// One joined player: its slot and the colour, logo and clan that the slot gives. It sits beside
/// PlayerInput and is kept across scene loads, so it carries over into the match scene.
/// </summary>
public class Player : MonoBehaviour
{
    public int playerIndex;
    public Color playerColor;
    public Sprite playerLogo;
    public string playerText;
    public bool ready;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Init(int slot)
    {
        playerIndex = slot;
    }
}
