/*
 * Switches the sepia tone effect on the main camera on and off through dropdown events, with no
 * sliders to bind. The enabled flag is the only value it reads, writes as text, or mirrors between
 * cameras.
 */
using UnityEngine;

using Newtonsoft.Json;

public class CameraFX_Sepia : CameraFX
{
	//Sepia
	//no sliders
	
	public UnityStandardAssets.ImageEffects.SepiaTone cameraFX_Component = (UnityStandardAssets.ImageEffects.SepiaTone)Camera.main.GetComponent("SepiaTone");
	
	// CONSTRUCTOR 
	public CameraFX_Sepia() : base("Photo_FX_Sepia")
	{
		FXName = "Sepia";
		DisplayName = "Sepia";
	}
	
	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.SepiaTone temp;
		// The target camera must already have a SepiaTone component; only enabled is copied.
		temp = (UnityStandardAssets.ImageEffects.SepiaTone)_dest.GetComponent("SepiaTone");
		
		temp.enabled = cameraFX_Component.enabled;
	}	
	
	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.SepiaTone temp;
		temp = (UnityStandardAssets.ImageEffects.SepiaTone)_source.GetComponent("SepiaTone");
		
		cameraFX_Component.enabled = temp.enabled;
	}

	
	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);
		
		foreach (SceneElementInformation sceneElement in UISceneData.elements)
		{
			UIElement element = sceneElement.element;
			
			switch(element.name)
			{
			case "test":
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
	
	/// <summary>
	/// No per-frame work; the effect state changes only through EnableFX, Set_FXValues or
	/// RestoreFX_Component.
	/// </summary>
	public override void Update()
	{
	}
	
	public override void EnableFX(bool _value)
	{
		if(_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Enabled" );
			cameraFX_Component.enabled = _value; //enable the sepia effect
		}
		else if(!_value)
		{
			Debug.Log( "[CameraFX " + FXName + "] - Disabled" );
			cameraFX_Component.enabled = _value; //disable the sepia effect
		}
	}
	
	public override void ShowUI(bool _value)
	{
		// Hiding sets the whole UI scene's hidden flag, so every element loaded for this effect
		// disappears together.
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
			// The dropdown's selection state arrives as "true" or "false" in _value2 and decides
			// whether the panel shows.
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

		return _string;
	}
	
	public override void Set_FXValues(string _values)
	{
		string[] values;
		values = _values.Split(',');
		
		bool tempBool = false;

		// For "false," the first field parses to false and the effect is turned off. Text such as
		// "yes" fails to parse, leaves the effect untouched and logs an error.
		bool result =  bool.TryParse(values[0],out tempBool);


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
