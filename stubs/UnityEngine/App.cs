// Stand-in for the Unity engine (UnityEngine.dll): the application, PlayerPrefs saved to a file in
// persistentDataPath, and the device (Handheld, SystemInfo, the Android Java bridge), which keep what is
// set on them and do nothing else. Application.OpenURL prints and records the URL; the Java bridge prints its calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	public static class Application
	{
		// set by the host: the data folder and the page URL the player was started from
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "Gunstruction");
		public static string absoluteURL = "";
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static readonly List<string> openedURLs = new List<string>();

		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Returns true whatever platform is set to; Unity gives true only on mobile players such
		/// as Android or iOS.
		/// </summary>
		public static bool isMobilePlatform { get { return true; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static int targetFrameRate = 30;
		public static bool runInBackground;

		/// <summary>
		/// Adds the URL to openedURLs and prints it, opening nothing; Unity hands the URL to the
		/// system's browser or handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Console.Out.WriteLine("[Application] OpenURL " + url);
		}

		/// <summary>
		/// Empty, so the program keeps running; Unity closes the player outside the editor.
		/// </summary>
		public static void Quit() { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		// one "key<TAB>type<TAB>value" line a key, values escaped
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					values = new Dictionary<string, string>();
					loadedFrom = FilePath;
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
						}
					}
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else b.Append(s[i]);
			}
			return b.ToString();
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		/// <summary>
		/// Every setter and delete writes the whole file at once; Unity keeps changes in memory
		/// until Save or a normal quit.
		/// </summary>
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Save(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int i; return int.TryParse(GetString(key, null), out i) ? i : defaultValue; }
		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			float f;
			return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : defaultValue;
		}
		public static void SetFloat(string key, float value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier = "stand-in-device";
		public static string deviceModel = "stand-in";
	}

	// the device's activity indicator: keeps whether it is shown
	public static class Handheld
	{
		public static bool activityIndicatorShown;
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { activityIndicatorShown = true; }
		public static void StopActivityIndicator() { activityIndicatorShown = false; }
	}

	// the Android Java bridge: records and prints the calls made through it and answers nothing
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<string> calls = new List<string>();
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Call(string methodName, params object[] args)
		{
			calls.Add(className + "." + methodName + "(" + string.Join(", ", args) + ")");
			Debug.Log("[AndroidJavaObject] " + calls[calls.Count - 1]);
		}
		public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
		/// <summary>
		/// Gives default(T) for any type but AndroidJavaObject, whose result only names the field;
		/// Unity reads the Java static field.
		/// </summary>
		public T GetStatic<T>(string fieldName)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + fieldName);
			return default(T);
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
