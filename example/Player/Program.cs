// The host's part of the Unity player: builds the scene, then runs frames and takes typed commands that stand for the
// device's screen, touches and keyboard. Usage: Player [--url URL] [--data DIR] [--screen WxH] [script]
// Screen coordinates in commands are pixels from the top left, as `screen` prints them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--url": Application.absoluteURL = args[++i]; break;
				case "--data": Application.persistentDataPath = Path.GetFullPath(args[++i]); break;
				case "--screen":
					string[] size = args[++i].Split('x');
					Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), true);
					break;
				default: script = args[i]; break;
			}
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

		Scene.Build();
		PlayerLoop.Step();

		TextReader input = script != null ? new StreamReader(script) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.Out.WriteLine("> " + line);
			if (!Commands.Run(line)) break;
		}
		Console.Out.Flush();
		return 0;
	}
}

static class Commands
{
	static string Rest(string line, int words)
	{
		string rest = line;
		for (int i = 0; i < words; i++) rest = rest.Substring(rest.IndexOf(' ') + 1);
		return rest;
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.Step(); }

	public static bool Run(string line)
	{
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (w[0])
		{
			case "frames": Frames(int.Parse(w[1])); break;
			case "wait": Frames(Mathf.CeilToInt(F(w[1]) / PlayerLoop.frameTime)); break;
			case "screen":
				foreach (ScreenItem item in GUI.screen) Console.Out.WriteLine("  " + item);
				break;
			case "press": Press(Rest(line, 1)); break;
			case "click": Click(new Vector2(F(w[1]), F(w[2]))); break;
			case "touch": Touches(new[] { new Vector2(F(w[1]), F(w[2])) }, new[] { new Vector2(F(w[1]), F(w[2])) }, 1); break;
			case "drag":
				Touches(new[] { new Vector2(F(w[1]), F(w[2])) }, new[] { new Vector2(F(w[3]), F(w[4])) }, w.Length > 5 ? int.Parse(w[5]) : 10);
				break;
			case "pinch":
				{
					// two fingers about a centre, moving apart (or together) from one distance to another
					Vector2 c = new Vector2(F(w[1]), F(w[2]));
					float from = F(w[3]) / 2f, to = F(w[4]) / 2f;
					Touches(new[] { c - new Vector2(from, 0f), c + new Vector2(from, 0f) }, new[] { c - new Vector2(to, 0f), c + new Vector2(to, 0f) }, w.Length > 5 ? int.Parse(w[5]) : 10);
					break;
				}
			case "tap": Tap(Rest(line, 1)); break;
			case "type":
				GUI.QueueText(Rest(line, 1));
				Frames(2);
				break;
			case "key":
				{
					KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
					int n = w.Length > 2 ? int.Parse(w[2]) : 1;
					for (int i = 0; i < n; i++)
					{
						if (i == 0) GUI.QueueKey(key);
						Input.HoldKey(key);
						PlayerLoop.Step();
					}
					Frames(1);
					break;
				}
			case "state": State(); break;
			case "tree":
				{
					GameObject root = GameObject.Find(w[1]);
					if (root == null) Console.Out.WriteLine("  nothing named " + w[1]);
					else Tree(root.transform, "  ", w.Length > 2 ? int.Parse(w[2]) : 1);
					break;
				}
			case "quit": return false;
			default: Console.Out.WriteLine("  unknown command " + w[0]); break;
		}
		return true;
	}

	// prints what the game holds now: its mode, platform, user, edition, camera and the current gun's parts
	static void State()
	{
		Mode mode = ModeManager.CurrentMode();
		Console.Out.WriteLine("  mode " + (mode != null ? mode.type + " " + mode.state : "none"));
		Console.Out.WriteLine("  platform " + SceneManager.GunType + " " + SceneManager.GunRootCategory + " " + GunModel.activeCaliber.getString());
		Console.Out.WriteLine("  user " + UserInformation.id + " " + UserInformation.userName + " free " + UIManager.GUNSTRUCTION_FREE);
		if (Camera.main != null) Console.Out.WriteLine("  camera " + Camera.main.transform.position + " " + Camera.main.transform.eulerAngles + " fov " + Camera.main.fieldOfView);
		PrintGun("gun", GunModel.currentGun);
		if (GunModel.heroGun != GunModel.currentGun) PrintGun("hero", GunModel.heroGun);
		PrintPhoto();
	}

	// what the photo mode stages: the camera's background and enabled image effects with their settings, the lights
	static void PrintPhoto()
	{
		if (Camera.main == null) return;
		Console.Out.WriteLine("  background " + Camera.main.backgroundColor);
		foreach (MonoBehaviour effect in Camera.main.GetComponents<MonoBehaviour>())
		{
			if (effect.GetType().Namespace != "UnityStandardAssets.ImageEffects" || !effect.enabled) continue;
			string fields = "";
			foreach (System.Reflection.FieldInfo f in effect.GetType().GetFields()) if (f.FieldType == typeof(float)) fields += " " + f.Name + "=" + ((float)f.GetValue(effect)).ToString("0.###");
			Console.Out.WriteLine("  effect " + effect.GetType().Name + fields);
		}
		foreach (string name in new[] { "CameraDirectional", "PornFill", "PornFill_Back", "LowResLight" })
		{
			GameObject go = GameObject.Find(name);
			Light light = go != null ? go.GetComponent<Light>() : null;
			if (light != null) Console.Out.WriteLine("  light " + name + (light.enabled ? " on " : " off ") + light.color + " intensity " + light.intensity.ToString("0.###"));
		}
	}

