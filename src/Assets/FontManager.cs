using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Downloads the UI's font bundles (one a font, holding a font a size) and hands the fonts to the UIElements that name them.
/// </summary>
public class FontManager : MonoBehaviour
{
	public enum FONT_NAMES
	{
		Unknown,
		Normal,
		Bold,
	}

	public enum FONT_SIZES
	{
		Unknown,
		Small,
		Medium,
		Large,
	}

	public static FontManager Instance = null;

	private Dictionary<string, Font> fonts = new Dictionary<string, Font>();
	private bool fontsPrepared = false;
	private List<KeyValuePair<string, Action<UnityEngine.Object, string>>> waiting = new List<KeyValuePair<string, Action<UnityEngine.Object, string>>>();

	public void Awake()
	{
		if (Instance != null)
		{
			Debug.LogWarning("[FontManager] FontManager script already initialized");
		}
		Instance = this;
	}

	/// <summary>
	/// Downloads every font bundle, then calls _onPrepared; a bundle that fails leaves its font out.
	/// </summary>
	public IEnumerator PrepareFonts(Action _onPrepared)
	{
		foreach (FONT_NAMES fontName in Enum.GetValues(typeof(FONT_NAMES)))
		{
			if (fontName == FONT_NAMES.Unknown)
			{
				continue;
			}

			DownloadRequest request = WebUtils.FontQuery(fontName.ToString());
			yield return StartCoroutine(request.WaitForDownloadRequest());

			if (!string.IsNullOrEmpty(request.error) || request.AssetBundle == null)
			{
				Debug.LogWarning("[FontManager] Failed to download font " + fontName + " error=" + request.error);
				continue;
			}

			foreach (FONT_SIZES fontSize in Enum.GetValues(typeof(FONT_SIZES)))
			{
				string identifier = FontIdentifier(fontName, fontSize);
				Font font = request.AssetBundle.LoadAsset(identifier, typeof(Font)) as Font;
				if (font != null)
				{
					fonts[identifier] = font;
				}
			}
		}

		fontsPrepared = true;
		Debug.Log("[FontManager] PrepareFonts() - " + fonts.Count + " fonts ready");

		foreach (KeyValuePair<string, Action<UnityEngine.Object, string>> request in waiting)
		{
			HandFont(request.Key, request.Value);
		}
		waiting.Clear();

		if (_onPrepared != null)
		{
			_onPrepared();
		}
	}

	/// <summary>
	/// Hands the font of that name and size to _onLoaded, at once when the fonts are ready, else when they are.
	/// </summary>
	public void GetFont(FONT_NAMES _fontName, FONT_SIZES _fontSize, Action<UnityEngine.Object, string> _onLoaded)
	{
		string identifier = FontIdentifier(_fontName, _fontSize);
		if (fontsPrepared)
		{
			HandFont(identifier, _onLoaded);
		}
		else
		{
			waiting.Add(new KeyValuePair<string, Action<UnityEngine.Object, string>>(identifier, _onLoaded));
		}
	}

	private void HandFont(string _identifier, Action<UnityEngine.Object, string> _onLoaded)
	{
		Font font;
		if (fonts.TryGetValue(_identifier, out font) && _onLoaded != null)
		{
			_onLoaded(font, _identifier);
		}
	}

	private static string FontIdentifier(FONT_NAMES _fontName, FONT_SIZES _fontSize)
	{
		return _fontName + "_" + _fontSize;
	}
}
