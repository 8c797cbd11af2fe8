// Stand-in for the Unity engine (UnityEngine.dll): cameras, lights, renderers, meshes, materials, shaders,
// textures, colliders and physics, animation and audio. There is no renderer: these keep the values set on
// them; the camera projects for real, colliders and Physics.Raycast intersect rays with their bounds, and colliders
// whose bounds overlap send the collision messages.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		public bool hdr;

		// the enabled camera tagged MainCamera
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.SceneObjects())
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public float pixelWidth { get { return (targetTexture != null ? targetTexture.width : Screen.width) * rect.width; } }
		public float pixelHeight { get { return (targetTexture != null ? targetTexture.height : Screen.height) * rect.height; } }
		/// <summary>
		/// The setter does nothing here, so aspect always follows pixelWidth / pixelHeight; in
		/// Unity an assigned aspect overrides that ratio until ResetAspect is called.
		/// </summary>
		public float aspect { get { return pixelWidth / pixelHeight; } set { } }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			depth = other.depth;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			backgroundColor = other.backgroundColor;
			clearFlags = other.clearFlags;
			cullingMask = other.cullingMask;
			rect = other.rect;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		// nothing is drawn: a render leaves the target texture as it is
		public void Render() { }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (orthographic) halfHeight = orthographicSize;
			float scale = orthographic ? 1f : (Mathf.Abs(v.z) < 1E-6f ? 1E-6f : v.z);
			float nx = v.x / (scale * halfHeight * aspect);
			float ny = v.y / (scale * halfHeight);
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float nx = position.x / pixelWidth * 2f - 1f;
			float ny = position.y / pixelHeight * 2f - 1f;
			if (orthographic)
			{
				Vector3 origin = transform.position + transform.right * (nx * orthographicSize * aspect) + transform.up * (ny * orthographicSize);
				return new Ray(origin, transform.forward);
			}
			Vector3 direction = transform.rotation * new Vector3(nx * halfHeight * aspect, ny * halfHeight, 1f);
			return new Ray(transform.position, direction);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Ray ray = ScreenPointToRay(position);
			float along = orthographic ? position.z : position.z / Vector3.Dot(ray.direction, transform.forward);
			return ray.GetPoint(along);
		}
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
		public int cullingMask = -1;
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		// one shader a name, as the engine's
		public static Shader Find(string name)
		{
			Shader shader;
			// Any name gives a shader, made on its first request, unlike Unity, where Shader.Find
			// returns null for a shader it does not know.
			if (!shaders.TryGetValue(name, out shader)) shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_ST_Offset", Vector2.zero); } set { properties["_MainTex_ST_Offset"] = value; } }

		T Get<T>(string key, T fallback) { object v; return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback; }

		/// <summary>
		/// True only for properties that have been set on this material, whereas Unity asks the
		/// shader whether it declares the property, set or not.
		/// </summary>
		public bool HasProperty(string name) { return properties.ContainsKey(name) || properties.ContainsKey(name + "_ST"); }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureScale(string name, Vector2 value) { properties[name + "_ST"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST", Vector2.one); }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
	}

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] materials = new Material[0];
		public bool castShadows = true;
		public bool receiveShadows = true;

		public Material material
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set { if (materials.Length > 0) materials[0] = value; else materials = new Material[] { value }; }
		}

		/// <summary>
		/// The same object as material here, whereas in Unity reading material gives this renderer
		/// its own copy of the shared material.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] sharedMaterials { get { return materials; } set { materials = value; } }

		// the mesh's box in world space
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.mesh != null ? filter.mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
				return Physics.WorldBounds(transform, local);
			}
		}
	}

	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	// no physics simulation: a rigidbody keeps its settings
	public class Rigidbody : Component
	{
		public bool isKinematic;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints;
		public bool freezeRotation;
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		public Bounds bounds { get { return Physics.WorldBounds(transform, LocalBounds); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float distance;
			if (!enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out distance) || distance > maxDistance) return false;
			hitInfo.collider = this;
			hitInfo.distance = distance;
			// normal is left zero, unlike Unity, which reports the surface normal at the hit
			// point.
			hitInfo.point = ray.GetPoint(distance);
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override Bounds LocalBounds
		{
			get
			{
				Mesh mesh = sharedMesh;
				if (mesh == null)
				{
					MeshFilter filter = GetComponent<MeshFilter>();
					mesh = filter != null ? filter.mesh : null;
				}
				return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			}
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	// the object hit is the rigidbody's when the collider has one, as the engine reports it
	public class Collision
	{
		public Collider collider;
		internal Rigidbody body;
		public GameObject gameObject { get { return body != null ? body.gameObject : collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
	}

	public struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		public int value;

		public static int NameToLayer(string layerName)
		{
			int index = layers.IndexOf(layerName);
			// An unknown name is added as a new layer and its index returned, unlike Unity, which
			// returns -1 for it.
			if (index < 0)
			{
				layers.Add(layerName);
				index = layers.Count - 1;
			}
			return index;
		}

		public static implicit operator int(LayerMask mask) { return mask.value; }
	}

	public static class Physics
	{
		/// <summary>
		/// A mask of -1 takes in the Ignore Raycast layer too, unlike Unity's default mask, which
		/// leaves that layer out.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, -1); }

		// the nearest collider whose bounds the ray meets
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					RaycastHit hit;
					if (c.Raycast(ray, out hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
					{
						hitInfo = hit;
						found = true;
					}
				}
			}
			return found;
		}

		static readonly List<KeyValuePair<Collider, Collider>> contacts = new List<KeyValuePair<Collider, Collider>>();

		// no simulation moves anything: a pair of enabled colliders of which one belongs to a rigidbody (on its object or
		// a parent) and the other does not belong to the same one starts or stops touching when their bounds start or
		// stop overlapping; each side's rigidbody object (or the collider's, without one) gets OnCollisionEnter / Exit
		internal static void SendContacts()
		{
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Collider c in go.GetComponents<Collider>()) if (c.enabled) colliders.Add(c);
			}
			Rigidbody[] bodies = colliders.ConvertAll(AttachedRigidbody).ToArray();
			Bounds[] bounds = colliders.ConvertAll(c => c.bounds).ToArray();
			List<KeyValuePair<Collider, Collider>> touching = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					// isTrigger, isKinematic and detectCollisions are not looked at; in Unity a
					// pair with a trigger sends OnTriggerEnter / Exit instead of the collision
					// messages.
					if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j] || !Overlap(bounds[i], bounds[j])) continue;
					touching.Add(new KeyValuePair<Collider, Collider>(colliders[i], colliders[j]));
				}
			}
			foreach (KeyValuePair<Collider, Collider> pair in contacts.ToArray())
			{
				if (touching.Contains(pair)) continue;
				contacts.Remove(pair);
				Send("OnCollisionExit", pair.Key, pair.Value);
			}
			foreach (KeyValuePair<Collider, Collider> pair in touching)
			{
				if (contacts.Contains(pair)) continue;
				contacts.Add(pair);
				Send("OnCollisionEnter", pair.Key, pair.Value);
			}
		}

		static Rigidbody AttachedRigidbody(Collider c)
		{
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				Rigidbody body = t.GetComponent<Rigidbody>();
				if (body != null) return body;
			}
			return null;
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 aLo = a.min, aHi = a.max, bLo = b.min, bHi = b.max;
			for (int i = 0; i < 3; i++) if (aHi[i] <= bLo[i] || bHi[i] <= aLo[i]) return false;
			return true;
		}

		static void Send(string message, Collider a, Collider b)
		{
			Rigidbody bodyA = a != null ? AttachedRigidbody(a) : null, bodyB = b != null ? AttachedRigidbody(b) : null;
			Collision hitB = new Collision { collider = b, body = bodyB }, hitA = new Collision { collider = a, body = bodyA };
			if (a != null && hitA.gameObject != null && hitB.gameObject != null) hitA.gameObject.SendMessage(message, hitB, SendMessageOptions.DontRequireReceiver);
			if (b != null && hitB.gameObject != null && hitA.gameObject != null) hitB.gameObject.SendMessage(message, hitA, SendMessageOptions.DontRequireReceiver);
		}

		internal static Bounds WorldBounds(Transform t, Bounds local)
		{
			Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
			Vector3 e = local.extents;
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				world.Encapsulate(t.TransformPoint(corner));
			}
			return world;
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public int length { get { return keys.Length; } }
		public Keyframe this[int index] { get { return keys[index]; } }

		public int AddKey(float time, float value)
		{
			List<Keyframe> list = new List<Keyframe>(keys);
			// A key at a time that already has one is added beside it, unlike Unity, which refuses
			// it and returns -1.
			list.Add(new Keyframe(time, value));
			list.Sort((a, b) => a.time.CompareTo(b.time));
			keys = list.ToArray();
			return list.FindIndex(k => k.time == time);
		}

		// Hermite interpolation between the keys, as the engine evaluates a curve
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
			int i = 0;
			while (keys[i + 1].time < time) i++;
			Keyframe a = keys[i], b = keys[i + 1];
			float dt = b.time - a.time;
			float t = (time - a.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode;
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public float weight;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
	}

	// plays clips by name: a clip plays for its length, advanced by the player loop; Instantiate copies the clips
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public int GetClipCount() { return states.Count; }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
		}

		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			// The mode is ignored and every other clip stops, whereas Unity's StopSameLayer stops
			// only the clips on the same layer.
			foreach (AnimationState s in states) if (s != state) s.enabled = false;
			state.time = 0f;
			state.weight = 1f;
			state.enabled = true;
			Animations.Playing(this);
			return true;
		}

		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state == null) return;
			// fadeLength is ignored and the weight is set at once, whereas Unity moves the weight
			// to the target over fadeLength seconds.
			state.weight = targetWeight;
			state.enabled = true;
			Animations.Playing(this);
		}

		/// <summary>
		/// Switches at once and stops the other clips, unlike Unity, which fades this clip in and
		/// the others out over 0.3 seconds.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void Stop() { foreach (AnimationState s in states) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		/// <summary>
		/// Empty here; Unity applies the clips' current state to the object when sampling.
		/// </summary>
		public void Sample() { }
		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }

		internal bool Advance(float dt)
		{
			bool any = false;
			foreach (AnimationState s in states)
			{
				if (!s.enabled) continue;
				s.time += dt * s.speed;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
				{
					s.time = s.length;
					s.enabled = false;
				}
				any |= s.enabled;
			}
			return any;
		}
	}

	// the animations that are playing, advanced once a frame
	internal static class Animations
	{
		static readonly List<Animation> playing = new List<Animation>();

		internal static void Playing(Animation a) { if (!playing.Contains(a)) playing.Add(a); }

		internal static void Advance(float dt)
		{
			foreach (Animation a in playing.ToArray())
			{
				if (a.destroyed || !a.Advance(dt)) playing.Remove(a);
			}
		}
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		/// <summary>
		/// Always false, and Play does nothing, unlike Unity, which reports true while a clip is
		/// sounding.
		/// </summary>
		public bool isPlaying { get { return false; } }

		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
