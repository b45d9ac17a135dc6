/*
 * Tracks a ship's hit points and turns damage into visible wreckage. Start assigns the hull and
 * armor pieces to slots in a random order, stops each piece from colliding with the ship's other
 * colliders, splits part of the body's mass among the armor pieces and caches flame emission
 * rates. TakeDamage lowers hp, credits score, calls Die at zero or below, then releases pieces and
 * raises flames in proportion to the hp lost. Die handles scoring, sound, the controller's death,
 * respawn notice, explosion, slow motion, debris and camera shake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Health : MonoBehaviour {
    public float hp = 30;
    public float partForce = 30f;
    public GameObject[] parts;
    public GameObject[] armorParts;
    public GameObject explosionPrefab;
    public GameObject killPartPrefab;
    public Sprite[] killPartSprites;
    public bool debugDamageEnabled = true;
    public float armor = 1;
    public float hullMassRatio = 0.2f;
    public float deathTimeScale = 0.2f;
    public float deathTimeScaleDuration = 1f;
    public float deathCameraShakeAmount = 1f;
    public int killPartCount = 6;

    private float maxHp;

    [HideInInspector]
    public bool dead = false;

    private int previousPart = -1;
    private int previousArmorPart = -1;

    private Rigidbody2D[] partBodies;
    private Collider2D[] partColliders;

    private Rigidbody2D[] armorPartBodies;
    private Collider2D[] armorPartColliders;
    private Collider2D[] shipColliders;

    private PlayerController controller;

    private float defaultMass;
    private float armorMass;
    private Rigidbody2D body;

    public GameObject playerIndicator;
    public GameObject flame;
    ParticleSystem[] flameParticles;
    float[] flameParticlesRateOverTime;

    void Start() {
        body = GetComponent<Rigidbody2D>();
        controller = GetComponent<PlayerController>();
        
        var partIndexes = new List<int>();
        // One shuffled list serves both arrays, so its size is the larger of the two counts. Piece
        // i goes to slot partIndexes[i], and slots are released from 0 upward. For example, with
        // three hull pieces and a shuffle of [2,0,1], parts[1] is released first and parts[0]
        // last.
        for (int i = 0; i < Mathf.Max(parts.Length, armorParts.Length); i++) {
            partIndexes.Add(i);
        }
        // Random keys shuffle the order in which parts are released.
        partIndexes = partIndexes.OrderBy(i => Random.value).ToList();
        shipColliders = GetComponentsInChildren<Collider2D>();
        
        maxHp = hp;
        partBodies = new Rigidbody2D[parts.Length];
        partColliders = new Collider2D[parts.Length];

        armorPartBodies = new Rigidbody2D[armorParts.Length];
        armorPartColliders = new Collider2D[armorParts.Length];

        for (int i = 0; i < parts.Length; i++) {
            partBodies[partIndexes[i]] = parts[i].GetComponent<Rigidbody2D>();
            partColliders[partIndexes[i]] = parts[i].GetComponent<Collider2D>();
            
            for (int j = 0; j < shipColliders.Length; j++) {
                // shipColliders includes each piece's own collider, so a piece is not made to
                // ignore itself.
                if (partColliders[partIndexes[i]] == shipColliders[j]) continue;
                Physics2D.IgnoreCollision(partColliders[partIndexes[i]], shipColliders[j]);
            }
        }

        for (int i = 0; i < armorParts.Length; i++) {
            armorPartBodies[partIndexes[i]] = armorParts[i].GetComponent<Rigidbody2D>();
            armorPartColliders[partIndexes[i]] = armorParts[i].GetComponent<Collider2D>();
            
            for (int j = 0; j < shipColliders.Length; j++) {
                if (armorPartColliders[partIndexes[i]] == shipColliders[j]) continue;
                Physics2D.IgnoreCollision(armorPartColliders[partIndexes[i]], shipColliders[j]);
            }
        }

        defaultMass = body.mass;
        // For example, mass 10, hullMassRatio 0.2 and four armor pieces give 2 each. Once all four
        // are shed, the body keeps 2, the hull's share.
        armorMass = defaultMass * (1 - hullMassRatio) / armorParts.Length;

        if (flame != null) {
            flameParticles = flame.GetComponentsInChildren<ParticleSystem>();
            flameParticlesRateOverTime = new float[flameParticles.Length];
            for (int i = 0; i < flameParticles.Length; i++) {
                // The starting rates are the values reached at zero hp. UpdateFlames scales each
                // one down by the hp left.
                flameParticlesRateOverTime[i] = flameParticles[i].emission.rateOverTimeMultiplier;
            }
        }
        UpdateFlames();
    }

    void Update() {
        Input.GetButtonDown("Ability0");
    }

    public void TakeDamage(float amount, GameObject dealer) {
        if (dead) return;

        // Hits below 0.1 change nothing and score nothing.
        if (amount < 0.1f) return;

        hp -= amount;
        
        // Damage from the ship's own current player, or with no dealer, is not scored.
        if (dealer != controller.currentPlayer && dealer != null) {
            ScoreManager.instance.AddScore(dealer, amount);
        }
        
        if (hp <= 0) {
            Die(dealer);
        }

        // On a lethal hit Die has set hp to 0, so these calls release every remaining piece and
        // run the flames at full rate.
        UpdateParts(amount);
        UpdateFlames();
    }

    void Die(GameObject dealer) {
        if (playerIndicator != null) {
            playerIndicator.SetActive(false);
        }

        if (dealer != controller.currentPlayer && dealer != null) {
            ScoreManager.instance.AddDeath(controller.currentPlayer);
            ScoreManager.instance.AddKill(dealer);
        }

        AudioManager.instance.PlayKillEventSound();
        
        bool resetting = false;
        if (ScoreManager.instance.gameRunning) {
            resetting = true;
        }
        controller.Die(resetting);
        
        Destroy(gameObject, 5f);
        hp = 0;

        // Respawn is told the player index taken from the current player's Player component.
        Respawn.instance.PlayerDead(controller.currentPlayer.GetComponent<Player>().playerIndex);
        Destroy(controller.gun.GetComponent<Joint2D>());
        dead = true;
        if (explosionPrefab != null) Instantiate(explosionPrefab, transform.position, transform.rotation);
        if (TimeScaleController.instance != null) TimeScaleController.instance.SetTimeScale(deathTimeScale, deathTimeScaleDuration);
        
        // spawn death particles
        if (killPartSprites.Length > 0) {
            for (int i = 0; i < killPartCount; i++) {
                var part = Instantiate(killPartPrefab, transform.position, transform.rotation);
                var partBody = part.GetComponent<Rigidbody2D>();
                var partRenderer = part.GetComponent<SpriteRenderer>();
                var collider = part.GetComponent<Collider2D>();
                
                partRenderer.sprite = killPartSprites[UnityEngine.Random.Range(0, killPartSprites.Length)];
                // Each debris piece gets a force of size partForce in a random direction around
                // the z axis.
                var force = (Vector2)(Quaternion.Euler(0f, 0f, Random.value * 360f) * Vector2.right * partForce);
                StartIgnoringOwner(collider);
                partBody.AddForce(force);
            }
        }
        CameraShake.instance.Shake(deathCameraShakeAmount);
    }

    void UpdateFlames() {
        if (flame != null) {
            if (!flame.activeInHierarchy)
                flame.SetActive(true);
            // Emission follows the hp lost. For example, 15 of 30 hp gives half the cached rate,
            // and full hp gives none.
            float amount = hp / maxHp;
            for (int i = 0; i < flameParticles.Length; i++) {
                var em = flameParticles[i].emission;
                em.rateOverTimeMultiplier = (1 - amount) * flameParticlesRateOverTime[i];
            }
        }
    }

    void UpdateParts(float damageAmount) {
        // hull damage
        if (partBodies.Length > 0) {
            // For example, with four pieces and maxHp 30, a first hit down to 29.9 gives
            // (1-0.997)*4 → 0, and the loop still frees slot 0 because previousPart starts at -1.
            // At hp 20, (1-0.667)*4 → 1 frees slot 1. At hp 0 the value is 4, which the bounds
            // check below skips.
            int currentDamagablePart = (int)((1 - (hp / maxHp)) * partBodies.Length);
            
            for (int i = previousPart + 1; i <= currentDamagablePart; i++) {
                if (i < partBodies.Length) {
                    partBodies[i].simulated = true;
                    partColliders[i].enabled = true;
                    var force = (Vector2)(Quaternion.Euler(0f, 0f, Random.value * 360f) * Vector2.right * (partForce * damageAmount));
                    // Hull pieces get an impulse that scales with the damage of this hit. Armor
                    // pieces below use the default force mode instead.
                    partBodies[i].AddForce(force, ForceMode2D.Impulse);
                }
            }
            previousPart = currentDamagablePart;
        }

        // armor damage
        if (armorPartBodies.Length > 0) {
            int currentDamagablePart = (int)((1 - (hp / maxHp)) * armorPartBodies.Length);
            
            for (int i = previousArmorPart + 1; i <= currentDamagablePart; i++) {
                if (i < armorPartBodies.Length) {
                    armorPartBodies[i].simulated = true;
                    armorPartColliders[i].enabled = true;
                    var force = (Vector2)(Quaternion.Euler(0f, 0f, Random.value * 360f) * Vector2.right * (partForce * damageAmount));
                    armorPartBodies[i].AddForce(force);
                    // Each freed armor piece takes armorMass with it, and the ship's body loses
                    // that same amount.
                    armorPartBodies[i].mass = armorMass;
                    body.mass -= armorMass;
                }
            }
            previousArmorPart = currentDamagablePart;
        }


    }

    int RandomSort(int x, int y) {
        if (UnityEngine.Random.value < 0.5f) return -1;
        else return 1;
    }

    /// <summary>
    /// Used for the debris spawned in Die, so that debris does not strike the ship's colliders. The
    /// null checks cover colliders that have already been destroyed.
    /// </summary>
    void StartIgnoringOwner(Collider2D c) {
        foreach (var collider in shipColliders) {
            if (c != null && collider != null)
                Physics2D.IgnoreCollision(c, collider, true);
        }
    }
}
