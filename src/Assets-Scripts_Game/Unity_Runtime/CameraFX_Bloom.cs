/*
 * Wraps the main camera's BloomAndFlares image effect as a switchable photo effect with three
 * slider-driven settings. Load binds the intensity, threshold and blur-spread sliders from the
 * effect's UI scene and hides that scene. After that, Update pushes the slider values into the
 * component on every call. ProcessEvent turns UI toggle and selection events into EnableFX and
 * ShowUI calls. The state is saved and restored as a comma-separated string, and it can be
 * mirrored to and from another camera's BloomAndFlares.
 */
using UnityEngine;
using System.Globalization;

public class CameraFX_Bloom : CameraFX
{
	UISlider intensitySlider;
	UISlider threshholdSlider;
	UISlider blurSpreadSlider;

	/// <summary>
	/// Looked up by type name on Camera.main when the instance is constructed, so the main camera
	/// must already carry a BloomAndFlares; every member reads and writes this one instance.
	/// </summary>
	public UnityStandardAssets.ImageEffects.BloomAndFlares cameraFX_Component =
		(UnityStandardAssets.ImageEffects.BloomAndFlares)Camera.main.GetComponent("BloomAndFlares");

	public CameraFX_Bloom()
		: base("Photo_FX_Bloom")
	{
		FXName = "Bloom";
		DisplayName = "Bloom";

		intensitySlider.sliderValue = cameraFX_Component.bloomIntensity;
		threshholdSlider.sliderValue = cameraFX_Component.bloomThreshold;
		blurSpreadSlider.sliderValue = cameraFX_Component.sepBlurSpread;
	}

	/// <summary>
	/// Pushes the enabled flag and the three settings onto _dest's BloomAndFlares;
	/// RestoreFX_Component is the same copy in the opposite direction.
	/// </summary>
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.BloomAndFlares target =
			(UnityStandardAssets.ImageEffects.BloomAndFlares)_dest.GetComponent("BloomAndFlares");
		target.enabled = cameraFX_Component.enabled;
		target.bloomIntensity = cameraFX_Component.bloomIntensity;
		target.bloomThreshold = cameraFX_Component.bloomThreshold;
		target.sepBlurSpread = cameraFX_Component.sepBlurSpread;
	}

	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.BloomAndFlares target =
			(UnityStandardAssets.ImageEffects.BloomAndFlares)_source.GetComponent("BloomAndFlares");
		cameraFX_Component.enabled = target.enabled;
		cameraFX_Component.bloomIntensity = target.bloomIntensity;
		cameraFX_Component.bloomThreshold = target.bloomThreshold;
		cameraFX_Component.sepBlurSpread = target.sepBlurSpread;
	}

	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);

		// Sliders are bound by element name; a matching element that is not a UISlider makes the
		// cast throw, and other names are ignored.
		foreach (SceneElementInformation ele in UISceneData.elements)
		{
			UIElement element = ele.element;
			switch (ele.element.name)
			{
				case "Photo_FX_Bloom_Intensity":
					intensitySlider = (UISlider)element;
					break;
				case "Photo_FX_Bloom_Threshhold":
					threshholdSlider = (UISlider)element;
					break;
				case "Photo_FX_Bloom_BlurSpread":
					blurSpreadSlider = (UISlider)element;
					break;
				default:
					break;
			}
		}

		this.ShowUI(false);
		return true;
	}

	public override void Unload()
	{
		base.Unload();
	}

	public override void Update()
	{
		// Runs on every call, so the sliders overwrite whatever the component held; Set_FXValues
		// relies on this by writing only to the sliders.
		cameraFX_Component.bloomIntensity = intensitySlider.sliderValue;
		cameraFX_Component.bloomThreshold = threshholdSlider.sliderValue;
		cameraFX_Component.sepBlurSpread = blurSpreadSlider.sliderValue;
	}

	public override void EnableFX(bool _value)
	{
		if (_value == true)
		{
			Debug.Log("[CameraFX " + FXName + "] - Enabled");
			cameraFX_Component.enabled = _value;
		}
		else
		{
			Debug.Log("[CameraFX " + FXName + "] - Disabled");
			cameraFX_Component.enabled = _value;
		}
	}

	public override void ShowUI(bool _value)
	{
		UISceneData.hidden = !_value;

		if (_value == true)
		{
			Debug.Log("[CameraFX " + FXName + "] - Visible");
		}
		else
		{
			Debug.Log("[CameraFX " + FXName + "] - Hidden");
		}
	}

	public override bool  GetEnabledState()
	{
		return cameraFX_Component.enabled;
	}

	// ------------------------------------------------------------
	// ProcessEvent - used to process messages from UI interactions.
	// ------------------------------------------------------------
	public override bool ProcessEvent(string _eventHash, string _value, string _value2)
	{
		switch (_eventHash)
		{
			case "DropdownToggleChanged":
				Debug.Log("[CameraFX " + FXName + "] Toggled " + _value2);
				// bool.Parse throws on any _value2 that is not "true" or "false"
				// (case-insensitive).
				bool toggleState = bool.Parse(_value2);
				EnableFX(toggleState);
				break;
			case "DropdownSelectionChanged":
				bool selectedState = bool.Parse(_value2);
				ShowUI(selectedState);
				break;
			default:
				break;
		}

		return false;
	}

	public override string Get_FXValues()
	{
		// Example: enabled, intensity 0.5, threshold 0.25, spread 2.5 gives "true,0.5,0.25,2.5,";
		// invariant culture keeps '.' as the decimal mark on every locale.
		string values = cameraFX_Component.enabled.ToString().ToLower() + ",";
		values += intensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += threshholdSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += blurSpreadSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		return values;
	}

	public override void Set_FXValues(string _values)
	{
		// The trailing comma yields a fifth, empty entry that is ignored; fewer than four fields
		// throws IndexOutOfRangeException.
		string[] valueSplitter = _values.Split(',');

		bool fxState = false;
		bool successfulParse = bool.TryParse(valueSplitter[0], out fxState);
		// &= does not short-circuit, so every field is parsed; TryParse writes 0 into its out
		// slider on failure, while the enabled flag is left unchanged.
		successfulParse &= float.TryParse(valueSplitter[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensitySlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[2], NumberStyles.Float, CultureInfo.InvariantCulture, out threshholdSlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[3], NumberStyles.Float, CultureInfo.InvariantCulture, out blurSpreadSlider.sliderValue);
		if (successfulParse == true)
		{
			cameraFX_Component.enabled = fxState;
		}
		else
		{
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
		}
	}
}
