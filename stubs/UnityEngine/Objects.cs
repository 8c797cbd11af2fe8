// Stand-in for the Unity engine (UnityEngine.dll): objects, game objects, components and transforms.
// Objects compare equal to null once destroyed, Instantiate deep-copies a hierarchy and its components'
// serialized fields, and behaviours get Awake/OnEnable/OnDisable/OnDestroy the way the engine sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum Space { World = 0, Self = 1 }

	public class Object
	{
		static int nextInstanceId = 1;
		readonly int instanceId = nextInstanceId++;
		internal bool destroyed;
		string objectName = "";

		public HideFlags hideFlags;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return instanceId; }

		public static void Destroy(Object obj) { PlayerLoop.DestroyAtEndOfFrame(obj); }
		/// <summary>
		/// The delay t is ignored here, so the object goes at the end of the current frame as with
		/// the one-argument form; Unity waits t seconds before destroying it.
		/// </summary>
		public static void Destroy(Object obj, float t) { PlayerLoop.DestroyAtEndOfFrame(obj); }
		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored here and any object, asset or not, is destroyed; Unity
		/// refuses to destroy an asset unless that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }
		/// <summary>
		/// Does nothing here; in Unity it keeps the object alive when a new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			obj.OnDestroyObject();
		}

		internal virtual void OnDestroyObject() { destroyed = true; }

		public static Object Instantiate(Object original) { return Clone(original, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Clone(original, null);
			Transform t = TransformOf(copy);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

		static Transform TransformOf(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null) return go.transform;
			Component c = obj as Component;
			return c != null ? c.transform : null;
		}

		static Object Clone(Object original, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Component component = original as Component;
			GameObject go = original as GameObject ?? (component != null ? component.gameObject : null);
			if (go == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = ObjectCopier.CopyHierarchy(go);
			clone.name = go.name + "(Clone)";
			if (component == null) return clone;
			int index = go.components.IndexOf(component);
			return clone.components[index];
		}

		/// <summary>
		/// SceneObjects takes inactive game objects too and the enabled flag is not checked, so
		/// this can return a component of an inactive object; Unity's FindObjectOfType skips
		/// inactive objects.
		/// </summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				T found = go.GetComponent(typeof(T)) as T;
				if (found != null) return found;
			}
			return null;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o == null); }
		public override bool Equals(object other)
		{
			if (ReferenceEquals(this, other)) return true;
			if (ReferenceEquals(other, null)) return destroyed;
			Object o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	public sealed class GameObject : Object
	{
		static readonly List<GameObject> roots = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool activeSelfValue = true;
		Transform transformValue;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] componentTypes) : this(name, false)
		{
			foreach (Type t in componentTypes) AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			transformValue = new Transform();
			transformValue.gameObject = this;
			components.Add(transformValue);
			if (!asset) roots.Add(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return activeSelfValue && !destroyed && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy); }
		}

		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		internal void SetActiveQuietly(bool value) { activeSelfValue = value; }

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			List<Behaviour> before = ActiveBehaviours();
			activeSelfValue = value;
			List<Behaviour> after = ActiveBehaviours();
			foreach (Behaviour b in before)
			{
				if (!after.Contains(b)) b.SendDisable();
			}
			foreach (Behaviour b in after)
			{
				if (!before.Contains(b)) b.SendAwakeAndEnable();
			}
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		List<Behaviour> ActiveBehaviours()
		{
			List<Behaviour> list = new List<Behaviour>();
			if (isAsset) return list;
			CollectBehaviours(list, true);
			return list;
		}

		internal void CollectBehaviours(List<Behaviour> list, bool onlyActive)
		{
			if (onlyActive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				Behaviour b = c as Behaviour;
				if (b != null) list.Add(b);
			}
			foreach (Transform child in transform.children) child.gameObject.CollectBehaviours(list, onlyActive);
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool matches = true;
				for (int i = path.Length - 2; i >= 0 && matches; i--)
				{
					t = t.parent;
					matches = t != null && t.name == path[i];
				}
				if (matches && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		// every live game object of the scene, depth first from the roots in creation order
		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject root in roots.ToArray())
			{
				if (root.transform.parent == null) root.CollectTree(list);
			}
			return list;
		}

		void CollectTree(List<GameObject> list)
		{
			if (destroyed) return;
			list.Add(this);
			foreach (Transform child in transform.children) child.gameObject.CollectTree(list);
		}

		internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
		internal static void AddRoot(GameObject go) { if (!go.isAsset && !roots.Contains(go)) roots.Add(go); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			Behaviour b = c as Behaviour;
			if (b != null && !isAsset && activeInHierarchy) b.SendAwakeAndEnable();
			return c;
		}

		internal void AttachComponent(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c.GetType().Name == type) return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectComponents(list, includeInactive);
			return list.ToArray();
		}

		void CollectComponents<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset) return;
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T) list.Add((T)(object)c);
			}
			foreach (Transform child in transform.children) child.gameObject.CollectComponents(list, includeInactive);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) received |= mb.Call(methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal override void OnDestroyObject()
		{
			if (destroyed) return;
			foreach (Transform child in transform.children.ToArray()) child.gameObject.OnDestroyObject();
			List<Behaviour> active = ActiveBehaviours();
			foreach (Behaviour b in active) b.SendDisable();
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.awoken) mb.Call("OnDestroy", null);
				c.destroyed = true;
			}
			if (transform.parent != null) transform.parent.children.Remove(transform);
			roots.Remove(this);
			base.OnDestroyObject();
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner != null ? owner.transform : null; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { owner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

		internal override void OnDestroyObject()
		{
			if (destroyed) return;
			// Destroying a Transform here destroys its whole game object; Unity refuses to destroy
			// a Transform component on its own and logs an error instead.
			if (this is Transform)
			{
				owner.OnDestroyObject();
				return;
			}
			Behaviour b = this as Behaviour;
			if (b != null && owner.activeInHierarchy && !owner.isAsset) b.SendDisable();
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null && mb.awoken) mb.Call("OnDestroy", null);
			owner.components.Remove(this);
			base.OnDestroyObject();
		}
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;
		internal bool awoken;
		internal bool onEnableSent;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (owner == null || owner.isAsset || !owner.activeInHierarchy) return;
				if (value) SendAwakeAndEnable(); else SendDisable();
			}
		}

		internal void SetEnabledQuietly(bool value) { enabledValue = value; }

		public bool isActiveAndEnabled { get { return enabledValue && owner != null && owner.activeInHierarchy; } }

		internal void SendAwakeAndEnable()
		{
			if (destroyed) return;
			MonoBehaviour mb = this as MonoBehaviour;
			if (!awoken)
			{
				awoken = true;
				PlayerLoop.Register(this);
				if (mb != null) mb.Call("Awake", null);
			}
			if (enabledValue && !onEnableSent && !destroyed && owner.activeInHierarchy)
			{
				onEnableSent = true;
				if (mb != null) mb.Call("OnEnable", null);
			}
		}

		internal void SendDisable()
		{
			if (!onEnableSent) return;
			onEnableSent = false;
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null) mb.Call("OnDisable", null);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentValue;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentValue) return;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (parentValue != null) parentValue.children.Remove(this);
			else GameObject.RemoveRoot(gameObject);
			parentValue = newParent;
			if (newParent != null) newParent.children.Add(this);
			else GameObject.AddRoot(gameObject);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
		}

		static float Divide(float a, float b) { return Mathf.Abs(b) < 1E-12f ? a : a / b; }

		public Transform root { get { return parentValue == null ? this : parentValue.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public void DetachChildren() { foreach (Transform child in children.ToArray()) child.parent = null; }
		public bool IsChildOf(Transform other) { return this == other || (parentValue != null && parentValue.IsChildOf(other)); }

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part) { next = child; break; }
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string path) { return Find(path); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 position
		{
			get { return parentValue != null ? parentValue.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentValue != null ? parentValue.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation
		{
			get { return parentValue != null ? parentValue.rotation * localRotation : localRotation; }
			set { localRotation = parentValue != null ? Quaternion.Inverse(parentValue.rotation) * value : value; }
		}

		public Vector3 lossyScale
		{
			get { return parentValue != null ? Vector3.Scale(parentValue.lossyScale, localScale) : localScale; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentValue != null ? parentValue.TransformPoint(local) : local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentValue != null ? parentValue.InverseTransformPoint(p) : p;
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(Divide(v.x, localScale.x), Divide(v.y, localScale.y), Divide(v.z, localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// the old form: turns about a world axis through the object's own position
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle, axis) * rotation; }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 1E-12f) rotation = Quaternion.LookRotation(direction, worldUp);
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentValue != null ? parentValue.localToWorldMatrix * local : local;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public bool useGUILayout = true;

		public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			return m != null ? StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { null })) : null;
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.Runs(routine)) c.stopped = true;
			}
		}
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.stopped = true; }

		public static void print(object message) { Debug.Log(message); }

		internal bool HasMethod(string name) { return Messages.Find(GetType(), name) != null; }
		internal bool Call(string name, object value) { return Messages.Send(this, name, value); }
	}

	// the engine's messages (Awake, Update, SendMessage and the like): a method of that name, of any access, found by reflection
	static class Messages
	{
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				{
					foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (candidate.Name == name && candidate.GetParameters().Length <= 1) { m = candidate; break; }
					}
				}
				methods[key] = m;
			}
			return m;
		}

		internal static bool Send(Object target, string name, object value)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return false;
			object result;
			try
			{
				result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = target as MonoBehaviour;
			if (routine != null && mb != null) mb.StartCoroutine(routine);
			return true;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Send(instance, "Awake", null);
			Messages.Send(instance, "OnEnable", null);
			return instance;
		}
	}

	// copies a game object hierarchy the way Instantiate does: the same tree, each component's serialized fields,
	// and references into the copied tree pointed at the copies
	static class ObjectCopier
	{
		const int MaxDepth = 7;

		public static GameObject CopyHierarchy(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(original, null, map);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			foreach (KeyValuePair<Object, Object> entry in map)
			{
				Component c = entry.Key as Component;
				if (c != null && !(c is Transform)) pairs.Add(new KeyValuePair<Component, Component>(c, (Component)entry.Value));
			}
			foreach (KeyValuePair<Component, Component> pair in pairs) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
			clone.transform.localPosition = original.transform.position;
			clone.transform.localRotation = original.transform.rotation;
			clone.transform.localScale = original.transform.lossyScale;
			List<Behaviour> behaviours = new List<Behaviour>();
			clone.CollectBehaviours(behaviours, true);
			foreach (Behaviour b in behaviours) b.SendAwakeAndEnable();
			return clone;
		}

		static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.SetActiveQuietly(original.activeSelf);
			copy.layer = original.layer;
			copy.tag = original.tag;
			map[original] = copy;
			map[original.transform] = copy.transform;
			if (parent != null) copy.transform.SetParent(parent, false);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.AttachComponent(cc);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)cc).SetEnabledQuietly(b.enabled);
				map[c] = cc;
			}
			foreach (Transform child in original.transform.children) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		internal static bool Serialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
			return SerializableElement(t);
		}

		static bool SerializableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// the game's own [Serializable] classes and structs (and the engine's structs); not the framework's, nor delegates
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
			return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
		}

		// a serialized value as the engine's serializer gives it back: references into the copied tree point at the copies,
		// and a string, list, array or serializable object is never null (an empty one stands for null)
		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object obj = value as Object;
				Object mapped;
				return obj != null && map != null && map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			if (type == typeof(string)) return value ?? "";
			if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Namespace == "UnityEngine")) return value;
			if (depth >= MaxDepth) return value;
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				Array array = (Array)value ?? Array.CreateInstance(element, 0);
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				if (value != null) foreach (object item in (IList)value) list.Add(CopyValue(item, element, map, depth + 1));
				return list;
			}
			object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value ?? result, result, type, map, depth + 1);
			return result;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(type)) f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
		}

		// a component read from a bundle holds what the serializer gives back: no null string, list or serializable object
		internal static void Initialize(object target)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) == null && !typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(target, CopyValue(null, f.FieldType, null, 1));
			}
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (Serialized(f)) yield return f;
				}
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored here, so AddComponent never adds the required component; in Unity,
		/// adding a component with this attribute also adds the required one when it is missing.
		/// </summary>
		public RequireComponent(Type requiredComponent) { }
	}
}
