// Stand-in for the rest of the engine that src/ calls (UnityEngine): time, the log, the
// application, the old Input class, inspector attributes, and the sound, sight and animation
// components, which record what was asked of them and draw or play nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Input;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Debug
    {
        /// <summary>What the game logged, newest last.</summary>
        public static readonly List<string> messages = new List<string>();
        public static void Log(object message) => messages.Add(message?.ToString());
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host's loop ends on it.</summary>
        public static bool hasQuit;
        public static void Quit() => hasQuit = true;
    }

    public enum KeyCode { None, Escape }

    /// <summary>The old input class, reading the same keyboard; it defines no buttons.</summary>
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
        public static bool GetButtonDown(string buttonName) => false;
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class TextAreaAttribute : Attribute { }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public bool isPlaying;
        /// <summary>The clips asked for with PlayOneShot, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots.Add(clip);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        float rate = 10f;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public EmissionModule emission => new EmissionModule(this);

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        /// <summary>A view on its system's emission, as the engine's module structs are.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(system.rate); set => system.rate = value.constant; }
            public float rateOverTimeMultiplier { get => system.rate; set => system.rate = value; }
        }
    }

    public class AnimationClip : Object
    {
        public float frameRate = 60f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        /// <summary>The state last played and the triggers set, in order.</summary>
        public string state;
        public readonly List<string> triggers = new List<string>();

        public void Play(string stateName, int layer = -1) => state = stateName;
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
