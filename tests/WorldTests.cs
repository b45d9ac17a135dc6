using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

/// <summary>
/// Each test starts a match or the menu through the Play helpers, feeds contacts through
/// Host.Contact, and then checks results anyone can see: velocities, joints, health, animator
/// states, mixer parameters and the clips recorded on audio sources.
/// </summary>
public class WorldTests
{
    /// <summary>
    /// Builds a bare box-collider body at (x, y). Gravity is zero so that any velocity read later
    /// comes from the contact under test, and a tag such as "Bullet" lets a test pose as a special
    /// object.
    /// </summary>
    static Rigidbody2D Thing(float x, float y, string tag = "Untagged", float vy = 0)
    {
        var go = new GameObject("Thing") { tag = tag };
        go.transform.position = new Vector3(x, y, 0);
        go.AddComponent<BoxCollider2D>();
        var body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        body.velocity = new Vector2(0, vy);
        return body;
    }

    /// <summary>
    /// The bool that GetFloat returns is discarded, so these reads count on the named mixer
    /// parameter being exposed.
    /// </summary>
    static float Mixer(string name)
    {
        AudioManager.instance.masterMixer.GetFloat(name, out float value);
        return value;
    }

    [Fact]
    public void An_explosion_sounds_drops_its_effects_damages_for_its_owner_and_goes_after_its_time()
    {
        var players = Play.Match();
        var explosion = Play.Spawn<ExplosionController>(Scenes.explosionPrefab, 50, 50);
        // Setting the owner ties the blast's damage to players[0], which the score check relies
        // on.
        explosion.owner = players[0];
        explosion.damage = 5;
        Play.Frames();
        Assert.Contains(AudioManager.instance.explosion, Play.Source(1).oneShots);
        Assert.Equal(3, Play.Count<ParticleSystem>("Effect(Clone)"));

        // The score of 5 matches the damage field set above, so the owner is credited with exactly
        // the damage dealt.
        Host.Contact(Play.Col(explosion.gameObject), Play.Col(1));
        Assert.Equal(25, Play.Ship(1).GetComponent<Health>().hp);
        Assert.Equal(5, Play.Score(players[0]));
        // The explosion is gone after 0.6 s, but its three effects must outlive it until a further
        // 1.6 s has passed, 2.2 s in all.
        Play.Seconds(0.6f);
        Assert.True(explosion == null);
        Play.Seconds(1.6f);
        Assert.Equal(0, Play.Count<ParticleSystem>("Effect(Clone)"));
    }

