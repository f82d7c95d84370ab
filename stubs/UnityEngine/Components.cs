// Stand-in for the Unity engine's built-in components: Renderer and Material (art is blank:
// textures are empty placeholders), Collider and Physics.Raycast (boxes seen face on), Rigidbody,
// an orthographic Camera, Animation (named clips that play for their length), AudioSource (records
// what it plays), ParticleEmitter and the immediate-mode GUI (records what is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset = Vector2.zero;
        public Vector2 mainTextureScale = Vector2.one;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material m_material;

        public Material material
        {
            get { return m_material ?? (m_material = new Material()); }
            set { m_material = value; }
        }

        public Material sharedMaterial
        {
            // sharedMaterial and material are one object here; in Unity, reading material makes a
            // per-renderer copy, while sharedMaterial is the asset that other renderers may share.
            get { return material; }
            set { material = value; }
        }
    }

    /// A box of `size` around the object's position (scaled with it), hit by rays seen face on.
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal bool Contains(Vector3 point)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = Vector3.Scale(transform.lossyScale, size);
            // Only x and y are tested and rotation is ignored, so a collider's depth never
            // matters; Unity tests the full 3D shape.
            return Math.Abs(point.x - c.x) <= Math.Abs(s.x) / 2 && Math.Abs(point.y - c.y) <= Math.Abs(s.y) / 2;
        }
    }

    public class BoxCollider : Collider
    {
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public float mass = 1f;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Acceleration is divided by mass here just as Force is; in Unity, Acceleration
            // ignores mass.
            if (!isKinematic)
                velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force / (mode == ForceMode.Impulse ? mass : 1f) : force * Time.deltaTime / mass;
        }
    }

    public static class Physics
    {
        /// The nearest enabled collider of an active object under the ray's origin (smallest z).
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Collider best = null;
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
            {
                // The ray's direction is not used, and a collider behind the origin can be picked,
                // which gives a negative distance; Unity only hits colliders along the direction.
                if (c.enabled && c.Contains(ray.origin) && (best == null || c.transform.position.z < best.transform.position.z))
                    best = c;
            }
            if (best == null)
                return false;
            hit.collider = best;
            hit.point = new Vector3(ray.origin.x, ray.origin.y, best.transform.position.z);
            hit.distance = best.transform.position.z - ray.origin.z;
            return true;
        }
    }

    /// An orthographic camera looking along +z: orthographicSize is half the visible height.
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                Camera[] cameras = (Camera[])Object.FindObjectsOfType(typeof(Camera));
                // With no camera tagged MainCamera this falls back to any camera, where Unity
                // gives null.
                return cameras.FirstOrDefault(c => c.tag == "MainCamera") ?? cameras.FirstOrDefault();
            }
        }

        float unitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(position), Vector3.forward);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            // The input's z is dropped and the camera's rotation is ignored; Unity reads z as the
            // distance in front of the camera.
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel, p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            return new Vector3((position.x - p.x) / unitsPerPixel + Screen.width / 2f, (position.y - p.y) / unitsPerPixel + Screen.height / 2f, position.z - p.z);
        }
    }

    public class AnimationClip : Object
    {
        public float length;

        /// The pose the clip leaves its object in, when it moves it (a stand-in for its curves).
        public Vector3? localPosition;
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum QueueMode
    {
        CompleteOthers = 0,
        PlayNow = 2
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public float weight;
        public WrapMode wrapMode;

        public float length { get { return clip.length; } }

        /// <summary>
        /// Does nothing here; in Unity it limits the state to that transform and, when recursive,
        /// to its children.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive = true)
        {
        }

        public float normalizedTime
        {
            get { return length > 0 ? time / length : 1f; }
            set { time = value * length; }
        }
    }

    /// Named clips that play for their length; nothing moves, the state's time runs.
    public class Animation : Behaviour
    {
        List<AnimationState> m_states = new List<AnimationState>();
        Queue<string> m_queued = new Queue<string>();

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        /// The clips that were played, by name, for a host to show.
        public static List<string> Played = new List<string>();

        public AnimationState this[string name]
        {
            get { return m_states.FirstOrDefault(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { clip = clip, name = newName, wrapMode = wrapMode });
            if (this.clip == null)
                this.clip = clip;
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = this[name];
            return s != null ? s.clip : null;
        }

        public bool isPlaying { get { return m_states.Any(s => s.enabled); } }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        public bool Play()
        {
            return clip != null && Play(m_states.First(s => s.clip == clip).name);
        }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null)
                return false;
            foreach (AnimationState other in m_states)
                other.enabled = false;
            s.enabled = true;
            s.time = 0;
            s.weight = 1f;
            if (s.clip.localPosition.HasValue)
                transform.localPosition = s.clip.localPosition.Value;
            Played.Add(name);
            return true;
        }

        public void PlayQueued(string name)
        {
            if (isPlaying)
                m_queued.Enqueue(name);
            else
                Play(name);
        }

        public void Stop()
        {
            foreach (AnimationState s in m_states)
            {
                s.enabled = false;
                s.time = 0;
            }
            m_queued.Clear();
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState s in m_states)
                s.time = 0;
        }

        internal void Advance(float dt)
        {
            if (!enabled)
                return;
            foreach (AnimationState s in m_states)
            {
                if (!s.enabled)
                    continue;
                s.time += dt * s.speed;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
                {
                    s.enabled = false;
                    s.time = s.length;
                }
            }
            if (!isPlaying && m_queued.Count > 0)
                Play(m_queued.Dequeue());
        }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// Plays nothing aloud: it records each clip it is asked to play, and is busy for the clip's length.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        float m_remaining;

        /// Every clip played, by name, with its volume, for a host to show.
        public static List<string> Played = new List<string>();

        public bool isPlaying { get { return m_remaining > 0 || (loop && m_remaining < 0); } }

        public void Play()
        {
            if (clip == null)
                return;
            m_remaining = loop ? -1 : clip.length;
            Played.Add(clip.name + " @" + volume.ToString("0.##"));
        }

        public void Stop()
        {
            m_remaining = 0;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
                Played.Add(clip.name + " @" + (volume * volumeScale).ToString("0.##"));
        }

        internal void Advance(float dt)
        {
            if (m_remaining > 0)
                m_remaining = Math.Max(0, m_remaining - dt);
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit;
        public bool enabled = true;

        public void ClearParticles()
        {
            // This also stops emission; in Unity, ClearParticles only removes the live particles
            // and leaves emit as it was.
            emit = false;
        }
    }

    /// The immediate-mode GUI: what OnGUI draws in a frame is kept in Drawn.
    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static List<string> Drawn = new List<string>();

        public static void DrawTexture(Rect position, Texture image)
        {
            Drawn.Add((image != null ? image.name : "") + " at " + position.x.ToString("0") + "," + position.y.ToString("0") + " turned " + matrix.angle.ToString("0"));
        }

        internal static void BeginFrame()
        {
            Drawn.Clear();
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            GUI.matrix = new Matrix4x4 { angle = GUI.matrix.angle + angle, pivot = pivotPoint };
        }
    }
}
