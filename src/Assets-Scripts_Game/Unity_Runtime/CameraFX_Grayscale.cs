/*
 * Ties the grayscale effect's ramp offset to one UI slider, and its on/off state to dropdown
 * events from the UI scene. Load binds the slider and Update feeds its value into the effect.
 * Get_FXValues saves the flag and value as text, and Set_FXValues reads them back.
 */
using UnityEngine;
using System.Globalization;

using Newtonsoft.Json;

public class CameraFX_Grayscale : CameraFX
{
	//Grayscale
	UISlider intensitySlider;
	
	/// <summary>
	/// Resolved once, at construction, from the main camera by type name.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Grayscale cameraFX_Component = (UnityStandardAssets.ImageEffects.Grayscale)Camera.main.GetComponent("Grayscale");
	
	// CONSTRUCTOR 
	public CameraFX_Grayscale() : base("Photo_FX_Grayscale")
	{
		FXName = "Grayscale";
		DisplayName = "Grayscale";
		
		//get starting values
		intensitySlider.sliderValue = cameraFX_Component.rampOffset;
	}
	
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.Grayscale temp;
		temp = (UnityStandardAssets.ImageEffects.Grayscale)_dest.GetComponent("Grayscale");
		
		temp.enabled = cameraFX_Component.enabled;
		temp.rampOffset = cameraFX_Component.rampOffset;
	}
	
	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.Grayscale temp;
		temp = (UnityStandardAssets.ImageEffects.Grayscale)_source.GetComponent("Grayscale");
		
		cameraFX_Component.enabled = temp.enabled;
		cameraFX_Component.rampOffset = temp.rampOffset;
	}
	
	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in UISceneData.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(element.name)
			{
			// The slider is found only by this exact element name. Without a match, or if the
			// element is not a UISlider, the field stays null while Load still returns true.
			case "Photo_FX_Grayscale_Intensity":
				intensitySlider = element as UISlider;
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
		// The ramp offset tracks the slider each time Update runs.
		cameraFX_Component.rampOffset = intensitySlider.sliderValue;
	}
	
	public override void EnableFX(bool _value)
	{
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Enabled" );
			cameraFX_Component.enabled = _value; //enable the grayscale effect
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Disabled" );
			cameraFX_Component.enabled = _value; //disable the grayscale effect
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
			// bool.Parse takes only "true" or "false", in any case, and throws otherwise. _value
			// is not used here or in the other case, and both cases return false afterward.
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
		
		_string += ((cameraFX_Component.enabled)?"true":"false") + ",";
		// Enabled at 0.3 gives "true,0.3,"; splitting that yields three fields, the last one empty
		// and unread.
		_string += intensitySlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		return _string;
	}
	
	public override void Set_FXValues(string _values)
	{
		string[] values;
		values = _values.Split(',');
		
		bool tempBool = false;
		bool result =  bool.TryParse(values[0],out tempBool);
		// A failed parse still writes 0 into the slider through the out argument. Fewer than two
		// fields makes the indexing throw.
		result &=  float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensitySlider.sliderValue);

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
