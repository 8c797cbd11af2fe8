/*
 * Wraps the main camera's ContrastEnhance image effect as a switchable photo effect with intensity
 * and blur-spread sliders. Load binds the sliders from the effect's UI scene and hides it. After
 * that, Update copies the slider values into the component on every call. UI toggle and selection
 * events are routed to EnableFX and ShowUI. The state is saved and restored as a comma-separated
 * string of the enabled flag and the two values.
 */
using System.Globalization;
using UnityEngine;

public class CameraFX_ContrastEnhance : CameraFX
{
	UISlider intensitySlider;
	UISlider blurSpreadSlider;

	/// <summary>
	/// Resolved on Camera.main at construction, so a ContrastEnhance must already be on the main
	/// camera.
	/// </summary>
	public UnityStandardAssets.ImageEffects.ContrastEnhance cameraFX_Component =
		(UnityStandardAssets.ImageEffects.ContrastEnhance)Camera.main.GetComponent("ContrastEnhance");

	public CameraFX_ContrastEnhance()
		: base("Photo_FX_ContrastEnhance")
	{
		FXName = "Contrast Enhance";
		DisplayName = "Contrast Enhance";

		intensitySlider.sliderValue = cameraFX_Component.intensity;
		blurSpreadSlider.sliderValue = cameraFX_Component.blurSpread;
	}

	/// <summary>
	/// Copies enabled, intensity and blurSpread onto _dest's ContrastEnhance; RestoreFX_Component
	/// copies the same three back into the main camera's.
	/// </summary>
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.ContrastEnhance target =
			(UnityStandardAssets.ImageEffects.ContrastEnhance)_dest.GetComponent("ContrastEnhance");
		target.enabled = cameraFX_Component.enabled;
		target.intensity = cameraFX_Component.intensity;
		target.blurSpread = cameraFX_Component.blurSpread;
	}

	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.ContrastEnhance target =
			(UnityStandardAssets.ImageEffects.ContrastEnhance)_source.GetComponent("ContrastEnhance");
		cameraFX_Component.enabled = target.enabled;
		cameraFX_Component.intensity = target.intensity;
		cameraFX_Component.blurSpread = target.blurSpread;
	}

	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);

		foreach (SceneElementInformation ele in UISceneData.elements)
		{
			UIElement element = ele.element;
			// Only the intensity and blur-spread names bind a slider; a matched element that is
			// not a UISlider makes the cast throw.
			switch (ele.element.name)
			{
				case "Photo_FX_CA_Intensity":
					intensitySlider = (UISlider)element;
					break;
				case "Photo_FX_CA_threshold":
					break;
				case "Photo_FX_CA_BlurSpread":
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
		// Sliders overwrite the component's values on every call, so Set_FXValues only needs to
		// write the sliders.
		cameraFX_Component.intensity = intensitySlider.sliderValue;
		cameraFX_Component.blurSpread = blurSpreadSlider.sliderValue;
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
		// Example: enabled, intensity 0.5, blur spread 1 gives "true,0.5,1,", using '.' decimals
		// in every locale.
		values += intensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		values += blurSpreadSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		return values;
	}

	public override void Set_FXValues(string _values)
	{
		// "true,0.5,1," splits into four entries; the last is empty and ignored, but fewer than
		// three fields throws IndexOutOfRangeException.
		string[] valueSplitter = _values.Split(',');

		bool fxState = false;
		bool successfulParse = bool.TryParse(valueSplitter[0], out fxState);
		// Both floats are parsed even after a failure; a bad field leaves 0 in its slider, and the
		// enabled flag is then left unchanged.
		successfulParse &= float.TryParse(valueSplitter[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensitySlider.sliderValue);
		successfulParse &= float.TryParse(valueSplitter[2], NumberStyles.Float, CultureInfo.InvariantCulture, out blurSpreadSlider.sliderValue);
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
