// The start: plays the engine's part. It creates a keyboard, a mouse and a gamepad, joins and
// readies two players in the lobby (the lobby menu that would make those calls is not among the
// scripts), then plays a short match through the devices alone, reporting contacts when its
// objects come close, and prints what the game computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Input;
using UnityEngine.SceneManagement;

public static class Program
{
    static Keyboard keyboard;
    static Gamepad gamepad;
    static Mouse mouse;

    public static int Main(string[] args)
    {
        Scenes.Start();
        keyboard = new Keyboard();
        mouse = new Mouse();
        gamepad = new Gamepad();

        var input = new ShipInput(InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ShipInput.inputactions"))));
        input.Player.Enable();
        Say($"input actions: {input.Player.Shoot.name}, {input.Player.Movement.name}; schemes {input.KbmScheme.name} and {input.GamepadScheme.name}");

        Run(1);
        var manager = PlayerManager.instance;
        var players = new[] { manager.AddPlayer(gamepad), manager.AddPlayer(keyboard) };
        foreach (var p in players)
        {
            var player = p.GetComponent<Player>();
            Say($"player {player.playerIndex} joined: clan {player.playerText}, colour {player.playerColor}");
        }
        manager.ReadyPlayer(players[0]);
        manager.ReadyPlayer(players[1]);
        Run(2);
        Say($"scene {SceneManager.GetActiveScene().buildIndex} loaded; players kept: {players.Count(p => p != null)}");
        AudioManager.instance.PlayMusic();
        Report("spawned");

        // Fly: the gamepad pushes up and right, the keyboard holds W and A.
        gamepad.leftStick.x.value = 1;
        gamepad.leftStick.y.value = 1;
        keyboard.wKey.value = 1;
        keyboard.aKey.value = 1;
        Run(60);
        Report("after flying 1 s");
        gamepad.leftStick.x.value = gamepad.leftStick.y.value = 0;
        keyboard.wKey.value = keyboard.aKey.value = 0;

        // Specials: the afterburner up, the spikes by the right mouse button.
        gamepad.leftStick.y.value = 1;
        gamepad.leftTrigger.value = 1;
        mouse.rightButton.value = 1;
        Run(1);
        gamepad.leftTrigger.value = 0;
        mouse.rightButton.value = 0;
        gamepad.leftStick.y.value = 0;
        Run(20);
        Report("after the specials");

        // The keyboard player fires the harpoon: head 1 with the first shot, head 2 with the next.
        mouse.leftButton.value = 1;
        Run(40);
        mouse.leftButton.value = 0;
        Run(1);
        var harpoon = Ship(1).GetComponentInChildren<Harpoon>();
        Say($"harpoon: {harpoon.links.Count} links from {harpoon.links[0].name} to {harpoon.links[harpoon.links.Count - 1].name}, second head shot: {harpoon.head2.GetComponent<HarpoonHead>().shot}");

        // Aim the right stick at the other ship and hold the trigger until it dies.
        var target = Ship(1);
        for (int frame = 0; frame < 1200 && target != null && !target.GetComponent<Health>().dead; frame++)
        {
            Vector3 to = (target.transform.position - Ship(0).transform.position).normalized;
            gamepad.rightStick.x.value = to.x;
            gamepad.rightStick.y.value = to.y;
            gamepad.rightTrigger.value = 1;
            // Both hold their height against gravity.
            gamepad.leftStick.y.value = Ship(0).transform.position.y < 0 ? 1 : 0;
            keyboard.wKey.value = target.transform.position.y < 0 ? 1 : 0;
            Run(1);
            Hits();
        }
        gamepad.rightTrigger.value = 0;
        Run(1);
        Report("after the fight");

        // Wait for the respawn, then Escape, which quits.
        for (int frame = 0; frame < 600 && (Ship(1) == null || Ship(1) == target); frame++) Run(1);
        Report("respawned");
        keyboard.escapeKey.value = 1;
        while (!Application.hasQuit) Run(1);
        Say("escape: quit");
        return 0;
    }

    static GameObject Ship(int slot) => Respawn.instance.players[slot];

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) Host.Frame();
    }

    static void Say(string text) => Console.WriteLine($"[{Time.time,6:F2}s] {text}");

    static void Report(string moment)
    {
        foreach (var player in PlayerManager.instance.players.Where(p => p != null))
        {
            int slot = player.GetComponent<Player>().playerIndex;
            var ship = Ship(slot);
            var scores = ScoreManager.instance;
            scores.scores.TryGetValue(player, out float score);
            scores.kills.TryGetValue(player, out int kills);
            scores.deaths.TryGetValue(player, out int deaths);
            string state = ship == null ? "no ship" :
                $"at {ship.transform.position}, hp {ship.GetComponent<Health>().hp:F1}, ammo {ship.GetComponentsInChildren<SpriteRenderer>().Count(s => s.name.StartsWith("AmmoIcon") && s.enabled)}";
            Say($"{moment}: player {slot} {state}; score {score:F1}, kills {kills}, deaths {deaths}");
        }
    }

    // The host's part of collision detection: bullets touch ships they come near, and a new
    // explosion touches everything within its reach.
    static readonly HashSet<GameObject> exploded = new HashSet<GameObject>();

    static void Hits()
    {
        var ships = Respawn.instance.players.Where(s => s != null).ToArray();
        foreach (var bullet in GameObject.FindGameObjectsWithTag("Bullet"))
        {
            foreach (var ship in ships.Where(s => Vector3.Distance(s.transform.position, bullet.transform.position) < 1.2f))
            {
                if (Host.Contact(bullet.GetComponent<Collider2D>(), ship.GetComponent<Collider2D>()))
                {
                    Say($"bullet hits player {ship.GetComponent<PlayerController>().currentPlayer.GetComponent<Player>().playerIndex}'s ship, hp now {ship.GetComponent<Health>().hp:F1}");
                }
            }
        }
        foreach (var explosion in GameObject.FindGameObjectsWithTag("explosion").Where(exploded.Add))
        {
            foreach (var ship in ships.Where(s => Vector3.Distance(s.transform.position, explosion.transform.position) < 3))
            {
                Host.Contact(explosion.GetComponent<Collider2D>(), ship.GetComponent<Collider2D>());
                Say($"explosion reaches a ship, hp now {ship.GetComponent<Health>().hp:F1}");
            }
        }
    }
}
