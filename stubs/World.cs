// Stand-in for Unity's 2D physics, camera, particles, audio and animator (not the real engine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>Host: a trigger reports overlaps instead of colliding.</summary>
        public bool isTrigger;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>Host: width and height in world units.</summary>
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>World-space box around the rotated collider, so it grows as the object turns.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 right = transform.rotation * new Vector3(size.x / 2f, 0f, 0f), up = transform.rotation * new Vector3(0f, size.y / 2f, 0f);
                var extents = new Vector3(Math.Abs(right.x) + Math.Abs(up.x), Math.Abs(right.y) + Math.Abs(up.y), 0f);
                return new Bounds(transform.position, extents * 2f);
            }
        }
    }

    /// <summary>Moves bodies by their velocity and reports trigger overlaps, once a physics step.</summary>
    internal class Physics2D
    {
        readonly HashSet<(Collider2D body, Collider2D trigger)> touching = new HashSet<(Collider2D, Collider2D)>();

        public void Step(float dt)
        {
            // Bodies move only by the velocity they were given: no gravity, drag or collision
            // response as in Unity's 2D physics; only trigger overlaps are found.
            foreach (Rigidbody2D rb in Engine.All<Rigidbody2D>())
            {
                rb.position += rb.linearVelocity * dt;
                if (rb.angularVelocity != 0f) rb.transform.Rotate(0f, 0f, rb.angularVelocity * dt);
            }

            Collider2D[] colliders = Engine.All<Collider2D>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D body in colliders.Where(c => c.GetComponent<Rigidbody2D>() != null))
                foreach (Collider2D trigger in colliders.Where(c => c.isTrigger && c.gameObject != body.gameObject))
                    if (Overlap(body.bounds, trigger.bounds)) now.Add((body, trigger));

            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Notify(pair, "OnTriggerEnter2D");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
                if (pair.body != null && pair.trigger != null) Notify(pair, "OnTriggerExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }

        static bool Overlap(Bounds a, Bounds b) =>
            Math.Abs(a.center.x - b.center.x) <= a.extents.x + b.extents.x && Math.Abs(a.center.y - b.center.y) <= a.extents.y + b.extents.y;

        static void Notify((Collider2D body, Collider2D trigger) pair, string message)
        {
            foreach (MonoBehaviour script in pair.body.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (script.live) Engine.Send(script, message, pair.trigger);
            foreach (MonoBehaviour script in pair.trigger.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (script.live) Engine.Send(script, message, pair.body);
        }
    }

    public class SpriteRenderer : Component
    {
        /// <summary>Host: the sprite's size in world units (the game ships no art).</summary>
        public Vector2 size = new Vector2(1f, 1f);

        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.All<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Always maps as an unrotated orthographic camera, whatever orthographic holds; Unity
            // uses the camera's projection and rotation.
            Vector3 c = transform.position;
            return new Vector3(
                c.x + (position.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
                c.y + (position.y / Screen.height * 2f - 1f) * orthographicSize,
                c.z + position.z);
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float remainingLifetime;
        }

        public struct EmitParams
        {
            public Vector3 position;
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emitting; set => system.emitting = value; }
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public bool useUnscaledTime { get => system.unscaled; set => system.unscaled = value; }
        }

        const float StartLifetime = 5f;
        internal bool emitting = true, unscaled;
        internal float rate = 10f;
        float toEmit;
        List<Particle> particles = new List<Particle>();

        public EmissionModule emission => new EmissionModule { system = this };
        public MainModule main => new MainModule { system = this };
        /// <summary>
        /// Starts false, and nothing emits until Play is called, whereas Unity's particle systems
        /// play on awake by default.
        /// </summary>
        public bool isPlaying { get; private set; }
        public int particleCount => particles.Count;

        public void Play() => isPlaying = true;

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particles.Clear();
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++)
                particles.Add(new Particle { position = emitParams.position, remainingLifetime = StartLifetime });
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size) => particles = buffer.Take(size).ToList();

        internal void Simulate(float deltaTime, float unscaledDeltaTime)
        {
            float dt = unscaled ? unscaledDeltaTime : deltaTime;
            // Particles never move from where they were emitted, unlike Unity, whose default start
            // speed carries them away.
            particles = particles.Where(p => p.remainingLifetime > 0f)
                .Select(p => { p.remainingLifetime -= dt; return p; }).ToList();
            if (!isPlaying || !emitting) return;
            toEmit += rate * dt;
            int n = (int)toEmit;
            toEmit -= n;
            Emit(new EmitParams { position = transform.position }, n);
        }
    }

    public class AudioClip : Object
    {
        /// <summary>Host: a blank placeholder clip with a name and a length in seconds.</summary>
        public AudioClip(string name, float length) { this.name = name; this.length = length; }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1f;
        public float volume = 1f;

        bool playing, paused;
        float time;
        readonly List<(AudioClip clip, float left)> oneShots = new List<(AudioClip, float)>();

        public bool isPlaying => !paused && (playing || oneShots.Count > 0);

        /// <summary>Host: the names of the clips this source is playing now.</summary>
        public IEnumerable<string> playingClips =>
            isPlaying ? (playing ? new[] { clip.name } : new string[0]).Concat(oneShots.Select(s => s.clip.name)) : new string[0];

        public void Play()
        {
            playing = clip != null;
            paused = false;
            time = 0f;
        }

        public void Pause() => paused = true;
        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = paused = false;
            oneShots.Clear();
        }

        public void PlayOneShot(AudioClip oneShot) => oneShots.Add((oneShot, oneShot.length));

        /// <summary>
        /// Playback ignores pitch: Unity plays faster or slower with pitch, but time here advances
        /// one for one with unscaled time.
        /// </summary>
        internal void Advance(float unscaledDeltaTime)
        {
            if (paused) return;
            if (playing && (time += unscaledDeltaTime) >= clip.length)
            {
                if (loop) time %= clip.length;
                else playing = false;
            }
            for (int i = oneShots.Count - 1; i >= 0; i--)
                if ((oneShots[i] = (oneShots[i].clip, oneShots[i].left - unscaledDeltaTime)).left <= 0f) oneShots.RemoveAt(i);
        }
    }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>Host: the behaviours that the default state carries.</summary>
        public List<StateMachineBehaviour> defaultStateBehaviours = new List<StateMachineBehaviour>();

        void Start()
        {
            foreach (StateMachineBehaviour behaviour in defaultStateBehaviours)
                behaviour.OnStateEnter(this, new AnimatorStateInfo(), 0);
        }
    }
}
