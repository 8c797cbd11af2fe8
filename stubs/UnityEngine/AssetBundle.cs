// Stand-in for the Unity engine (UnityEngine.dll): asset bundles. A placeholder bundle is a small JSON text that
// describes what the real bundle holds, since the art itself is not here:
//   { "prefabs": [ node, ... ], "textures": [ "name", ... ], "fonts": [ "name", ... ] }
//   node: { "name", "active", "layer", "tag", "position": [x,y,z], "rotation": [x,y,z] (euler), "scale": [x,y,z],
//           "mesh": [x,y,z] (a box mesh of that size, with a renderer), "materials": [ "name", ... ], "shader": "name"
//           (the materials' shader, Diffuse if not given),
//           "collider": [x,y,z] or true (a box collider, the mesh's size), "animations": { "clip": seconds },
//           "components": [ { "type": "TypeName", "fields": { "field": value } } ], "children": [ node, ... ] }
// A field value may be a number, string (an enum's name), bool, [x,y,z(,w)] for vectors and colours, an object for
// a serializable class, a list, or "@path/from/the/prefab/root" for a reference to an object of the tree.
// Textures are blank; meshes are boxes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset;
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		Object main;

		public Object mainAsset { get { return main; } }

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		public Object LoadAsset(string name, Type type)
		{
			Object asset;
			if (name != null && assets.TryGetValue(name, out asset) && type.IsInstanceOfType(asset)) return asset;
			return null;
		}

		/// <summary>
		/// The asset is loaded before the request is returned; in Unity the load runs in the
		/// background and asset is read once the request is done.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { asset = LoadAsset(name, type) }; }
		public bool Contains(string name) { return assets.ContainsKey(name); }
		/// <summary>
		/// Only marks the bundle destroyed and ignores unloadAllLoadedObjects; Unity with true also
		/// destroys the assets already loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }

		internal static AssetBundle FromPlaceholder(string bundleName, string json)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json);
			}
			catch (JsonException)
			{
				return null;
			}
			if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
			AssetBundle bundle = new AssetBundle { name = bundleName };
			JsonElement list;
			if (doc.RootElement.TryGetProperty("prefabs", out list))
			{
				foreach (JsonElement node in list.EnumerateArray())
				{
					GameObject prefab = new PrefabReader().Read(node);
					bundle.Add(prefab.name, prefab);
				}
			}
			if (doc.RootElement.TryGetProperty("textures", out list))
			{
				foreach (JsonElement t in list.EnumerateArray())
				{
					Texture2D texture = new Texture2D(8, 8) { name = t.GetString() };
					bundle.Add(texture.name, texture);
				}
			}
			if (doc.RootElement.TryGetProperty("fonts", out list))
			{
				foreach (JsonElement f in list.EnumerateArray()) bundle.Add(f.GetString(), new Font(f.GetString()));
			}
			return bundle;
		}

		void Add(string name, Object asset)
		{
			if (main == null) main = asset;
			assets[name] = asset;
			if (!name.EndsWith(".prefab") && asset is GameObject) assets[name + ".prefab"] = asset;
		}
	}

	// builds a prefab's game object tree from its JSON description; references are resolved once the tree stands
	class PrefabReader
	{
		readonly List<Action> references = new List<Action>();
		GameObject root;

		public GameObject Read(JsonElement node)
		{
			root = Node(node, null);
			foreach (Action resolve in references) resolve();
			foreach (Component c in root.GetComponentsInChildren<Component>(true)) ObjectCopier.Initialize(c);
			return root;
		}

		GameObject Node(JsonElement node, Transform parent)
		{
			GameObject go = new GameObject(Str(node, "name", "GameObject"), true);
			if (root == null) root = go;
			if (parent != null) go.transform.SetParent(parent, false);
			JsonElement v;
			if (node.TryGetProperty("active", out v)) go.SetActiveQuietly(v.GetBoolean());
			if (node.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (node.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (node.TryGetProperty("position", out v)) go.transform.localPosition = Vec(v);
			if (node.TryGetProperty("rotation", out v)) go.transform.localRotation = Quaternion.Euler(Vec(v));
			if (node.TryGetProperty("scale", out v)) go.transform.localScale = Vec(v);
			Vector3 meshSize = Vector3.zero;
			if (node.TryGetProperty("mesh", out v))
			{
				meshSize = Vec(v);
				go.AddComponent<MeshFilter>().mesh = new Mesh { name = go.name, bounds = new Bounds(Vector3.zero, meshSize) };
				MeshRenderer renderer = go.AddComponent<MeshRenderer>();
				List<Material> materials = new List<Material>();
				Shader shader = Shader.Find(Str(node, "shader", "Diffuse"));
				JsonElement names;
				if (node.TryGetProperty("materials", out names))
				{
					foreach (JsonElement n in names.EnumerateArray()) materials.Add(new Material(shader) { name = n.GetString() });
				}
				if (materials.Count == 0) materials.Add(new Material(shader) { name = go.name });
				renderer.materials = materials.ToArray();
			}
			if (node.TryGetProperty("collider", out v))
			{
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.size = v.ValueKind == JsonValueKind.Array ? Vec(v) : meshSize;
			}
			if (node.TryGetProperty("animations", out v))
			{
				Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
				foreach (JsonProperty clip in v.EnumerateObject())
				{
					AnimationClip c = new AnimationClip { name = clip.Name, length = (float)clip.Value.GetDouble() };
					animation.AddClip(c, clip.Name);
					if (animation.clip == null) animation.clip = c;
				}
			}
			if (node.TryGetProperty("components", out v))
			{
				foreach (JsonElement c in v.EnumerateArray())
				{
					Type type = FindType(Str(c, "type", ""));
					if (type == null)
					{
						Debug.LogWarning("[AssetBundle] unknown component type " + Str(c, "type", ""));
						continue;
					}
					Component component = go.GetComponent(type);
					if (component == null || !(component is Animation)) component = go.AddComponent(type);
					JsonElement fields;
					if (c.TryGetProperty("fields", out fields)) SetFields(component, fields);
				}
			}
			if (node.TryGetProperty("children", out v))
			{
				foreach (JsonElement child in v.EnumerateArray()) Node(child, go.transform);
			}
			return go;
		}

		void SetFields(object target, JsonElement fields)
		{
			foreach (JsonProperty p in fields.EnumerateObject())
			{
				FieldInfo f = target.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f == null)
				{
					Debug.LogWarning("[AssetBundle] " + target.GetType().Name + " has no field " + p.Name);
					continue;
				}
				object t = target;
				Value(p.Value, f.FieldType, value => f.SetValue(t, value));
			}
		}

		// converts a JSON value to the field's type and hands it on; references wait until the tree stands
		void Value(JsonElement v, Type type, Action<object> set)
		{
			if (v.ValueKind == JsonValueKind.String && v.GetString().StartsWith("@") && (typeof(Object).IsAssignableFrom(type)))
			{
				string path = v.GetString().Substring(1);
				references.Add(() => set(Resolve(path, type)));
				return;
			}
			if (v.ValueKind == JsonValueKind.Null) { set(null); return; }
			if (type == typeof(string)) { set(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()); return; }
			if (type == typeof(bool)) { set(v.GetBoolean()); return; }
			if (type == typeof(int)) { set(v.GetInt32()); return; }
			if (type == typeof(float)) { set((float)v.GetDouble()); return; }
			if (type == typeof(double)) { set(v.GetDouble()); return; }
			if (type.IsEnum) { set(v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32())); return; }
			if (type == typeof(Vector3)) { set(Vec(v)); return; }
			if (type == typeof(Vector2)) { Vector3 p = Vec(v); set(new Vector2(p.x, p.y)); return; }
			if (type == typeof(Color)) { float[] c = Floats(v); set(new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f)); return; }
			if (type == typeof(Rect)) { float[] r = Floats(v); set(new Rect(r[0], r[1], r[2], r[3])); return; }
			if (type == typeof(Quaternion)) { set(Quaternion.Euler(Vec(v))); return; }
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				int count = v.GetArrayLength();
				object[] items = new object[count];
				int index = 0;
				foreach (JsonElement item in v.EnumerateArray())
				{
					int i = index++;
					Value(item, element, value => items[i] = value);
				}
				Action fill = () =>
				{
					if (type.IsArray)
					{
						Array array = Array.CreateInstance(element, count);
						for (int i = 0; i < count; i++) array.SetValue(items[i], i);
						set(array);
					}
					else
					{
						IList list = (IList)Activator.CreateInstance(type);
						foreach (object item in items) list.Add(item);
						set(list);
					}
				};
				fill();
				references.Add(fill);
				return;
			}
			if (v.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
			{
				object instance = Activator.CreateInstance(type, true);
				SetFields(instance, v);
				set(instance);
				return;
			}
			Debug.LogWarning("[AssetBundle] can't set a " + type.Name + " from " + v.GetRawText());
		}

		Object Resolve(string path, Type type)
		{
			Transform t = path == "" || path == root.name ? root.transform : (path.StartsWith(root.name + "/") ? root.transform.Find(path.Substring(root.name.Length + 1)) : root.transform.Find(path));
			if (t == null)
			{
				Debug.LogWarning("[AssetBundle] no object at " + path + " in " + root.name);
				return null;
			}
			if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
			return t.gameObject.GetComponent(type);
		}

		static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type t in a.GetTypes())
				{
					if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) return t;
				}
			}
			return null;
		}

		static string Str(JsonElement e, string key, string fallback)
		{
			JsonElement v;
			return e.TryGetProperty(key, out v) ? v.GetString() : fallback;
		}

		static float[] Floats(JsonElement v)
		{
			List<float> list = new List<float>();
			foreach (JsonElement x in v.EnumerateArray()) list.Add((float)x.GetDouble());
			return list.ToArray();
		}

		static Vector3 Vec(JsonElement v)
		{
			float[] f = Floats(v);
			return new Vector3(f.Length > 0 ? f[0] : 0f, f.Length > 1 ? f[1] : 0f, f.Length > 2 ? f[2] : 0f);
		}
	}
}
