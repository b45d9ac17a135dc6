/*
 * Drives one head of the rope. SetParentCollider makes the head ignore every collider under its
 * owner. After shot is set, the first collision that counts reports to the parent Harpoon with the
 * head's index and records what was struck. The head then either sticks in place or hinges onto
 * the struck body. The hit flag keeps this to a single time.
 */
using UnityEngine;

public class HarpoonHead : MonoBehaviour
{
    public bool hit = false;
    public Collider2D ownerCollider2D;
    public int index;
    public Harpoon parentHarpoon;
    public bool shot = false;
    public GameObject hitObject;
    private bool ownerCollisionIgnored = true;

    public void SetParentCollider(Collider2D parent) {
        ownerCollider2D = parent;
        var parentColliders = ownerCollider2D.GetComponentsInChildren<Collider2D>();
        foreach (var collider in parentColliders) {
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), collider);
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (!shot) return;
        // The owner's main collider is skipped only until the first collision exit after the shot,
        // which clears ownerCollisionIgnored.
        if (collision.collider == ownerCollider2D && ownerCollisionIgnored) return;
        if (!hit) {
            parentHarpoon.HarpoonHeadHit(index);
            hit = true;
            hitObject = collision.transform.gameObject;
            // A struck object without a Rigidbody2D cannot take a joint. Instead the head is
            // parented to that object's parent, made kinematic and stopped dead.
            if (collision.transform.GetComponent<Rigidbody2D>() == null) {
                transform.parent = collision.transform.parent;
                GetComponent<Rigidbody2D>().isKinematic = true;
                GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                GetComponent<Rigidbody2D>().angularVelocity = 0;
                return;
            }
            gameObject.AddComponent<HingeJoint2D>().connectedBody = collision.transform.GetComponent<Rigidbody2D>();
        }
    }

    void OnCollisionExit2D(Collision2D other) {
        if (!shot) return;
        // Any exit after the shot clears the flag, not only an exit from the owner.
        if (ownerCollisionIgnored) {
            ownerCollisionIgnored = false;
        }
    }
}
