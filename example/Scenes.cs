// The engine's part: the scenes and prefabs that the game's assets would hold, built in code from
// the src/ components. Art is a blank placeholder. Tests build the same scenes through here.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Static holder for the prefab templates and the scene builders. BuildPrefabs fills the prefab
/// fields inside Start, and SetUpPlayerManager, Ship and BuildArena read them, so Start must run
/// before any scene is built.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These build indices are matched against scene.buildIndex in the sceneLoaded handler; any
    /// index other than Arena builds the lobby.
    /// </summary>
    public const int Lobby = 0;
    public const int Arena = 1;

    /// <summary>
    /// Each call to Start overwrites these with newly built prefab objects.
    /// </summary>
    public static GameObject playerPrefab, bulletPrefab, shellPrefab, explosionPrefab, killPartPrefab;
    public static GameObject harpoonPrefab, harpoonHeadPrefab, linkPrefab, sparksPrefab, effectPrefab;
    /// <summary>
    /// Four ship prefabs, one per player slot. Even slots get gun ships and odd slots get
    /// harpoon-and-spike ships.
    /// </summary>
    public static GameObject[] shipPrefabs;
    public static PlayerManager playerManagerPrefab;

    /// <summary>
    /// A fresh engine: builds the prefabs and the first scene (the lobby, unless told otherwise),
    /// and then each scene that the game loads.
    /// </summary>
    public static void Start(int firstScene = Lobby, int seed = 1)
    {
        // Reset runs before anything is built, so the objects, devices and scene state from an
        // earlier Start are cleared first.
        Host.Reset();
        // A fixed seed makes every Random-driven choice repeat from run to run; the default seed
        // is 1.
        Random.InitState(seed);
        // Prefabs must exist before any scene, because BuildArena gives playerManagerPrefab to
        // Respawn and each ship refers to the bullet, shell, explosion and harpoon prefabs.
        BuildPrefabs();
        // Every later scene load builds its contents from code: index Arena gives the arena and
        // any other index gives the lobby.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.buildIndex == Arena) BuildArena();
            else BuildLobby();
        };
        // The first scene is built directly, without a load, so the handler above does not build
        // it a second time.
        if (firstScene == Arena) BuildArena();
        else BuildLobby();
    }

    /// <summary>
    /// Creates a named, tagged object. When a parent is given, x and y are offsets from that
    /// parent; otherwise they are world coordinates.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged", float x = 0, float y = 0)
    {
        var go = new GameObject(name) { tag = tag };
        // The parent is set before localPosition, so the position that follows is measured from
        // the parent.
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Templates come from GameObject.CreatePrefab. Unlike Make, this takes no parent or position.
    /// </summary>
    static GameObject Prefab(string name, string tag = "Untagged")
    {
        var go = GameObject.CreatePrefab(name);
        go.tag = tag;
        return go;
    }

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    /// <summary>
    /// Adds a Rigidbody2D with the given mass and gravity scale. With simulated false, the body
    /// stays out of the physics step, as the ship and spectator parts do.
    /// </summary>
    static Rigidbody2D Body(GameObject go, float mass, float gravityScale = 1, bool simulated = true)
    {
        var body = go.AddComponent<Rigidbody2D>();
        body.mass = mass;
        body.gravityScale = gravityScale;
        body.simulated = simulated;
        return body;
    }

    /// <summary>
    /// Returns count placeholder sprites, all named "blank", for lists that only need the right
    /// length.
    /// </summary>
    static Sprite[] Sprites(int count)
    {
        var sprites = new Sprite[count];
        for (int i = 0; i < count; i++) sprites[i] = new Sprite { name = "blank" };
        return sprites;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static void BuildPrefabs()
    {
        // Player and PlayerInput share one object; PlayerController.Init later reads PlayerInput
        // from this player object.
        playerPrefab = Prefab("Player");
        Add<Player>(playerPrefab);
        Add<PlayerInput>(playerPrefab);

        // One Effect prefab serves as all three particle effects of the explosion below.
        effectPrefab = Prefab("Effect");
        Add<ParticleSystem>(effectPrefab);
        sparksPrefab = Prefab("Sparks");
        Add<ParticleSystem>(sparksPrefab);
        Add<AudioSource>(sparksPrefab);

        // Program.Hits looks explosions up by the "explosion" tag. The trigger collider makes
        // Host.Contact send OnTrigger messages instead of collisions.
        explosionPrefab = Prefab("Explosion", "explosion");
        Add<CircleCollider2D>(explosionPrefab).isTrigger = true;
        var explosion = Add<ExplosionController>(explosionPrefab);
        explosion.force = 10;
        explosion.destroyTime = 0.5f;
        explosion.explosionPS = explosion.smokePS = explosion.sparksPS = effectPrefab;

        // Program.Hits finds bullets by the "Bullet" tag. Gravity scale 0 keeps the bullet out of
        // gravity, and its collider is not a trigger, so hits on ships arrive as OnCollision
        // messages.
        bulletPrefab = Prefab("Bullet", "Bullet");
        Body(bulletPrefab, 0.1f, 0);
        Add<CircleCollider2D>(bulletPrefab);
        var bullet = Add<BulletController>(bulletPrefab);
        bullet.sprite = Make("Sprite", bulletPrefab).transform;
        Add<SpriteRenderer>(bullet.sprite.gameObject);
        bullet.explosion = explosionPrefab;
        bullet.hasLifeTime = true;
        bullet.lifeTime = 3;
        Add<ParticleSystem>(Make("Trail", bulletPrefab));

        // A shell keeps the default gravity scale of 1, so it falls while its Fade runs at speed
        // 0.5.
        shellPrefab = Prefab("Shell");
        Body(shellPrefab, 0.05f);
        Add<BoxCollider2D>(shellPrefab);
        Add<SpriteRenderer>(shellPrefab);
        Add<Fade>(shellPrefab).speed = 0.5f;

        // A falling part that DestroyAfterLifetime removes after a lifetime of 3.
        killPartPrefab = Prefab("KillPart");
        Body(killPartPrefab, 0.2f);
        Add<BoxCollider2D>(killPartPrefab);
        Add<SpriteRenderer>(killPartPrefab);
        Add<DestroyAfterLifetime>(killPartPrefab).lifetime = 3;

        // The harpoon head is also tagged "Bullet", so Program.Hits tests it against nearby ships
        // as it does bullets.
        harpoonHeadPrefab = Prefab("HarpoonHead", "Bullet");
        Body(harpoonHeadPrefab, 0.1f, 0);
        Add<CircleCollider2D>(harpoonHeadPrefab);
        Add<HarpoonHead>(harpoonHeadPrefab);

        // Each link carries both a hinge joint and a distance joint; Harpoon receives this prefab
        // as linkPrefab.
        linkPrefab = Prefab("Link");
        Body(linkPrefab, 0.05f, 0);
        Add<CircleCollider2D>(linkPrefab);
        Add<HingeJoint2D>(linkPrefab);
        Add<DistanceJoint2D>(linkPrefab);
        Add<SpriteRenderer>(linkPrefab);

        // On odd slots this prefab becomes the weapon's bullet, so each shot spawns a whole
        // Harpoon, whose Rope is on the same object.
        harpoonPrefab = Prefab("Harpoon");
        var harpoon = Add<Harpoon>(harpoonPrefab);
        harpoon.rope = Add<Rope>(harpoonPrefab);
        harpoon.harpoonHeadPrefab = harpoonHeadPrefab;
        harpoon.linkPrefab = linkPrefab;

        // slot % 2 == 0 makes slots 0 and 2 gun ships and slots 1 and 3 harpoon ships.
        shipPrefabs = new GameObject[4];
        for (int slot = 0; slot < 4; slot++) shipPrefabs[slot] = Ship(slot, slot % 2 == 0);

        // The template keeps the same colours, logos and clans as the lobby's instance; BuildArena
        // hands this template, not the lobby's object, to Respawn.
        playerManagerPrefab = Add<PlayerManager>(Prefab("PlayerManager"));
        SetUpPlayerManager(playerManagerPrefab);
    }

    /// <summary>
    /// A ship: gun ships (even slots) fire exploding bullets and have an afterburner; the others
    /// fire a harpoon and have spikes.
    /// </summary>
    static GameObject Ship(int slot, bool gunShip)
    {
        // Ships are tagged "Player". Gravity scale 0.3 makes them sink slowly, and angular drag 8
        // damps their spin.
        var ship = Prefab("Ship" + slot, "Player");
        var body = Body(ship, 1, 0.3f);
        body.angularDrag = 8;
        Add<BoxCollider2D>(ship);
        Add<SpriteRenderer>(ship);
        Add<ColorOverlayController>(ship);
        var movement = Add<ShipMovement>(ship);
        movement.ship = ship.transform;
        // Two thrusters sit half a unit to either side of the ship's centre.
        movement.thrusterLocations = new[] { Make("ThrusterL", ship, x: -0.5f).transform, Make("ThrusterR", ship, x: 0.5f).transform };
        var controller = Add<PlayerController>(ship);

        // The gun faces backwards, since Weapon fires along its -right; the stand-in's joints hold
        // nothing, so its body is kinematic to stay with the ship.
        var gun = Make("Gun", ship, "Weapon", 0.6f);
        // A 180° turn about z flips the gun's local x axis to point against the ship's.
        gun.transform.localRotation = Quaternion.Euler(0, 0, 180);
        Body(gun, 0.2f).isKinematic = true;
        Add<BoxCollider2D>(gun);
        Add<HingeJoint2D>(gun).connectedBody = body;
        Add<AudioSource>(gun);
        Add<ParticleSystem>(Make("Muzzle", gun));
        var weapon = Add<Weapon>(gun);
        weapon.animator = Add<Animator>(gun);
        // Because of the 180° turn, gun-local x -1 lands at ship-local x 0.6 + 1 = 1.6, ahead of
        // the gun. The shell spawn, at gun-local 0.2, lands at ship-local 0.4.
        weapon.bulletSpawnPoint = Make("BulletSpawn", gun, x: -1).transform;
        weapon.shellSpawn = Make("ShellSpawn", gun, x: 0.2f);
        weapon.relativeKnockback = 0;
        weapon.knockback = 0.5f;
        weapon.shootSfx = Clip("shoot");
        if (gunShip)
        {
            weapon.bullet = bulletPrefab;
            weapon.shell = shellPrefab;
            weapon.clipSize = 3;
            weapon.clipReload = 1;
            weapon.reloadTime = 0.25f;
            weapon.bulletForce = 2;
        }
        else
        {
            // No shell is set on this branch, so harpoon ships eject nothing when they fire.
            weapon.bullet = harpoonPrefab;
            weapon.clipSize = 2;
            weapon.reloadTime = 0.5f;
            weapon.bulletForce = 60;
            weapon.loopingShoot = true;
        }
        // There is one ammo icon per clip round: 3 on gun ships and 2 on harpoon ships. Program
        // reports ammo by counting the enabled renderers named "AmmoIcon".
        weapon.bulletSprites = new SpriteRenderer[weapon.clipSize];
        for (int i = 0; i < weapon.clipSize; i++) weapon.bulletSprites[i] = Add<SpriteRenderer>(Make("AmmoIcon" + i, gun));
        controller.gun = gun;

        var health = Add<Health>(ship);
        // Health shuffles both part lists in one order, so they hold as many parts each.
        health.parts = new[] { Part(ship, "Hull0"), Part(ship, "Hull1"), Part(ship, "Hull2") };
        health.armorParts = new[] { Part(ship, "Armor0"), Part(ship, "Armor1"), Part(ship, "Armor2") };
        health.explosionPrefab = explosionPrefab;
        health.killPartPrefab = killPartPrefab;
        // Two blank sprites for the kill parts.
        health.killPartSprites = Sprites(2);
        health.flame = Make("Flame", ship);
        Add<ParticleSystem>(health.flame);
        health.playerIndicator = Make("Indicator", ship);
        Add<SpriteRenderer>(health.playerIndicator);

        Add<Ram>(ship).noSoundCollisionTags = new[] { "Bullet" };
        Add<Sparks>(ship).sparksPSObj = sparksPrefab;
        // A separate child with its own collider and audio source carries CollisionSoundToggle,
        // with a cutoff delay of 0.5.
        var hullSound = Make("HullSound", ship);
        Add<BoxCollider2D>(hullSound);
        Add<AudioSource>(hullSound);
        Add<CollisionSoundToggle>(hullSound).audioCutoffDelay = 0.5f;

        // Ram reads both ships' Afterburner, so every ship has one; on spike ships the Spikes come
        // first and are the special that PlayerController finds.
        if (!gunShip)
        {
            // The spike child sits 0.8 units along the ship's x axis and is tagged "Melee".
            var spikes = Add<Spikes>(ship);
            var spike = Make("Spike", ship, "Melee", 0.8f);
            spikes.colliders = new Collider2D[] { Add<BoxCollider2D>(spike) };
            spikes.spikeSprites = new[] { Add<SpriteRenderer>(spike) };
        }
        var burner = Add<Afterburner>(ship);
        burner.forceMultiplier = 20;
        burner.particleEffectObjs = new[] { Make("Burner", ship, x: -0.7f) };
        Add<ParticleSystem>(burner.particleEffectObjs[0]);
        return ship;
    }

    // A hull or armour part, held unsimulated and without collisions until Health releases it.
    static GameObject Part(GameObject ship, string name)
    {
        var part = Make(name, ship);
        // Gravity scale 1 means the part falls once it is released and simulated.
        Body(part, 0.1f, 1, false);
        Add<BoxCollider2D>(part).enabled = false;
        Add<SpriteRenderer>(part);
        return part;
    }

    /// <summary>
    /// Each list holds four entries, matching the four ship prefabs. This runs for both the
    /// template and the lobby's instance.
    /// </summary>
    static void SetUpPlayerManager(PlayerManager manager)
    {
        manager.playerPrefab = playerPrefab;
        manager.availableShipPrefabs = shipPrefabs;
        manager.playerColors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
        manager.playerLogos = Sprites(4);
        manager.playerClans = new[] { "Rust", "Bolts", "Scrap", "Chrome" };
    }

    /// <summary>Build index 0: the menu's font settings, the PlayerManager and a UI text.</summary>
    public static void BuildLobby()
    {
        var menu = Add<MenuManager>(Make("MenuManager"));
        menu.globalUIFont = new TMP_FontAsset { name = "Menu font" };
        menu.globalUIFontColor = new Color(1, 0.5f, 0);
        // The lobby gets its own PlayerManager object, separate from playerManagerPrefab, but set
        // up the same way.
        SetUpPlayerManager(Add<PlayerManager>(Make("PlayerManager")));
        var title = Make("Title");
        // UIText sits beside the TextMeshProUGUI; MenuManager holds the font and colour it takes.
        Add<TextMeshProUGUI>(title).text = "Join in";
        Add<UIText>(title);
    }

    /// <summary>
    /// Build index 1: spawn points, camera rig, background, sound, scores, time, a spike, a hatch
    /// and spectators. The ships come from Respawn.
    /// </summary>
    public static void BuildArena()
    {
        Add<ScoreManager>(Make("ScoreManager"));
        Add<TimeScaleController>(Make("TimeScaleController"));

        var audio = Make("AudioManager");
        // The audio manager object carries five audio sources.
        for (int i = 0; i < 5; i++) Add<AudioSource>(audio);
        var sound = Add<AudioManager>(audio);
        sound.masterMixer = new AudioMixer { name = "Master" };
        sound.killEvent = Clip("kill");
        sound.afterburner = Clip("afterburner");
        sound.splat = Clip("splat");
        sound.hook = Clip("hook");
        sound.chain = Clip("chain");
        sound.spikes = Clip("spikes");
        sound.explosion = Clip("explosion");
        sound.taunt = Clip("taunt");
        sound.impactSounds = new[] { Clip("impact0"), Clip("impact1") };
        sound.spectatorSounds = new[] { Clip("cheer0"), Clip("cheer1") };
        sound.spectatorSoundsDownRange = new[] { 2f, 5f };

        var rig = Make("CameraRig");
        var zoom = Add<CameraControlAutoZoom>(rig);
        // There are four camera target slots, one per player. The bounds span x from -30 to 30 and
        // y from -20 to 20.
        zoom.m_Targets = new Transform[4];
        zoom.bounds = new Rect(-30, -20, 60, 40);
        var mainCamera = Make("MainCamera", rig);
        zoom.m_Camera = Add<Camera>(mainCamera);
        // CameraShake is given the same main camera that the zoom drives.
        Add<CameraShake>(mainCamera).camera = zoom.m_Camera;
        zoom.cameraPP = Add<Camera>(Make("PostCamera", rig));

        // The background follows the camera rig's transform, with two layers and a tile width of
        // 20.
        var background = Add<BackgroundController>(Make("Background"));
        background.cam = rig.transform;
        background.tileWidth = 20;
        background.layers = new[] { Make("Far", background.gameObject).transform, Make("Near", background.gameObject).transform };

        var follow = Add<cameraFollow>(Make("FollowCamera"));
        Add<Camera>(follow.gameObject);
        follow.objectToFollow = rig;

        // Respawn waits a respawn time of 2 and takes its players from playerManagerPrefab, which
        // BuildPrefabs set up.
        var respawn = Add<Respawn>(Make("Respawn"));
        respawn.respawnTime = 2;
        respawn.cameraControlAutoZoom = zoom;
        respawn.playerManager = playerManagerPrefab;
        // Four "Respawn"-tagged points: two at x = ±10 on y 0 and two at x = ±10 on y 8.
        Make("Spawn0", tag: "Respawn", x: -10);
        Make("Spawn1", tag: "Respawn", x: 10);
        Make("Spawn2", tag: "Respawn", x: -10, y: 8);
        Make("Spawn3", tag: "Respawn", x: 10, y: 8);

        // The spike sits at (0, -15), below every spawn point, with a solid, non-trigger collider.
        var spike = Make("EnvironmentSpike", x: 0, y: -15);
        Add<BoxCollider2D>(spike);
        Add<EnvironmentSpike>(spike);

        // The hatch sits at (20, -15) with a trigger collider.
        var hatch = Make("Hatch", x: 20, y: -15);
        Add<BoxCollider2D>(hatch).isTrigger = true;
        var hatchController = Add<HatchController>(hatch);
        Add<Animator>(hatch);
        hatchController.pusherAnimator = Add<Animator>(Make("Pusher", hatch));
        for (int i = 0; i < 2; i++)
        {
            // i * 2 - 1 gives -1 for i = 0 and +1 for i = 1. The flaps therefore sit at x -1 and
            // +1, and their motor speeds have opposite signs.
            var flap = Make("Flap" + i, hatch, x: i * 2 - 1);
            Body(flap, 1, 0).isKinematic = true;
            Add<HingeJoint2D>(flap).motor = new JointMotor2D { motorSpeed = i * 2 - 1 };
        }

        // -20 + i * 40 places the two spectators at x -20 and +20.
        for (int i = 0; i < 2; i++) Spectator("Spectator" + i, -20 + i * 40);
    }

    static void Spectator(string name, float x)
    {
        // Spectators sit at y -18 with trigger colliders, tagged "Spectator".
        var spectator = Make(name, tag: "Spectator", x: x, y: -18);
        Add<BoxCollider2D>(spectator).isTrigger = true;
        Add<AudioSource>(spectator);
        var s = Add<Spectator>(spectator);
        s.pissPS = Make("Piss", spectator);
        Add<ParticleSystem>(s.pissPS);
        s.splatter = Make("Splatter", spectator, "Splatter");
        Add<Animator>(s.splatter);
        // The splatter starts inactive.
        s.splatter.SetActive(false);
        // Head and Body are built like the ship parts: unsimulated bodies with their colliders
        // off.
        foreach (var limb in new[] { "Head", "Body" })
        {
            var part = Make(limb, spectator);
            Body(part, 0.5f, 1, false);
            Add<BoxCollider2D>(part).enabled = false;
            Add<Animator>(part);
        }
        Add<ParticleSystem>(Make("Blood", spectator));
    }
}
