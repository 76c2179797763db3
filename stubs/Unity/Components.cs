// Stand-in for the Unity engine's rendering, audio, particle, animation, light and camera components and assets (UnityEngine):
// data holders; AudioSource and ParticleSystem keep time (playing, alive) from Time.time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---------------------------------------------------------------- assets

    public partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            // Unlike Unity, where Shader.Find gives null for a name with no shader, this stub
            // always returns a shader, creating and caching one per name on first request.
            if (!s_Shaders.TryGetValue(name, out Shader shader)) s_Shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public partial class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.m_Properties) m_Properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// Unity answers from the shader's property list, but this stub returns true only for a
        /// name that has been set on this material.
        /// </summary>
        public bool HasProperty(string name) => m_Properties.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Properties[name] = value;
        public Color GetColor(string name) => m_Properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => m_Properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public Texture GetTexture(string name) => m_Properties.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, unlike Unity, which uses
        /// them for the texture's format and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public partial class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        /// <summary>Vertices; bounds follow them.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public partial class AudioClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts one second.</summary>
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 1;
        public int samples => (int)(length * frequency);
    }

    public partial class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public float time;
    }

    public partial class AnimationClip : Object
    {
        private AnimationEvent[] m_Events = new AnimationEvent[0];

        /// <summary>Seconds; one second unless set.</summary>
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;

        /// <summary>A copy of the events (as in Unity); setting replaces them.</summary>
        public AnimationEvent[] events
        {
            get => (AnimationEvent[])m_Events.Clone();
            set => m_Events = value != null ? (AnimationEvent[])value.Clone() : new AnimationEvent[0];
        }

        public void AddEvent(AnimationEvent evt)
        {
            List<AnimationEvent> list = new List<AnimationEvent>(m_Events) { evt };
            m_Events = list.ToArray();
        }
    }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public partial class Avatar : Object
    {
        public bool isHuman { get; set; }
    }

    // ---------------------------------------------------------------- renderers

    public partial class Renderer : Component
    {
        private Material[] m_SharedMaterials = new Material[0];
        private bool m_Instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity computes world-space bounds from the rendered geometry, but this stub always
        /// returns a 1×1×1 box centred on the transform's position.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);

        public Material sharedMaterial
        {
            get => m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
            set => m_SharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_SharedMaterials.Clone();
            set => m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>This renderer's own copy of its first material (made on first use, as in Unity).</summary>
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_Instanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                m_Instanced = true;
            }
        }

        private void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_SharedMaterials.Length; i++)
            {
                if (m_SharedMaterials[i] != null) m_SharedMaterials[i] = new Material(m_SharedMaterials[i]) { name = m_SharedMaterials[i].name + " (Instance)" };
            }
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>A terrain tree (no data the plug-in reads).</summary>
    public partial class Tree : Component { }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter makes and keeps a per-filter copy of the shared mesh on first
        /// access, but this stub returns the shared mesh itself, so edits reach every user of it.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];

        public void SetPositions(Vector3[] positions)
        {
            if (positions.Length > m_Positions.Length) Array.Resize(ref m_Positions, positions.Length);
            Array.Copy(positions, m_Positions, positions.Length);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public partial class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // The MainCamera tag is not checked in this stub, unlike Unity, which only
                // considers cameras tagged MainCamera. This stub returns the first enabled camera
                // found.
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
    }

    // ---------------------------------------------------------------- audio

    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public partial class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_StartedAt;
        private float m_Offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Elapsed => (Time.time - m_StartedAt) * Math.Abs(pitch) + m_Offset;

        /// <summary>True from Play until Stop, or until a non-looping clip has run its length.</summary>
        public bool isPlaying => m_Playing && clip != null && (loop || Elapsed < clip.length);

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get => !isPlaying ? 0f : loop && clip.length > 0f ? Elapsed % clip.length : Elapsed;
            set
            {
                m_StartedAt = Time.time;
                m_Offset = value;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartedAt = Time.time;
            m_Offset = 0f;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// This stub plays nothing and changes no state, so isPlaying and time are unaffected,
        /// unlike Unity, which plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() => m_Playing = false;
        /// <summary>
        /// This stub's Pause acts as Stop, so time reads 0 afterwards and a later Play starts from
        /// the beginning, unlike Unity, which keeps the position for UnPause.
        /// </summary>
        public void Pause() => m_Playing = false;

        internal override void StandInAwake()
        {
            if (playOnAwake && enabled && clip != null) Play();
        }
    }

    // ---------------------------------------------------------------- particles

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public partial class ParticleSystem : Component
    {
        internal float m_Duration = 5f;
        internal bool m_Loop = true;
        internal bool m_PlayOnAwake = true;
        internal MinMaxCurve m_StartLifetime = 5f;
        internal MinMaxCurve m_StartSpeed = 5f;
        internal MinMaxCurve m_StartSize = 1f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal float m_SimulationSpeed = 1f;
        internal Vector3 m_ShapeScale = Vector3.one;
        internal float m_ShapeRadius = 1f;
        internal bool m_Emission = true;
        internal MinMaxCurve m_RateOverTime = 10f;
        private bool m_Playing;
        private float m_PlayedAt = float.NegativeInfinity;
        private float m_EmitEndedAt = float.NegativeInfinity;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// Timing uses Time.time directly and ignores simulationSpeed, unlike Unity, which scales
        /// particle time by it.
        /// </summary>
        private float EmitEnd => m_Playing ? (m_Loop ? float.PositiveInfinity : m_PlayedAt + m_Duration) : m_EmitEndedAt;

        public bool isEmitting => Time.time < EmitEnd;
        public bool isPlaying => IsAlive(false);
        public bool isStopped => !IsAlive(false);

        /// <summary>Alive while emitting, and then while the last particles live (startLifetime).</summary>
        public bool IsAlive(bool withChildren = true)
        {
            // This stub counts no real particles: emission.enabled and rateOverTime don't affect
            // liveness, which lasts until emission ends plus the maximum start lifetime. Unity
            // reports alive only while particles exist.
            if (Time.time < EmitEnd + m_StartLifetime.constantMax) return true;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (child != this && child.IsAlive(false)) return true;
                }
            }
            return false;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                if (ps.m_Playing && ps.isEmitting) continue;
                ps.m_Playing = true;
                ps.m_PlayedAt = Time.time;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                if (ps.m_Playing) ps.m_EmitEndedAt = Math.Min(ps.EmitEnd, Time.time);
                ps.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_EmitEndedAt = float.NegativeInfinity;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
            {
                if (!ps.m_Playing) ps.m_EmitEndedAt = float.NegativeInfinity;
            }
        }

        private IEnumerable<ParticleSystem> Affected(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        internal override void StandInAwake()
        {
            if (m_PlayOnAwake) Play(false);
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set { constantMin = value; constantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_Owner;
            internal MainModule(ParticleSystem owner) { m_Owner = owner; }
            public float duration { get => m_Owner.m_Duration; set => m_Owner.m_Duration = value; }
            public bool loop { get => m_Owner.m_Loop; set => m_Owner.m_Loop = value; }
            public bool playOnAwake { get => m_Owner.m_PlayOnAwake; set => m_Owner.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_Owner.m_StartLifetime; set => m_Owner.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_Owner.m_StartSpeed; set => m_Owner.m_StartSpeed = value; }
            public MinMaxCurve startSize { get => m_Owner.m_StartSize; set => m_Owner.m_StartSize = value; }
            public MinMaxGradient startColor { get => m_Owner.m_StartColor; set => m_Owner.m_StartColor = value; }
            public float simulationSpeed { get => m_Owner.m_SimulationSpeed; set => m_Owner.m_SimulationSpeed = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_Owner;
            internal ShapeModule(ParticleSystem owner) { m_Owner = owner; }
            public Vector3 scale { get => m_Owner.m_ShapeScale; set => m_Owner.m_ShapeScale = value; }
            public float radius { get => m_Owner.m_ShapeRadius; set => m_Owner.m_ShapeRadius = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_Owner;
            internal EmissionModule(ParticleSystem owner) { m_Owner = owner; }
            public bool enabled { get => m_Owner.m_Emission; set => m_Owner.m_Emission = value; }
            public MinMaxCurve rateOverTime { get => m_Owner.m_RateOverTime; set => m_Owner.m_RateOverTime = value; }
        }
    }

    // ---------------------------------------------------------------- animation

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public int shortNameHash => Animator.StringToHash(m_Name ?? "");
        public int fullPathHash => Animator.StringToHash("Base Layer." + (m_Name ?? ""));
        public bool IsName(string name) => name == m_Name || name == "Base Layer." + m_Name;
    }

    /// <summary>Parameters by name; the current clip (Play or a trigger that names a clip of the controller) runs its length over speed.</summary>
    public partial class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        private string m_State = "";
        private AnimationClip m_Clip;
        private float m_StateStartedAt;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }

        /// <summary>True with a humanoid avatar.</summary>
        public bool isHuman => avatar != null && avatar.isHuman;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>
        /// Unity's SetTrigger only sets the parameter for transitions in the controller's state
        /// graph, but this stub also starts the controller's clip that has the trigger's name, if
        /// there is one.
        /// </summary>
        public void SetTrigger(string name)
        {
            m_Parameters[name] = true;
            AnimationClip clip = FindClip(name);
            if (clip != null) Play(name);
        }

        public void ResetTrigger(string name) => m_Parameters.Remove(name);
        public void SetBool(string name, bool value) => m_Parameters[name] = value;
        public bool GetBool(string name) => m_Parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Parameters[name] = value;
        public float GetFloat(string name) => m_Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Parameters[name] = value;
        public int GetInteger(string name) => m_Parameters.TryGetValue(name, out object v) && v is int i ? i : 0;

        /// <summary>Starts the state of that name (its clip, when the controller has a clip of that name).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            // The layer argument is ignored in this stub, unlike Unity, which plays the state on
            // that layer.
            m_State = stateName;
            m_Clip = FindClip(stateName);
            m_StateStartedAt = Time.time - normalizedTime * (m_Clip != null ? m_Clip.length : 1f) / Math.Max(Math.Abs(speed), 1E-06f);
        }

        private AnimationClip FindClip(string name)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip clip in runtimeAnimatorController.animationClips)
            {
                if (clip != null && clip.name == name) return clip;
            }
            return null;
        }

        private float NormalizedTime => m_Clip != null && m_Clip.length > 0f ? (Time.time - m_StateStartedAt) * speed / m_Clip.length : 0f;

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            // Once a state's clip has played out (or before any), the default state's clip (the controller's first, e.g. idle) plays.
            AnimationClip clip = m_Clip != null && NormalizedTime < 1f ? m_Clip : runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0 ? runtimeAnimatorController.animationClips[0] : null;
            if (clip == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_Name = m_State,
            normalizedTime = NormalizedTime,
            length = m_Clip != null ? m_Clip.length : 0f,
            speed = speed
        };

        /// <summary>A humanoid's bone: the descendant named like the bone, else the animator's own transform; null when not humanoid.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman) return null;
            string boneName = humanBoneId.ToString();
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (string.Equals(t.name, boneName, StringComparison.OrdinalIgnoreCase)) return t;
            }
            // For a bone with no matching descendant this stub returns the animator's own
            // transform, unlike Unity, which returns null for a bone the avatar doesn't map.
            return transform;
        }
    }
}
