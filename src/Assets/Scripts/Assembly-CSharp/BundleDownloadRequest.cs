using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class BundleDownloadRequest
{
	private WWW www = null;
	
	private string _url = null;
	private int _revision = 0;

	public BundleDownloadRequest(string url, int revision)
	{
		// The revision goes both into the query string and into the cache version; for example,
		// url "a" with revision 3 becomes "a?version=3".
		_url = url + "?version=" + revision;
		_revision = revision;
	}
	
	public string Error { get; private set; }
	public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
	public bool HasBundle { get { return www != null && www.assetBundle != null; } }
	public string URL { get { return _url; } }
	public bool Success { get { return !HasError && HasBundle; } }

	public AssetBundle Bundle { get { return HasBundle ? www.assetBundle : null; } }
	
	public IEnumerator WaitForDownloadRequest()
	{
		// Error is reset to an empty string, which HasError treats as no error. If
		// LoadFromCacheOrDownload returns null, Success is false only because HasBundle is false.
		Error = string.Empty;
		
		while (!Caching.ready)
			yield return null;
		
		www = WWW.LoadFromCacheOrDownload(_url, _revision);
		if (www == null)
			yield break;
		
		// Cached Device. Delay download for two minutes.
		if (WebUtils._CrackedDevice)
			yield return new WaitForSeconds(120);

		// Wait for the download to finish.
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			//security error?
			if (www.assetBundle == null || WebUtils._CrackedDevice)
			{
				Debug.LogWarning("[ImageBundleDownloadRequest] Error downloading: " + www.url + " Returned null asset bundle");
				Error = "Null Asset Returned";
				yield break;
			}
		}
		else
		{
			Debug.LogWarning("[ImageBundleDownloadRequest] Error downloading: " + www.url);
			Error = www.error;
			yield break;
		}		
	}

	/// <summary>
	/// Returns null before a bundle is held, after CleanUp, or when the bundle has no Texture2D
	/// with that name.
	/// </summary>
	public Texture2D LoadTexture2D(string name)
	{
		Texture2D texture = null;
		if (www != null && www.assetBundle != null)
		{
			texture = www.assetBundle.LoadAsset(name, typeof(Texture2D)) as Texture2D;
		}
		
		return texture;
	}
	
	public void CleanUp()
	{
		if (www != null)
		{
			if (www.assetBundle != null)
			{
				// Unload(false) keeps textures already returned by LoadTexture2D usable after
				// cleanup.
				www.assetBundle.Unload(false);
			}	
			
			www.Dispose();
			www = null;
		}
		
		Resources.UnloadUnusedAssets();
	}
}
