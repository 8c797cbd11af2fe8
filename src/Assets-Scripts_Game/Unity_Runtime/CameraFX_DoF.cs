/*
 * Wraps the main camera's DepthOfField image effect as a switchable photo effect with four
 * slider-driven settings: focal length, focal size, aperture and maximum blur size. Load binds the
 * sliders by element name from the effect's UI scene and hides the scene. After that, Update
 * copies the slider values into the component on every call. UI toggle and selection events drive
 * EnableFX and ShowUI. Get_FXValues and Set_FXValues save and restore the enabled flag and the
 * four values as comma-separated text. Copy and Restore mirror the same five fields to and from
 * another camera's DepthOfField.
 */
using UnityEngine;
using System.Globalization;

public class CameraFX_DoF : CameraFX
{
	/// <summary>
	/// Resolved on Camera.main at construction, so the main camera must carry a DepthOfField before
	/// this class is created.
	/// </summary>
	public UnityStandardAssets.ImageEffects.DepthOfField cameraFX_Component =
		(UnityStandardAssets.ImageEffects.DepthOfField)Camera.main.GetComponent("DepthOfField");

	UISlider focalLenSlider;
	UISlider focalSizeSlider;
	UISlider apertureSlider;
	/// <summary>
	/// Despite its name, this holds the UISlider for the component's maxBlurSize, not a number.
	/// </summary>
	UISlider maxBlurSize;
	
	public CameraFX_DoF()
		: base("Photo_FX_DoF")
	{
		FXName = "Depth Of Field";
		DisplayName = "Depth Of Field";

		focalLenSlider.sliderValue = cameraFX_Component.focalLength;
		focalSizeSlider.sliderValue = cameraFX_Component.focalSize;
		apertureSlider.sliderValue = cameraFX_Component.aperture;
		maxBlurSize.sliderValue = cameraFX_Component.maxBlurSize;
	}

	/// <summary>
	/// Pushes enabled and the four settings onto _dest's DepthOfField; RestoreFX_Component below
	/// copies the same five fields back into the main camera's.
	/// </summary>
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.DepthOfField target =
			(UnityStandardAssets.ImageEffects.DepthOfField)_dest.GetComponent("DepthOfField");
		target.enabled = cameraFX_Component.enabled;
		target.focalLength = cameraFX_Component.focalLength;
		target.focalSize = cameraFX_Component.focalSize;
		target.aperture = cameraFX_Component.aperture;
		target.maxBlurSize = cameraFX_Component.maxBlurSize;
	}

	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.DepthOfField target =
			(UnityStandardAssets.ImageEffects.DepthOfField)_source.GetComponent("DepthOfField");
		cameraFX_Component.enabled = target.enabled;
		cameraFX_Component.focalLength = target.focalLength;
		cameraFX_Component.focalSize = target.focalSize;
		cameraFX_Component.aperture = target.aperture;
		cameraFX_Component.maxBlurSize = target.maxBlurSize;
	}

	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);

		foreach (SceneElementInformation ele in UISceneData.elements)
		{
			UIElement element = ele.element;
			// Each of the four names binds one slider; a matched element that is not a UISlider
			// makes the cast throw, and unmatched names are skipped.
			switch (ele.element.name)
			{
				case "Photo_FX_DoF_FocalLen":
					focalLenSlider = (UISlider)element;
					break;
				case "Photo_FX_DoF_FocalSize":
					focalSizeSlider = (UISlider)element;
					break;
				case "Photo_FX_DoF_Aperture":
					apertureSlider = (UISlider)element;
					break;
				case "Photo_FX_DoF_BlurSize":
					maxBlurSize = (UISlider)element;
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
		// Sliders overwrite the component on every call, so changes made to the component by other
		// code last only until the next Update.
		cameraFX_Component.focalLength = focalLenSlider.sliderValue;
		cameraFX_Component.focalSize = focalSizeSlider.sliderValue;
		cameraFX_Component.aperture = apertureSlider.sliderValue;
		cameraFX_Component.maxBlurSize = maxBlurSize.sliderValue;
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
				// bool.Parse throws on any _value2 other than "true" or "false"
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
		string values = cameraFX_Component.enabled.ToString().ToLower() + ",";
		// Example: enabled, focal length 10, focal size 0.05, aperture 0.5, blur size 2 gives
		// "true,10,0.05,0.5,2,", with invariant '.' decimals.
		values += focalLenSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += focalSizeSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += apertureSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += maxBlurSize.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		return values;
	}

	public override void Set_FXValues(string _values)
	{
		// The trailing comma makes six entries, the last empty and ignored; fewer than five fields
		// throws IndexOutOfRangeException.
		string[] valueSplitter = _values.Split(',');

		bool fxState = false;
		bool successfulParse = bool.TryParse(valueSplitter[0], out fxState);
		// All four floats are parsed whatever happens earlier; a failed field writes 0 into its
		// slider, and the enabled flag is then not applied.
		successfulParse &= float.TryParse(valueSplitter[1], NumberStyles.Float, CultureInfo.InvariantCulture, out focalLenSlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[2], NumberStyles.Float, CultureInfo.InvariantCulture, out focalSizeSlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[3], NumberStyles.Float, CultureInfo.InvariantCulture, out apertureSlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[4], NumberStyles.Float, CultureInfo.InvariantCulture, out maxBlurSize.sliderValue);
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
