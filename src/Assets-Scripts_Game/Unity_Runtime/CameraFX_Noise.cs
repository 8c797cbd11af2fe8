/*
 * Connects the noise-and-grain effect on the main camera to three sliders: the overall intensity
 * multiplier, black intensity and white intensity. After Load binds the sliders from the UI scene
 * and hides it, Update copies their values into the effect. Dropdown events toggle the effect and
 * show or hide the panel. Settings travel as a comma string through Get_FXValues and Set_FXValues,
 * and as direct field copies between cameras through CopyFX_Component and RestoreFX_Component.
 */
using UnityEngine;
using System.Globalization;

using Newtonsoft.Json;

public class CameraFX_Noise : CameraFX
{
	//Noise
	UISlider intensityMultiplierSlider;
	UISlider blackIntensitySlider;
	UISlider whiteIntensitySlider;
	
	/// <summary>
	/// Found once, when the object is built, on the camera Camera.main returns at that time.
	/// </summary>
	UnityStandardAssets.ImageEffects.NoiseAndGrain cameraFX_Component = (UnityStandardAssets.ImageEffects.NoiseAndGrain)Camera.main.GetComponent("NoiseAndGrain");



	// CONSTRUCTOR 
	public CameraFX_Noise() : base("Photo_FX_Noise")
	{
		FXName = "Noise";
		DisplayName = "Noise";
		
		//get starting values
		intensityMultiplierSlider.sliderValue = cameraFX_Component.intensityMultiplier;
		blackIntensitySlider.sliderValue = cameraFX_Component.blackIntensity;
		whiteIntensitySlider.sliderValue = cameraFX_Component.whiteIntensity;
	}
	
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.NoiseAndGrain temp;
		// The other camera needs its own NoiseAndGrain component. This copies enabled and the
		// three intensities onto it, and RestoreFX_Component copies the same four fields back.
		temp = (UnityStandardAssets.ImageEffects.NoiseAndGrain)_dest.GetComponent("NoiseAndGrain");
		
		temp.enabled = cameraFX_Component.enabled;
		temp.intensityMultiplier = cameraFX_Component.intensityMultiplier;
		temp.blackIntensity = cameraFX_Component.blackIntensity;
		temp.whiteIntensity = cameraFX_Component.whiteIntensity;
	}	
	
	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.NoiseAndGrain temp;
		temp = (UnityStandardAssets.ImageEffects.NoiseAndGrain)_source.GetComponent("NoiseAndGrain");
		
		cameraFX_Component.enabled = temp.enabled;
		cameraFX_Component.intensityMultiplier = temp.intensityMultiplier;
		cameraFX_Component.blackIntensity = temp.blackIntensity;
		cameraFX_Component.whiteIntensity = temp.whiteIntensity;
	}

	
	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in UISceneData.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(element.name)
			{
			// This element name has a lower-case last word while the other two are capitalised, so
			// the match depends on that exact spelling.
			case "Photo_FX_Noise_intensityMultiplier":
				intensityMultiplierSlider = element as UISlider;
				break;

				case "Photo_FX_Noise_BlackIntensity":
				blackIntensitySlider = element as UISlider;
				break;

				case "Photo_FX_Noise_WhiteIntensity":
				whiteIntensitySlider = element as UISlider;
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
		// Runs the sliders into the effect on every call, so any value set on the component
		// directly is overwritten by the next Update.
		cameraFX_Component.intensityMultiplier = intensityMultiplierSlider.sliderValue;
		cameraFX_Component.blackIntensity = blackIntensitySlider.sliderValue;
		cameraFX_Component.whiteIntensity = whiteIntensitySlider.sliderValue;
	}
	
	public override void EnableFX(bool _value)
	{
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Enabled" );
			cameraFX_Component.enabled = _value; //enable the noise effect
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Disabled" );
			cameraFX_Component.enabled = _value; //disable the noise effect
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
			// _value2 must read "true" or "false"; any other text makes bool.Parse throw before
			// EnableFX is reached.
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
		
		// Four fields are written, each followed by a comma: disabled with 1, 0.2 and 0.1 gives
		// "false,1,0.2,0.1,".
		_string += ((cameraFX_Component.enabled)?"true":"false") + ",";
		_string += intensityMultiplierSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_string += blackIntensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";

		_string += whiteIntensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";

		return _string;
	}
	
	public override void Set_FXValues(string _values)
	{
		string[] values;
		values = _values.Split(',');
		
		bool tempBool = false;
		// The parses are combined with &=, which runs them all. A float that fails to parse leaves
		// 0 in its slider, and the enabled flag is applied only when all four succeed. At least
		// four comma fields are needed or indexing throws.
		bool result =  bool.TryParse(values[0],out tempBool);

		result &=  float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensityMultiplierSlider.sliderValue);
		result &=  float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out blackIntensitySlider.sliderValue);
		result &=  float.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out whiteIntensitySlider.sliderValue);

		if(result)
		{
			cameraFX_Component.enabled = tempBool;
		}
		else
		{
			Debug.LogError( "[CameraFX " + FXName + "] Set_FXValues() Failed Parsing" );
		}
	}

}
