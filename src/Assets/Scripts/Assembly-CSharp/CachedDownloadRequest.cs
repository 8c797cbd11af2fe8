/*
 * Extends DownloadRequest with a PlayerPrefs cache of response text. WaitForDownloadRequest first
 * looks for an entry under CacheKey; if one exists, it is unzipped into CacheText and no request
 * is sent. Otherwise the download runs as in the base class, and non-empty text is
 * gzip-compressed, Base64-encoded and stored under CacheKey. A static set of the written keys is
 * mirrored into one PlayerPrefs string, which lets ClearCachedDownloadQueries delete every cached
 * entry. ReadCachedQuery must load that set before WriteCachedQuery adds to it.
 */
using System;
using System.Text;
using System.IO;
using Unity.IO.Compression;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CachedDownloadRequest : DownloadRequest
{
	/// <summary>
	/// Shared by all instances and loaded lazily from PlayerPrefs; null means it has not been read
	/// yet or was just cleared.
	/// </summary>
	static HashSet<string> cached_query_keys;
	static string CACHED_QUERY_KEY = "cached_queries";
	static char CACHED_QUERY_DELIMITER = ';';

	public string CacheKey { get; protected set; }

	private string CacheText = null;

	public CachedDownloadRequest(string _url, string _cacheKey, float _timeout = 120.0f) : base(_url,_timeout)
	{ CacheKey = _cacheKey; } 

	public CachedDownloadRequest(string _url, WWWForm _form, string _cacheKey, float _timeout = 120.0f) : base(_url,_form, _timeout)
	{ CacheKey = _cacheKey; }

	public CachedDownloadRequest(string _url, Texture2D _image, string _cacheKey, float _timeout = 120.0f) : base(_url,_image, _timeout)
	{ CacheKey = _cacheKey; }

	public override string Text { get { return !string.IsNullOrEmpty(CacheText) ? CacheText : www.text;} }

	public override IEnumerator WaitForDownloadRequest()
	{
		// Loads the key set first, so WriteCachedQuery further down finds it non-null.
		ReadCachedQuery(); 
		// An empty CacheKey turns off both reading from and writing to the cache.
		if (!string.IsNullOrEmpty(CacheKey) && PlayerPrefs.HasKey(CacheKey))
		{
			Log("A");
			string read = PlayerPrefs.GetString(CacheKey);
			Log("B");
			CacheText = Unzip(read);
			Log("READ PLAYERPREF: CacheKey=" + CacheKey + " Uncompressed Length=" + CacheText.Length / 1000 + " Compressed Length=" + read.Length / 1000);
			// On a cache hit the coroutine ends here: no request is sent, error stays null and www
			// stays null.
			yield break;
		}
		
		if (form != null)
			www = new WWW(url, form);
		else
			www = new WWW(url);
		
		if (www == null)
			yield break;
		
		//time the download so we can spot any other bottlenecks
		float startTime = Time.time;

		// Cached Device. Delay download for two minutes.
		if (WebUtils._CrackedDevice)
			yield return new WaitForSeconds(120);

		//wait for the download to finish
		yield return www;
		
		float deltaTime = Time.time - startTime;
		
		// As in the base class, success needs no error and the cracked-device flag unset; only a
		// successful response is cached.
		if (String.IsNullOrEmpty(www.error) && !WebUtils._CrackedDevice)
		{
			Debug.Log ("[DownloadRequest] Finished downloading (" + deltaTime + ") : " + www.url);
			
			
			if (image != null)
			{
				
				www.LoadImageIntoTexture(image);
				
			}
			
			if (!string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(CacheKey))
			{
				Log("1");
				string zipString = Zip(Text);
				Log("2");
				Log("WRITING TO FILE: CacheKey=" + CacheKey + " Uncompressed Length=" + Text.Length / 1000 + " Compressed Length=" + zipString.Length / 1000);
				Log("3");
				WriteCachedQuery(CacheKey, zipString);
				Log("4");
			}
		}
		else
		{
			Debug.LogWarning("[DownloadRequest] Error downloading: " + www.url);
			error = www.error;
		}
	}

	/// <summary>
	/// Copies in 4096-byte chunks until Read returns 0 at the end of the stream.
	/// </summary>
	public static void CopyTo(Stream src, Stream dest) {
		byte[] bytes = new byte[4096];
		
		int cnt;
		
		while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
			dest.Write(bytes, 0, cnt);
		}
	}
	
	/// <summary>
	/// Zip and Unzip are inverses: UTF-8 bytes, then gzip, then Base64, so the result fits a
	/// PlayerPrefs string.
	/// </summary>
	public static string Zip(string str) {
		byte[] bytes = Encoding.UTF8.GetBytes(str);
		
		using (var source = new MemoryStream(bytes))
		{
			using (var dest = new MemoryStream())
			{
				// The GZip stream is disposed before dest.ToArray runs, which flushes its final
				// compressed block into dest.
				using (var gz = new GZipStream(dest, CompressionMode.Compress))
				{
		            CopyTo(source, gz);
		        }
		        return Convert.ToBase64String(dest.ToArray());
		    }
		}
	}
	
	public static string Unzip(string str) {
		// Convert.FromBase64String throws a FormatException on text that is not Base64.
		byte[] bytes = Convert.FromBase64String(str);
		
		using (var source = new MemoryStream(bytes))
		{
			using (var dest = new MemoryStream())
			{
				using (var gz = new GZipStream(source, CompressionMode.Decompress))
				{
		            CopyTo(gz, dest);
		        }
		        return Encoding.UTF8.GetString(dest.ToArray());
		    }
		}
	}

	private void ReadCachedQuery()
	{
		if (cached_query_keys == null)
		{
			cached_query_keys = new HashSet<string>();
			
			string csv = PlayerPrefs.GetString(CACHED_QUERY_KEY, string.Empty);
			
			if (!string.IsNullOrEmpty(csv))
			{
				// The stored form ends each key with ';', for example "a;b;". Split therefore also
				// yields an empty entry, which joins the set; ClearCachedDownloadQueries skips
				// empty entries.
				string[] arr = csv.Split(CACHED_QUERY_DELIMITER);
				foreach (string entry in arr)
				{
					cached_query_keys.Add(entry);
				}
			}
		}
	}
	private void WriteCachedQuery(string _key, string _value)
	{
		if (cached_query_keys != null)
		{
			// Write the result to player prefs.
			PlayerPrefs.SetString(CacheKey, _value);
			// The HashSet holds each key once, so caching an existing key again only overwrites
			// its stored value.
			cached_query_keys.Add(_key);
			
			string csv = string.Empty;
			// The whole delimited list is rebuilt and rewritten after every insert.
			foreach (string entry in cached_query_keys)
			{
				csv += entry + CACHED_QUERY_DELIMITER;
			}
			
			PlayerPrefs.SetString(CACHED_QUERY_KEY, csv);
		}
		else
		{
			LogError("Attempting to write cached query before reading!");
		}
	}

	public static void ClearCachedDownloadQueries()
	{
		string csv = PlayerPrefs.GetString(CACHED_QUERY_KEY, string.Empty);
		
		if (!string.IsNullOrEmpty(csv))
		{
			string[] arr = csv.Split(CACHED_QUERY_DELIMITER);
			foreach (string entry in arr)
			{
				if (!string.IsNullOrEmpty(entry))
				{
					if (PlayerPrefs.HasKey(entry))
					{
						PlayerPrefs.DeleteKey(entry);
						Log("Cleared key="+entry);
					}
					else
					{
						LogError("Unable to find key="+entry);
					}
				}
			}
			// Nulling the set makes the next request reread the list from PlayerPrefs, which is
			// deleted just below.
			cached_query_keys = null;
		}
		if (PlayerPrefs.HasKey(CACHED_QUERY_KEY))
		{
			PlayerPrefs.DeleteKey(CACHED_QUERY_KEY);
		}
	}


	/// <summary>
	/// Log discards its message; only LogError writes to the Unity console.
	/// </summary>
	public static void Log(string str){ }
	public static void LogError(string str){ Debug.LogError("CachedDownload:"+str);}
}
