// Drives the game as the example does: builds its scenes, creates the devices, runs frames.
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    public static Gamepad pad;
    public static Keyboard keys;
    public static Mouse mouse;

    /// <summary>
    /// Each frame goes through Host.Frame with the given step; many tests pass 0.02 s instead of
    /// the default 1/60 s.
    /// </summary>
    public static void Frames(int count = 1, float dt = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Host.Frame(dt);
    }

    /// <summary>
    /// The frame count is rounded up, so at least the asked time passes: 0.5 s at the default step
    /// makes 30 frames.
    /// </summary>
    public static void Seconds(float seconds, float dt = 1f / 60f) => Frames((int)System.Math.Ceiling(seconds / dt), dt);

    public static void Start(int scene = Scenes.Lobby)
    {
        // New devices replace the static ones from any earlier test, and one frame then runs with
        // them present.
        Scenes.Start(scene);
        pad = new Gamepad();
        keys = new Keyboard();
        mouse = new Mouse();
        Frames();
    }

    /// <summary>The gamepad player in slot 0 (gun ship) and the keyboard player in slot 1 (harpoon ship), in the arena.</summary>
    public static GameObject[] Match()
    {
        Start();
        var manager = PlayerManager.instance;
        var players = new[] { manager.AddPlayer(pad), manager.AddPlayer(keys) };
        manager.ReadyPlayer(players[0]);
        manager.ReadyPlayer(players[1]);
        // The first frame finishes the arena load queued by the second ready call; the next two
        // let the arena spawn both ships, the same steps PlayerTests checks one by one.
        Frames(3);
        return players;
    }

    public static GameObject Ship(int slot) => Respawn.instance.players[slot];
    public static T Of<T>(int slot) => Ship(slot).GetComponentInChildren<T>();
    public static Collider2D Col(GameObject go) => go.GetComponent<Collider2D>();
    public static Collider2D Col(int slot) => Col(Ship(slot));
    /// <summary>
    /// Ammo is read from the HUD: the number of the weapon's bullet sprites still shown.
    /// </summary>
    public static int Ammo(Weapon weapon) => weapon.bulletSprites.Count(s => s.enabled);
    public static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);
    public static int Count<T>(string name = null) where T : Object => Object.FindObjectsOfType<T>().Count(o => name == null || o.name == name);
    /// <summary>
    /// A player with no entry counts as 0.
    /// </summary>
    public static float Score(GameObject player) => ScoreManager.instance.scores.TryGetValue(player, out var s) ? s : 0;
    public static AudioSource Source(int index) => AudioManager.instance.audioSources[index];

    public static T Spawn<T>(GameObject prefab, float x = 0, float y = 0)
    {
        return Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity).GetComponent<T>();
    }
}
