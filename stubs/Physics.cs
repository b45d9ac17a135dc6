// Stand-in for the engine's 2D physics (UnityEngine): bodies that forces, impulses and gravity
// move each fixed step, colliders, contacts and joints kept as plain settings. It detects no
// collisions: the host reports them through Host.Contact.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        /// <summary>
        /// Inertia stays at this set value, whereas Unity by default computes a body's inertia from
        /// its mass and attached colliders.
        /// </summary>
        public float inertia = 1f;
        public float gravityScale = 1f;
        public float angularDrag = 0.05f;
        public Vector2 velocity;
        public float angularVelocity;
        public bool simulated = true;
        public bool isKinematic;
        Vector2 force;
        float torque;

        bool moves => simulated && !isKinematic;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!moves) return;
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else this.force += force;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - (Vector2)transform.position;
            float turn = r.x * force.y - r.y * force.x;
            if (mode == ForceMode2D.Impulse) angularVelocity += moves ? turn / inertia * Mathf.Rad2Deg : 0;
            else AddTorque(turn);
        }

        public void AddTorque(float torque)
        {
            if (moves) this.torque += torque;
        }

        internal void Integrate(float dt, Vector3 position, float angle)
        {
            if (moves)
            {
                velocity += (force / mass + Physics2D.gravity * gravityScale) * dt;
                angularVelocity = (angularVelocity + torque / inertia * Mathf.Rad2Deg * dt) / (1 + dt * angularDrag);
                transform.position = position + (Vector3)(velocity * dt);
                transform.rotation = Quaternion.Euler(0, 0, angle + angularVelocity * dt);
            }
            force = Vector2.zero;
            torque = 0;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D { }

    public class CircleCollider2D : Collider2D { }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    /// <summary>What one side of a contact is told: collider is the other side.</summary>
    public class Collision2D
    {
        public Collider2D collider { get; }
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
        public Vector2 relativeVelocity { get; }
        readonly ContactPoint2D contact;

        internal Collision2D(Collider2D self, Collider2D other, Vector2 point)
        {
            collider = other;
            relativeVelocity = Velocity(other) - Velocity(self);
            contact = new ContactPoint2D { point = point };
        }

        static Vector2 Velocity(Collider2D c) => c.attachedRigidbody != null ? c.attachedRigidbody.velocity : Vector2.zero;

        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Any index returns the one stored contact, whereas Unity returns the contact at that
        /// index, and a real collision may report several.
        /// </summary>
        public ContactPoint2D GetContact(int index) => contact;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor;
        public bool useMotor;

        // The turn of this body against the connected one (or the world), in degrees.
        public float jointAngle
        {
            get
            {
                float other = connectedBody != null ? connectedBody.transform.rotation.eulerAngles.z : 0;
                return Mathf.Repeat(transform.rotation.eulerAngles.z - other + 180, 360) - 180;
            }
        }
    }

    public class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance = 1f;
        public bool autoConfigureDistance = true;
        public bool maxDistanceOnly;
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
        public float frequency;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        internal static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        static (int, int) Pair(Collider2D a, Collider2D b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignoredPairs.Add(Pair(collider1, collider2));
            else ignoredPairs.Remove(Pair(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignoredPairs.Contains(Pair(collider1, collider2));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            // A collider counts when its transform position lies within the radius, whatever its
            // shape or size, whereas Unity tests the collider's own area against the circle.
            return Host.Active<Collider2D>().Where(c => c.enabled && ((Vector2)c.transform.position - point).magnitude <= radius).ToArray();
        }

        // Bodies move in world space, each from where it stood at the start of the step, so a
        // body under another body is not dragged along by it.
        internal static void Step(float dt)
        {
            var bodies = Host.Active<Rigidbody2D>();
            var poses = bodies.Select(b => (b.transform.position, b.transform.rotation.eulerAngles.z)).ToList();
            for (int i = 0; i < bodies.Count; i++) bodies[i].Integrate(dt, poses[i].position, poses[i].z);
        }
    }
}
