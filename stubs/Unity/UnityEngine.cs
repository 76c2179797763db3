// Stand-in for the Unity engine (UnityEngine): the list of engine types and their bases; members live in Core.cs, Hierarchy.cs, Loop.cs, Math.cs, Misc.cs, Physics.cs, Components.cs, Assets.cs.

namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public partial class GameObject : Object { }
    public partial class Transform : Component { }
    public partial struct Vector3 { }
    public partial struct Vector2 { }
    public partial struct Quaternion { }
    public partial struct Color { }
    public partial struct LayerMask { }
    public partial struct Rect { }
    public partial struct RaycastHit { }
    public partial struct Ray { }
    public static partial class Mathf { }
    public static partial class Time { }
    public static partial class Input { }
    public static partial class Physics { }
    public static partial class Random { }
    public static partial class Debug { }
    public static partial class Application { }
    public static partial class PlayerPrefs { }
    public partial class Collider : Component { }
    public partial class BoxCollider : Collider { }
    public partial class SphereCollider : Collider { }
    public partial class CapsuleCollider : Collider { }
    public partial class Rigidbody : Component { }
    public partial class AudioClip : Object { }
    public partial class AudioSource : Behaviour { }
    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class Sprite : Object { }
    public partial class Material : Object { }
    public partial class Shader : Object { }
    public partial class Renderer : Component { }
    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }
    public partial class LineRenderer : Renderer { }
    public partial class Light : Behaviour { }
    public partial class ParticleSystem : Component { }
    public partial class Animator : Behaviour { }
    public partial class AnimationClip : Object { }
    public partial class AnimationEvent { }
    public partial class ScriptableObject : Object { }
    public partial class AssetBundle : Object { }
    public partial class Camera : Behaviour { }
}
