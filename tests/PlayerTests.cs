/*
 * Covers joining, readiness, match start, spawning, device input, scoring and the input-actions
 * wrapper, all through the shared Play driver. Most tests begin with Play.Start or Play.Match,
 * which start a scene and create fresh stub devices. Inputs set on those devices take effect on
 * the next Play.Frames call, while direct calls such as TakeDamage or AddScore act at once.
 * Objects the game destroys are checked only after a frame has run. Tests run one at a time, as
 * set at assembly level, since they share static instances such as PlayerManager.instance.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Experimental.Input;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void Players_join_with_their_device_and_the_looks_of_their_slot_and_survive_a_scene_load()
    {
        Play.Start();
        var manager = PlayerManager.instance;
        // Asking for slot 2 seats the keyboard there; the gamepad, given no slot, then takes slot
        // 0.
        var keyboardPlayer = manager.AddPlayer(Play.keys, 2);
        var padPlayer = manager.AddPlayer(Play.pad);
        var player = keyboardPlayer.GetComponent<Player>();

        Assert.Same(Play.keys, keyboardPlayer.GetComponent<PlayerInput>().assignedKeyboard);
        Assert.Equal((2, Color.green, "Scrap", manager.playerLogos[2]), (player.playerIndex, player.playerColor, player.playerText, player.playerLogo));
        Assert.Equal(0, padPlayer.GetComponent<Player>().playerIndex);
        Assert.True(manager.IsGamepadAssigned(Play.pad) && manager.IsKeyboardAssigned(Play.keys));
        // A request for a taken slot returns null rather than moving to another slot.
        Assert.Null(manager.AddPlayer(new Gamepad(), 2));

        // Removal frees both the device and the slot.
        manager.RemovePlayer(padPlayer);
        Assert.False(manager.IsGamepadAssigned(Play.pad));
        Assert.Null(manager.players[0]);

        // The load takes effect during the next frame, and both the player object and the manager
        // carry over to the arena.
        SceneManager.LoadScene(Scenes.Arena);
        Play.Frames();
        Assert.True(keyboardPlayer != null && PlayerManager.instance == manager);
        // ResetPlayers destroys the joined players; they read as null once a frame has passed.
        manager.ResetPlayers();
        Play.Frames();
        Assert.True(keyboardPlayer == null && manager.players.All(p => p == null));
    }

    [Fact]
    public void A_full_house_returns_a_player_in_no_slot_and_null_matches_a_player_without_gamepad()
    {
        Play.Start();
        var manager = PlayerManager.instance;
        // With no players, null matches no gamepad; once the keyboard player exists, null matches
        // it because it has none.
        Assert.False(manager.IsGamepadAssigned(null));
        manager.AddPlayer(Play.keys);
        Assert.True(manager.IsGamepadAssigned(null));
        // The keyboard holds slot 0 and three pads fill slots 1 to 3.
        for (int i = 0; i < 3; i++) manager.AddPlayer(new Gamepad());

        // A fifth player is still created but placed in no slot, and keeps index 0.
        var extra = manager.AddPlayer(new Gamepad());
        Assert.NotNull(extra);
        Assert.DoesNotContain(extra, manager.players);
        Assert.Equal(0, extra.GetComponent<Player>().playerIndex);
    }

    [Fact]
    public void The_arena_loads_once_every_occupied_slot_is_ready()
    {
        Play.Start();
        var manager = PlayerManager.instance;
        var first = manager.AddPlayer(Play.pad, 1);
        var second = manager.AddPlayer(Play.keys, 3);
        // With slots 0 and 2 empty, the empty slots do not hold the lobby back, but one unready
        // player does.
        manager.ReadyPlayer(first);
        Play.Frames();
        Assert.Equal(Scenes.Lobby, SceneManager.GetActiveScene().buildIndex);
        manager.ReadyPlayer(second);
        Play.Frames();
        Assert.Equal(Scenes.Arena, SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Respawn.instance);
    }

    [Fact]
    public void The_match_gives_each_player_a_ship_at_a_free_spawn_point_and_resets_the_scores()
    {
        Play.Start();
        var manager = PlayerManager.instance;
        var players = new[] { manager.AddPlayer(Play.pad), manager.AddPlayer(Play.keys) };
        manager.ReadyPlayer(players[0]);
        manager.ReadyPlayer(players[1]);
        // One frame after both ready calls loads the arena; the score given then is wiped when the
        // match starts within the next two frames.
        Play.Frames();
        ScoreManager.instance.AddScore(players[0], 5);
        Play.Frames(2);

        Assert.Empty(ScoreManager.instance.scores);
        var spawnPoints = Play.Tagged("Respawn").Select(p => p.transform.position).ToList();
        for (int slot = 0; slot < 2; slot++)
        {
            var ship = Play.Ship(slot);
            var controller = ship.GetComponent<PlayerController>();
            // The ship prefab is chosen by slot, and the camera's target list is indexed by slot
            // too.
            Assert.Equal("Ship" + slot + "(Clone)", ship.name);
            Assert.Same(players[slot], controller.currentPlayer);
            Assert.True(controller.controlsEnabled);
            Assert.Contains(spawnPoints, p => Vector3.Distance(p, ship.transform.position) < 0.1f);
            Assert.Same(ship.transform, Respawn.instance.cameraControlAutoZoom.m_Targets[slot]);
        }
        Assert.NotEqual(Play.Ship(0).transform.position, Play.Ship(1).transform.position);

        ScoreManager.instance.AddScore(players[0], 5);
        var first = Respawn.instance;
        // A second Respawn with the same camera is gone within two frames; the first stays, no
        // extra ships appear and the score survives, so a duplicate does not restart the match.
        new GameObject("Second").AddComponent<Respawn>().cameraControlAutoZoom = first.cameraControlAutoZoom;
        Play.Frames(2);
        Assert.Same(first, Assert.Single(Object.FindObjectsOfType<Respawn>()));
        Assert.Equal(2, Play.Count<PlayerController>());
        Assert.Equal(5, Play.Score(players[0]));
    }

    [Fact]
    public void Spawning_skips_blocked_points_and_a_dead_ship_returns_after_the_countdown()
    {
        Play.Match();
        // The blocker sits on the first spawn point with the tag that marks it as blocked.
        var blocker = new GameObject("Blocker") { tag = "SpawnPusher" };
        blocker.AddComponent<BoxCollider2D>();
        blocker.transform.position = Play.Tagged("Respawn")[0].transform.position;
        var dead = Play.Ship(1);
        dead.GetComponent<Health>().deathTimeScale = 1;

        dead.GetComponent<Health>().TakeDamage(100, null);
        // 95 frames of 0.02 s make 1.9 s, and the ship is still gone; 10 more, 2.1 s in all, bring
        // a new one, so the countdown ends in between.
        Play.Frames(95, 0.02f);
        Assert.Null(Play.Ship(1));
        Play.Frames(10, 0.02f);

        var ship = Play.Ship(1);
        Assert.True(ship != null && ship != dead);
        Assert.NotEqual(blocker.transform.position, ship.transform.position);
        Assert.True(ship.GetComponent<PlayerController>().controlsEnabled);
    }

    [Fact]
    public void Stopping_player_controls_turns_every_ship_off_stops_rumble_and_later_ships_arrive_off()
    {
        Play.Match();
        var looping = Play.Of<Weapon>(1).GetComponent<AudioSource>();
        // Rumble, stick and mouse button are set first, so the stop call has something to undo for
        // each.
        Play.pad.SetMotorSpeeds(1, 1);
        Play.pad.leftStick.x.value = 1;
        Play.pad.leftStick.y.value = 0.2f;
        Play.mouse.leftButton.value = 1;
        Play.Frames();
        Respawn.instance.StopPlayerControls();

        Assert.False(Play.Ship(0).GetComponent<PlayerController>().controlsEnabled);
        Assert.False(Play.Ship(1).GetComponent<PlayerController>().controlsEnabled);
        Assert.Equal(0, Play.pad.lowFrequencyMotorSpeed + Play.pad.highFrequencyMotorSpeed);
        Play.Frames(30);
        // The stick is still pushed, yet 30 frames later the axis stays 0.
        Assert.Equal(0, Play.Ship(0).GetComponent<ShipMovement>().xAxis);
        // The harpoon ship's looping weapon sound keeps playing while the button is held and stops
        // on release, even with controls off.
        Assert.True(looping.enabled);
        Play.mouse.leftButton.value = 0;
        Play.Frames();
        Assert.False(looping.enabled);
        // 8 s of frames let ship 0 die and return, and the new ship arrives with its controls
        // still off.
        Play.Ship(0).GetComponent<Health>().TakeDamage(100, null);
        Play.Frames(400, 0.02f);
        Assert.False(Play.Ship(0).GetComponent<PlayerController>().controlsEnabled);
    }

    [Fact]
    public void The_arena_started_alone_joins_every_gamepad_and_the_keyboard()
    {
        // Started directly, the arena seats the gamepad in slot 0 and the keyboard in slot 1, and
        // both ships exist after two frames.
        Play.Start(Scenes.Arena);
        Play.Frames(2);
        var players = PlayerManager.instance.players;
        Assert.Same(Play.pad, players[0].GetComponent<PlayerInput>().assignedGamepad);
        Assert.Same(Play.keys, players[1].GetComponent<PlayerInput>().assignedKeyboard);
        Assert.NotNull(Play.Ship(0));
        Assert.NotNull(Play.Ship(1));
    }

    [Fact]
    public void Gamepad_events_move_aim_fire_and_use_the_special_while_controls_are_on()
    {
        Play.Match();
        var movement = Play.Ship(0).GetComponent<ShipMovement>();
        var weapon = Play.Of<Weapon>(0);
        Play.pad.leftStick.x.value = 1;
        Play.pad.rightStick.y.value = 1;
        // Left stick x, right stick y and right trigger drive movement, aim and fire within one
        // frame; one shot takes the clip from 3 to 2.
        Play.pad.rightTrigger.value = 1;
        Play.Frames();
        Assert.Equal((1f, 1f), (movement.xAxis, movement.yAxisAim));
        Assert.Equal(2, Play.Ammo(weapon));

        Play.pad.leftStick.y.value = 1;
        // The left trigger, with the stick pushed up, starts the afterburner.
        Play.pad.leftTrigger.value = 1;
        Play.Frames();
        Assert.True(Play.Ship(0).GetComponent<Afterburner>().active);

        // With controls off, a new stick value and the still-held trigger change nothing for half
        // a second.
        Play.Ship(0).GetComponent<PlayerController>().DisableControls();
        Play.pad.leftStick.x.value = -1;
        Play.Seconds(0.5f);
        Assert.Equal(0, movement.xAxis);
        Assert.Equal(2, Play.Ammo(weapon));
    }

    [Fact]
    public void Keyboard_and_mouse_move_aim_fire_stop_the_looping_weapon_use_the_special_and_escape_quits()
    {
        Play.Match();
        var movement = Play.Ship(1).GetComponent<ShipMovement>();
        var weapon = Play.Of<Weapon>(1);
        Play.keys.dKey.value = 1;
        // A mouse delta of 8 sets the aim axis to 1, the same whole step a full stick gives.
        Play.mouse.delta.y.value = 8;
        Play.mouse.leftButton.value = 1;
        Play.Frames();
        Assert.Equal((1f, 1f), (movement.xAxis, movement.yAxisAim));
        Assert.Equal(1, Play.Ammo(weapon));
        Assert.True(weapon.GetComponent<AudioSource>().enabled);

        Play.keys.dKey.value = 0;
        Play.mouse.leftButton.value = 0;
        // Releasing D and the left button clears movement and stops the sound; the right button
        // uses the special, which for this ship arms the spikes.
        Play.mouse.rightButton.value = 1;
        Play.Frames();
        Assert.Equal(0, movement.xAxis);
        Assert.False(weapon.GetComponent<AudioSource>().enabled);
        Assert.True(Play.Ship(1).GetComponent<Spikes>().colliders[0].enabled);

        Play.keys.escapeKey.value = 1;
        Play.Frames();
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void Scores_count_damage_dealt_kills_and_deaths_but_not_self_damage_or_no_dealer()
    {
        var players = Play.Match();
        var scores = ScoreManager.instance;
        var health = Play.Ship(1).GetComponent<Health>();
        // Only damage from another player scores: the 4 counts, but the 3 that is self-inflicted
        // and the 2 with no dealer do not.
        health.TakeDamage(4, players[0]);
        health.TakeDamage(3, players[1]);
        health.TakeDamage(2, null);
        Assert.Equal(4, Play.Score(players[0]));
        Assert.Equal(0, Play.Score(players[1]));

        // This hit is larger than the 21 hp left and kills; the score still adds the full 30,
        // making 4 + 30 = 34, with one kill for the dealer and one death for the victim.
        health.TakeDamage(30, players[0]);
        Assert.Equal((34f, 1, 1), (Play.Score(players[0]), scores.kills[players[0]], scores.deaths[players[1]]));
        Assert.False(scores.kills.ContainsKey(players[1]));
        // ResetScores empties all three tables.
        scores.ResetScores();
        Assert.True(scores.scores.Count + scores.kills.Count + scores.deaths.Count == 0);
    }

    [Fact]
    public void The_input_actions_wrapper_reads_the_project_asset_enables_swaps_and_copies()
    {
        // The asset JSON is read from the test output folder.
        var asset = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "ShipInput.inputactions")));
        var input = new ShipInput(asset);
        Assert.Equal(new[] { "Shoot", "Harpoon", "Movement", "Rotation" },
            new[] { input.Player.Shoot, input.Player.Harpoon, input.Player.Movement, input.Player.Rotation }.Select(a => a.name));
        Assert.Equal(("Kbm", "Gamepad"), (input.KbmScheme.name, input.GamepadScheme.name));
        input.Player.Enable();
        Assert.True(input.Player.enabled);

        // The private copy replaces the wrapper's asset and starts disabled; disabling it leaves
        // the original map enabled.
        input.MakePrivateCopyOfActions();
        Assert.NotSame(asset, input.asset);
        Assert.False(input.Player.enabled);
        input.Player.Disable();
        Assert.True(asset.GetActionMap("Player").enabled);
        var shoot = input.Player.Shoot;
        // SetAsset rebuilds the cached actions, so an action taken earlier is stale and the new
        // ones belong to the given asset.
        input.SetAsset(asset);
        Assert.NotSame(shoot, input.Player.Shoot);
        Assert.Same(input.Player.Shoot, asset.GetActionMap("Player").GetAction("Shoot"));
    }
}
