/*
 * Drives the fish-eye image effect on the main camera from two UI sliders. Load pulls in the UI
 * scene, binds the sliders by element name and hides the panel. Update then pushes the slider
 * values into the effect, and ProcessEvent turns dropdown events into enable and show calls.
 * Get_FXValues and Set_FXValues turn the enabled flag and both strengths into a comma string and
 * back. CopyFX_Component and RestoreFX_Component mirror the same three fields onto, or from,
 * another camera's Fisheye component.
 */
using UnityEngine;
using System.Globalization;

using Newtonsoft.Json;

public class CameraFX_Fisheye : CameraFX
{
	//Fisheye
	UISlider intensityXSlider;
	UISlider intensityYSlider;
	
	/// <summary>
	/// Looked up once, when the object is built, by component type name on whatever Camera.main is
	/// at that moment. Every method below edits this one instance.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Fisheye cameraFX_Component = (UnityStandardAssets.ImageEffects.Fisheye)Camera.main.GetComponent("Fisheye");
	
	// CONSTRUCTOR 
	public CameraFX_Fisheye() : base("Photo_FX_Fisheye")
	{
		FXName = "Fish Eye";
		DisplayName = "Fish Eye";
		
		//get starting values
		intensityXSlider.sliderValue = cameraFX_Component.strengthX;
		intensityYSlider.sliderValue = cameraFX_Component.strengthY;
	}
	
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.Fisheye temp;
		// The destination camera must carry its own Fisheye component, found by type name. Enabled
		// state and both strengths are pushed onto it, and RestoreFX_Component reads the same
		// three fields back.
		temp = (UnityStandardAssets.ImageEffects.Fisheye)_dest.GetComponent("Fisheye");
		
		temp.enabled = cameraFX_Component.enabled;
		temp.strengthX = cameraFX_Component.strengthX;
		temp.strengthY = cameraFX_Component.strengthY;
	}	
	
	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.Fisheye temp;
		temp = (UnityStandardAssets.ImageEffects.Fisheye)_source.GetComponent("Fisheye");
		
		cameraFX_Component.enabled = temp.enabled;
		cameraFX_Component.strengthX = temp.strengthX;
		cameraFX_Component.strengthY = temp.strengthY;
	}

	
	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in UISceneData.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(element.name)
			{
			case "Photo_FX_Fisheye_IntensityX":
				intensityXSlider = element as UISlider;
				break;
			case "Photo_FX_Fisheye_IntensityY":
				intensityYSlider = element as UISlider;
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
		// Each call copies the slider positions straight into the effect, so the sliders, not the
		// component, hold the working values.
		cameraFX_Component.strengthX = intensityXSlider.sliderValue;
		cameraFX_Component.strengthY = intensityYSlider.sliderValue;
	}
	
	public override void EnableFX(bool _value)
	{
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Enabled" );
			cameraFX_Component.enabled = _value; //enable the fisheye effect
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Disabled" );
			cameraFX_Component.enabled = _value; //disable the fisheye effect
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
		
		// When enabled with strengths 0.5 and 0.25, this builds "true,0.5,0.25," with a trailing
		// comma. Invariant culture keeps the decimal point a dot in every locale.
		_string += ((cameraFX_Component.enabled)?"true":"false") + ",";
		_string += intensityXSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_string += intensityYSlider.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		return _string;
	}
	
	public override void Set_FXValues(string _values)
	{
		string[] values;
		values = _values.Split(',');
		
		bool tempBool = false;
		bool result =  bool.TryParse(values[0],out tempBool);
		
		// The &= does not short-circuit, so every field is parsed even after an earlier failure. A
		// failed float parse writes 0 into its slider. The string needs at least three comma
		// fields or indexing throws, and the empty field after the trailing comma is ignored.
		result &=  float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out intensityXSlider.sliderValue);
		result &=  float.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out intensityYSlider.sliderValue);
		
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
