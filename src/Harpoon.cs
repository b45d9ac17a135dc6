/*
 * Builds and manages a rope fired from an owner, with two heads. The first Shoot parents the
 * harpoon to the owner and spawns two heads: head1 is fired, while head2 stays kinematic under the
 * owner. The chain list then starts as [owner, head1]. While createRope is set, Update grows the
 * rope one link per frame by inserting links just after the first entry, and it adds linkLength to
 * maxLength for each one. Growth stops when HarpoonHeadHit is called with index 0 before head2 is
 * shot, or on the second Shoot. In the second case head2 replaces the owner at the front of the
 * list. Either step then ties the front entry to its neighbour and to the last entry with
 * length-limited joints. When lifetime runs out, the joints, both heads and the harpoon are
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Harpoon : MonoBehaviour
{
    public bool createRope = true;
    public Collider2D ownerCollider2D;
    public GameObject harpoonHeadPrefab;
    public GameObject head1;
    public GameObject head2;
    
    public List<GameObject> links = new List<GameObject>();
    public Rope rope;
    public float maxLength;
    public float linkLength = 0.3f;
    public GameObject linkPrefab;
    public float lifetime = 5;

    private Collider2D[] parentColliders;
    HingeJoint2D myspawnedHingeJoint;
    DistanceJoint2D myspawnedDistanceJoint;
    DistanceJoint2D myspawnedDistanceJoint2;
    DistanceJoint2D myspawnedDistanceJoint3;
 
    void Update() {
        // The lifetime decreases every frame from the moment the component runs. Below zero,
        // teardown is requested every frame until the object is gone.
        lifetime -= Time.deltaTime;
        if (lifetime < 0) {
            // The third distance joint is not removed here. It lives on the last list entry,
            // head1, which is destroyed two lines below.
            if (myspawnedDistanceJoint != null) {
                Destroy(myspawnedDistanceJoint);
                Destroy(myspawnedDistanceJoint2);
            }
            if (myspawnedHingeJoint != null) Destroy(myspawnedHingeJoint);
            Destroy(head1);
            Destroy(head2);
            Destroy(gameObject.transform.gameObject);
        }
        
        if (createRope) {
            // Create a new chain. Position it in the middle of links 1 and 2
            if (Vector3.Distance(this.links[0].transform.position, this.links[1].transform.position) > this.linkLength) {
                // The new link sits halfway between the front entry and its neighbour. For
                // example, with the owner at (0,0), head1 at (0.8,0) and linkLength 0.3, a link
                // appears at (0.4,0). Next frame the gap from (0,0) to (0.4,0) is still above 0.3,
                // so another link goes to (0.2,0). The chain therefore fills in from the owner's
                // end, one link per frame at most.
                var pos = (this.links[0].transform.position + this.links[1].transform.position) / 2f;
                var newLink = Instantiate(
                    this.linkPrefab, pos, Quaternion.identity, this.transform
                );

                // Set its connected body to the link that came after link 1 in the list...
                newLink.GetComponent<HingeJoint2D>().connectedBody = this.links[1].GetComponent<Rigidbody2D>();
                // With maxDistanceOnly and a fixed distance, the joint behaves like a rope
                // segment: the link may come closer to its neighbour but never farther than
                // linkLength.
                newLink.GetComponent<DistanceJoint2D>().connectedBody = this.links[1].GetComponent<Rigidbody2D>();
                newLink.GetComponent<DistanceJoint2D>().maxDistanceOnly = true;
                newLink.GetComponent<DistanceJoint2D>().autoConfigureDistance = false;
                newLink.GetComponent<DistanceJoint2D>().distance = this.linkLength;
                
                // setup ignoring collision
                Physics2D.IgnoreCollision(ownerCollider2D, newLink.GetComponent<Collider2D>());
                // Each new link ignores both heads, the owner collider and every collider under
                // the owner, so the chain does not snag on the shooter.
                Physics2D.IgnoreCollision(newLink.GetComponent<Collider2D>(), head1.GetComponent<Collider2D>());
                Physics2D.IgnoreCollision(newLink.GetComponent<Collider2D>(), head2.GetComponent<Collider2D>());
                parentColliders = ownerCollider2D.GetComponentsInChildren<Collider2D>();
                foreach (var collider in parentColliders) {
                    Physics2D.IgnoreCollision(newLink.GetComponent<Collider2D>(), collider);
                }
                
                // maxLength gathers the slack of every link added, on top of its starting value.
                // It is read later to cap the distance between the two ends, so it must be raised
                // before growth stops.
                this.maxLength += this.linkLength;
                // ...  then insert it in the list directly following link 1
                this.links.Insert(1, newLink);
            }
        }
    }

    /// <summary>
    /// An index of 0 means the first shot and any other value means the second. The first call must
    /// come before any other call: it fills head1, head2, ownerCollider2D and the list, which the
    /// second call and Update rely on.
    /// </summary>
    public void Shoot(Vector2 force, Vector3 spawnPoint, int index, Collider2D ownerCollider2D) {
        if (index == 0) {
            transform.parent = ownerCollider2D.transform;
            this.ownerCollider2D = ownerCollider2D;
            createRope = true;
            head1 = Instantiate(harpoonHeadPrefab, this.transform.position, Quaternion.identity);
            head1.GetComponent<HarpoonHead>().SetParentCollider(ownerCollider2D);
            head1.GetComponent<HarpoonHead>().parentHarpoon = this;
            head1.GetComponent<HarpoonHead>().ownerCollider2D = ownerCollider2D;

            // head2 is parented to the owner and made kinematic, so it rides along with the
            // shooter until the second shot releases it.
            head2 = Instantiate(harpoonHeadPrefab, this.transform.position, Quaternion.identity, ownerCollider2D.transform);
            head2.GetComponent<HarpoonHead>().SetParentCollider(ownerCollider2D);
            head2.GetComponent<HarpoonHead>().parentHarpoon = this;
            head2.GetComponent<HarpoonHead>().ownerCollider2D = ownerCollider2D;
            head2.GetComponent<Rigidbody2D>().isKinematic = true;
            links.Add(ownerCollider2D.gameObject);
            links.Add((head1.gameObject));
            // HarpoonHead ignores collisions until shot is true.
            head1.GetComponent<HarpoonHead>().shot = true;
            head1.GetComponent<Rigidbody2D>().AddForce(force);
        }
        else {
            // Here head2 is detached from the owner and becomes dynamic, so the rope's near end is
            // launched too.
            head2.transform.parent = null;
            head2.GetComponent<Rigidbody2D>().isKinematic = false;
            head2.GetComponent<Rigidbody2D>().AddForce(force);
            head2.GetComponent<HarpoonHead>().shot = true;
            // If head1 has already hit, HarpoonHeadHit has put joints on the owner (the front
            // entry at that time). They are removed so the owner is let go, and new joints go onto
            // head2 below.
            if (head1.GetComponent<HarpoonHead>().hit) {
                Debug.Log("Destroying joints in player");
                Destroy(myspawnedHingeJoint);
                Destroy(myspawnedDistanceJoint);
                Destroy(myspawnedDistanceJoint2);
                Destroy(myspawnedDistanceJoint3);
            }
            
            // remove the owner object from the start of the list
            this.links.RemoveAt(0);

            // insert head2 at the beginning of the list
            this.links.Insert(0, head2);
            // Stopping growth here keeps the front entry head2 and the list fixed from now on.
            createRope = false;
            
            // apply joints to the first link
            myspawnedHingeJoint = links[0].AddComponent<HingeJoint2D>();
            links[0].GetComponent<HingeJoint2D>().connectedBody = links[1].GetComponent<Rigidbody2D>();

            // These joints hold head2 to the first link within linkLength and hold the whole rope
            // together.
            myspawnedDistanceJoint = links[0].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint.connectedBody = links[1].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint.autoConfigureDistance = false;
            myspawnedDistanceJoint.distance = this.linkLength;
            myspawnedDistanceJoint.maxDistanceOnly = true;

            myspawnedDistanceJoint2 = links[0].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint2.connectedBody = links[links.Count - 1].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint2.autoConfigureDistance = false;
            // The two ends are capped at the summed link length minus 0.1. For example, a starting
            // maxLength of 0 with ten 0.3 links gives 3.0, so the cap is 2.9. This keeps the span
            // just short of the rope's full length.
            myspawnedDistanceJoint2.distance = maxLength - 0.1f;
            myspawnedDistanceJoint2.maxDistanceOnly = true;

            // The same cap is also set from the far end, on head1, pointing back at the front
            // entry.
            myspawnedDistanceJoint3 = links[links.Count - 1].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint3.connectedBody = links[0].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint3.autoConfigureDistance = false;
            myspawnedDistanceJoint3.distance = maxLength - 0.1f;
            myspawnedDistanceJoint3.maxDistanceOnly = true;
        }
    }

    /// <summary>
    /// Acts only for index 0 while head2 has not been shot. It freezes the rope's length and ties
    /// the current front entry, which is still the owner, to the chain. These joint references are
    /// kept so the second Shoot or lifetime expiry can destroy them.
    /// </summary>
    public void HarpoonHeadHit(int index) {
        if (index == 0 && !head2.GetComponent<HarpoonHead>().shot) {
            createRope = false;
            
            myspawnedHingeJoint = links[0].AddComponent<HingeJoint2D>();
            links[0].GetComponent<HingeJoint2D>().connectedBody = links[1].GetComponent<Rigidbody2D>();

            myspawnedDistanceJoint = links[0].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint.connectedBody = links[1].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint.autoConfigureDistance = false;
            myspawnedDistanceJoint.distance = this.linkLength;
            myspawnedDistanceJoint.maxDistanceOnly = true;

            myspawnedDistanceJoint2 = links[0].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint2.connectedBody = links[links.Count - 1].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint2.autoConfigureDistance = false;
            // As in Shoot, the far end is capped at maxLength minus 0.1, using the slack gathered
            // so far.
            myspawnedDistanceJoint2.distance = maxLength - 0.1f;
            myspawnedDistanceJoint2.maxDistanceOnly = true;

            myspawnedDistanceJoint3 = links[links.Count - 1].AddComponent<DistanceJoint2D>();
            myspawnedDistanceJoint3.connectedBody = links[0].GetComponent<Rigidbody2D>();
            myspawnedDistanceJoint3.autoConfigureDistance = false;
            myspawnedDistanceJoint3.distance = maxLength - 0.1f;
            myspawnedDistanceJoint3.maxDistanceOnly = true;
        }
    }
}
