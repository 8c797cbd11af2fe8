using UnityEngine;
using System;

/// <summary>
/// Base for a photo-mode effect: a UI scene plus settings that can be saved as text with
/// Get_FXValues/Set_FXValues and copied to or from another camera.
/// </summary>
public abstract class CameraFX
{
	// The Name of this FX, what is shown in the Dropdown
	public string DisplayName;
	
	// Unity's name for this FX Component
	public string FXName;
    
	// Actual UIScene to be loaded for this FX
	public string UISceneName;
    
    protected UIScene UISceneData;

	public abstract void 	Update() ;
	public abstract bool 	Load() ;
	public abstract void 	EnableFX( bool _value = true ) ;
	public abstract bool 	GetEnabledState() ;
	public abstract void 	ShowUI( bool _value ) ;
	
	public abstract string Get_FXValues() ;
	public abstract void Set_FXValues( string _values ) ;
	public abstract void CopyFX_Component( ref Camera _dest ) ;
	public abstract void RestoreFX_Component( ref Camera _source ) ;
	public abstract bool ProcessEvent(string _eventHash, string _value = null, string _value2 = null);
	
	/// <summary>
	/// Load is virtual and runs inside this constructor, before the subclass constructor body.
	/// Subclass field initializers have already run, but FXName and DisplayName are still null
	/// while Load executes.
	/// </summary>
	public CameraFX( string UIScene )
	{
		UISceneName = UIScene;
		if( !Load() )
		{
			Debug.Log( "[Photomode CameraFX] Failed to load UIScene "+ UISceneName +"" ) ;
		}
	}
	
	/////////////////////////////
	// Loading and Unloading of the UISceneData needs to be generic [amongst it's class members]
	// as all UIScene data is the same that is used within the forwarding DropDownScene
	/////////////////////////////
	public virtual void Unload() 
	{
		// Unity object test: skips the unload when the scene never loaded or has been destroyed.
		if( UISceneData )
		{
			UIManager.UnloadScene( UISceneName ) ;
		}
	}
}
// *************************************
// 
// 				AA
//
// *************************************

public class CameraFX_AA : CameraFX
{
	/// <summary>
	/// Looked up on Camera.main when the object is built, so a main camera with an Antialiasing
	/// component must exist by then.
	/// </summary>
	public UnityStandardAssets.ImageEffects.Antialiasing cameraFX_Component = (UnityStandardAssets.ImageEffects.Antialiasing)Camera.main.GetComponent("Antialiasing");

	public CameraFX_AA() : base( "Photo_FX_AA" )
	{
		FXName = "Antialiasing" ;
		DisplayName = "Antialiasing";
	}
	
	//###################################################################################################################
	// 
	// 				Copy/Restore Camera FX 
	// 
	//###################################################################################################################
	public override void CopyFX_Component( ref Camera _dest ) 
	{
		// Grab the component from the destination Object == the duplicated main camera
		UnityStandardAssets.ImageEffects.Antialiasing _destFxComponent = (UnityStandardAssets.ImageEffects.Antialiasing)_dest.GetComponent("Antialiasing");
		// Copy our settings for our Camera FX to the destination Component
 		_destFxComponent.enabled = cameraFX_Component.enabled;
	}	
	
	/// <summary>
	/// Mirror of CopyFX_Component: only the enabled state moves, here from the given camera back to
	/// this FX's component.
	/// </summary>
	public override void RestoreFX_Component( ref Camera _source ) 
	{
		// Grab the source component
		UnityStandardAssets.ImageEffects.Antialiasing _srcFxComponent = (UnityStandardAssets.ImageEffects.Antialiasing)_source.GetComponent("Antialiasing");
		// Apply the state to our Component on our stored photo object
 		cameraFX_Component.enabled = _srcFxComponent.enabled;
	}

	//###################################	
	// 
	//							Loading and Unloading of UI scene data.
	// 
	//###################################
	public override bool Load()
	{
		UISceneData = (UIScene)UIManager.LoadScene( UISceneName , false, false);
		
		foreach( SceneElementInformation _element in UISceneData.elements )
		{
			switch( _element.element.name )
			{
			case "test":
			break;
			}
		}
		
		// Disable the UIScene of this FX
		ShowUI( false ) ;
		
		return true ;
	}

	public override void Unload()
	{
		base.Unload();
	}
	

	public override void Update() 
	{

	}


	//###################################
	// 
	//				Enable/Disable FX 
	// 
	//###################################
	
 	public override void EnableFX( bool _value = true ) 
	{
		if( _value )
		{
			Debug.Log( "[CameraFX "+FXName+"] - Enabled" );
			cameraFX_Component.enabled = _value ;
		}
		else
		{
			Debug.Log( "[CameraFX "+FXName+"] - Disabled" ) ;
			cameraFX_Component.enabled = _value ;
		}
		
	}	
	
	//###################################################################################################################
	// 
	// 				GUI Functions
	// 
	//###################################################################################################################

	public override void ShowUI( bool _value )
	{
		UISceneData.hidden = !_value ;
		if( _value )
		{
			Debug.Log( "[CameraFX "+FXName+"] - Visible" );
		}
		else
		{
			Debug.Log( "[CameraFX "+FXName+"] - Hidden" );
		}
	}
	
	public override bool GetEnabledState() 
	{
		return cameraFX_Component.enabled ;
	}
	//###################################################################################################################
	// 
	// 				PMUI_ProcessEvent
	// 
	//###################################################################################################################
 	public override bool ProcessEvent(string _eventHash, string _value=null, string _value2=null)
    {
        switch (_eventHash)
        {
            case "DropdownToggleChanged":
            {
                Debug.Log("[CameraFX "+ FXName +"] Toggled "+ _value2 );
                // _value2 must be "true" or "false" in any letter case; anything else makes
                // bool.Parse throw. The method always reports the event as unhandled.
                var bEnable = bool.Parse( _value2 );
                EnableFX( bEnable ) ;
            }
            break;
            case "DropdownSelectionChanged":
            {
                bool _bUIValue = Boolean.Parse( _value2 );
                ShowUI( _bUIValue );
            }
            break;
        }
		return false;
	}
	//###################################################################################################################
	// 
	// 				Value Get/Set
	// 
	//###################################################################################################################

	public override string Get_FXValues() 
	{
		// Get the state
		string returnString = ( cameraFX_Component.enabled ? "true" : "false" )  + "," ;	// Component->enabled
		// The format is one field per setting followed by a comma, such as "true,"; Set_FXValues
		// reads field 0.
		return returnString ;
	}
	
	public override void Set_FXValues( string _values ) 
	{
		string[] _stringValues = _values.Split( ',' ) ;
		// Grab the tokens.
		bool internalValue01 = false ;
		// "false," splits into "false" and an empty token, and only the first is used. An
		// unparsable value leaves the component unchanged.
		bool success = bool.TryParse( _stringValues[0], out internalValue01 )  ;	// Component->enabled
		if( success ) 
		{
			cameraFX_Component.enabled = internalValue01 ;
		}
		else
		{
			Debug.LogError( "[CameraFX "+ FXName +"] Set_FXValues() Failed Parsing" ) ;
		}
	}
}
