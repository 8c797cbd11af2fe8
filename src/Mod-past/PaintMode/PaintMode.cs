/*
 * Runs the paint screen for the current gun model. It loads several UI scenes and caches their
 * named elements into fields. Each frame it raycasts mouse clicks to find the clicked GunModelPart
 * and applies the current action to it: select, color, camo or erase. UI events reach
 * ProcessEvent, which changes the action, switches which scenes are visible, records the chosen
 * swatch, paints every part, pages the color list or toggles an explode group. Enter and Resume
 * turn on mesh colliders and set parts to ignore collisions, and Suspend and Exit undo that and
 * unload the UI. LoadUI must run before Update or any preview helper, because they use the cached
 * elements directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PaintMode : Mode
{
	#region Actions

	/// <summary>
	/// Decides what a left click on a part does in Update. PaintSelect only reads the part into the
	/// UI, and the other values change the part.
	/// </summary>
	public enum PaintAction
	{
		PaintSelect,
		PaintColor,
		PaintCamo,
		PaintErase
	};

	/// <summary>
	/// Set by the panel events in ProcessEvent, and reset to PaintSelect on every LoadUI.
	/// </summary>
	PaintAction currentAction;

	/// <summary>
	/// Filled by the SelectColorSwatch and SelectCamoSwatch events. Both are set back to null
	/// whenever either swatch panel is shown, so a click before a new pick paints nothing.
	/// </summary>
	ColorSwatch selectedSwatch;
	CamoSwatch selectedCamoSwatch;

    /// <summary>
    /// Overwritten with the chosen camo swatch's defaultValue on each SelectCamoSwatch. When
    /// UIManager.GUNSTRUCTION_SOLSANIA is set, every camo scale call uses this value in place of a
    /// slider value.
    /// </summary>
    public float SolsaniaOEM_DefaultValue;

	#endregion

	#region SceneInformation
	// If you create a new scene, reference the scene name here:
	const string initialCameraName = "Cam_PaintShop";
	/// <summary>
	/// Scene names used by both LoadUI and UnloadUI, so a rename must stay the same in both.
	/// </summary>
	const string initialSceneName = "PaintMode_Scene";
	const string selectInfoSceneName = "PaintMode_SelectInfo_Scene";
	const string swatchPanelSceneName = "PaintMode_Swatch_Scene";
	const string colorSwatchSceneName = "ColorSwatchSelection_PanelScene";
	const string camoSwatchSceneName = "CamoSwatchSelection_PanelScene";

	/// <summary>
	/// Explode group toggled by the PaintExplode event and left on Suspend and Exit if it is
	/// active.
	/// </summary>
	const string paintExplodeGroup = "PaintExplodeGroups";

	// Events from other modes...
	public const string SELECT_COLOR_SWATCH = "SelectColorSwatch";
	/// <summary>
	/// Passed to the swatch scenes as their event names. ProcessEvent handles the matching cases
	/// and parses _value as the swatch index.
	/// </summary>
	public const string SELECT_CAMO_SWATCH = "SelectCamoSwatch";
	#endregion

	#region Variables
	// Camo Size stuffs:
	bool applyCamoScaleToAll = false;

	// Selected Part:
	GunModelPart selectedPart = null;

	// Model's part name UI
	UIElement selectedPartNameUI = null;

	// Camo Map:
	float currentCamoScale = 0f;

	// Camo Slider Information
	UISlider camoSlider = null;
	UIElement camoSliderText = null;
	/// <summary>
	/// Bottom slider in the swatch panel, mirroring camoSlider in the info scene. Update copies one
	/// into the other, depending on the current action.
	/// </summary>
	UISlider camoSliderBottom = null;
	UIElement camoSliderBottomText = null;
	UIElement camoSliderBottomBox = null;

	// Part Info Button
	UIButton paintPartInfo = null;

	// Paint Sample Menu
	UIElement paintColor = null;
	UIElement paintBrand = null;
	UIElement paintType = null;

	// Bottom Paint Sample Menu
	UIElement paintColorBottom = null;
	UIElement paintBrandBottom = null;
	UIElement paintTypeBottom = null;

	// Swatch Preview
	UIElement paintSample = null;
	UIElement paintSampleCopy = null;
	#endregion // Variables

	#region SelectionScenes
	ImageSelectScene colorSwatchScene = null;
	ImageSelectScene camoSwatchScene = null;

	UIScene paintSelectInfoScene = null;
	UIScene paintSwatchPanelScene = null;

	// ---------- Swatch Variables ----------
	List<ColorSwatch> currentlyDisplayedColors = null;

	/// <summary>
	/// Index in Swatches.colorSwatches of the first swatch on the shown page. It moves by
	/// maxColorsPerScreen and is reset to 0 on Suspend and Exit so re-entry starts on the first
	/// page.
	/// </summary>
	int currentColorOffset = 0;
	// For paging through lists:
	private int maxColorsPerScreen = 100;
	// --------------------------------------
	#endregion // Selection Scenes

	#region Modular GunConfigurator
	void ShowTopCamoUI(bool show)
	{
		// The top slider and its label are only shown or hidden when the flag is off. With the
		// flag on, their visibility is left as it is.
		if(!UIManager.GUNSTRUCTION_SOLSANIA)
		{
			camoSlider.hidden = !show;
			camoSliderText.hidden = !show;
		}
	}

	/// <summary>
	/// Preview for a whole part. A color swatch wins over a camo swatch. With neither, the info
	/// button is hidden and the preview cleared. A null part only hides the button and leaves the
	/// labels as they were.
	/// </summary>
	void UpdateSwatchPreview(GunModelPart _part)
	{
		if(_part == null)
		{
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
			{
				paintPartInfo.hidden = true;
			}
			return;
		}

		if(!UIManager.GUNSTRUCTION_SOLSANIA)
		{
			paintPartInfo.hidden = false;
		}

		if(_part.colorSwatch != null)
		{
			UpdateSwatchPreview(_part.colorSwatch);
		}
		else if(_part.camoSwatch != null)
		{
			UpdateSwatchPreview(_part.camoSwatch);
		}
		else
		{
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
			{
				paintPartInfo.hidden = true;
			}
			ClearSwatchPreview();
		}
	}

	/// <summary>
	/// Color preview. It hides the top camo controls, and an empty or null paint list clears the
	/// preview instead. Only the first paint swatch is shown in the labels.
	/// </summary>
	void UpdateSwatchPreview(ColorSwatch _swatch)
	{
		if(_swatch == null)
		{
			return;
		}

		ShowTopCamoUI(false);

		if(_swatch.paintSwatches == null || _swatch.paintSwatches.Count == 0)
		{
			ClearSwatchPreview();
			return;
		}

		// The swatch texture goes on the copied sample label, which takes the place of the
		// original sample. paintSampleCopy exists only if LoadUI found a sample element.
		paintSampleCopy.SetDynamicLabel(_swatch.texture, true, true, true);
		paintSampleCopy.hidden = false;
		paintSample.hidden = true;

		paintBrand.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColor.SetDynamicText(_swatch.paintSwatches[0].name);
		paintType.SetDynamicText(_swatch.paintSwatches[0].paintType);

		paintBrandBottom.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColorBottom.SetDynamicText(_swatch.paintSwatches[0].name);
		paintTypeBottom.SetDynamicText(_swatch.paintSwatches[0].paintType);
	}

	/// <summary>
	/// Same flow as the color overload, but it shows the top camo controls, since camo scale
	/// applies here.
	/// </summary>
	void UpdateSwatchPreview(CamoSwatch _swatch)
	{
		if(_swatch == null)
		{
			return;
		}

		ShowTopCamoUI(true);

		if(_swatch.paintSwatches == null || _swatch.paintSwatches.Count == 0)
		{
			ClearSwatchPreview();
			return;
		}

		paintSampleCopy.SetDynamicLabel(_swatch.texture, true, true, true);
		paintSampleCopy.hidden = false;
		paintSample.hidden = true;

		paintBrand.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColor.SetDynamicText(_swatch.paintSwatches[0].name);
		paintType.SetDynamicText(_swatch.paintSwatches[0].paintType);

		paintBrandBottom.SetDynamicText(_swatch.paintSwatches[0].manufacturer.name);
		paintColorBottom.SetDynamicText(_swatch.paintSwatches[0].name);
		paintTypeBottom.SetDynamicText(_swatch.paintSwatches[0].paintType);
	}

	/// <summary>
	/// Brings back the original sample, hides the copy and blanks both label sets. UnloadUI calls
	/// it before unloading, so the cached elements are still valid here.
	/// </summary>
	void ClearSwatchPreview()
	{
		ShowTopCamoUI(false);

		paintSampleCopy.hidden = true;
		paintSample.hidden = false;

		paintBrand.SetDynamicText(string.Empty);
		paintColor.SetDynamicText(string.Empty);
		paintType.SetDynamicText(string.Empty);

		paintBrandBottom.SetDynamicText(string.Empty);
		paintColorBottom.SetDynamicText(string.Empty);
		paintTypeBottom.SetDynamicText(string.Empty);
	}
	#endregion // Modular GunConfigurator

	#region Constructor / Enter / Suspend / Resume / Exit / CanExit
	public PaintMode()
		: base( ModeType.Paint )
	{
	}

	// This function is a good place to call UIManager.LoadScene(...); to make sure
	// the scene you want to load is available for your Mode.
	// Enter is called when the game has just switched to this mode.
	public override void Enter()
	{
		base.Enter();

		Debug.Log("[PaintMode] Enter()");

		// Camera, part flags and UI are set up before the mode is marked Active.
		SetupMode();
		state = ModeState.Active;
	}

	// Suspend is called when switching from your Mode to another Mode
	// you should run any code to cleanup your mode and save necessary data
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[PaintMode] Suspend()");

		// Paging is reset so the next LoadUI starts at the first page of colors.
		currentlyDisplayedColors = null;
		currentColorOffset = 0;

		if( ExplodeManager.InExplodeGroup( paintExplodeGroup ) )
		{
			ExplodeManager.ExitExplodeGroup( paintExplodeGroup );
		}

		// Undoes what SetupMode and Resume did to the gun: colliders off, collisions no longer
		// ignored.
		GunModel.currentGun.EnableMeshColliders( false );
		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			part.ignoreCollisions = false;
		}

		UnloadUI();
		state = ModeState.Suspended;
	}

	// Resume is called when switching back to your Mode when the current Mode finishes
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[PaintMode] Resume()");
		// Same camera setup as SetupMode, but here the colliders are turned on at once instead of
		// through the coroutine.
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
		CameraManager.SetOrbitInfoFromCameraSettings( initialCameraName );
		CameraManager.SnapToTarget();
		CameraManager.OrbitMode( false );

		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			part.ignoreCollisions = true;
		}

		GunModel.currentGun.EnableMeshColliders( true );

		LoadUI();
		state = ModeState.Active;
	}

	public void SetupMode()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
		CameraManager.SetOrbitInfoFromCameraSettings( initialCameraName );
		CameraManager.SnapToTarget();
		CameraManager.OrbitMode( false );

		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			part.ignoreCollisions = true;
		}

        LoadUI();
        // Collider enabling is deferred to a coroutine so the loading overlay shows first.
        ModeManager.Coroutine( EnableMeshColliders(true) );
	}

    /// <summary>
    /// Shows the downloading scene and waits two end-of-frame points so it is drawn before the
    /// colliders are turned on. Then it hides the overlay.
    /// </summary>
    public IEnumerator EnableMeshColliders( bool _value )
    {
        // Wait for UI to draw
        UIManager.DisplayDownloadingScene( true );
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        GunModel.currentGun.EnableMeshColliders( _value );
        
        UIManager.DisplayDownloadingScene( false );
        yield return false;
    }

	// Exit is called when our Mode is waiting to transition to another mode
	public override void Exit()
	{
		base.Exit();

		Debug.Log("[PaintMode] Exit()");

		currentlyDisplayedColors = null;
		currentColorOffset = 0;

		if( ExplodeManager.InExplodeGroup( paintExplodeGroup ) )
		{
			ExplodeManager.ExitExplodeGroup( paintExplodeGroup );
		}

		// CanExit checks this state.
		state = ModeState.Exitting;

		GunModel.currentGun.EnableMeshColliders( false );
		foreach( GunModelPart part in GunModel.currentGun.parts )
		{
			part.ignoreCollisions = false;
		}

		UnloadUI();
	}

	// CanExit is called repeatedly when Exit() has already been called
	// but is waiting. Use this function to know if this Mode should
	// be allowed to exit and more to the new Mode. It might be important
	// to wait until any animation has finished playing... etc.
	public override bool CanExit()
	{
		Debug.Log("[PaintMode] CanExit()");

		// Returns true only while state is Active.
		return ( state == ModeState.Active );
	}
	#endregion // EnterSuspendResumeExitCanExit

	#region LoadUnload
	/// <summary>
	/// Loads the three fixed scenes and caches elements by name. It then builds the sample copy,
	/// fills in placeholder text and loads the two swatch selection scenes, hidden.
	/// </summary>
	protected override void LoadUI()
	{
		// Load your scenes here
		UIManager.LoadScene( initialSceneName );
		paintSelectInfoScene = UIManager.LoadScene( selectInfoSceneName );
		paintSwatchPanelScene = UIManager.LoadScene( swatchPanelSceneName );

		// Element names not listed are ignored. The explicit casts to UISlider and UIButton throw
		// InvalidCastException if a named element has another type.
		foreach( SceneElementInformation element in paintSelectInfoScene.elements )
		{
			UIElement e = element.element;
			switch( element.element.name )
			{
			case "PaintMode_SelectInfo_SampleInfo":
				// Taken only for a dynamic text element. Otherwise selectedPartNameUI keeps any
				// earlier value, and the later SetDynamicText calls depend on it being set.
				if( e.hasText && e.dynamicText )
				{
					selectedPartNameUI = e;
					if( selectedPart != null )
						selectedPartNameUI.SetDynamicText( selectedPart.partInfo.displayName );
					else
						selectedPartNameUI.SetDynamicText( string.Empty );
				}
				break;
			case "PaintMode_SelectInfo_CamoSlider":
				camoSlider = (UISlider)e;
				break;
			case "PaintMode_SelectInfo_CamoSize":
				camoSliderText = e;
				break;
			case "PaintMode_SelectInfo_PartInfo":
				paintPartInfo = (UIButton)e;
				break;
			case "PaintMode_SelectInfo_Color":
				paintColor = e;
				break;
			case "PaintMode_SelectInfo_Brand":
				paintBrand = e;
				break;
			case "PaintMode_SelectInfo_Type":
				paintType = e;
				break;
			case "PaintMode_SelectInfo_Sample":
				paintSample = e;
				break;
			default:
				break;
			}
		}

		if( paintSample != null )
		{
			// A label copied from the sample and added as a temporary element of the info scene.
			// The preview helpers swap between it and the original.
			paintSampleCopy = UIElement.Create( UIElementType.Label );
			paintSampleCopy.CopyInformation( paintSample );
			paintSampleCopy.hidden = true;
			paintSelectInfoScene.AddTemporaryElement( paintSampleCopy );
		}

		foreach( SceneElementInformation element in paintSwatchPanelScene.elements )
		{
			UIElement e = element.element;
			switch( element.element.name )
			{
			case "PaintMode_Swatch_Brand":
				paintBrandBottom = e;
				break;
			case "PaintMode_Swatch_Color":
				paintColorBottom = e;
				break;
			case "PaintMode_Swatch_Type":
				paintTypeBottom = e;
				break;
			case "PaintMode_Swatch_CamoSlider":
				camoSliderBottom = (UISlider)e;
				break;
			case "PaintMode_Swatch_CamoSize":
				camoSliderBottomText = e;
				break;
			case "PaintMode_Swatch_CamoBox":
				camoSliderBottomBox = e;
				break;
			default:
				break;
			}
		}

		// With no part selected, the labels show prompt words until a swatch or part fills them.
		if( selectedPart != null )
			selectedPartNameUI.SetDynamicText( selectedPart.partInfo.displayName );
		else
		{
			selectedPartNameUI.SetDynamicText( "SELECT A PART" );
			paintBrand.SetDynamicText( "BRAND" );
			paintColor.SetDynamicText( "COLOR" );
			paintType.SetDynamicText( "TYPE" );

			paintBrandBottom.SetDynamicText( "BRAND" );
			paintColorBottom.SetDynamicText( "COLOR" );
			paintTypeBottom.SetDynamicText( "TYPE" );
		}

		// selectedPart is not cleared by UnloadUI, so after Resume the preview is rebuilt from the
		// part chosen before.
		currentAction = PaintAction.PaintSelect;
		paintSwatchPanelScene.hidden = true;
		UpdateSwatchPreview( selectedPart );

		colorSwatchScene = (ImageSelectScene)UIManager.LoadScene( colorSwatchSceneName );
		// The list must exist before FilterColorSwatches, which clears it first.
		currentlyDisplayedColors = new List<ColorSwatch>();
		FilterColorSwatches();
		colorSwatchScene.hidden = true;
		colorSwatchScene.deleteImagesOnExit = false;

		camoSwatchScene = (ImageSelectScene)UIManager.LoadScene( camoSwatchSceneName );
		camoSwatchScene.AddCamoSwatches( SELECT_CAMO_SWATCH, false, false );
		camoSwatchScene.hidden = true;
		camoSwatchScene.deleteImagesOnExit = false;
	}

	// ---------- Swatch Functions ----------
	// Function for filtering the list of colors to the current page
	protected void FilterColorSwatches()
	{
		// Clear the currently displayed colors.
		currentlyDisplayedColors.Clear();

		// Example with 250 swatches and 100 per page. At offset 100 the loop stops at index 200,
		// so hasNextPage is true (200 < 250). At offset 200 it breaks at 250, so hasNextPage is
		// false and hasPrevPage is true.
		bool hasNextPage = false;
		bool hasPrevPage = false;

		// Walk through the colors of the current page...
		int index = currentColorOffset;
		for( ; index < currentColorOffset + maxColorsPerScreen; ++index )
		{
			if( index >= Swatches.colorSwatches.Count )
			{
				break;
			}

			ColorSwatch swatch = Swatches.colorSwatches[index];
			// Null entries are skipped but still use one of the page's slots, so a page can show
			// fewer than maxColorsPerScreen swatches.
			if( swatch != null )
			{
				currentlyDisplayedColors.Add( swatch );
			}
		}

		hasNextPage = index < Swatches.colorSwatches.Count;
		hasPrevPage = currentColorOffset != 0;

		colorSwatchScene.AddColorSwatches( SELECT_COLOR_SWATCH, currentlyDisplayedColors, hasNextPage, hasPrevPage );
	}
	// --------------------------------------

	protected override void UnloadUI()
	{
		// The preview is cleared while the element fields still point at loaded elements. The
		// fields themselves are not nulled.
		ClearSwatchPreview();

		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( selectInfoSceneName );
		UIManager.UnloadScene( swatchPanelSceneName );
		UIManager.UnloadScene( colorSwatchSceneName );
		colorSwatchScene = null;

		UIManager.UnloadScene( camoSwatchSceneName );
		camoSwatchScene = null;
	}
	#endregion // LoadUnload

	#region Update
/// <summary>
/// Each frame: keep the two sliders in step, push camo scale to parts, then handle a click.
/// </summary>
public override void Update()
	{		
		if( applyCamoScaleToAll )
		{
			// In PaintSelect the top slider is the source; in any other action the bottom slider
			// is.
			switch( currentAction )
			{
			case PaintAction.PaintSelect:
				camoSliderBottom.sliderValue = camoSlider.sliderValue;
				break;
			default:
				camoSlider.sliderValue = camoSliderBottom.sliderValue;
				break;
			}

			// While apply-to-all is on, every part gets the scale every frame. With the flag set
			// the value is applied once and the mode is turned off.
			foreach( GunModelPart part in GunModel.currentGun.parts )
			{
                if(UIManager.GUNSTRUCTION_SOLSANIA)
                {
                    part.SetCamoScale(SolsaniaOEM_DefaultValue);
                }
                else
                {
				    part.SetCamoScale( camoSlider.sliderValue );
                }
			}

            if(UIManager.GUNSTRUCTION_SOLSANIA)
            {
                applyCamoScaleToAll = false;
            }
		}
		else if( selectedPart != null )
		{
			switch( currentAction )
			{
			case PaintAction.PaintSelect:
				camoSliderBottom.sliderValue = camoSlider.sliderValue;
				break;
			default:
				camoSlider.sliderValue = camoSliderBottom.sliderValue;
				break;
			}

			// Only a change is pushed. Example: with currentCamoScale 1.2 and slider 1.2 nothing
			// happens. When the slider moves to 1.4, SetCamoScale runs and 1.4 is stored.
			if( currentCamoScale != camoSlider.sliderValue )
			{
                if(UIManager.GUNSTRUCTION_SOLSANIA)
                {
                    selectedPart.SetCamoScale(SolsaniaOEM_DefaultValue);
                }
                else
                {
				    selectedPart.SetCamoScale( camoSlider.sliderValue );
                }

				currentCamoScale = camoSlider.sliderValue;
			}
		}

		// Ignores clicks already used by other UI.
		if( !InputManager.clickConsumed &&
		   InputManager.leftMouseButton.clicked )
		{
			RaycastHit hit = new RaycastHit();

			Ray ray = Camera.main.ScreenPointToRay( InputManager.mousePosition );
			
			// Rays longer than 10000 units miss.
			if( Physics.Raycast( ray, out hit, 10000 ))
			{
				Debug.Log("[PaintMode] Clicked on "+hit.transform.gameObject.name);

				// Find if this is a gun model
				Transform currentTransform = hit.transform;
				GunModelPart gunModelPart = hit.transform.gameObject.GetComponent<GunModelPart>();

				// Cleared first so a hit with no part anywhere above it leaves nothing selected.
				selectedPart = null;

				// The collider hit may sit on a child object, so the loop climbs parents until it
				// finds the first GunModelPart.
				while( currentTransform )
				{
					gunModelPart = currentTransform.gameObject.GetComponent<GunModelPart>();
					if( gunModelPart != null )
					{
						selectedPart = gunModelPart;
						selectedPartNameUI.SetDynamicText( selectedPart.partInfo.displayName );
						break;
					}

					currentTransform = currentTransform.parent;
				}

				// Scratch parts and misses reset the name label and hide the info button, and the
				// method returns before any action is applied.
				if( selectedPart == null ||
				    selectedPart.isScratchPart ) // Ignore scratch parts
				{
					if(!UIManager.GUNSTRUCTION_SOLSANIA)
					{
						paintPartInfo.hidden = true;
					}
					selectedPartNameUI.SetDynamicText( "SELECT A PART" );

					if( selectedPart == null )
						Debug.LogError( "[PaintMode] Could not find gun model part in "+hit.transform.gameObject.name );

					return;
				}

				// Clicking a real part ends the per-frame apply-to-all scaling.
				applyCamoScaleToAll = false;

				if(!UIManager.GUNSTRUCTION_SOLSANIA)
				{
					paintPartInfo.hidden = false;
				}
				switch( currentAction )
				{
				// The part's stored scale is copied into both sliders so they show its current
				// camo size.
				case PaintAction.PaintSelect:
					camoSlider.sliderValue = selectedPart.camoScale;
					camoSliderBottom.sliderValue = selectedPart.camoScale;
					UpdateSwatchPreview( selectedPart );
					break;
				case PaintAction.PaintErase:
					if( selectedPart != null )
					{
						selectedPart.SetToOriginalColor();
					}
					break;
				case PaintAction.PaintColor:
					if( selectedPart != null &&
					    selectedSwatch != null )
					{
						selectedPart.SetColor( selectedSwatch, true, true );
					}
					break;
				case PaintAction.PaintCamo:
					if( selectedPart != null &&
					    selectedCamoSwatch != null )
					{
                        if(UIManager.GUNSTRUCTION_SOLSANIA)
                        {
                            selectedPart.SetCamo( selectedCamoSwatch, SolsaniaOEM_DefaultValue, true, true );
                        }
                        else
                        {
						    selectedPart.SetCamo( selectedCamoSwatch, camoSlider.sliderValue, true, true );
                        }
					}
					break;
				}
			}
		}
	}
	#endregion // Update

	#region ProcessEvent
	/// <summary>
	/// Returns true for handled events. NextEvent, PrevEvent and unknown events fall through to
	/// false.
	/// </summary>
	public override bool ProcessEvent( string _event, string _value, string _value2 )
	{
		Debug.Log("[PaintMode] ProcessEvent( "+_event+" Data:"+_value+" )");

		switch( _event )
		{
		// Each panel event sets the action and shows or hides the four scenes, with a null check
		// on each scene.
		case "PaintSelect":
		{
			currentAction = PaintAction.PaintSelect;
			if( colorSwatchScene != null )
			{
				colorSwatchScene.hidden = true;
			}
			if( camoSwatchScene != null )
			{
				camoSwatchScene.hidden = true;
			}
			if( paintSelectInfoScene != null )
			{
				paintSelectInfoScene.hidden = false;
			}
			if( paintSwatchPanelScene != null )
			{
				paintSwatchPanelScene.hidden = true;
			}
			return true;
		}
		case "PaintErase":
		{
			currentAction =  PaintAction.PaintErase;
			if( colorSwatchScene != null )
			{
				colorSwatchScene.hidden = true;
			}
			if( camoSwatchScene != null )
			{
				camoSwatchScene.hidden = true;
			}
			if( paintSelectInfoScene != null )
			{
				paintSelectInfoScene.hidden = true;
			}
			if( paintSwatchPanelScene != null )
			{
				paintSwatchPanelScene.hidden = true;
			}
			return true;
		}
		case "ShowColorSwatches":
		{
			// Bottom camo controls are hidden for color, and both swatch picks are cleared so
			// nothing is painted until a new pick.
			currentAction = PaintAction.PaintColor;
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
            {
                camoSliderBottom.hidden = true;
    			camoSliderBottomText.hidden = true;
    			camoSliderBottomBox.hidden = true;
            }
			selectedSwatch = null;
			selectedCamoSwatch = null;
			ClearSwatchPreview();
			if( colorSwatchScene != null )
			{
				colorSwatchScene.hidden = false;
			}
			if( camoSwatchScene != null )
			{
				camoSwatchScene.hidden = true;
			}
			if( paintSelectInfoScene != null )
			{
				paintSelectInfoScene.hidden = true;
			}
			if( paintSwatchPanelScene != null )
			{
				paintSwatchPanelScene.hidden = false;
			}
			return true;
		}
		case "ShowCamoSwatches":
		{
			currentAction = PaintAction.PaintCamo;	
			if(!UIManager.GUNSTRUCTION_SOLSANIA)
            {
                camoSliderBottom.hidden = false;
			    camoSliderBottomText.hidden = false;
			    camoSliderBottomBox.hidden = false;
            }
			// A zero bottom slider is replaced by 1.55 before camo painting. Non-zero values carry
			// over.
			if( camoSliderBottom.sliderValue == 0f )
				camoSliderBottom.sliderValue = 1.55f;
			selectedSwatch = null;
			selectedCamoSwatch = null;
			ClearSwatchPreview();
			if( colorSwatchScene != null )
			{
				colorSwatchScene.hidden = true;
			}
			if( camoSwatchScene != null )
			{
				camoSwatchScene.hidden = false;
			}
			if( paintSelectInfoScene != null )
			{
				paintSelectInfoScene.hidden = true;
			}
			if( paintSwatchPanelScene != null )
			{
				paintSwatchPanelScene.hidden = false;
			}
			return true;
		}
		case "PaintPartInfo":
		{
			// Unity's bool check on a component is also false for a destroyed object.
			if( selectedPart )
			{
				PartInfoMode partInfoMode = (PartInfoMode)ModeManager.CreateMode( ModeType.PartInfo );
				partInfoMode.partInfo = selectedPart.partInfo;
				ModeManager.EnterMode( partInfoMode );
			}
			return true;
		}
		case "PaintApplyToAll":
		{
			// Camo is applied to every part with the bottom slider scale. applyCamoScaleToAll is
			// set even with no swatch chosen, so Update then keeps scaling all parts.
			if( currentAction == PaintAction.PaintCamo )
			{
				if( selectedCamoSwatch != null )
				{
					foreach( GunModelPart part in GunModel.currentGun.parts )
					{
                        if(UIManager.GUNSTRUCTION_SOLSANIA)
                        {
                            part.SetCamo( selectedCamoSwatch, SolsaniaOEM_DefaultValue, false, true );
                        }
                        else
                        {
						    part.SetCamo( selectedCamoSwatch, camoSliderBottom.sliderValue, false, true );
                        }
					}
				}

				applyCamoScaleToAll = true;
			}
			else if( currentAction == PaintAction.PaintColor )
			{
				if( selectedSwatch != null )
				{
					foreach( GunModelPart part in GunModel.currentGun.parts )
					{
						part.SetColor( selectedSwatch, false, true );
					}
				}
			}
			return true;
		}
		case "EraseAll":
		{
			foreach( GunModelPart part in GunModel.currentGun.parts )
			{
				part.SetToOriginalColor();
			}
			return true;
		}
		case "SelectColorSwatch":
		{
			int currentSwatchIndex = -1;
			// A parse failure is only logged, and the event still counts as handled.
			if( Int32.TryParse( _value, out currentSwatchIndex ) )
			{
				Debug.Log("[PaintMode] Select Color Swatch Index: "+_value);
				colorSwatchScene.SetSelectedButton( currentSwatchIndex );
				selectedSwatch = Swatches.GetColorSwatch( currentSwatchIndex );
				UpdateSwatchPreview( selectedSwatch );
				Debug.Log("[PaintMode] Select Color Swatch: "+selectedSwatch.name);
			}
			else
			{
				Debug.Log("[PaintMode] Error parsing select color swatch index: "+_value);
			}
			return true;
		}
		case "SelectCamoSwatch":
		{
			int currentSwatchIndex = -1;
			if( Int32.TryParse( _value, out currentSwatchIndex ) )
			{
				Debug.Log("[PaintMode] Select Camo Swatch Index: "+_value);
				camoSwatchScene.SetSelectedButton( currentSwatchIndex );
				selectedCamoSwatch = Swatches.GetCamoSwatch( currentSwatchIndex );  // Get swatch by index
				// Copies the swatch's default scale for the flag-on paths.
				SolsaniaOEM_DefaultValue = selectedCamoSwatch.defaultValue;
				UpdateSwatchPreview( selectedCamoSwatch );
			}
			else
			{
				Debug.Log("[PaintMode] Error parsing select camo swatch index: "+_value);
			}
			return true;
		}
		case "PaintExplode":
		{
			// The callback is registered and colliders are turned off before the group toggles.
			// PartsNoLongerMovingCallback turns them back on.
			GunModel.currentGun.SetPartsNoLongerMovingCallback( new GunModel.PartsNoLongerMovingDelegate( PartsNoLongerMovingCallback ));
			GunModel.currentGun.EnableMeshColliders( false );
			if( ExplodeManager.InExplodeGroup( paintExplodeGroup ))
			{
				ExplodeManager.ExitExplodeGroup( paintExplodeGroup );
			}
			else
			{
				ExplodeManager.EnterExplodeGroup( paintExplodeGroup );
			}
			return true;
		}

		case "NextEvent":
		{
			Debug.Log("[PartSelectMode] Go To Next List Items: "+_value);
			// No upper clamp. If the offset passes the list end, FilterColorSwatches builds an
			// empty page with hasNextPage false.
			currentColorOffset += maxColorsPerScreen;
			FilterColorSwatches();
			break;
		}

		case "PrevEvent":
		{
			Debug.Log("[PartSelectMode] Go To Prev List Items: "+_value);
			currentColorOffset -= maxColorsPerScreen;
			// Clamped to the first page. Example: offset 50 minus 100 gives -50, which becomes 0.
			if(currentColorOffset < 0)
			{
				currentColorOffset = 0;
			}
			FilterColorSwatches();
			break;
		}
		}
		return false;
	}

	public void PartsNoLongerMovingCallback(bool _interrupted)
	{
		// Colliders come back only after an uninterrupted move. After an interrupted one they stay
		// off.
		if(!_interrupted)
		{
			GunModel.currentGun.EnableMeshColliders( true );
		}
	}
	#endregion // ProcessEvent
}
