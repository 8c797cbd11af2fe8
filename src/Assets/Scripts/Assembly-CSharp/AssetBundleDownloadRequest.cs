/*
 * Describes one asset bundle download and runs it as a coroutine. A constructor records the bundle
 * name, the revision and one of two callback kinds. WaitForDownloadRequest then fetches the bundle
 * through Unity's cache, keyed by that revision, loads the GameObject asset named after the
 * bundle, and hands either that asset or the whole bundle to the registered callbacks. On a
 * reported failure, ErrorOccurred stores the message and calls the callbacks with a null object.
 * Both the success path and the failure path clear the bundle's entry in WebUtils' downloading
 * list. After the callbacks return, the bundle is unloaded with Unload(false), so a bundle handed
 * out through returnBundle must be used inside the callback.
 */
using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class AssetBundleDownloadRequest
{
	public delegate void AssetDownloadedCallback(UnityEngine.Object _object,string _identifier);
	public delegate void AssetBundleDownloadedCallback(UnityEngine.Object _object,string _identifier,BundleInformation _bundleInfo);
	
	public AssetDownloadedCallback callback;
	/// <summary>
	/// Set only by the third constructor; it receives the BundleInformation as well as the object
	/// and name.
	/// </summary>
	public AssetBundleDownloadedCallback callbackAB;//added for ab manager
	public string bundleName;
	public int revision;
	
	public string error;
	public float timeout;
	
	/// <summary>
	/// When true, callbacks receive the AssetBundle itself instead of the GameObject loaded from
	/// it.
	/// </summary>
	public bool returnBundle = false;
	
	/// <summary>
	/// Stays null unless the third constructor is used, and is passed through unchanged to
	/// callbackAB.
	/// </summary>
	public BundleInformation bundle;//added for ab manager
	
	//for prefabs
	public AssetBundleDownloadRequest(PrefabInformation _prefab,AssetDownloadedCallback _callback,bool _returnBundle = false,float _timeout = 120.0f)
	{		
		bundleName = _prefab.name;
		// The revision becomes the cache version, so changing Revision.ClearCacheModifier makes
		// every prefab request built here miss copies cached under the old value.
		revision = _prefab.revision + Revision.ClearCacheModifier;

		if (_callback != null)
			callback += _callback;
		
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}
	//for custom bundles
	public AssetBundleDownloadRequest(string _name, int _revision, AssetDownloadedCallback _callback,bool _returnBundle = false,float _timeout = 120.0f)
	{
		bundleName = _name;
		revision = _revision;
		
		if (_callback != null)
			callback += _callback;
		
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}
	//added for ab manager
	public AssetBundleDownloadRequest(string _name, int _revision, AssetBundleDownloadedCallback _callback, BundleInformation _bundle,bool _returnBundle = false,float _timeout = 120.0f)
	{
		bundleName = _name;
		revision = _revision;
		
		bundle = _bundle;
		
		if (_callback != null)
			callbackAB += _callback;
		
		error = null;
		timeout = _timeout;
		returnBundle = _returnBundle;
	}
	
	public IEnumerator WaitForDownloadRequest()
	{
		// LoadFromCacheOrDownload needs the cache to be ready, so the coroutine polls once per
		// frame until it is.
		while (!Caching.ready)
			yield return null;
		
		string url = WebUtils.AssetBundleURL(bundleName,revision);
		
		// The revision doubles as the cache version: a cached copy with the same version is
		// reused, and any other value triggers a fresh download.
		WWW www = WWW.LoadFromCacheOrDownload (url, revision);
		
		// If no WWW object comes back, the coroutine ends without calling any callback or clearing
		// the downloading entry.
		if (www == null)
			yield break;

		// Cached Device. Delay asset bundle load for two minutes.
		if (WebUtils._CrackedDevice)
			yield return new WaitForSeconds(120);
		
		//wait for the download to finish
		yield return www;
		// An empty error still counts as a failure when no bundle was produced or
		// WebUtils._CrackedDevice is set; both cases reach ErrorOccurred with a fixed message.
		if (String.IsNullOrEmpty(www.error))
		{
			//security error?
			if (www.assetBundle == null || WebUtils._CrackedDevice)
			{
				Debug.LogWarning("[AssetBundleDownloadRequest] Error downloading: " + www.url + " Returned null asset bundle");
				ErrorOccurred("Null Asset Returned");
				yield break;
			}
		}
		else
		{
			Debug.LogWarning("[AssetBundleDownloadRequest] Error downloading: " + www.url);
			ErrorOccurred(www.error);
			yield break;
		}

		AssetBundle assetBundle = www.assetBundle;
		// The asset is looked up by the bundle's own name as a GameObject, so the bundle must
		// contain an asset of that name, or request.asset is null.
		AssetBundleRequest request = assetBundle.LoadAssetAsync(bundleName, typeof(GameObject));
		yield return request;

		WebUtils.RemoveDownloadingAssetBundle(bundleName);
		
		Debug.Log ("[AssetBundleDownloadRequest] Finished downloading: " + www.url + " Sending downloaded callback(s)");
		
		// Both callback kinds fire when both are set, each receiving either the bundle or the
		// loaded asset according to returnBundle.
		if (callback != null)
		{
			if (returnBundle)
				callback(assetBundle,bundleName);
			else
				callback(request.asset,bundleName);
		}
		if (callbackAB != null)
		{
			if (returnBundle)
				callbackAB(assetBundle,bundleName,bundle);
			else
				callbackAB(request.asset,bundleName,bundle);
		}
		
		// Unload(false) drops the bundle data but keeps objects already loaded, so request.asset
		// stays valid for callbacks that kept it.
		assetBundle.Unload(false);
		www.Dispose();
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// The error is stored before the callbacks run, so they can read it from the request; each
	/// callback receives null in place of an object.
	/// </summary>
	private void ErrorOccurred(string _error)
	{
		error = _error;
		
		// Send a null asset downloaded callback if the asset failed to download.
		if (callback != null)
			callback(null,bundleName);
		if (callbackAB != null)
			callbackAB(null,bundleName,bundle);
		
		WebUtils.RemoveDownloadingAssetBundle(bundleName);
	}
}
