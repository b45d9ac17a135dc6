/*
 * Checks flight, weapons, projectiles, the harpoon, damage, specials and ramming in the two-ship
 * match that Play.Match sets up. Hits are delivered by hand through Host.Contact, since the
 * physics stub detects no collisions. Time moves through Play.Frames or Play.Seconds, often at
 * 0.02 s steps, and many checks bracket a timer between two of them. Calm strips random forces,
 * gravity and velocity from a ship so that its velocity changes can be predicted. Expected values
 * follow from the scene's settings, such as a clip of three rounds, a ram damage of 5 and a ship
 * mass of 1.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShipTests
{
    /// <summary>
    /// Zeroes random force and torque, gravity and velocity, so in the frames that follow only
    /// thrust changes the ship's velocity.
    /// </summary>
    static (ShipMovement, Rigidbody2D) Calm(int slot)
    {
        var movement = Play.Ship(slot).GetComponent<ShipMovement>();
        movement.randomForceAmount = movement.randomTorqueAmount = 0;
        var body = Play.Ship(slot).GetComponent<Rigidbody2D>();
        body.gravityScale = 0;
        body.velocity = Vector2.zero;
        return (movement, body);
    }

    [Fact]
    public void Flight_thrusts_toward_speed_times_axis_over_the_thrusters_upward_only_and_turns_to_the_aim()
    {
        Play.Match();
        var (movement, body) = Calm(1);
        float startX = Play.Ship(1).transform.position.x;
        movement.SetAxis(1, -1);
        movement.SetAxisAim(0, 1);
        Play.Frames(5, 0.02f);
        var before = body.velocity;
        Play.Frames(1, 0.02f);

        // The x thrust follows 2 - 0.5·vx per second, that is 0.5·(4 - vx): from rest one 0.02 s
        // frame adds 0.04, and at vx = 1 it adds 0.03. The y axis of -1 adds nothing because
        // thrust only pushes upward.
        Assert.Equal((-0.5f * before.x + 2) * 0.02f, body.velocity.x - before.x, 4);
        Assert.Equal(before.y, body.velocity.y, 4);
        // With y at 0 the vertical speed still holds.
        movement.SetAxis(1, 0);
        Play.Frames(2, 0.02f);
        Assert.Equal(before.y, body.velocity.y, 4);
        // Over 4 s the ship moves more than 1 unit right and turns toward the (0, 1) aim, near 90
        // degrees.
        Play.Seconds(4, 0.02f);
        Assert.True(Play.Ship(1).transform.position.x > startX + 1);
        Assert.InRange(Play.Ship(1).transform.rotation.eulerAngles.z, 80, 100);
    }

    [Fact]
    public void Axes_round_to_whole_steps_and_small_aims_count_as_none()
    {
        Play.Match();
        var movement = Play.Ship(0).GetComponent<ShipMovement>();
        // 0.5 rounds to 0 and 3 clamps to 1; an aim of 0.05 is dropped as too small, while -4
        // becomes -1.
        movement.SetAxis(0.5f, 3);
        movement.SetAxisAim(0.05f, -4);
        Assert.Equal((0f, 1f, 0f, -1f), (movement.xAxis, movement.yAxis, movement.xAxisAim, movement.yAxisAim));
    }

    [Fact]
    public void A_shot_launches_a_bullet_with_owner_damage_and_force_recoils_ejects_a_shell_and_updates_the_hud()
    {
        var players = Play.Match();
        var weapon = Play.Of<Weapon>(0);
        var shipBody = Play.Ship(0).GetComponent<Rigidbody2D>();
        var before = shipBody.velocity;
        weapon.Shoot();

        var bullet = Object.FindObjectsOfType<BulletController>().Single();
        Assert.Same(players[0], bullet.owner);
        Assert.Equal((weapon.damage, weapon.secondaryDamage), (bullet.damage, bullet.secondaryDamage));
        // The bullet's speed fits an impulse of bulletForce on a mass of 0.1, since an impulse in
        // the physics stub adds force divided by mass.
        Assert.Equal(weapon.bulletForce / 0.1f, bullet.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
        // The ship's change in speed equals knockback, which fits an impulse on the ship's mass of
        // 1.
        Assert.Equal(weapon.knockback, (shipBody.velocity - before).magnitude, 3);
        Assert.True(Physics2D.GetIgnoreCollision(Play.Col(0), Play.Col(bullet.gameObject)));
        // The single Fade is the ejected shell.
        Assert.Equal(1, Play.Count<Fade>());
        Assert.Equal(2, Play.Ammo(weapon));
        Assert.Contains("Shoot", weapon.animator.triggers);
    }

    [Fact]
    public void An_empty_clip_reloads_only_after_an_empty_shot_and_continuous_reload_refills_after_the_cooldown()
    {
        Play.Match();
        var weapon = Play.Of<Weapon>(0);
        // Three shots 0.3 s apart empty the clip of three, and two more seconds show that it does
        // not refill on its own.
        for (int i = 0; i < 3; i++)
        {
            weapon.Shoot();
            Play.Seconds(0.3f);
        }
        Play.Seconds(2);
        Assert.Equal(0, Play.Ammo(weapon));
        weapon.Shoot();
        // Only the shot on an empty clip starts the reload, which ends between 0.9 and 1.1 s later
        // and refills all three rounds.
        Play.Seconds(0.9f);
        Assert.Equal(0, Play.Ammo(weapon));
        Play.Seconds(0.2f);
        Assert.Equal(3, Play.Ammo(weapon));

        // With continuous reload, one spent round comes back in the same window without the clip
        // being emptied.
        weapon.continuousReload = true;
        weapon.Shoot();
        Play.Seconds(0.9f);
        Assert.Equal(2, Play.Ammo(weapon));
        Play.Seconds(0.2f);
        Assert.Equal(3, Play.Ammo(weapon));
    }

    [Fact]
    public void A_burst_costs_one_ammo_and_its_bullets_ignore_each_other()
    {
        Play.Match();
        var weapon = Play.Of<Weapon>(0);
        weapon.bulletsPerShot = 3;
        // A burst of three spends one round, and its bullets ignore each other, checked here for
        // two pairs.
        weapon.Shoot();
        var bullets = Object.FindObjectsOfType<BulletController>().Select(b => Play.Col(b.gameObject)).ToArray();
        Assert.Equal(3, bullets.Length);
        Assert.Equal(2, Play.Ammo(weapon));
        Assert.True(Physics2D.GetIgnoreCollision(bullets[0], bullets[1]) && Physics2D.GetIgnoreCollision(bullets[1], bullets[2]));
    }

    [Fact]
    public void The_simple_shooter_fires_only_once_its_reload_has_passed()
    {
        Play.Match();
        var gun = new GameObject("Shooter");
        var body = gun.AddComponent<Rigidbody2D>();
        var shooter = gun.AddComponent<Shooter>();
        shooter.bullet = Scenes.bulletPrefab;
        shooter.bulletSpawnPoint = gun.transform;
        Play.Frames();
        shooter.Shoot();
        // The second immediate call is refused by the reload, and the gun body gets no recoil.
        shooter.Shoot();
        Assert.Equal(1, Play.Count<BulletController>());
        Assert.Equal(shooter.damage, Object.FindObjectsOfType<BulletController>()[0].damage);
        Assert.True(body.velocity.x == 0);
        // After 1.1 s the reload has passed and a second bullet fires.
        Play.Seconds(1.1f, 0.02f);
        shooter.Shoot();
        Assert.Equal(2, Play.Count<BulletController>());
    }

    [Fact]
    public void A_bullet_hit_damages_with_spread_credits_the_owner_and_explodes_with_owner_and_damage()
    {
        var players = Play.Match();
        Play.Of<Weapon>(0).Shoot();
        var bullet = Object.FindObjectsOfType<BulletController>().Single();
        var health = Play.Ship(1).GetComponent<Health>();

        Assert.True(Host.Contact(Play.Col(bullet.gameObject), Play.Col(1)));
        // Damage is 10 with up to a sixth of spread either way, about 8.33 to 11.67, and the owner
        // scores exactly what was dealt.
        Assert.InRange(30 - health.hp, 10 - 10f / 6, 10 + 10f / 6);
        Assert.Equal(30 - health.hp, Play.Score(players[0]), 3);
        // The bullet is gone after a frame and leaves one explosion that carries the owner and a
        // damage of 10.
        Play.Frames();
        Assert.True(bullet == null);
        var explosion = Object.FindObjectsOfType<ExplosionController>().Single();
        Assert.Equal((players[0], 10f), (explosion.owner, explosion.damage));
    }

    [Fact]
    public void Projectile_chances_decide_destruction_and_sticking()
    {
        Play.Match();
        var first = Play.Spawn<BulletController>(Scenes.bulletPrefab, 0, 5);
        var second = Play.Spawn<BulletController>(Scenes.bulletPrefab, 0, 6);
        // The chances read as percentages: with a 0 chance to destroy others, the first bullet is
        // itself destroyed on contact, while the second survives.
        first.destroyOtherProjectileChance = 0;
        Play.Frames();
        Host.Contact(Play.Col(first.gameObject), Play.Col(second.gameObject));
        Play.Frames();
        Assert.True(first == null && second != null);

        second.destroyOnCollisionChance = 0;
        // With no chance of destruction and a certain stick, the bullet becomes a child of the
        // ship it hits and stops simulating.
        second.stickToTargetChance = 100;
        Host.Contact(Play.Col(second.gameObject), Play.Col(1));
        Play.Frames();
        Assert.Same(Play.Ship(1).transform, second.transform.parent);
        Assert.False(second.GetComponent<Rigidbody2D>().simulated);
    }

    [Fact]
    public void Projectiles_grow_expire_and_fade_instead_of_vanishing()
    {
        Play.Match();
        var bullet = Play.Spawn<BulletController>(Scenes.bulletPrefab);
        bullet.lifeTime = 0.5f;
        bullet.growOverLifetime = true;
        // Growing to endSize 2 by 0.2 s, the scale is near 1.5 at 0.1 s, which fits a start of 1,
        // and 2 at 0.4 s; at 0.6 s the 0.5 s lifetime is over.
        bullet.endSize = 2;
        bullet.timeWhenFullsize = 0.2f;
        Play.Seconds(0.1f, 0.02f);
        Assert.InRange(bullet.sprite.localScale.x, 1.3f, 1.7f);
        Play.Seconds(0.3f, 0.02f);
        Assert.InRange(bullet.sprite.localScale.x, 2, 2.2f);
        Play.Seconds(0.2f, 0.02f);
        Assert.True(bullet == null);

        var fading = Play.Spawn<BulletController>(Scenes.bulletPrefab);
        // A disabled Fade makes the expired bullet fade rather than vanish: three frames after
        // lifetime 0 it still exists with Fade on, and it is gone after 1.1 s.
        fading.gameObject.AddComponent<Fade>().enabled = false;
        fading.lifeTime = 0;
        Play.Frames(3);
        Assert.True(fading != null && fading.GetComponent<Fade>().enabled);
        Play.Seconds(1.1f);
        Assert.True(fading == null);
    }

    [Fact]
    public void A_bullet_ignores_its_owner_only_for_the_ignore_time()
    {
        Play.Match();
        var bullet = Play.Spawn<BulletController>(Scenes.bulletPrefab);
        bullet.owner = Play.Ship(0);
        Physics2D.IgnoreCollision(Play.Col(bullet.gameObject), Play.Col(0));
        // The owner is still ignored at 0.4 s and no longer at 0.6 s, so the ignore time ends in
        // between.
        Play.Seconds(0.4f);
        Assert.True(Physics2D.GetIgnoreCollision(Play.Col(bullet.gameObject), Play.Col(0)));
        Play.Seconds(0.2f);
        Assert.False(Physics2D.GetIgnoreCollision(Play.Col(bullet.gameObject), Play.Col(0)));
    }

    [Fact]
    public void The_harpoon_sends_head_one_grows_a_rope_binds_on_a_hit_joins_both_heads_and_goes_after_its_lifetime()
    {
        Play.Match();
        var ship = Play.Ship(1);
        var weapon = Play.Of<Weapon>(1);
        weapon.Shoot();
        var harpoon = Object.FindObjectsOfType<Harpoon>().Single();
        var (head1, head2) = (harpoon.head1, harpoon.head2);
        // After 0.3 s the rope has more than three links, running from the ship to head one.
        Play.Seconds(0.3f);
        Assert.True(harpoon.links.Count > 3);
        Assert.Equal((ship, head1), (harpoon.links[0], harpoon.links.Last()));

        // A hit pins head one to the struck ship with a hinge, the shooting ship holds its end of
        // the rope with a hinge, and the rope stops growing.
        Host.Contact(Play.Col(head1), Play.Col(0));
        Assert.NotNull(ship.GetComponent<HingeJoint2D>());
        Assert.Same(Play.Ship(0).GetComponent<Rigidbody2D>(), head1.GetComponent<HingeJoint2D>().connectedBody);
        int links = harpoon.links.Count;
        Play.Seconds(0.3f);
        Assert.Equal(links, harpoon.links.Count);

        // The second shot frees head two, moves the rope's start from the ship to it, drops the
        // ship's hinge and ties head two to head one through its second distance joint.
        weapon.Shoot();
        Play.Frames();
        Assert.Equal((head2, head1), (harpoon.links[0], harpoon.links.Last()));
        Assert.True(head2.GetComponent<HarpoonHead>().shot && head2.transform.parent == null);
        Assert.Null(ship.GetComponent<HingeJoint2D>());
        Assert.Same(head1.GetComponent<Rigidbody2D>(), head2.GetComponents<DistanceJoint2D>()[1].connectedBody);

        // Within 5 s the harpoon and both heads are destroyed.
        Play.Seconds(5);
        Assert.True(harpoon == null && head1 == null && head2 == null);
    }

    [Fact]
    public void Damage_releases_parts_in_proportion_and_death_counts_sounds_stops_and_cleans_up()
    {
        var players = Play.Match();
        var ship = Play.Ship(1);
        var health = ship.GetComponent<Health>();
        var gun = ship.GetComponent<PlayerController>().gun;
        // Losing 12 of 30 hp releases two parts and exposes two armour pieces; each released part
        // takes 0.8/3 of the starting mass of 1, leaving about 0.467, and the flame rate rises to
        // 4.
        health.TakeDamage(12, players[0]);
        Assert.Equal(2, health.parts.Count(p => p.GetComponent<Rigidbody2D>().simulated));
        Assert.Equal(2, health.armorParts.Count(p => p.GetComponent<Collider2D>().enabled));
        Assert.Equal(1 - 2 * 0.8f / 3, ship.GetComponent<Rigidbody2D>().mass, 4);
        Assert.Equal(4, health.flame.GetComponent<ParticleSystem>().emission.rateOverTimeMultiplier, 4);

        health.TakeDamage(50, players[0]);
        // The 50 hit kills with hp held at 0, plays the kill sound on source 2 and turns controls
        // off; turning them back on does not let input move a dead ship.
        Assert.True(health.dead && health.hp == 0);
        Assert.Contains(AudioManager.instance.killEvent, Play.Source(2).oneShots);
        Assert.False(ship.GetComponent<PlayerController>().controlsEnabled);
        ship.GetComponent<PlayerController>().EnableControls();
        Play.keys.dKey.value = 1;
        Play.Frames();
        Assert.Equal(0, ship.GetComponent<ShipMovement>().xAxis);
        // One frame later the slot is empty, with six DestroyAfterLifetime objects and one
        // explosion in the scene.
        Assert.Null(Play.Ship(1));
        Assert.Equal(6, Play.Count<DestroyAfterLifetime>());
        Assert.Single(Object.FindObjectsOfType<ExplosionController>());
        Play.Frames();
        // The camera shakes on the next frame; eight frames later the gun's joint is gone and time
        // runs at under half speed.
        Assert.NotEqual(Vector3.zero, Object.FindObjectsOfType<CameraShake>()[0].transform.localPosition);
        Play.Frames(8);
        Assert.Null(gun.GetComponent<Joint2D>());
        Assert.True(Time.timeScale < 0.5f);
        Play.Seconds(4);
        // The wreck stays in the scene for at least 4 s more and is gone by 7 s.
        Assert.True(ship != null);
        Play.Seconds(3);
        Assert.True(ship == null);
    }

    [Fact]
    public void Tiny_hits_change_nothing_a_killing_hit_sheds_every_part_and_self_or_unknown_kills_score_nothing()
    {
        var players = Play.Match();
        var health = Play.Ship(1).GetComponent<Health>();
        // A 0.05 hit leaves hp at exactly 30 and releases no part.
        health.TakeDamage(0.05f, players[0]);
        Assert.Equal(30, health.hp);
        Assert.DoesNotContain(health.parts, p => p.GetComponent<Rigidbody2D>().simulated);

        // A killing hit, here self-inflicted, releases every part and armour piece and leaves mass
        // 0.2, so the parts carry 0.8 of it.
        health.TakeDamage(100, players[1]);
        Assert.All(health.parts.Concat(health.armorParts), p => Assert.True(p.GetComponent<Rigidbody2D>().simulated));
        Assert.Equal(0.2f, health.GetComponent<Rigidbody2D>().mass, 4);
        // Neither a self kill nor a kill with no dealer records a score, a kill or even a death.
        Play.Ship(0).GetComponent<Health>().TakeDamage(100, null);
        Assert.Empty(ScoreManager.instance.scores);
        Assert.Empty(ScoreManager.instance.kills);
        Assert.Empty(ScoreManager.instance.deaths);
    }

    [Fact]
    public void The_afterburner_boosts_along_the_stick_for_its_duration_with_movement_off_then_cools_down()
    {
        Play.Match();
        var burner = Play.Ship(0).GetComponent<Afterburner>();
        var (movement, body) = Calm(0);
        // The boost direction comes from Use's arguments, and while the boost lasts the stick's y
        // is ignored.
        burner.Use(1, 0);
        Play.pad.leftStick.y.value = 1;
        Play.Frames();
        Assert.True(burner.active);
        Assert.Equal(0, movement.yAxis);

        // By 0.25 s the boost is over, having pushed the x speed above 2, and a frame later
        // movement reads the stick again.
        Play.Seconds(0.25f);
        Assert.False(burner.active);
        Assert.True(body.velocity.x > 2);
        Play.Frames();
        Assert.Equal(1, movement.yAxis);
        // An immediate second use is refused; after 2 s a use works and plays the afterburner
        // sound on source 2.
        burner.Use(1, 0);
        Assert.False(burner.active);
        Play.Seconds(2);
        burner.Use(0, 1);
        Assert.True(burner.active);
        Assert.Contains(AudioManager.instance.afterburner, Play.Source(2).oneShots);
    }

    [Fact]
    public void Spikes_arm_multiply_ram_damage_once_pin_what_they_strike_and_retract_after_their_duration()
    {
        Play.Match();
        var ship = Play.Ship(1);
        var spikes = ship.GetComponent<Spikes>();
        var ram = ship.GetComponent<Ram>();
        spikes.cooldown = 0;
        spikes.Use(0, 0);
        // Arming twice doubles the ram damage only once, from 5 to 10.
        spikes.Use(0, 0);
        Assert.Equal(10, ram.damage);
        Assert.True(spikes.colliders[0].enabled && spikes.spikeSprites[0].enabled);

        // Two strikes on the same ship leave a single fixed joint to it.
        Host.Contact(spikes.colliders[0], Play.Col(0));
        Host.Contact(spikes.colliders[0], Play.Col(0));
        Assert.Same(Play.Ship(0).GetComponent<Rigidbody2D>(), ship.GetComponents<FixedJoint2D>().Single().connectedBody);

        // After 1.1 s the spikes retract, the ram damage is back to 5 and the joint is gone.
        Play.Seconds(1.1f);
        Assert.Equal(5, ram.damage);
        Assert.False(spikes.colliders[0].enabled || spikes.spikeSprites[0].enabled);
        Assert.Empty(ship.GetComponents<FixedJoint2D>());
    }

    [Fact]
    public void Ramming_sounds_unless_the_tag_is_listed_and_damages_by_relative_speed_damage_and_armour()
    {
        var players = Play.Match();
        var (a, b) = (Play.Ship(0), Play.Ship(1));
        b.GetComponent<Health>().armor = 2;
        a.GetComponent<Rigidbody2D>().velocity = new Vector2(3, 0);
        b.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        // Each side is hit by the other's ram. The numbers fit a ram damage of 5 times the
        // relative speed of 3, divided by armour: 15 to a, and 7.5 to b with armour 2. Player 0
        // scores the 7.5 it dealt, and each side plays one sound on source 4.
        Host.Contact(Play.Col(a), Play.Col(b));

        Assert.Equal((15f, 22.5f), (a.GetComponent<Health>().hp, b.GetComponent<Health>().hp));
        Assert.Equal(7.5f, Play.Score(players[0]));
        Assert.Equal(2, Play.Source(4).oneShots.Count);
        var bullet = Play.Spawn<Collider2D>(Scenes.bulletPrefab, 40, 40);
        // The bullet's tag is on the list, so its contact adds no sound.
        Host.Contact(bullet, Play.Col(a));
        Assert.Equal(2, Play.Source(4).oneShots.Count);
    }

    [Fact]
    public void A_ram_misses_an_afterburning_target_unless_the_rammer_afterburns_and_slow_or_dead_rammers_deal_nothing()
    {
        Play.Match();
        var (a, b) = (Play.Ship(0), Play.Ship(1));
        var (healthA, healthB) = (a.GetComponent<Health>(), b.GetComponent<Health>());
        b.GetComponent<Afterburner>().active = true;
        a.GetComponent<Rigidbody2D>().velocity = new Vector2(1, 0);
        b.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        // At relative speed 1 neither side takes damage.
        Host.Contact(Play.Col(a), Play.Col(b));
        Assert.Equal((30f, 30f), (healthA.hp, healthB.hp));

        a.GetComponent<Rigidbody2D>().velocity = new Vector2(2, 0);
        // At speed 2 a's ram misses the afterburning b, while b's ram still deals 5 × 2 = 10 to a.
        Host.Contact(Play.Col(a), Play.Col(b));
        Assert.Equal((20f, 30f), (healthA.hp, healthB.hp));
        a.GetComponent<Afterburner>().active = true;
        // Once a afterburns too, its ram lands, and both sides lose 10.
        Host.Contact(Play.Col(a), Play.Col(b));
        Assert.Equal((10f, 20f), (healthA.hp, healthB.hp));

        // With a killed first, its ram deals nothing on the next contact.
        healthA.TakeDamage(10, null);
        Host.Contact(Play.Col(a), Play.Col(b));
        Assert.Equal(20, healthB.hp);
    }
}
