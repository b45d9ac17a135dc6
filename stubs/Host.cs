// Stand-in for the engine's player loop (no counterpart in UnityEngine's API): the host calls
// Frame to run one frame and Contact to report a touch between two colliders, since the stand-in
// detects no collisions. It sends the engine's messages (Awake, Start, FixedUpdate, Update,
// OnCollision*2D, OnTrigger*2D) by name, runs coroutines, timed destroys and scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Experimental.Input;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum ContactPhase { Enter, Stay, Exit }

    public static class Host
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedTimeLeft;
        public static int frameCount { get; private set; }

        /// <summary>Clears every object, device, setting and timer, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray()) DestroyNow(root);
            roots.Clear();
            pendingDestroys.Clear();
            Physics2D.ignoredPairs.Clear();
            InputDevice.devices.Clear();
            Gamepad.all.Clear();
            Keyboard.current = null;
            Mouse.current = null;
            SceneManager.Reset();
            Time.Reset();
            Application.hasQuit = false;
            fixedTimeLeft = 0;
            frameCount = 0;
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            foreach (var c in Live().Where(c => !c.started)) Call(c, "Start", started: true);
            fixedTimeLeft += frameDelta;
            // Unlike Unity, nothing caps the number of fixed steps in one frame, and Time.time
            // keeps the frame's time during FixedUpdate instead of giving the fixed-step time.
            while (Time.fixedDeltaTime > 0 && fixedTimeLeft >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var c in Live().Where(c => c.started)) Call(c, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            foreach (var c in Live().Where(c => c.started)) Call(c, "Update");
            foreach (var c in Live())
            {
                foreach (var routine in c.coroutines.ToArray())
                {
                    if (routine.done || !c.coroutines.Contains(routine) || frameCount < routine.resumeFrame || Time.time < routine.resumeAt) continue;
                    routine.Step();
                }
                c.coroutines.RemoveAll(r => r.done);
            }
            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.time > Time.time) continue;
                pendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
            SceneManager.FinishLoad();
            foreach (var device in InputDevice.devices) device.EndFrame();
        }

        /// <summary>
        /// Reports a touch between two colliders: OnTrigger*2D when either is a trigger, else
        /// OnCollision*2D, to both sides. Nothing is sent when a collider is off or the pair is
        /// ignored. Returns whether the messages went out.
        /// </summary>
        public static bool Contact(Collider2D a, Collider2D b, ContactPhase phase = ContactPhase.Enter, Vector2? point = null)
        {
            if (!Touchable(a) || !Touchable(b) || Physics2D.GetIgnoreCollision(a, b)) return false;
            Vector2 at = point ?? (Vector2)((a.transform.position + b.transform.position) / 2f);
            if (a.isTrigger || b.isTrigger)
            {
                SendContact(a, "OnTrigger" + phase + "2D", b);
                SendContact(b, "OnTrigger" + phase + "2D", a);
            }
            else
            {
                // Both sides are worked out before either is told.
                var toA = new Collision2D(a, b, at);
                var toB = new Collision2D(b, a, at);
                SendContact(a, "OnCollision" + phase + "2D", toA);
                SendContact(b, "OnCollision" + phase + "2D", toB);
            }
            return true;
        }

        static bool Touchable(Collider2D c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // The engine tells both the collider's object and the object of the body it belongs to.
        static void SendContact(Collider2D self, string message, object arg)
        {
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var c in targets.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray()) Call(c, message, arg: arg);
        }

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToArray())
            {
                foreach (var g in Tree(child.gameObject)) yield return g;
            }
        }

        internal static List<GameObject> SceneObjects() => roots.ToArray().SelectMany(Tree).ToList();

        /// <summary>The components of a type on the scene's active objects.</summary>
        internal static List<T> Active<T>() => SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        static List<MonoBehaviour> Live() => Active<MonoBehaviour>().Where(c => c.enabled && !c.destroyed).ToList();

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            if (c is MonoBehaviour) Call(c, "Awake");
        }

        internal static void AwakeTree(GameObject root)
        {
            foreach (var g in Tree(root).Where(g => g.activeInHierarchy))
            {
                foreach (var c in g.components.ToArray()) Awake(c);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
            }
            return methods[(type, name)] = found;
        }

        static void Call(Component c, string message, object arg = null, bool started = false)
        {
            if (c.destroyed) return;
            if (started) c.started = true;
            var method = FindMethod(c.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown from a script message and carries on with the
                // frame. This stub rethrows it with its original stack, which ends the frame.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Destroy(Object target, float t)
        {
            if (ReferenceEquals(target, null) || target.destroyed) return;
            pendingDestroys.Add((target, Time.time + t));
        }

        /// <summary>
        /// Unlike Unity, destroying sends no OnDisable or OnDestroy message; objects are only
        /// marked and unlinked.
        /// </summary>
        static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (var g in Tree(go).ToArray())
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (target is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else target.destroyed = true;
        }

        /// <summary>Removes every scene object that is not kept across loads.</summary>
        internal static void UnloadScene()
        {
            foreach (var root in roots.Where(r => !r.keptOnLoad).ToArray()) DestroyNow(root);
        }
    }
}