	static void PrintGun(string label, GunModel gun)
	{
		if (gun == null) return;
		Console.Out.WriteLine("  " + label + " " + gun.name + " msrp " + gun.gunTotalMSRP + " bundles " + gun.bundles.Count);
		Console.Out.WriteLine("  " + label + " pose " + gun.transform.position + " " + gun.transform.eulerAngles);
		foreach (GunModelPart part in gun.parts)
		{
			if (part == null || part.partInfo == null) continue;
			GunModelPart parent = part.GetParentPart();
			Console.Out.WriteLine("  part " + part.partInfo.id + " " + part.partInfo.category.name + " \"" + part.partInfo.displayName + "\" parent " +
				(parent != null && parent.partInfo != null ? parent.partInfo.id.ToString() : "-") + " at " + (part.transform.parent != null ? part.transform.parent.name : "-") +
				(part.isScratchPart ? " scratch" : "") + (part.isIncompatible ? " incompatible" : "") + Finish(part) + Animated(part));
		}
	}

	// what the part's first renderer shows: its material's shader and colour, or camo and its spread
	static string Finish(GunModelPart part)
	{
		if (part.renderers.Count == 0 || part.renderers[0] == null) return "";
		Renderer renderer = part.renderers[0].GetComponent<Renderer>();
		Material m = renderer != null ? renderer.material : null;
		if (m == null) return "";
		Texture camo = m.GetTexture("_Camo");
		return " finish " + m.name + " " + m.shader.name + (m.shader.name.Contains("Camo") && camo != null ? " " + camo.name + " spread " + m.GetFloat("_CamoSpread") : " " + m.color);
	}

	// the part's current animation clip and whether it is playing
	static string Animated(GunModelPart part)
	{
		Animation animation = part.GetComponent<Animation>();
		if (animation == null || part.currentAnimation == null) return "";
		return " animation " + part.currentAnimation + (animation.IsPlaying(part.currentAnimation) ? " playing" : "");
	}

	// prints the named object and its children to the depth asked for, as the scene holds them
	static void Tree(Transform t, string indent, int depth)
	{
		Console.Out.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " " + t.position);
		if (depth <= 0) return;
		foreach (Transform child in t) Tree(child, indent + "  ", depth - 1);
	}

	// clicks the centre of the Nth (default first) enabled control of the last frame that shows the text (or texture):
	// a button, text field or slider first, else any image or label drawn there, as a finger tapping what it sees
	static void Press(string text)
	{
		int nth = 1;
		int hash = text.LastIndexOf(" #");
		if (hash > 0 && int.TryParse(text.Substring(hash + 2), out nth)) text = text.Substring(0, hash);
		foreach (bool controlsOnly in new[] { true, false })
		{
			int seen = 0;
			foreach (ScreenItem item in GUI.screen)
			{
				bool control = item.kind == "Button" || item.kind == "TextField" || item.kind == "TextArea" || item.kind == "Slider";
				if (!item.enabled || (controlsOnly && !control) || (item.text.Trim() != text && item.texture != text)) continue;
				if (++seen < nth) continue;
				Click(item.rect.center);
				return;
			}
		}
		Console.Out.WriteLine("  no control shows " + text);
	}

	static void Click(Vector2 point)
	{
		GUI.QueueClick(point);
		Frames(2);
	}

	// fingers down at the starts, moved to the ends over the frames, then lifted; y is turned to the device's (from the bottom)
	static void Touches(Vector2[] from, Vector2[] to, int frames)
	{
		Vector2[] last = new Vector2[from.Length];
		for (int f = 0; f <= frames + 1; f++)
		{
			for (int i = 0; i < from.Length; i++)
			{
				float t = Mathf.Clamp01((float)f / Mathf.Max(1, frames));
				Vector2 p = from[i] + (to[i] - from[i]) * t;
				p = new Vector2(p.x, Screen.height - p.y);
				TouchPhase phase = f == 0 ? TouchPhase.Began : (f == frames + 1 ? TouchPhase.Ended : (p == last[i] ? TouchPhase.Stationary : TouchPhase.Moved));
				Input.AddTouch(new Touch { fingerId = i, position = p, deltaPosition = f == 0 ? Vector2.zero : p - last[i], deltaTime = PlayerLoop.frameTime, tapCount = 1, phase = phase });
				last[i] = p;
			}
			PlayerLoop.Step();
		}
		Frames(1);
	}

	// touches the screen point of a named 3D object, as a finger tapping it on the device
	static void Tap(string name)
	{
		GameObject target = GameObject.Find(name);
		if (target == null || Camera.main == null)
		{
			Console.Out.WriteLine("  nothing named " + name);
			return;
		}
		Collider collider = target.GetComponentInChildren<Collider>();
		Vector3 world = collider != null ? collider.bounds.center : target.transform.position;
		Vector3 screen = Camera.main.WorldToScreenPoint(world);
		Vector2 p = new Vector2(screen.x, Screen.height - screen.y);
		Touches(new[] { p }, new[] { p }, 1);
		Frames(1); // the modes read the click in the frame after the finger lifts
	}
}
