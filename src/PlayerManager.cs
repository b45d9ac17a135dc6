/*
 * Keeps a scene-surviving singleton with four player slots, each holding a player object whose
 * PlayerInput is tied to one gamepad or keyboard. Players are added to a chosen slot or the first
 * free one, get colour, logo and clan text by index, and can be removed, reset or marked ready.
 * Once every filled slot is ready, the next scene in build order is loaded.
 */
using UnityEngine;
using UnityEngine.Experimental.Input;
using UnityEngine.Experimental.Input.Controls;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; other classes reach the manager through it.
    /// </summary>
    public static PlayerManager instance;
    /// <summary>
    /// Four slots, reallocated in Awake; null means the slot is free.
    /// </summary>
    public GameObject[] players;
    [Header("Possible cosmetic / gameplay variants")]
    public GameObject[] availableShipPrefabs;
    public GameObject[] availableWeaponPrefabs;
    public GameObject[] availableSpecialPrefabs;
    public GameObject[] availableShips;
    public GameObject[] availableWeapons;
    public GameObject[] availableSpecials;
    
    /// <summary>
    /// Static, so shared by every instance; the getters below only return these values.
    /// </summary>
    public static int lastControllerID;
    public static int lastControllerFrame;
    public GameObject playerPrefab;
    public Color[] playerColors;
    public Sprite[] playerLogos;
    public string[] playerClans;


    /// <summary>
    /// Linear scan that skips empty slots. Passing null matches any player whose gamepad field is
    /// null, such as a keyboard player.
    /// </summary>
    public bool IsGamepadAssigned(Gamepad gamepad)
    {
        bool retVal = false;
        
        foreach (GameObject player in players)
        {
            if (player == null)
            {
                continue;
            }

            if (player.GetComponent<PlayerInput>().assignedGamepad == gamepad)
            {
                retVal = true;
                break;
            }
        }

        return retVal;
    }
    
    public bool IsKeyboardAssigned(Keyboard keyboard)
    {
        bool retVal = false;
        
        foreach (GameObject player in players)
        {
            if (player == null)
            {
                continue;
            }

            if (player.GetComponent<PlayerInput>().assignedKeyboard == keyboard)
            {
                retVal = true;
                break;
            }
        }

        return retVal;
    }


    /// <summary>
    /// A second instance destroys its GameObject, leaving the first as the singleton.
    /// DontDestroyOnLoad keeps the manager and its slots alive across the scene change made by
    /// ReadyPlayer.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        players = new GameObject[4];
        DontDestroyOnLoad(gameObject);
    }

    public int GetLastControllerID()
    {
        return lastControllerID;
    }

    public int GetLastControllerFrame()
    {
        return lastControllerFrame;
    }

    /// <summary>
    /// The object is instantiated before the occupancy check, so an occupied slot costs one
    /// spawned-then-destroyed object and returns null. An index outside 0 to 3 throws.
    /// </summary>
    public GameObject AddPlayer(Gamepad gamepad, int slot)
    {
        GameObject playerObj = Instantiate(playerPrefab);
        Player player = playerObj.GetComponent<Player>();

        if (players[slot] != null)
        {
            Destroy(playerObj);
            return null;
        }
        
        players[slot] = playerObj;
        player.Init(slot);
        playerObj.GetComponent<PlayerInput>().assignedGamepad = gamepad;
        // Colour, logo and clan text are indexed by player.playerIndex after Init(slot), so each
        // of the three arrays needs an entry for every index used.
        player.playerColor = playerColors[player.playerIndex];
        player.playerLogo = playerLogos[player.playerIndex];
        player.playerText = playerClans[player.playerIndex];
        return playerObj;
    }
    
    public GameObject AddPlayer(Keyboard keyboard, int slot)
    {
        GameObject playerObj = Instantiate(playerPrefab);
        Player player = playerObj.GetComponent<Player>();

        if (players[slot] != null)
        {
            Destroy(playerObj);
            return null;
        }

        players[slot] = playerObj;
        player.Init(slot);
        playerObj.GetComponent<PlayerInput>().assignedKeyboard = keyboard;
        player.playerColor = playerColors[player.playerIndex];
        player.playerLogo = playerLogos[player.playerIndex];
        player.playerText = playerClans[player.playerIndex];
        return playerObj;
    }

    /// <summary>
    /// Takes the first free slot, e.g. with slots 0 and 2 filled it uses slot 1. If all four are
    /// full, the object is neither stored nor initialised.
    /// </summary>
    public GameObject AddPlayer(Gamepad gamepad)
    {
        GameObject playerObj = Instantiate(playerPrefab);
        Player player = playerObj.GetComponent<Player>();

        for (int p = 0; p < players.Length; p++)
        {
            if (players[p] == null)
            {
                players[p] = playerObj;
                player.Init(p);
                break;
            }
        }
        
        playerObj.GetComponent<PlayerInput>().assignedGamepad = gamepad;
        player.playerColor = playerColors[player.playerIndex];
        player.playerLogo = playerLogos[player.playerIndex];
        player.playerText = playerClans[player.playerIndex];
        return playerObj;
    }
    
    public GameObject AddPlayer(Keyboard keyboard)
    {
        GameObject playerObj = Instantiate(playerPrefab);
        Player player = playerObj.GetComponent<Player>();

        for (int p = 0; p < players.Length; p++)
        {
            if (players[p] == null)
            {
                players[p] = playerObj;
                player.Init(p);
                break;
            }
        }
        
        playerObj.GetComponent<PlayerInput>().assignedKeyboard = keyboard;
        player.playerColor = playerColors[player.playerIndex];
        player.playerLogo = playerLogos[player.playerIndex];
        player.playerText = playerClans[player.playerIndex];
        return playerObj;
    }

    /// <summary>
    /// Device fields are cleared before Destroy because Unity destroys objects only at the end of
    /// the frame; with both fields null, the dying PlayerInput raises no more events in the
    /// meantime.
    /// </summary>
    public void ResetPlayers()
    {
        for (int p = 0; p < players.Length; p++)
        {
            if (players[p] != null)
            {
                players[p].GetComponent<PlayerInput>().assignedGamepad = null;
                players[p].GetComponent<PlayerInput>().assignedKeyboard = null;
                Destroy(players[p]);
                players[p] = null;
            }
        }
    }

    /// <summary>
    /// Frees the slot and detaches both devices but does not destroy the object; if the object is
    /// in no slot, its devices are still cleared.
    /// </summary>
    public void RemovePlayer(GameObject player)
    {
        for (int p = 0; p < players.Length; p++)
        {
            if (players[p] == player)
            {
                players[p] = null;
                break;
            }
        }
        
        player.GetComponent<PlayerInput>().assignedGamepad = null;
        player.GetComponent<PlayerInput>().assignedKeyboard = null;
    }

    /// <summary>
    /// Counts only filled slots, so any number of players works. With three players and two ready,
    /// nothing happens; marking the third loads the scene at the next build index.
    /// </summary>
    internal void ReadyPlayer(GameObject currentPlayer)
    {
        currentPlayer.GetComponent<Player>().ready = true;

        bool bothPlayersReady = true;

        foreach (GameObject player in this.players)
        {
            if (player == null)
            {
                continue;
            }

            if (!player.GetComponent<Player>().ready)
            {
                bothPlayersReady = false;
                break;
            }
        }
        
        if (bothPlayersReady)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
