/*
 * Drives the vignette and chromatic aberration effect on the main camera from four sliders:
 * intensity, chromatic aberration, blur and blur spread. Load binds the sliders by element name
 * and hides the panel, and Update then writes the four slider values into the effect on each call.
 * The enabled flag plus the four values are saved to a comma string and parsed back.
 * CopyFX_Component and RestoreFX_Component move the same five fields to or from another camera.
 */
using UnityEngine;
using System.Globalization;

using Newtonsoft.Json;

public class CameraFX_VignetteAndChromaticAberration : CameraFX
{
	//Vignette
	UISlider intensitySlider;
	UISlider chromaticAberrationSlider;
	UISlider blurSlider;
	UISlider blurSpreadSlider;
	
	/// <summary>
	/// Fetched from Camera.main by type name when the object is constructed, not on each use.
	/// </summary>
	public UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration cameraFX_Component = (UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)Camera.main.GetComponent("VignetteAndChromaticAberration");

	// CONSTRUCTOR 
	public CameraFX_VignetteAndChromaticAberration() : base("Photo_FX_Vignetting")
	{
		FXName = "VignetteAndChromaticAberration";
		// FXName is what the log lines print and DisplayName holds the shorter label; the two
		// strings differ here.
		DisplayName = "Vignette";
		
		//get starting values
		intensitySlider.sliderValue = cameraFX_Component.intensity;
		chromaticAberrationSlider.sliderValue = cameraFX_Component.chromaticAberration;
		blurSlider.sliderValue = cameraFX_Component.blur;
		blurSpreadSlider.sliderValue = cameraFX_Component.blurSpread;
	}
	
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration temp;
		// The other camera's component must exist. Enabled and the four settings are copied onto
		// it, mirroring RestoreFX_Component.
		temp = (UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)_dest.GetComponent("VignetteAndChromaticAberration");
		
		temp.enabled = cameraFX_Component.enabled;
		temp.intensity = cameraFX_Component.intensity;
		temp.chromaticAberration = cameraFX_Component.chromaticAberration;
		temp.blur = cameraFX_Component.blur;
		temp.blurSpread = cameraFX_Component.blurSpread;
	}
	
	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration temp;
		temp = (UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)_source.GetComponent("VignetteAndChromaticAberration");
		
		cameraFX_Component.enabled = temp.enabled;
		cameraFX_Component.intensity = temp.intensity;
		cameraFX_Component.chromaticAberration = temp.chromaticAberration;
		cameraFX_Component.blur = temp.blur;
		cameraFX_Component.blurSpread = temp.blurSpread;
	}
	
	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in UISceneData.elements)
		{
			UIElement element = sceneElement.element;
			
			// Element names share the Photo_FX_Vignetting prefix. A renamed element leaves its
			// slider null with no error, since Load returns true regardless.
			switch(element.name)
			{
			case "Photo_FX_Vignetting_Intensity":
				intensitySlider = element as UISlider;
				break;
			case "Photo_FX_Vignetting_CA":
				chromaticAberrationSlider = element as UISlider;
				break;
			case "Photo_FX_Vignetting_Blur":
				blurSlider = element as UISlider;
				break;
			case "Photo_FX_Vignetting_BlurSpread":
				blurSpreadSlider = element as UISlider;
				break;
			}
		}
		
		//set the UI as hidden initially
		ShowUI(false);
		
		return true; 
	}
	
	public override void Unload()
	{
		base.Unload();
	}
	
	public override void Update()
	{
		// Anything written straight to the component, such as by RestoreFX_Component, is replaced
		// by the slider values the next time Update runs.
		cameraFX_Component.intensity = intensitySlider.sliderValue;
		cameraFX_Component.chromaticAberration = chromaticAberrationSlider.sliderValue;
		cameraFX_Component.blur = blurSlider.sliderValue;
		cameraFX_Component.blurSpread = blurSpreadSlider.sliderValue;
	}
	
	public override void EnableFX(bool _value)
	{
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Enabled" );
			cameraFX_Component.enabled = _value; //enable the vignette effect
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Disabled" );
			cameraFX_Component.enabled = _value; //disable the vignette effect
		}
	}
	
	public override void ShowUI(bool _value)
	{
		UISceneData.hidden = !_value;
		
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Visible" );
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Hidden" );
		}
	}
	
	public override bool GetEnabledState()
	{
		return cameraFX_Component.enabled;
	}
	
	
	public override bool ProcessEvent(string _eventHash, string _value, string _value2)
	{
		switch(_eventHash)
		{
		case "DropdownToggleChanged":
			Debug.Log( "[CameraFX " + FXName + "] Toggled " + _value2 );
			// Non-boolean text in _value2 makes bool.Parse throw; the method returns false for
			// every event.
			bool SelectedToggle = bool.Parse(_value2); //get the bool version of _value2
			EnableFX(SelectedToggle);
			break;
			
		case "DropdownSelectionChanged":
			bool ShowUI = bool.Parse(_value2); //get the bool version of _value2
			this.ShowUI(ShowUI);
			break;
		}
		
		return false;
	}
	
	public override string Get_FXValues()
	{
		string _string = "";
		
		// Enabled with 0.2, 0.1, 0 and 0.75 becomes "true,0.2,0.1,0,0.75,": five values and a
		// trailing comma.
		_string += ((cameraFX_Component.enabled)?"true":"false") + ",";
		_string += intensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_string += chromaticAberrationSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_string += blurSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_string += blurSpreadSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		return _string;
	}
	
	public override void Set_FXValues(string _values)
	{
		string[] values;
		values = _values.Split(',');
		
		bool tempBool = false;
		// All five parses run because &= does not short-circuit. A float that fails leaves 0 in
		// its slider, which Update then pushes into the effect. The string needs at least five
		// comma fields.
		bool result =  bool.TryParse(values[0],out tempBool);
		
		result &=  float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensitySlider.sliderValue);
		result &=  float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out chromaticAberrationSlider.sliderValue);
		result &=  float.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out blurSlider.sliderValue);
		result &=  float.TryParse(values[4], NumberStyles.Float, CultureInfo.InvariantCulture, out blurSpreadSlider.sliderValue);
		
		if(result)
		{
			// Enabled changes only after every field has parsed. Otherwise it keeps its old value
			// and an error is logged.
			cameraFX_Component.enabled = tempBool;
		}
		else
		{
			Debug.LogError( "[CameraFX " + FXName + "] Set_FXValues() Failed Parsing" );
		}
	}
}
