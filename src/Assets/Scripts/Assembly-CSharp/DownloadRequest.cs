using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class DownloadRequest
{
	protected WWW www = null;
	
	protected Texture2D image = null;
	
	protected float timeout;
	
	public DownloadRequest(string _url,float _timeout = 120.0f)
	{
		url = _url;
		form = null;
		error = null;
		timeout = _timeout;
	}	
	public DownloadRequest(string _url,WWWForm _form,float _timeout = 120.0f)
	{
		url = _url;
		form = _form;
		error = null;
		timeout = _timeout;
	}	

	public DownloadRequest(string _url,Texture2D _image,float _timeout = 120.0f)
	{
		url = _url;
		form = null;
		error = null;
		timeout = _timeout;
		image = _image;
	}

	public string url { get; protected set; }
	public WWWForm form { get; protected set; }
	public string error { get; protected set; }
	
	public virtual string Text
	{ get { return www != null ? www.text : string.Empty; } }

	public AssetBundle AssetBundle
	{ get { return www.assetBundle; } }

	/// <summary>
	/// False before the request has started.
	/// </summary>
	public bool IsDone
	{ get { return www != null && www.isDone; } }
	
	public string Error
	{ get { return www.error; } }
	
	public void WWWDispose()
	{
		www.Dispose();
	}

	public virtual IEnumerator WaitForDownloadRequest()
	{
		// A WWWForm makes the request a POST; without one it is a GET.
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
		
		if (String.IsNullOrEmpty(www.error) && !WebUtils._CrackedDevice)
		{
			Debug.Log ("[DownloadRequest] Finished downloading (" + deltaTime + ") : " + www.url);
			
			
			if (image != null)
			{

				// Writes the downloaded image into the texture given to the constructor, so the
				// caller's own reference receives it.
				www.LoadImageIntoTexture(image);

			}
		}
		else
		{
			Debug.LogWarning("[DownloadRequest] Error downloading: " + www.url);
			error = www.error;
		}
	}
}