    [Fact]
    public void An_explosion_pushes_resting_bodies_never_downward_moving_ones_straight_away_and_skips_bullets()
    {
        Play.Match();
        var explosion = Play.Spawn<Collider2D>(Scenes.explosionPrefab);
        // The resting and moving bodies share the point (3, -4), so any difference in their
        // results comes only from the moving body's starting upward speed of 1.
        var resting = Thing(3, -4);
        var moving = Thing(3, -4, vy: 1);
        var bullet = Thing(0, -1, "Bullet");
        var spectator = Object.FindObjectsOfType<Spectator>()[0];
        foreach (var c in new[] { resting.GetComponent<Collider2D>(), moving.GetComponent<Collider2D>(), bullet.GetComponent<Collider2D>(), Play.Col(spectator.gameObject) }) Host.Contact(explosion, c);
        Play.Frames(1, 0.02f);

        // The resting body sits below the blast yet ends up moving right and up. The moving one
        // still gains rightward speed, but its vertical speed ends below its starting 1.
        Assert.True(resting.velocity.x > 0 && resting.velocity.y > 0);
        Assert.True(moving.velocity.x > 0 && moving.velocity.y < 1);
        // The "Bullet" tag must leave the body untouched, while the spectator's contact must start
        // its particle system.
        Assert.Equal(Vector2.zero, bullet.velocity);
        Assert.True(spectator.pissPS.GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void The_spike_pins_a_fast_hit_along_its_x_axis_damages_by_speed_and_lets_go_after_its_time()
    {
        Play.Match();
        var spike = Object.FindObjectsOfType<EnvironmentSpike>()[0];
        var ship = Play.Ship(0);
        var body = ship.GetComponent<Rigidbody2D>();
        // Hits at -5 and at +1 along x must not pin the ship. Only the later +5 hit creates the
        // FixedJoint2D, so both direction and speed matter.
        body.velocity = new Vector2(-5, 0);
        Host.Contact(Play.Col(spike.gameObject), Play.Col(ship));
        body.velocity = new Vector2(1, 0);
        Host.Contact(Play.Col(spike.gameObject), Play.Col(ship));
        Assert.Null(ship.GetComponent<FixedJoint2D>());

        body.velocity = new Vector2(5, 0);
        Host.Contact(Play.Col(spike.gameObject), Play.Col(ship));
        Host.Contact(Play.Col(spike.gameObject), Play.Col(ship));
        // Two contacts at speed 5 must leave health at 25 to three decimal places. The joint then
        // has to vanish within 1.1 s.
        Assert.Equal(25, ship.GetComponent<Health>().hp, 3);
        Assert.NotNull(ship.GetComponent<FixedJoint2D>());
        Play.Seconds(1.1f);
        Assert.Null(ship.GetComponent<FixedJoint2D>());
    }

    [Fact]
    public void The_hatch_opens_while_a_player_is_inside_and_closes_with_motors_and_animations_after_its_open_time()
    {
        Play.Match();
        var hatch = Object.FindObjectsOfType<HatchController>()[0];
        var joints = hatch.GetComponentsInChildren<HingeJoint2D>();
        var animator = hatch.GetComponent<Animator>();
        // The two hinge motors turn in opposite directions, -90 and 90, with a shared maximum
        // torque of 10.
        Assert.Equal((-90f, 90f, 10f), (joints[0].motor.motorSpeed, joints[1].motor.motorSpeed, joints[0].motor.maxMotorTorque));

        // Two Stay contacts with player 0 open the hatch and the pusher. The motor stays off while
        // open, even once a leaf is turned to 30 degrees.
        Host.Contact(Play.Col(hatch.gameObject), Play.Col(0), ContactPhase.Stay);
        Host.Contact(Play.Col(hatch.gameObject), Play.Col(0), ContactPhase.Stay);
        Assert.Equal(("Ani_Hatch", "Ani_PusherPush"), (animator.state, hatch.pusherAnimator.state));
        Assert.False(joints[0].useMotor);
        joints[0].transform.rotation = Quaternion.Euler(0, 0, 30);
        // After the open time, the motor switches on, but the state stays "Ani_Hatch" until the
        // leaf's rotation is back at identity. Only then do both close animations play.
        Play.Seconds(1.1f);
        Assert.True(joints[0].useMotor);
        Assert.Equal("Ani_Hatch", animator.state);

        joints[0].transform.rotation = Quaternion.identity;
        Play.Frames();
        Assert.Equal(("Ani_HatchClose", "Ani_PusherClose"), (animator.state, hatch.pusherAnimator.state));
        // Once the close animation event has run, a fresh Stay contact must start the open state
        // again.
        hatch.AnimationEventClose();
        Host.Contact(Play.Col(hatch.gameObject), Play.Col(0), ContactPhase.Stay);
        Assert.Equal("Ani_Hatch", animator.state);
    }

    [Fact]
    public void A_spectator_hit_by_anything_tagged_dies_in_pieces_with_a_splat()
    {
        Play.Match();
        var spectator = Object.FindObjectsOfType<Spectator>()[0];
        var head = spectator.GetComponentsInChildren<Rigidbody2D>().First(b => b.name == "Head");
        // An untagged body must not kill the spectator. Only the player's collider does.
        Host.Contact(Play.Col(spectator.gameObject), Thing(0, 0).GetComponent<Collider2D>());
        Play.Frames();
        Assert.True(spectator != null);

        Host.Contact(Play.Col(spectator.gameObject), Play.Col(0));
        Assert.False(spectator.pissPS.activeSelf);
        Assert.True(spectator.splatter.activeSelf);
        // The head becomes simulated with its collider on, and it must still exist after the
        // spectator object is destroyed.
        Assert.True(head.simulated && head.GetComponent<Collider2D>().enabled);
        Assert.Contains(AudioManager.instance.splat, Play.Source(1).oneShots);
        Play.Frames();
        Assert.True(spectator == null && head != null);
    }

    [Fact]
    public void Sparks_follow_a_fast_scraping_contact_and_stop_when_it_slows_or_ends()
    {
        Play.Match();
        var ship = Play.Ship(0);
        var body = ship.GetComponent<Rigidbody2D>();
        var wall = Thing(0, 0).GetComponent<Collider2D>();
        body.velocity = new Vector2(3, 0);
        // The Enter contact at (1, 1) at speed 3 creates a "Sparks(Clone)" child. The Stay contact
        // at (2, 1) must move it to that point within 0.001.
        Host.Contact(Play.Col(ship), wall, ContactPhase.Enter, new Vector2(1, 1));
        var sparks = ship.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "Sparks(Clone)");
        Host.Contact(Play.Col(ship), wall, ContactPhase.Stay, new Vector2(2, 1));
        Assert.True(Vector3.Distance(new Vector3(2, 1, 0), sparks.transform.position) < 0.001f);

        // The magnitude of (0.2, 0.2) is about 0.28, which is slow enough to drop emission to
        // zero.
        body.velocity = new Vector2(0.2f, 0.2f);
        Host.Contact(Play.Col(ship), wall, ContactPhase.Stay);
        Assert.Equal(0, sparks.emission.rateOverTimeMultiplier);
        body.velocity = new Vector2(3, 0);
        Host.Contact(Play.Col(ship), wall);
        // Another fast contact adds a system to sparkPSObjects keyed by the wall's GameObject.
        // Exit turns its emission off, and both systems are destroyed within 2.1 s.
        var second = ship.GetComponent<Sparks>().sparkPSObjects[wall.gameObject];
        Host.Contact(Play.Col(ship), wall, ContactPhase.Exit);
        Assert.Equal(0, second.GetComponent<ParticleSystem>().emission.rateOverTimeMultiplier);
        Play.Seconds(2.1f);
        Assert.True(sparks == null && second == null);

        // The magnitude of (2, -2) is about 2.83, fast enough that the same wall gets an entry
        // again after the old ones were destroyed.
        body.velocity = new Vector2(2, -2);
        Host.Contact(Play.Col(ship), wall);
        Assert.True(ship.GetComponent<Sparks>().sparkPSObjects.ContainsKey(wall.gameObject));
    }

    [Fact]
    public void The_contact_sound_plays_on_touch_ignores_the_parent_and_mutes_after_its_delay()
    {
        Play.Match();
        // The toggle belongs to player 0, so a contact with player 0's own collider leaves the
        // volume at 0. A contact with the wall raises it to 1.
        var toggle = Play.Of<CollisionSoundToggle>(0);
        var source = toggle.GetComponent<AudioSource>();
        var wall = Thing(0, 0).GetComponent<Collider2D>();
        source.volume = 0;
        Host.Contact(Play.Col(toggle.gameObject), Play.Col(0));
        Assert.Equal(0, source.volume);
        Host.Contact(Play.Col(toggle.gameObject), wall);
        Assert.Equal(1, source.volume);

        // Touching again 0.3 s after leaving keeps the sound on 0.7 s past the first exit. A final
        // exit then mutes within 0.6 s.
        Host.Contact(Play.Col(toggle.gameObject), wall, ContactPhase.Exit);
        Play.Seconds(0.3f);
        Host.Contact(Play.Col(toggle.gameObject), wall);
        Play.Seconds(0.4f);
        Assert.Equal(1, source.volume);
        Host.Contact(Play.Col(toggle.gameObject), wall, ContactPhase.Exit);
        Play.Seconds(0.6f);
        Assert.Equal(0, source.volume);
    }

    [Fact]
    public void The_camera_frames_its_targets_inside_the_bounds_and_the_follow_camera_and_background_track_it()
    {
        Play.Match();
        var zoom = Object.FindObjectsOfType<CameraControlAutoZoom>()[0];
        var left = new GameObject("Left");
        var right = new GameObject("Right");
        // The targets span x from -4 to 8 and y from 0 to 2, so their middle is (2, 1). Half of
        // the 12-unit width is 6, which gives the expected size of 4 + 6 / aspect.
        left.transform.position = new Vector3(-4, 0, 0);
        right.transform.position = new Vector3(8, 2, 0);
        zoom.m_Targets = new[] { left.transform, right.transform };
        Play.Frames(5);
        Assert.Equal(zoom.m_Camera.orthographicSize, zoom.cameraPP.orthographicSize);
        Play.Seconds(3);
        Assert.True(Vector3.Distance(new Vector3(2, 1, 0), zoom.transform.position) < 0.01f);
        Assert.Equal(4 + 6 / zoom.m_Camera.aspect, zoom.m_Camera.orthographicSize, 3);
        Assert.Equal(zoom.m_Camera.orthographicSize, zoom.cameraPP.orthographicSize, 2);
        var follow = Object.FindObjectsOfType<cameraFollow>()[0];
        // The follow camera copies x and y but keeps z at -1.
        Assert.Equal(new Vector3(zoom.transform.position.x, zoom.transform.position.y, -1), follow.transform.position);
        var background = Object.FindObjectsOfType<BackgroundController>()[0];
        Assert.Equal(zoom.transform.position.x, background.transform.position.x, 3);
        // The background layer moves by a third of the camera x and wraps every 20 units. For
        // example, x = 2 gives Repeat(-0.667, 20) ≈ 19.33.
        Assert.Equal(Mathf.Repeat(-zoom.transform.position.x / 3, 20), background.layers[1].localPosition.x, 2);

        // The middle of the targets is now (18, 0), but bounds keep the moving camera near x = 0.
        // SetStartPositionAndSize still snaps to the raw middle.
        right.transform.position = new Vector3(40, 0, 0);
        Play.Seconds(3);
        Assert.Equal(0, zoom.transform.position.x, 1);
        zoom.SetStartPositionAndSize();
        Assert.Equal(new Vector3(18, 0, 0), zoom.transform.position);
    }

    [Fact]
    public void A_shake_scales_with_the_camera_size_and_settles()
    {
        Play.Match();
        var shake = Object.FindObjectsOfType<CameraShake>()[0];
        Play.Seconds(0.5f);
        // With a size of 100, a shake of strength 1 must move more than one unit, so displacement
        // scales with camera size.
        shake.camera.orthographicSize = 100;
        shake.Shake(1);
        Play.Frames(3);
        Assert.True(shake.transform.localPosition.magnitude > 1);
        Play.Seconds(0.5f);
        Assert.True(shake.transform.localPosition.magnitude < 0.01f);
    }

    [Fact]
    public void Time_eases_to_a_target_returns_to_normal_after_a_real_delay_and_pauses_keeping_the_eased_scale()
    {
        Play.Match();
        var time = TimeScaleController.instance;
        time.SetTimeScale(0.5f, 1);
        Play.Frames(3);
        float eased = Time.timeScale;
        // After three frames, the scale is part way from 1 toward 0.5. fixedDeltaTime follows it
        // as scale × 0.02; for example, 0.7 gives 0.014.
        Assert.InRange(eased, 0.51f, 0.9f);
        Assert.Equal(eased * 0.02f, Time.fixedDeltaTime, 5);

        // A pause holds the scale at 0 and unpausing restores the eased value. Later the scale
        // sits at 0.5, then goes back to 1.
        time.PauseGame();
        Play.Seconds(2);
        Assert.Equal(0, Time.timeScale);
        time.UnpauseGame();
        Assert.Equal(eased, Time.timeScale);
        Play.Seconds(0.5f);
        Assert.Equal(0.5f, Time.timeScale);
        Play.Seconds(1);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void Audio_sets_volumes_and_mute_toggles_the_low_pass_on_escape_and_plays_each_cue_on_its_source()
    {
        Play.Match();
        var audio = AudioManager.instance;
        audio.SetMasterVolume(-10);
        audio.SetSfxVolume(-20);
        audio.SetMusicVolume(-30);
        Assert.Equal((-10f, -20f, -30f), (Mixer("volumeMaster"), Mixer("volumeSfx"), Mixer("volumeMusic")));
        // Unmuting sets the master volume to 0 rather than restoring the earlier -10.
        audio.ToggleMuteAll(true);
        Assert.Equal(-80, Mixer("volumeMaster"));
        audio.ToggleMuteAll(false);
        Assert.Equal(0, Mixer("volumeMaster"));

        Assert.Equal(22000, Mixer("lowpassMaster"));
        // Pressing escape drops the low pass from 22000 to 500. The key must be released before a
        // second press can switch it back.
        Play.keys.escapeKey.value = 1;
        Play.Frames();
        Assert.Equal(500, Mixer("lowpassMaster"));
        Play.keys.escapeKey.value = 0;
        Play.Frames();
        Play.keys.escapeKey.value = 1;
        Play.Frames();
        Assert.Equal(22000, Mixer("lowpassMaster"));

        audio.PlayMusic();
        audio.PlayHookSound();
        audio.PlayTauntSound();
        audio.PlayImpactSound();
        Assert.True(Play.Source(0).isPlaying);
        // Hook and taunt must be the last two one-shots on source 1. Impact sounds use source 4,
        // and the clip must come from impactSounds.
        Assert.Equal(new[] { audio.hook, audio.taunt }, Play.Source(1).oneShots.TakeLast(2));
        Assert.Contains(Play.Source(4).oneShots.Last(), audio.impactSounds);
    }

    [Fact]
    public void Spectator_sounds_loop_without_repeating_a_clip()
    {
        Play.Match();
        // Twenty seconds in 0.05 s steps must record between 4 and 11 crowd clips on source 3,
        // with no clip played twice in a row.
        Play.Seconds(20, 0.05f);
        var played = Play.Source(3).oneShots;
        Assert.InRange(played.Count, 4, 11);
        Assert.All(played.Zip(played.Skip(1)), pair => Assert.NotSame(pair.First, pair.Second));
    }

    [Fact]
    public void Looks_ship_colour_menu_font_fading_timed_and_animation_event_removal()
    {
        Play.Start();
        var title = Object.FindObjectsOfType<TextMeshProUGUI>()[0];
        Assert.Equal((MenuManager.instance.globalUIFont, MenuManager.instance.globalUIFontColor), (title.font, title.color));
        var manager = PlayerManager.instance;
        // The player added at index 3 must get a yellow ship.
        manager.ReadyPlayer(manager.AddPlayer(Play.keys, 3));
        Play.Frames(3);
        Assert.Equal(Color.yellow, Play.Ship(3).GetComponent<SpriteRenderer>().color);

        var shell = Play.Spawn<SpriteRenderer>(Scenes.shellPrefab);
        var part = Play.Spawn<DestroyAfterLifetime>(Scenes.killPartPrefab);
        var text = new GameObject("DamageText").AddComponent<DamageScoreText>();
        text.DestroySelf();
        Play.Seconds(1);
        // One second in, the shell's alpha is about half. The shell is gone by 2.1 s, while the
        // kill part lasts until somewhere between 2.1 s and 3.1 s.
        Assert.InRange(shell.color.a, 0.4f, 0.6f);
        Assert.True(text == null && part != null);
        Play.Seconds(1.1f);
        Assert.True(shell == null);
        Play.Seconds(1);
        Assert.True(part == null);
    }
}
