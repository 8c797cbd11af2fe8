// Stand-in for the Unity engine (UnityEngine.dll): WWW and WWWForm over real HTTP (HttpClient), the download
// cache, textures that decode and encode real images (StbImageSharp, StbImageWriteSharp), render textures,
// and Resources.Load from the Resources folder beside the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, fieldName + ".dat", "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName, mimeType));
		}

		public byte[] data { get { return Content().ReadAsByteArrayAsync().Result; } }

		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in fields) multipart.Add(new StringContent(f.Value), f.Key);
			foreach (Tuple<string, byte[], string, string> f in files)
			{
				ByteArrayContent bytes = new ByteArrayContent(f.Item2);
				bytes.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
				multipart.Add(bytes, f.Item1, f.Item3);
			}
			return multipart;
		}
	}

	public class WWW : IDisposable
	{
		// the certificate of a loopback host is taken as it is, so a local shop can serve https
		static readonly HttpClient client = new HttpClient(new HttpClientHandler
		{
			ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
				errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri.IsLoopback
		}) { Timeout = TimeSpan.FromSeconds(30) };

		static readonly List<WWW> pending = new List<WWW>();
		static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();

		readonly string urlValue;
		Task task;
		byte[] data;
		string errorValue;
		AssetBundle bundle;
		Texture2D textureValue;

		public WWW(string url) : this(url, (HttpContent)null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.Content(), null) { }
		public WWW(string url, byte[] postData) : this(url, postData != null ? new ByteArrayContent(postData) : null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData != null ? new ByteArrayContent(postData) : null, headers) { }

		WWW(string url, HttpContent content, Dictionary<string, string> headers, string cacheKey = null)
		{
			urlValue = url;
			this.cacheKey = cacheKey;
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(content != null ? HttpMethod.Post : HttpMethod.Get, url);
			}
			catch (Exception e)
			{
				errorValue = e.Message;
				task = Task.CompletedTask;
				return;
			}
			request.Content = content;
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
					{
						content.Headers.Remove(h.Key);
						content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			task = Send(request);
			lock (pending) pending.Add(this);
		}

		WWW(byte[] cached, string url)
		{
			urlValue = url;
			data = cached;
			task = Task.CompletedTask;
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
				{
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) errorValue = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (cacheKey != null) lock (cache) cache[cacheKey] = data;
				}
			}
			catch (Exception e)
			{
				errorValue = e.InnerException != null ? e.InnerException.Message : e.Message;
				data = new byte[0];
			}
		}

		// the player loop waits for the downloads in flight before it runs a frame
		internal static void WaitForPending()
		{
			WWW[] all;
			lock (pending)
			{
				all = pending.ToArray();
				pending.Clear();
			}
			foreach (WWW w in all) w.task.Wait(TimeSpan.FromSeconds(35));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string key = version + "|" + url;
			byte[] cached;
			lock (cache)
			{
				if (cache.TryGetValue(key, out cached)) return new WWW(cached, url);
			}
			return new WWW(url, null, null, key);
		}

		readonly string cacheKey;

		public static void ClearCache() { lock (cache) cache.Clear(); }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? "").Replace("+", " ")); }

		public string url { get { return urlValue; } }
		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>
		/// Only 0 or 1 here; Unity reports the fraction downloaded while the request is running.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return isDone && data != null ? data.Length : 0; } }

		public string error { get { return isDone ? errorValue : null; } }

		public byte[] bytes { get { return isDone ? data ?? new byte[0] : new byte[0]; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public Texture2D texture
		{
			get
			{
				// One texture is made and kept for later reads, unlike Unity, which allocates a
				// new Texture2D on each read of texture.
				if (textureValue == null)
				{
					textureValue = new Texture2D(2, 2);
					LoadImageIntoTexture(textureValue);
				}
				return textureValue;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (!tex.LoadImage(bytes)) tex.Blank(8, 8);
			tex.name = Path.GetFileNameWithoutExtension(new Uri(urlValue).AbsolutePath);
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && isDone && error == null) bundle = AssetBundle.FromPlaceholder(Path.GetFileNameWithoutExtension(new Uri(urlValue).AbsolutePath), text);
				return bundle;
			}
		}

		/// <summary>
		/// Empty here, unlike Unity, where Dispose aborts a download still in progress.
		/// </summary>
		public void Dispose() { }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool CleanCache() { WWW.ClearCache(); return true; }
	}

	public class TextAsset : Object
	{
		public string text = "";
		/// <summary>
		/// The text re-encoded as UTF-8, whereas Unity gives the raw contents of a .bytes file.
		/// </summary>
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
	}

	public class Texture2D : Texture
	{
		byte[] rgba;

		public TextureFormat format = TextureFormat.ARGB32;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Blank(width, height);
		}

		internal void Blank(int w, int h)
		{
			width = w;
			height = h;
			rgba = new byte[Math.Max(0, w * h * 4)];
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			try
			{
				StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				width = image.Width;
				height = image.Height;
				rgba = image.Data;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		public Color GetPixel(int x, int y)
		{
			// Coordinates out of range are always clamped here; Unity clamps or repeats them by
			// the texture's wrapMode.
			int i = ((Mathf.Clamp(y, 0, height - 1)) * width + Mathf.Clamp(x, 0, width - 1)) * 4;
			return new Color(rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
		}

		public Color[] GetPixels()
		{
			Color[] colors = new Color[width * height];
			for (int i = 0; i < colors.Length; i++) colors[i] = GetPixel(i % width, i / width);
			return colors;
		}

		public void SetPixel(int x, int y, Color c)
		{
			if (x < 0 || y < 0 || x >= width || y >= height) return;
			int i = (y * width + x) * 4;
			rgba[i] = (byte)(Mathf.Clamp01(c.r) * 255f);
			rgba[i + 1] = (byte)(Mathf.Clamp01(c.g) * 255f);
			rgba[i + 2] = (byte)(Mathf.Clamp01(c.b) * 255f);
			rgba[i + 3] = (byte)(Mathf.Clamp01(c.a) * 255f);
		}

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < colors.Length && i < width * height; i++) SetPixel(i % width, i / width, colors[i]);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int i = 0; i < colors.Length && i < blockWidth * blockHeight; i++) SetPixel(x + i % blockWidth, y + i / blockWidth, colors[i]);
		}

		public bool Resize(int width, int height) { Blank(width, height); return true; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// there is no renderer: the frame that is read is blank (opaque black)
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
			}
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;

		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Done at once here, whereas Unity's operations finish over later frames.
		/// </summary>
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}

	public static class Resources
	{
		// Resources/ beside the running program, copied there from the project's Assets/Resources
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			string file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string candidate in Directory.GetFiles(dir, file + ".*"))
			{
				Object asset = LoadFile(candidate, file);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
			}
			return null;
		}

		static Object LoadFile(string filePath, string name)
		{
			switch (Path.GetExtension(filePath).ToLowerInvariant())
			{
				case ".xml":
				case ".txt":
				case ".json":
				case ".bytes":
					return new TextAsset { name = name, text = File.ReadAllText(filePath) };
				case ".png":
				case ".jpg":
					Texture2D texture = new Texture2D(2, 2);
					if (!texture.LoadImage(File.ReadAllBytes(filePath))) texture.Blank(8, 8);
					texture.name = name;
					return texture;
				case ".wav":
				case ".ogg":
				case ".mp3":
					return new AudioClip { name = name };
				case ".mat": // a placeholder material: the text of the file names its shader
					return new Material(Shader.Find(File.ReadAllText(filePath).Trim())) { name = name };
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
