/*
 * Runs the photo mode for the spawned gun model. It loads a set of UI scenes that let the user
 * tune three scene lights, the camera field of view, post effects, the background room and the
 * gun's position, rotation and exploded state, and it captures a cropped screenshot to save or
 * share. The UI sliders hold the state: Update copies their values to the lights, camera and
 * background colour every frame, and the preset loaders write only the sliders. User actions
 * arrive as string events through ProcessEvent, and any event not consumed there is offered to
 * each CameraFX last. Enter or Resume call LoadUI before any event or Update runs, Suspend or Exit
 * call UnloadUI, and a screenshot goes through TakeScreenshot_Pre, then the TakeScreenshot
 * coroutine, then a static callback.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq; 

using UnityEngine;
using System.Xml;
using System.Diagnostics;
using Prime31;
using Debug = UnityEngine.Debug;

public class PhotoMode : Mode
{	
	/// <summary>
	/// Receives the cropped screenshot texture from TakeScreenshot; WriteFileToDisk and
	/// WriteToInstagram destroy the texture after encoding it.
	/// </summary>
	public delegate void TakeScreenshotCallback(Texture2D myTexture2D);
	
	// for Android deep linking unique id
	private static string callbackGuid = string.Empty;

	/// <summary>
	/// The Java handles are static and looked up only while still null, so later PhotoMode
	/// instances reuse the first lookups.
	/// </summary>
	private static AndroidJavaClass jUnityPlayer;
	private static AndroidJavaObject jUnityActivity;		
	private static AndroidJavaClass jChocoInstagram;
		
	/// <summary>
	/// Scales both the render texture size and the crop rectangle used in TakeScreenshot; at 1 the
	/// capture is at screen resolution.
	/// </summary>
	private static int screenShotSize_Mult = 1;
	
	/// <summary>
	/// Render target for the SS_Camera during a capture, sized to the screen times
	/// screenShotSize_Mult with a 24-bit depth buffer.
	/// </summary>
	public static RenderTexture myRenderTexture;
	
	/// <summary>
	/// Joined to SceneManager.GunType with an underscore to name the camera settings entry used by
	/// SetInitialCamera.
	/// </summary>
	const string GUNPORN_CAMERA_PREPEND = "Cam_GunPorn";	
	const string initialSceneName = "Photo_Main";
	const string watermarkSceneName = "Photo_Watermark";
	const string cameraSceneName = "Photo_Camera";
	const string lightSceneName = "Photo_Lights";
	const string movegunSceneName = "Photo_Movegun";
	const string backgroundSceneName = "Photo_Background";
	const string presetsSceneName = "Photo_Presets";
	/// <summary>
	/// The three drop-down scene names also identify the sender of DropdownSelectionChanged and
	/// DropdownToggleChanged events, which compare the event value against them.
	/// </summary>
	const string dropDownSceneName = "CamFX_Sort_DropDown";
	const string backgroundDropDownSceneName = "Photo_backgroundDropDown";
	const string presetsDropDownSceneName = "Photo_presetDropDown";
	const string photoShareMenu = "Photo_Capture_ShareMenu_Android";
	/// <summary>
	/// ConfirmBoxResult recognises this prompt by comparing the confirmation text to this exact
	/// string, so both uses change together.
	/// </summary>
	const string backPromptMessage = "Are you sure you want to exit?\n\nYour Photo Mode changes\nwill not be saved.";
	
	/// <summary>
	/// Message id passed with the save and post notices; ProcessEvent answers it by closing the
	/// message scene.
	/// </summary>
	const string SAVE_TO_CAMERA_ROLL = "SaveRoll";
	const string savingToCameraRoll = "Saved Screenshot to your Camera Roll.";
			
	UIScene photoScene;
	UIScene cameraScene;
	UIScene lightScene;
	UIScene movegunScene;
	UIScene backgroundScene;
	UIScene presetsScene;
	
	UIDropDown presetsDropDown;
	
	UIButton camera_Button;
	UIButton moveGun_Button;
	UIButton lights_Button;
	UIButton filters_Button;
	UIButton presets_Button;
	UIButton room_Button;
	
	static Camera mainCamera;
	Light directionalLight;
	Light fillLight;
	Light mainLight;
	Light lowResLight;
	
	/// <summary>
	/// Rebuilt by every LoadUI; its order sets the order of the filter drop-down rows and of event
	/// dispatch to effects.
	/// </summary>
	List<CameraFX> camFX = new List<CameraFX>();
	
	UIDropDown camFXDropDown;
	UISlider fovSlider;
	
	UILabel directionSwatchLabel;
	UILabel mainSwatchLabel;
	UILabel fillSwatchLabel;
	
	/// <summary>
	/// Crop rectangle of the visible aspect frame in screen pixels (x, y, width, height); static so
	/// the static TakeScreenshot coroutine can read it.
	/// </summary>
	public static float Aspect_X = 0;
	public static float Aspect_Y = 0;
	public static float Aspect_W = 0f;
	public static float Aspect_H = 0f;
	
	UILabel ScreenShot_16x9;
	UILabel ScreenShot_1x1;
	UILabel ScreenShot_16x10;
	
	UISlider directionalSlider_R;
	UISlider directionalSlider_G;
	UISlider directionalSlider_B;
	UISlider directionalIntensity;
	
	UISlider mainSlider_R;
	UISlider mainSlider_G;
	UISlider mainSlider_B;
	UISlider mainIntensity;
	
	UISlider fillSlider_R;
	UISlider fillSlider_G;
	UISlider fillSlider_B;
	UISlider fillIntensity;
	
	UIButton dirToggleButton;
	UIButton mainToggleButton;
	UIButton fillToggleButton;
	
	UIScene photoShareMenuScene;
	
	/// <summary>
	/// Flipped only by the ToggleFilters event; the Filters and PhotoTakeScreenshot events turn it
	/// back on before use.
	/// </summary>
	bool filtersEnabled = true;
	
	/// <summary>
	/// Snapshot written in Suspend and put back in Resume, with the orbit held in its own
	/// storedOrbit object via Clone.
	/// </summary>
	CameraSettings storedCameraSettings = new CameraSettings();
	OrbitCameraInfo storedOrbit = new OrbitCameraInfo();
	
	/// <summary>
	/// At most one of moveGun and rotateGun is true: each toggle event clears the other, and hiding
	/// the move-gun scene clears both.
	/// </summary>
	bool moveGun = false;
	bool rotateGun = false;
	UIButton rotateGunButton;
	UIButton moveGunButton;
	
	const string photoExplodeGroup = "PhotoExplodeGroups";
	
	/// <summary>
	/// Moves and rotations target explodeParent while the photo explode group is active and
	/// gunParent otherwise.
	/// </summary>
	GameObject gunParent;
	GameObject explodeParent;
	
	Vector3 storedGunPosition;
	Quaternion storedGunRotation;
	
	GameObject RoomNode;
	/// <summary>
	/// Bundle name of the room last requested, such as ENV_Flat; ChangeBackground updates it when
	/// it starts a load, and LoadUI looks for a Room_Node child with this name.
	/// </summary>
	string currentBackground = "ENV_Flat";
	Transform ActiveBackground;
			
	UIDropDown backgroundDropDown;
	
	UISlider background_Color_R;
	UISlider background_Color_G;
	UISlider background_Color_B;
	UILabel Background_Color_Label;
	/// <summary>
	/// Holds the R, G and B labels bound in LoadUI; they are shown together with the colour sliders
	/// only for the NONE background.
	/// </summary>
	List<UILabel> background_Color_Labels = new List<UILabel>();
			
	/// <summary>
	/// Each construction creates a new shared render texture and registers the current Android
	/// activity with the Java sharing class, while the class and activity lookups run only while
	/// their static handles are null.
	/// </summary>
	public PhotoMode() : base( ModeType.PhotoMode )
	{
		myRenderTexture = new RenderTexture( Screen.width * screenShotSize_Mult, Screen.height * screenShotSize_Mult, 24, RenderTextureFormat.ARGB32 );	
		myRenderTexture.Create();
		
		if( jUnityPlayer == null)
		{
			jUnityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		}
	
		if( jUnityActivity == null)
		{
			jUnityActivity = jUnityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
		}			
		
		// register the activity for CocoShare callbacks
		if( jChocoInstagram == null )
		{
			jChocoInstagram = new AndroidJavaClass( "com.chocolapps.instagram" );
		}
		jChocoInstagram.CallStatic("registerMainActivity", jUnityActivity );
	}
	
	/// <summary>
	/// Without a spawned gun the mode exits at once and never becomes Active; otherwise the camera
	/// is placed before LoadUI reads Camera.main's field of view into the slider.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		
		UnityEngine.Debug.Log( "[PhotoMode] Enter()" );
		
		if( GunModel.currentGun == null )
		{
			UnityEngine.Debug.Log( "[PhotoMode] Current gun is null - exitting mode" );
			// the gun isn't spawned, so just exit
			ModeManager.ExitCurrentMode( false );
			return;
		}
		
		SetInitialCamera();
		LoadUI();
		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Saves the gun transform and camera settings, leaves the photo explode group and zeroes both
	/// gun parents so the model is at its rest pose for the next mode, then unloads the UI; Resume
	/// puts the saved values back.
	/// </summary>
	public override void Suspend( ModeType _nextModeType )
	{			
		UnityEngine.Debug.Log( "[PhotoMode] Suspend()" );
		
		storedGunPosition = gunParent.transform.localPosition;
		storedGunRotation = gunParent.transform.localRotation;
		
		storedCameraSettings = CameraManager.GetCurrentCameraSettings();
		storedOrbit.Clone( storedCameraSettings.orbit );
		
		if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
			ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
		
		gunParent.transform.localPosition = Vector3.zero;
		gunParent.transform.localRotation = Quaternion.identity;
		
		explodeParent.transform.localPosition = Vector3.zero;
		explodeParent.transform.localRotation = Quaternion.identity;
		
		UnloadUI();
		
		state = ModeState.Suspended;
	}
	
	/// <summary>
	/// SetInitialCamera runs first so the stored orbit applied after it replaces the default
	/// target; LoadUI then rebuilds the sliders from the current light and camera values.
	/// </summary>
	public override void Resume( ModeType _previousModeType )
	{
		UnityEngine.Debug.Log( "[PhotoMode] Resume()" );
		
		SetInitialCamera();
		
		gunParent.transform.localPosition = storedGunPosition;
		gunParent.transform.localRotation = storedGunRotation;
		
		storedCameraSettings.orbit.Clone( storedOrbit );
		CameraManager.SetOrbitInfoFromCameraSettings( storedCameraSettings );
		CameraManager.SnapToTarget( true );
		
		LoadUI();		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Always returns false: when Active it shows the exit confirmation and hides the share menu,
	/// and the real exit happens in ProcessEvent's ConfirmBoxResult case when the answer is Yes.
	/// </summary>
	public override bool CanExit()
	{
		UnityEngine.Debug.Log( "[PhotoMode] CanExit()" );
		
		if( state != ModeState.Active )
		{
			return ( false );
		}
		
		UIManager.DisplayConfirmationScene( backPromptMessage, null );
		photoShareMenuScene.hidden = true;				
		return ( false );
	}
	
	/// <summary>
	/// Resets gun placement, then loads a default preset so the lights, camera and room are left in
	/// a standard state for other modes.
	/// </summary>
	public override void Exit()
	{
		base.Exit();
		
		UnityEngine.Debug.Log( "[PhotoMode] Exit()" );
		
		if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
			ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
		
		gunParent.transform.localPosition = Vector3.zero;
		gunParent.transform.localRotation = Quaternion.identity;	
		
		explodeParent.transform.localPosition = Vector3.zero;
		explodeParent.transform.localRotation = Quaternion.identity;
		
		state = ModeState.Exitting;
		
		// The low-resolution branch loads the LOW RESOLUTION preset and the other branch FLAT
		// ROOM; a preset name not in the file changes nothing.
		if( WebUtils.LowRes() == true )
		{
			Preset_Load_Current( "LOW RESOLUTION" );
		}
		else
		{
			Preset_Load_Current( "FLAT ROOM" );
		}
		
		CameraManager.TurnOffSSAO();
		
		// Presets write only sliders and light flags, so this Update pushes their values to the
		// camera and lights, and it must run before UnloadUI removes those sliders.
		Update();
		
		UnloadUI();
	}
		
	/// <summary>
	/// Targets the camera settings named by the prefix, an underscore and the gun type, orbits
	/// around the gun model node, snaps there immediately and calls OrbitMode(false).
	/// </summary>
	public void SetInitialCamera()
	{						
		CameraManager.SetTargetFromCameraSettings( GUNPORN_CAMERA_PREPEND + "_" + SceneManager.GunType );
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
		CameraManager.SnapToTarget( true );
		CameraManager.OrbitMode( false );
	}
	
	/// <summary>
	/// Runs every frame while active and treats the UI sliders as the source of truth, so any code
	/// that sets a slider value changes the scene on the next Update.
	/// </summary>
	public override void Update()
	{
		mainCamera.fieldOfView = fovSlider.sliderValue;
		
		directionalLight.color = new Color( directionalSlider_R.sliderValue, directionalSlider_G.sliderValue, directionalSlider_B.sliderValue , 1.0f );
		mainLight.color = new Color( mainSlider_R.sliderValue, mainSlider_G.sliderValue, mainSlider_B.sliderValue , 1.0f );
		fillLight.color = new Color( fillSlider_R.sliderValue, fillSlider_G.sliderValue, fillSlider_B.sliderValue , 1.0f );
		
		directionalLight.intensity = directionalIntensity.sliderValue;
		mainLight.intensity = mainIntensity.sliderValue;
		fillLight.intensity = fillIntensity.sliderValue;
							
		// Each swatch texture was created 1x1 in LoadUI, so the one-element pixel array fills it
		// exactly; the light's colour is rewritten and applied every frame.
		Texture2D dynamicTex = null;
		Color[] pix = new Color[1];
		
		pix[0] = directionalLight.color;
		dynamicTex = directionSwatchLabel.GetDynamicLabel(true,false,false);
		dynamicTex.SetPixels(pix);
		dynamicTex.Apply();
		directionSwatchLabel.SetDynamicLabel( dynamicTex, true, false,false );
								
		pix[0] = mainLight.color;
		dynamicTex = mainSwatchLabel.GetDynamicLabel(true,false,false);
		dynamicTex.SetPixels(pix);
		dynamicTex.Apply();
		mainSwatchLabel.SetDynamicLabel( dynamicTex, true, false,false );
						
		pix[0] = fillLight.color;
		dynamicTex = fillSwatchLabel.GetDynamicLabel(true,false,false);
		dynamicTex.SetPixels(pix);
		dynamicTex.Apply();
		fillSwatchLabel.SetDynamicLabel( dynamicTex, true, false,false );
		
		mainCamera.backgroundColor = new Color(background_Color_R.sliderValue, background_Color_G.sliderValue, background_Color_B.sliderValue, 1.0f);
		
		// While the left button is down, the drag acts on whichever parent is live: explodeParent
		// inside the photo explode group, gunParent otherwise.
		if( InputManager.leftMouseButton.down )
		{
			GameObject pressedGun = null;
			
			if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
				pressedGun = explodeParent;
			else
				pressedGun = gunParent;
			
			// Position moves along the camera's right and up vectors at 8 world units per unit of
			// mouse delta; a delta of (0.01, 0) shifts the gun 0.08 along camera right.
			if( moveGun )
			{
				Vector3 rVec = mainCamera.transform.right;
				Vector3 uVec = mainCamera.transform.up;
				pressedGun.transform.position += ( rVec * InputManager.mouseDelta.x* 8 );
				pressedGun.transform.position += ( uVec * InputManager.mouseDelta.y * 8 );
			}
			
			else if( rotateGun )
			{
				// Rotation is 16 degrees per unit of delta: vertical drag turns around the
				// camera's up vector, horizontal drag around its right vector with the sign
				// flipped.
				Vector3 rVec = mainCamera.transform.right;
				Vector3 uVec = mainCamera.transform.up;
				pressedGun.transform.Rotate( uVec, InputManager.mouseDelta.y * 16 );
				pressedGun.transform.Rotate( rVec, - InputManager.mouseDelta.x * 16 );
			}
		}
		
		// Each camera effect gets its own per-frame update after the scene values are applied.
		foreach( CameraFX fx in camFX )
		{
			fx.Update();
		}
	}
	
	/// <summary>
	/// Searches the environment and its active descendants (GetComponentsInChildren includes the
	/// root and skips inactive objects by default) and returns GetComponent&lt;Light&gt; on the
	/// first object with exactly that name, or null when no object matches.
	/// </summary>
	Light GetLightByName( Transform _inEnvironment, string _name )
	{
		Transform[] transList = _inEnvironment.GetComponentsInChildren<Transform>();
	
		foreach( Transform t in transList )
	    {	
			if( t.gameObject.name == _name )
			{
				return t.GetComponent<Light>();
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Loads every photo UI scene and binds fields to elements by name. The lights must be found
	/// before the light scene loop, because each slider starts from its light's current colour and
	/// intensity; if Camera.main is missing it returns before anything else is bound.
	/// </summary>
	protected override void LoadUI()
	{
		mainCamera = Camera.main;
		if( mainCamera == null )
		{
			UnityEngine.Debug.LogError( "[PhotoMode] Could not find the Main Camera" );
			return;
		}
		
		// The active room is the Room_Node child named by currentBackground, and the fill and back
		// lights are looked up inside it by name.
		RoomNode = GameObject.Find( "Room_Node" );
		ActiveBackground = RoomNode.transform.Find( currentBackground );
		
		directionalLight = CameraManager.CameraDirectionalLight;
		fillLight = GetLightByName( ActiveBackground, "PornFill" );
		mainLight = GetLightByName( ActiveBackground, "PornFill_Back" );
		lowResLight = GameObject.Find( "LowResLight" ).GetComponent<Light>();
		
		photoScene = UIManager.LoadScene( initialSceneName );
		foreach( SceneElementInformation SEI in photoScene.elements )
		{
			UIElement element = SEI.element;
			
			// Names are split on underscores; Photo_Button_Camera gives Photo, Button, Camera, so
			// index 1 chooses the kind and index 2 the role, and names with fewer than three parts
			// are passed over.
			string[] splitNames = element.name.Split( '_' );
			
			if( splitNames.Length > 2 && splitNames[1].Equals( "Button" ) )
			{
				switch( splitNames[2] )
				{
				case "Camera":
					camera_Button = (UIButton)element;
					camera_Button.Toggle_Button = true;
					camera_Button.Toggle_CanOff = false;
					break;
				case "MoveGun":
					moveGun_Button = (UIButton)element;
					moveGun_Button.Toggle_Button = true;
					moveGun_Button.Toggle_CanOff = false;
					break;
				case "Lights":
					lights_Button = (UIButton)element;
					lights_Button.Toggle_Button = true;
					lights_Button.Toggle_CanOff = false;
					break;
				case "Filters":
					filters_Button = (UIButton)element;
					filters_Button.Toggle_Button = true;
					filters_Button.Toggle_CanOff = false;
					break;
				case "Presets":
					presets_Button = (UIButton)element;
					presets_Button.Toggle_Button = true;
					presets_Button.Toggle_CanOff = false;
					break;
					
				case "Background":
					room_Button = (UIButton)element;
					room_Button.Toggle_Button = true;
					room_Button.Toggle_CanOff = false;
					break;
				}
				
				continue;
			}
			else if( splitNames.Length > 2 && splitNames[1].Equals( "Aspect" ) )
			{
				switch( splitNames[2] )
				{
				// The 16x9 frame is the visible default; its rectangle and watermark are computed
				// exactly as in the Photo16x9 event.
				case "16x9":
					ScreenShot_16x9 = (UILabel)element;
					ScreenShot_16x9.hidden = false;
					
					Aspect_W = ScreenShot_16x9.displayBoundingBox.width;
					Aspect_H = ScreenShot_16x9.displayBoundingBox.height;		
					
					// Left edge is the anchor position plus the box centre offset minus half the
					// width; anchor x 568, centre 0 and width 1136 give Aspect_X = 0.
					Aspect_X = (ScreenShot_16x9.anchor.position.x + ScreenShot_16x9.displayBoundingBox.center.x) - (Aspect_W/2.0f);
					Aspect_Y = (ScreenShot_16x9.anchor.position.y + ScreenShot_16x9.displayBoundingBox.center.y) - (Aspect_H/2.0f);
					
					UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load( UIManager.UI_Watermark_16x9_Name );					
					// The watermark is a quarter of the frame width wide and a quarter of that
					// high, placed by subtracting from the screen size; a width of 1136 gives a
					// 284 by 71 rect at x = Screen.width - Aspect_X - 284.
					UIManager.UI_Watermark_Rect.width = Aspect_W * .25f;
					UIManager.UI_Watermark_Rect.height = UIManager.UI_Watermark_Rect.width * .25f;
					UIManager.UI_Watermark_Rect.x = Screen.width - Aspect_X - UIManager.UI_Watermark_Rect.width;	
					UIManager.UI_Watermark_Rect.y = Screen.height - Aspect_Y - UIManager.UI_Watermark_Rect.height;
					break;
				case "1x1":
					ScreenShot_1x1 = (UILabel)element;
					ScreenShot_1x1.hidden = true;
					break;
				case "16x10":
					ScreenShot_16x10 = (UILabel)element;
					ScreenShot_16x10.hidden = true;
					break;
				}
			}
		}
		
		UIManager.LoadScene( watermarkSceneName );
		cameraScene = UIManager.LoadScene( cameraSceneName );	
		foreach( SceneElementInformation SEI in cameraScene.elements )
		{
			UIElement element = SEI.element;
			
			switch( SEI.element.name )
			{
			case "Photo_Camera_FOV":
				fovSlider = (UISlider)element;
				// The slider starts from the camera's current field of view; Update writes it back
				// to the camera every frame.
				fovSlider.sliderValue = mainCamera.fieldOfView;
				break;
			}
		}		
		cameraScene.hidden = true;
		
		lightScene = UIManager.LoadScene( lightSceneName );
		lightScene.hidden = true;
		foreach( SceneElementInformation SEI in lightScene.elements )
		{
			UIElement element = SEI.element;
			switch( SEI.element.name )
			{
				case "Photo_Dir_Toggle":
					dirToggleButton = (UIButton)element;					
					
					// The toggle buttons show X while their light is on and empty text while it is
					// off; the PhotoDirToggle, PhotoMainToggle and PhotoFillToggle events keep
					// that convention.
					if( directionalLight.enabled == true )
						dirToggleButton.SetDynamicText("X");
					else
						dirToggleButton.SetDynamicText( string.Empty );
					break;
				
				case "Photo_Dir_Swatch":
					directionSwatchLabel = (UILabel)element;
					// One 1x1 texture per swatch; Update reuses it by fetching it back from the
					// label.
					Texture2D dynamicTexture = new Texture2D(1,1);
					Color[] pix = new Color[1];
					pix[0] = directionalLight.color;
					dynamicTexture.SetPixels(pix);
					dynamicTexture.Apply();
					directionSwatchLabel.SetDynamicLabel( dynamicTexture, true, false,false );
					break;
				
				case "Photo_Directional_R":
					directionalSlider_R = (UISlider)element;
					directionalSlider_R.sliderValue = directionalLight.color.r;
					break;
				
				case "Photo_Directional_G":
					directionalSlider_G = (UISlider)element;
					directionalSlider_G.sliderValue = directionalLight.color.g;
					break;
				
				case "Photo_Directional_B":
					directionalSlider_B = (UISlider)element;
					directionalSlider_B.sliderValue = directionalLight.color.b;
					break;
				
				case "Photo_Dir_Intensity":
					directionalIntensity = (UISlider)element;
					directionalIntensity.sliderValue = directionalLight.intensity;
					break;
				
				case "Photo_Main_Toggle":
					mainToggleButton = (UIButton)element;				
					
					if( mainLight.enabled == true )
						mainToggleButton.SetDynamicText("X");
					else
						mainToggleButton.SetDynamicText( string.Empty );
					break;
				
				case "Photo_Main_Swatch":
					mainSwatchLabel = (UILabel)element;
					Texture2D dynamicTexture2 = new Texture2D(1,1);
					Color[] pix2 = new Color[1];
					pix2[0] = mainLight.color;
					dynamicTexture2.SetPixels(pix2);
					dynamicTexture2.Apply();
					mainSwatchLabel.SetDynamicLabel( dynamicTexture2, true, false,false );
					break;
				
				case "Photo_Main_R":
					mainSlider_R = (UISlider)element;
					mainSlider_R.sliderValue = mainLight.color.r;
					break;
				
				case "Photo_Main_G":
					mainSlider_G = (UISlider)element;
					mainSlider_G.sliderValue = mainLight.color.g;
					break;
				
				case "Photo_Main_B":
					mainSlider_B = (UISlider)element;
					mainSlider_B.sliderValue = mainLight.color.b;
					break;
				
				case "Photo_Main_Intensity":
					mainIntensity = (UISlider)element;
					mainIntensity.sliderValue = mainLight.intensity;
					break;
				
				case "Photo_Fill_Toggle":
					fillToggleButton = (UIButton)element;					
					
					if( fillLight.enabled == true )
						fillToggleButton.SetDynamicText("X");
					else
						fillToggleButton.SetDynamicText( string.Empty );
					break;
				
				case "Photo_Fill_Swatch":
					fillSwatchLabel = (UILabel)element;
					Texture2D dynamicTexture3 = new Texture2D(1,1);
					Color[] pix3 = new Color[1];
					pix3[0] = fillLight.color;
					dynamicTexture3.SetPixels(pix3);
					dynamicTexture3.Apply();
					fillSwatchLabel.SetDynamicLabel( dynamicTexture3, true, false,false );
					break;
				
				case "Photo_Fill_R":
					fillSlider_R = (UISlider)element;
					fillSlider_R.sliderValue = fillLight.color.r;
					break;
				
				case "Photo_Fill_G":
					fillSlider_G = (UISlider)element;
					fillSlider_G.sliderValue = fillLight.color.g;
					break;
				
				case "Photo_Fill_B":
					fillSlider_B = (UISlider)element;
					fillSlider_B.sliderValue = fillLight.color.b;
					break;
				
				case "Photo_Fill_Intensity":
					fillIntensity = (UISlider)element;
					fillIntensity.sliderValue = fillLight.intensity;
					break;
			}
		}
		
		camFXDropDown = (UIDropDown)UIManager.LoadScene( dropDownSceneName );
		camFXDropDown.hidden = true;
		camFXDropDown.SelectingForcesToggleOn = true;
		
		// The list is cleared first so repeated loads do not add duplicates; each effect's
		// DisplayName becomes a drop-down row and is what Filters and DropdownToggleChanged match
		// against.
		camFX.Clear();
		camFX.Add( new CameraFX_VignetteAndChromaticAberration() );
		camFX.Add( new CameraFX_ColorCorrection() );
		camFX.Add( new CameraFX_ContrastEnhance() );
		camFX.Add( new CameraFX_Noise() );
		camFX.Add( new CameraFX_Grayscale() );
		camFX.Add( new CameraFX_Fisheye() );
		camFX.Add( new CameraFX_Bloom() );
		camFX.Add( new CameraFX_Sepia() );
		
		foreach( CameraFX fx in camFX )
		{
			camFXDropDown.AddSelection( fx.DisplayName, fx.GetEnabledState() );
		}
		
		// The gun parent is the parent of the current gun's root part; a missing explode group
		// only logs an error, leaving explodeParent as it was.
		gunParent = GunModel.currentGun.rootPart.transform.parent.gameObject;
		ExplodeGroup eg = ExplodeManager.GetExplodeGroup(photoExplodeGroup);
		
		if( eg != null )
			explodeParent = eg.gameObject;
		else
			UnityEngine.Debug.LogError( "[PhotoMode] Could not find the ExplodeGroup named " + photoExplodeGroup );
		
		movegunScene = UIManager.LoadScene( movegunSceneName );	
		foreach( SceneElementInformation SEI in movegunScene.elements )
		{
			UIElement element = SEI.element;
			
			string[] splitNames = element.name.Split( '_' );
			
			// Elements with fewer than three name parts, or whose fourth part is Label, are
			// skipped so that only the Rotate and Move buttons are bound, both starting unchecked
			// with their flags cleared.
			if( splitNames.Length < 3 )
				continue;
			
			if( splitNames.Length > 3 && splitNames[3].Equals( "Label" ) )
				continue;
			
			switch( splitNames[2] )
			{
			case "Rotate":
				rotateGunButton = (UIButton)element;
				rotateGunButton.SetDynamicText( string.Empty );
				rotateGun = false;
				break;
			case "Move":
				moveGunButton = (UIButton)element;
				moveGunButton.SetDynamicText( string.Empty );
				moveGun = false;
				break;
			}
		}
		movegunScene.hidden = true;
		
		backgroundScene = UIManager.LoadScene( backgroundSceneName );
		backgroundScene.hidden = true;		
		foreach( SceneElementInformation SEI in backgroundScene.elements )
		{
			UIElement element = SEI.element;
			switch( SEI.element.name )
			{
			// The background colour sliders start from the camera's background colour and stay
			// hidden until ChangeBackground shows them for NONE.
			case "Photo_Background_Color_R":
				background_Color_R = (UISlider)element;
				background_Color_R.sliderValue = mainCamera.backgroundColor.r;
				background_Color_R.hidden = true;
				break;
				
			case "Photo_Background_Color_G":
				background_Color_G = (UISlider)element;
				background_Color_G.sliderValue = mainCamera.backgroundColor.g;
				background_Color_G.hidden = true;
				break;
				
			case "Photo_Background_Color_B":
				background_Color_B = (UISlider)element;
				background_Color_B.sliderValue = mainCamera.backgroundColor.b;
				background_Color_B.hidden = true;
				break;
			
			case "Photo_Background_Color_Label":
				Background_Color_Label = (UILabel)element;
				Background_Color_Label.hidden = true;
				break;
				
			case "Photo_Background_Color_RLabel":
			case "Photo_Background_Color_GLabel":
			case "Photo_Background_Color_BLabel":
				background_Color_Labels.Add( (UILabel)element );
				element.hidden = true;
				break;
			}
		}
		
		photoShareMenuScene = UIManager.LoadScene( photoShareMenu );
		photoShareMenuScene.hidden = true;
		
		#region Load Background Scene
		
		backgroundDropDown = (UIDropDown)UIManager.LoadScene( backgroundDropDownSceneName );
		
		// These labels must match the cases in ChangeBackground, which maps each one to a bundle
		// name; a label not listed there only logs an error.
		backgroundDropDown.AddSelection( "CONCRETE BUNKER", false );
		backgroundDropDown.AddSelection( "FLAT", false );
		backgroundDropDown.AddSelection( "CLEAN ROOM", false );
		backgroundDropDown.AddSelection( "MOUNTAIN LOOKOUT", false );
		backgroundDropDown.AddSelection( "WORKSHOP", false );
		backgroundDropDown.AddSelection( "FORUM ROOM", false );
		backgroundDropDown.AddSelection( "WINTER RANGE", false );
		backgroundDropDown.AddSelection( "CEMENT FLOOR", false );
		backgroundDropDown.AddSelection( "BRICK WALL", false );
		backgroundDropDown.AddSelection( "NONE", false );
		
		backgroundDropDown.hidden = true;
		#endregion
		
		presetsScene = UIManager.LoadScene( presetsSceneName );
		presetsScene.hidden = true;
		
		presetsDropDown = (UIDropDown)UIManager.LoadScene( presetsDropDownSceneName );
			
		// Preset names are added in file order.
		List<string> presetNames = Preset_GetNames();
		
		foreach( string p in presetNames )
		{
			presetsDropDown.AddSelection( p, false );
		}
		
		presetsDropDown.hidden = true;
	}
	
	/// <summary>
	/// Unchecks each tab button that was bound (the checks skip any left unset by an early LoadUI
	/// return), unloads all photo scenes by name, then calls Unload on each effect.
	/// </summary>
	protected override void UnloadUI()
	{
		if( lights_Button )
			lights_Button.SetToggleState( false );
		
		if( filters_Button )
			filters_Button.SetToggleState( false );
		
		if( camera_Button )
			camera_Button.SetToggleState( false );
		
		if( room_Button )
			room_Button.SetToggleState( false );
		
		if( moveGun_Button )
			moveGun_Button.SetToggleState( false );
		
		if( presets_Button )
			presets_Button.SetToggleState( false );
		
		UIManager.UnloadScene( photoShareMenu );
		
		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( watermarkSceneName );
		UIManager.UnloadScene( lightSceneName );
		UIManager.UnloadScene( dropDownSceneName );
		UIManager.UnloadScene( movegunSceneName );
		UIManager.UnloadScene( backgroundSceneName );
		UIManager.UnloadScene( presetsSceneName );
		UIManager.UnloadScene( cameraSceneName );
		
		UIManager.UnloadScene( backgroundDropDownSceneName );
		UIManager.UnloadScene( presetsDropDownSceneName );
		
		foreach( CameraFX fx in camFX )
		{
			fx.Unload();
		}
	}
		
	/// <summary>
	/// Reads the preset file for the gun type and device (the iPad file on iPad, the iPhone5 file
	/// otherwise) and applies every Preset element whose name attribute equals _name; if several
	/// share the name each is applied in order, so the last wins. Each section hands its value
	/// attribute to the matching Set_ method, and a file that fails to load returns early.
	/// </summary>
	public bool Preset_Load_Current( string _name )
	{
		/*--------------------------------------
		*-----------------XML------------------
		*--------------------------------------*/
		XmlNode root = null;
		
		if( UIManager._deviceName == UIManager.DeviceOptions.iPad )
			root = XML.LoadRootXmlNodeFromFile( "Data/PresetStore_" + SceneManager.GunType + "_iPad", "PresetRoot" );
		else
			root = XML.LoadRootXmlNodeFromFile( "Data/PresetStore_" + SceneManager.GunType + "_iPhone5", "PresetRoot" );
		
		if( root == null )
		{
			return( false );
		}
		
		foreach( XmlNode child in root.ChildNodes )
		{	
			if( XML.InvalidXmlNode( child, "Preset" ) )
        	{
				continue;
			}
	
			string presetName = child.Attributes["name"].Value;
			
			if( _name == presetName )
			{
				foreach( XmlNode childChild in child.ChildNodes )
				{
					// Child element names without a case here are ignored.
					switch( childChild.Name )
					{
					case "Lights":
						string lightValue = childChild.Attributes["value"].Value;
						Set_LightValues( lightValue );
						break;
					case "Filters":
						// A Filters section holds CameraFX elements matched to effects by FXName;
						// a value is applied only when its first comma field parses as a bool,
						// which also sets that effect's drop-down checkbox, so True,0.5 checks the
						// box and passes the whole string to Set_FXValues.
						foreach( XmlNode childChildChild in childChild.ChildNodes )
						{
							if( XML.InvalidXmlNode( childChildChild, "CameraFX" ) )
							{
								continue;
							}
							
							string camFXName = childChildChild.Attributes["name"].Value;
							string camFXValue = childChildChild.Attributes["value"].Value;
							
							foreach ( CameraFX fx in camFX )
							{
								if( fx.FXName == camFXName )
								{
									string[] valueSplit = camFXValue.Split( ',' );
									
									bool boolValue = false;
									bool wasParsed = bool.TryParse( valueSplit[0], out boolValue);		
									
									if( wasParsed )
									{
										fx.Set_FXValues( camFXValue );									
										camFXDropDown.ToggleCheckBox( fx.DisplayName, boolValue );
									}
									
									break;
								}
							}
							
						}
						break;
					case "MoveGun":
						string moveGunValue = childChild.Attributes["value"].Value;
						Set_MoveGunValues( moveGunValue );
						break;
					case "MoveCamera":
						string moveCameraValue = childChild.Attributes["value"].Value;
						Set_CameraValues( moveCameraValue );
						break;
					case "Background":
						string backgroundValue = childChild.Attributes["value"].Value;
						Set_BackgroundValues( backgroundValue );
						break;
					}
				}
			}
		}
		
		return( false );
	}
	
	/// <summary>
	/// Reads the same device-specific file as Preset_Load_Current and returns the preset names in
	/// document order, duplicates included; it returns null, not an empty list, when the file
	/// cannot be loaded.
	/// </summary>
	public List<string> Preset_GetNames()
	{
		List<string> names = new List<string>();
		
		XmlNode root = null;
		
		if( UIManager._deviceName == UIManager.DeviceOptions.iPad )
			root = XML.LoadRootXmlNodeFromFile( "Data/PresetStore_" + SceneManager.GunType + "_iPad", "PresetRoot" );
		else
			root = XML.LoadRootXmlNodeFromFile( "Data/PresetStore_" + SceneManager.GunType + "_iPhone5", "PresetRoot" );
		
		if( root == null )
		{
			return( null );
		}
		
		foreach( XmlNode child in root.ChildNodes )
		{	
			if( XML.InvalidXmlNode( child, "Preset" ) )
        	{
				continue;
			}
	
			string presetName = child.Attributes["name"].Value;
			names.Add( presetName );
		}
		
		return( names );
	}
	
	/// <summary>
	/// Serialises the lights in the form Set_LightValues reads: three pipe-separated groups of
	/// enabled,R,G,B,intensity, each ending in a comma, then the low-res light's flag, as in
	/// True,1,0.9,0.8,1.2,|True,1,1,1,0.5,|False,0.2,0.2,0.3,1,|False. Invariant culture keeps the
	/// decimal point from clashing with the comma separator.
	/// </summary>
	protected string Get_LightValues()
	{
		string _light = string.Empty;
		
		_light += directionalLight.enabled.ToString() + ",";
		_light += directionalSlider_R.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += directionalSlider_G.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += directionalSlider_B.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += directionalIntensity.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		_light += "|" + mainLight.enabled.ToString() + ",";
		_light += mainSlider_R.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += mainSlider_G.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += mainSlider_B.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";	
		_light += mainIntensity.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		_light += "|" + fillLight.enabled.ToString() + ",";
		_light += fillSlider_R.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += fillSlider_G.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_light += fillSlider_B.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";		
		_light += fillIntensity.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		_light += "|" + lowResLight.enabled.ToString();
		
		return ( _light );
	}
	
	/// <summary>
	/// Splits on the pipe into four groups and each light group on commas; only indices 0 to 4 are
	/// read, so the trailing empty field is ignored. Floats go straight into the slider fields and
	/// reach the lights on the next Update, while the enabled flag is applied only when the bool
	/// and all four floats parsed.
	/// </summary>
	protected void Set_LightValues( string _values )
	{
		string[] values = _values.Split( '|' );
		string[] directionalValues = values[0].Split( ',' );
		bool wasParsed = false;
		bool boolValue = false;
		
		wasParsed = bool.TryParse( directionalValues[0], out boolValue );
		// &= on bool does not short-circuit, so every TryParse runs even after a failure; a failed
		// float parse writes 0 into that slider.
		wasParsed &= float.TryParse( directionalValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_R.sliderValue );
		wasParsed &= float.TryParse( directionalValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_G.sliderValue );
		wasParsed &= float.TryParse( directionalValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalSlider_B.sliderValue );
		wasParsed &= float.TryParse( directionalValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out directionalIntensity.sliderValue );
		if( wasParsed )
		{
			directionalLight.enabled = boolValue;
		}
		else
		{
			UnityEngine.Debug.LogError( "[PhotoMode] Set_LightValues() Failed Parsing Dir Light" );
		}
		
		string[] mainValues = values[1].Split( ',' );
		wasParsed = false;
		boolValue = false;
		
		wasParsed = bool.TryParse( mainValues[0], out boolValue );
		wasParsed &= float.TryParse( mainValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_R.sliderValue );
		wasParsed &= float.TryParse( mainValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_G.sliderValue );
		wasParsed &= float.TryParse( mainValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out mainSlider_B.sliderValue );
		wasParsed &= float.TryParse( mainValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out mainIntensity.sliderValue );
		if( wasParsed )
		{
			mainLight.enabled = boolValue;
		}
		else
		{
			UnityEngine.Debug.LogError( "[PhotoMode] Set_LightValues() Failed Parsing Main Light" );
		}
		
		string[] fillValues = values[2].Split( ',' );
		wasParsed = false;
		boolValue = false;
		
		wasParsed = bool.TryParse( fillValues[0], out boolValue );
		wasParsed &= float.TryParse( fillValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_R.sliderValue );
		wasParsed &= float.TryParse( fillValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_G.sliderValue );
		wasParsed &= float.TryParse( fillValues[3], NumberStyles.Float, CultureInfo.InvariantCulture, out fillSlider_B.sliderValue );
		wasParsed &= float.TryParse( fillValues[4], NumberStyles.Float, CultureInfo.InvariantCulture, out fillIntensity.sliderValue );
		if( wasParsed )
		{
			fillLight.enabled = boolValue;
		}
		else
		{
			UnityEngine.Debug.LogError( "[PhotoMode] Set_LightValues() Failed Parsing Fill Light" );
		}
		
		boolValue = false;
		wasParsed &= bool.TryParse( values[3], out boolValue );	
		if( wasParsed )
		{
			lowResLight.enabled = boolValue;
		}
	}
	
	/// <summary>
	/// Produces FOV|angleX,angleY,distance,|offsetX,offsetY,offsetZ, such as 30|10,20,5,|0,0.1,0,
	/// which Set_CameraValues reads back.
	/// </summary>
	protected string Get_CameraValues()
	{
		string _camera = string.Empty;
		
		_camera += mainCamera.fieldOfView.ToString(CultureInfo.InvariantCulture) + "|";
		
		CustomCamera cc = mainCamera.GetComponent<CustomCamera>();
		
		_camera += cc.orbit.angleX.ToString(CultureInfo.InvariantCulture) + ",";
		_camera += cc.orbit.angleY.ToString(CultureInfo.InvariantCulture) + ",";
		_camera += cc.orbit.distance.ToString(CultureInfo.InvariantCulture) + ",|";
		
		_camera += cc.orbit.positionOffset.x.ToString(CultureInfo.InvariantCulture) + ",";
		_camera += cc.orbit.positionOffset.y.ToString(CultureInfo.InvariantCulture) + ",";
		_camera += cc.orbit.positionOffset.z.ToString(CultureInfo.InvariantCulture) + ",";
		
		return( _camera );
	}
	
	/// <summary>
	/// The field of view goes to the slider rather than the camera and Update applies it; orbit
	/// angles, distance and position offset are written directly into the CustomCamera orbit, and
	/// every field is parsed even after a failure, which is only logged.
	/// </summary>
	protected void Set_CameraValues( string _values )
	{
		string[] values = _values.Split( '|' );
		bool wasParsed = true;
		
		float newFOV = 30;
		wasParsed &= float.TryParse( values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out newFOV );
		fovSlider.sliderValue = newFOV;
		
		CustomCamera cc = mainCamera.GetComponent<CustomCamera>();
		
		var cameraOrbitValues = values[1].Split( ',' );
		wasParsed &= float.TryParse( cameraOrbitValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.angleX );
		wasParsed &= float.TryParse( cameraOrbitValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.angleY );
		wasParsed &= float.TryParse( cameraOrbitValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out cc.orbit.distance );
		
		var cameraPositionValues = values[2].Split( ',' );
		Vector3 pofv = new Vector3();
		wasParsed &= float.TryParse( cameraPositionValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out pofv.x );
		wasParsed &= float.TryParse( cameraPositionValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out pofv.y );
		wasParsed &= float.TryParse( cameraPositionValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out pofv.z );
		cc.orbit.positionOffset = pofv;
		
		if( !wasParsed )
			UnityEngine.Debug.LogError( "[PhotoMode] Set_CameraValues() Failed Parsing Camera Values" );
	}
	
	/// <summary>
	/// Produces the bundle name, a pipe, then R,G,B, such as ENV_Flat|0.2,0.2,0.2,;
	/// ChangeBackground accepts that first field directly because it starts with ENV_.
	/// </summary>
	protected string Get_BackgroundValues()
	{
		string _value = string.Empty;
		
		_value += currentBackground + "|";
		
		_value += background_Color_R.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_value += background_Color_G.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		_value += background_Color_B.sliderValue.ToString(CultureInfo.InvariantCulture) + ",";
		
		return( _value );
	}
	
	/// <summary>
	/// The room change is started before the colour sliders are set; the room loads asynchronously,
	/// and the colour reaches the camera on the next Update.
	/// </summary>
	protected void Set_BackgroundValues( string _values )
	{
		string[] values = _values.Split( '|' );
		
		ChangeBackground( values[0] );
		
		string[] bgColorValues = values[1].Split( ',' );
		bool wasParsed = true;
		
		wasParsed &= float.TryParse( bgColorValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_R.sliderValue );
		wasParsed &= float.TryParse( bgColorValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_G.sliderValue );
		wasParsed &= float.TryParse( bgColorValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out background_Color_B.sliderValue );
		
		if( !wasParsed )
			UnityEngine.Debug.LogError( "[PhotoMode] Set_BackgroundValues() Failed Parsing Background Values" );
	}
	
	/// <summary>
	/// Produces explodeFlag|x,y,z,|eulerX,eulerY,eulerZ, from gunParent's world position and
	/// rotation, such as false|0,0.5,0,|0,90,0,.
	/// </summary>
	protected string Get_MoveGunValues()
	{
		string _value = string.Empty;
		
		if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
			_value += "true|";
		else
			_value += "false|";
		
		_value += gunParent.transform.position.x.ToString(CultureInfo.InvariantCulture) + ",";
		_value += gunParent.transform.position.y.ToString(CultureInfo.InvariantCulture) + ",";
		_value += gunParent.transform.position.z.ToString(CultureInfo.InvariantCulture) + ",|";	
		
		_value += gunParent.transform.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture) + ",";
		_value += gunParent.transform.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) + ",";
		_value += gunParent.transform.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture) + ",";
		
		return ( _value );
	}
	
	/// <summary>
	/// Brings the explode state in line with the first field by sending PhotoExplode only when it
	/// differs, then sets world position and Euler rotation on whichever parent that state uses.
	/// </summary>
	protected void Set_MoveGunValues( string _values )
	{
		string[] values = _values.Split( '|' );		
		bool wasParsed = true;
		bool explodeVal = false;
		
		wasParsed = bool.TryParse( values[0], out explodeVal );
		
		if( explodeVal == true && !ExplodeManager.InExplodeGroup(photoExplodeGroup) )
		{
			ProcessEvent( "PhotoExplode" );
		}
		if( explodeVal == false && ExplodeManager.InExplodeGroup(photoExplodeGroup) )
		{
			ProcessEvent( "PhotoExplode" );
		}
		
		GameObject relevantGun = null;
		
		if( explodeVal )
			relevantGun = explodeParent;
		else
			relevantGun = gunParent;
		
		var movegunPositionValues = values[1].Split( ',' );
		Vector3 movegunPosition = new Vector3();
		wasParsed &= float.TryParse( movegunPositionValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunPosition.x );
		wasParsed &= float.TryParse( movegunPositionValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunPosition.y );
		wasParsed &= float.TryParse( movegunPositionValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunPosition.z );
		relevantGun.transform.position = movegunPosition;
		
		var movegunRotationValues = values[2].Split( ',' );
		Vector3 movegunRotation = new Vector3();
		wasParsed &= float.TryParse( movegunRotationValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunRotation.x );
		wasParsed &= float.TryParse( movegunRotationValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunRotation.y );
		wasParsed &= float.TryParse( movegunRotationValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out movegunRotation.z );
		relevantGun.transform.rotation = Quaternion.Euler(movegunRotation);
		
		if( !wasParsed )
			UnityEngine.Debug.LogError( "[PhotoMode] Set_MoveGunValues() Failed Parsing Move Gun Values" );
	}
	
	/// <summary>
	/// Dispatches UI events by name. Cases that return consume the event; cases that break fall
	/// through to the loop at the end, which offers the event to each camera effect in list order
	/// and stops at the first that returns true.
	/// </summary>
	public override bool ProcessEvent( string _event, string _value = "", string _value2 = "" )
	{	
		bool canExit = true;	
		UnityEngine.Debug.Log("[PhotoMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		
		switch( _event )
		{
			case "PhotoCapture_Save":
				SaveToCameraRoll();
				break;
			case "PhotoCapture_Twitter":
				break;
			case "PhotoCapture_FB":
				SaveToFaceBook();
				break;
			case "PhotoCapture_Instagram":
				SaveToInstagram();
				break;
						
			case SAVE_TO_CAMERA_ROLL:
				UIManager.CloseMessageScene();
				return( true );
				
			// The confirmation scene is closed before its text is compared, and only the exit
			// prompt is acted on; Yes exits the mode, the only exit path once CanExit has refused.
			case "ConfirmBoxResult":
			{
				string boxText = UIManager.GetConfirmationSceneText();
				
				UIManager.CloseConfirmationScene();
				switch( boxText )
				{
				case backPromptMessage:
				{
						switch( _value )
						{
						case "Yes":
							ModeManager.ExitCurrentMode(true);
							break;
							
						case "No":
							break;
						}
					}
					break;
				}
				return( true );
			}
				
			// _value names the scene being hidden; each case unchecks that scene's tab button and
			// hides its drop-down, and hiding the move-gun scene also clears both move and rotate
			// drags.
			case "HideScene":
				switch( _value )
				{
				case lightSceneName:
					if( lights_Button )
						lights_Button.SetToggleState( false );
					break;
				case cameraSceneName:
					if( camera_Button )
						camera_Button.SetToggleState( false );
					break;
				case "Photo_Filters":
					if( camFXDropDown )
						camFXDropDown.hidden = true;
					foreach( CameraFX fx in camFX )
					{
						if( fx != null ) 
							fx.ShowUI( false );
					}
					if( filters_Button )
						filters_Button.SetToggleState( false );
					break;
				case backgroundSceneName:
					if( backgroundDropDown )
						backgroundDropDown.hidden = true;
					if( room_Button )
						room_Button.SetToggleState( false );
					break;
				case movegunSceneName:
					if( rotateGunButton )
						rotateGunButton.SetDynamicText( string.Empty );
					if( moveGunButton )
						moveGunButton.SetDynamicText( string.Empty );
					moveGun = rotateGun = false;
					if( moveGun_Button )
						moveGun_Button.SetToggleState( false );
					break;
				case presetsSceneName:
					if( presetsDropDown )
						presetsDropDown.hidden = true;
					if( presets_Button )
						presets_Button.SetToggleState( false );
					break;
				default:
					break;
				}
				break;
			
			case "Camera":
				CameraManager.OrbitMode( false );
				break;
			case "MoveGun":	
				break;
			case "Lights":
				CameraManager.OrbitMode( false );
				break;
			case "Filters":
			{
				// Filters are turned back on if they had been toggled off, and then only the
				// effect named by the drop-down's current selection shows its UI.
				if( !filtersEnabled )
					ProcessEvent( "ToggleFilters" );
				
				CameraManager.OrbitMode( false );
				
				camFXDropDown.hidden = false;
				foreach( CameraFX fx in camFX )
				{
					if( fx.DisplayName == camFXDropDown.GetValue() )
					{
						fx.ShowUI( true );
					}
					else
					{
						fx.ShowUI( false );
					}
				}
				
				break;
			}
			case "Presets":
			{
				CameraManager.OrbitMode( false );
				presetsDropDown.hidden = false;
				break;
			}
			case "Background":
			{
				CameraManager.OrbitMode( false );
				backgroundDropDown.hidden = false;
				break;
			}
			case "PhotoTakeScreenshot":
			{
				// Filters are re-enabled before the share menu's visibility is flipped.
				if( !filtersEnabled )
					ProcessEvent( "ToggleFilters" );
				
				photoShareMenuScene.hidden = photoShareMenuScene.hidden == true ? false : true;
				return( true );
			}
			
			// RENDER CAMERA FX TO CAMERA
			case "ToggleFilters":
			{	
				// Turning filters off calls CopyFX_Component on each effect with the SS_Camera,
				// disables the effect and closes the filter UI; turning them on calls
				// RestoreFX_Component with the same camera.
				Camera camFXCam = GameObject.Find("SS_Camera").GetComponent<Camera>();
				
				// Toggling this back ON
				filtersEnabled = !filtersEnabled;
				if( filtersEnabled )
				{
					foreach( CameraFX fx in camFX )
					{	
						fx.RestoreFX_Component( ref camFXCam );
					}
				}
				else // Toggling OFF
				{
					foreach( CameraFX fx in camFX )
					{	
						fx.CopyFX_Component( ref camFXCam );
						fx.EnableFX( false );
					}
										
					if( camFXDropDown )
						camFXDropDown.hidden = true;
					foreach( CameraFX fx in camFX )
					{
						if( fx != null ) 
							fx.ShowUI( false );
					}
					if( filters_Button )
						filters_Button.SetToggleState( false );
				}
				
				return( true );
			}
			
			
			// LIGHTS
			case "PhotoDirToggle":
			{
				// If the light UI was never bound this returns false without offering the event to
				// the effects.
				if( dirToggleButton == null )
					return( false );
				
				// Flips the light and keeps the X marker in step with it.
				bool toggle = directionalLight.enabled == true ? false : true;
				
				if( toggle == true )
				{
					directionalLight.enabled = true;
					dirToggleButton.SetDynamicText("X");
				}
				else
				{
					directionalLight.enabled = false;
					dirToggleButton.SetDynamicText(string.Empty);
				}
				
				return( true );
			}
			case "PhotoMainToggle":
			{
				if( mainToggleButton == null )
					return( false );
				
				bool toggle = mainLight.enabled == true ? false : true;
				
				if( toggle == true )
				{
					mainLight.enabled = true;
					mainToggleButton.SetDynamicText("X");
				}
				else
				{
					mainLight.enabled = false;
					mainToggleButton.SetDynamicText(string.Empty);
				}
				
				return( true );
			}
			case "PhotoFillToggle":
			{
				if( fillToggleButton == null )
					return( false );
				
				bool toggle = fillLight.enabled == true ? false : true;
				
				if( toggle == true )
				{
					fillLight.enabled = true;
					fillToggleButton.SetDynamicText("X");
				}
				else
				{
					fillLight.enabled = false;
					fillToggleButton.SetDynamicText(string.Empty);
				}
				
				return( true );
			}
			
			// GUN POSITION
			case "PhotoMoveGun":
			{				
				// Turning move on puts the camera in static mode while the drag in Update moves
				// the gun, and turning it off returns to orbit mode; rotate is always cleared,
				// keeping the two modes exclusive.
				moveGun = !moveGun;
				if( moveGun )
				{
					moveGunButton.SetDynamicText( "X" );
					CameraManager.StaticMode();
				}
				else
				{
					moveGunButton.SetDynamicText( string.Empty );
					CameraManager.OrbitMode( false );
				}
				
				rotateGun = false;
				rotateGunButton.SetDynamicText( string.Empty );	
				
				return( true );
			}
			
			case "PhotoRotateGun":
			{
				rotateGun = !rotateGun;
				if( rotateGun )
				{
					rotateGunButton.SetDynamicText( "X" );
					CameraManager.StaticMode();
				}
				else
				{
					rotateGunButton.SetDynamicText( string.Empty );
					CameraManager.OrbitMode( false );
				}
				
				moveGun = false;
				moveGunButton.SetDynamicText( string.Empty );
				
				return( true );
			}
			
			case "Reset_Position":
			{
				// Sets the live parent's world position to the origin; Reset_Rotation below resets
				// local rotation instead.
				GameObject relevantGun = null;
				
				if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
					relevantGun = explodeParent;
				else
					relevantGun = gunParent;
				
				relevantGun.transform.position = Vector3.zero;
				
				return( true );
			}
			
			case "Reset_Rotation":
			{
				GameObject relevantGun = null;
				
				if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
					relevantGun = explodeParent;
				else
					relevantGun = gunParent;
				
				relevantGun.transform.localRotation = Quaternion.identity;
				return( true );
			}
			
			case "PhotoExplode":
			{
				// Toggles the photo explode group. The transform is copied from the parent being
				// left to the one taking over so the model stays in place, and the movegun scene
				// swaps its Explode and Unexplode buttons; mesh colliders are disabled in both
				// directions.
				GunModel.currentGun.EnableMeshColliders(false);
				
				if( ExplodeManager.InExplodeGroup(photoExplodeGroup) )
				{
					gunParent.transform.position = explodeParent.transform.position;
					gunParent.transform.rotation = explodeParent.transform.rotation;
					
					ExplodeManager.ExitExplodeGroup(photoExplodeGroup);
					
					movegunScene.ProcessEvent( "Hide", "Photo_Unexplode" );
					movegunScene.ProcessEvent( "Show", "Photo_Explode" );
				}
				else
				{					
					explodeParent.transform.position = gunParent.transform.position;
					explodeParent.transform.rotation = gunParent.transform.rotation;
					
					ExplodeManager.EnterExplodeGroup(photoExplodeGroup);
					
					movegunScene.ProcessEvent( "Show", "Photo_Unexplode" );
					movegunScene.ProcessEvent( "Hide", "Photo_Explode" );
				}
				
				return( true );
			}
			
			// ASPECT RATIO			
			case "Photo16x9":
			{
				// Each aspect event recomputes the crop rectangle from its frame label, shows only
				// that frame and reloads the watermark for it.
				Aspect_W = ScreenShot_16x9.displayBoundingBox.width;
				Aspect_H = ScreenShot_16x9.displayBoundingBox.height;		
				
				Aspect_X = (ScreenShot_16x9.anchor.position.x + ScreenShot_16x9.displayBoundingBox.center.x) - (Aspect_W/2.0f);
				Aspect_Y = (ScreenShot_16x9.anchor.position.y + ScreenShot_16x9.displayBoundingBox.center.y) - (Aspect_H/2.0f);
				
				ScreenShot_16x9.hidden = false;
				ScreenShot_1x1.hidden = true;
				ScreenShot_16x10.hidden = true;
				
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load( UIManager.UI_Watermark_16x9_Name );					
				UIManager.UI_Watermark_Rect.width = Aspect_W * .25f;
				UIManager.UI_Watermark_Rect.height = UIManager.UI_Watermark_Rect.width * .25f;
				UIManager.UI_Watermark_Rect.x = Screen.width - Aspect_X - UIManager.UI_Watermark_Rect.width;	
				UIManager.UI_Watermark_Rect.y = Screen.height - Aspect_Y - UIManager.UI_Watermark_Rect.height;
				
				return( true );
			}
			case "Photo1x1":
			{
				Aspect_W = ScreenShot_1x1.displayBoundingBox.width;
				Aspect_H = ScreenShot_1x1.displayBoundingBox.height;		
				
				Aspect_X = (ScreenShot_1x1.anchor.position.x + ScreenShot_1x1.displayBoundingBox.center.x) - (Aspect_W/2.0f);
				Aspect_Y = (ScreenShot_1x1.anchor.position.y + ScreenShot_1x1.displayBoundingBox.center.y) - (Aspect_H/2.0f);
				
				ScreenShot_16x9.hidden = true;
				ScreenShot_1x1.hidden = false;
				ScreenShot_16x10.hidden = true;
				
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load( UIManager.UI_Watermark_1x1_Name );					
				// For 1x1 the watermark spans the full frame width at the frame's own origin; a
				// width of 640 gives a 640 by 160 rect at (Aspect_X, Aspect_Y).
				UIManager.UI_Watermark_Rect.width = Aspect_W;
				UIManager.UI_Watermark_Rect.height = UIManager.UI_Watermark_Rect.width * .25f;
				UIManager.UI_Watermark_Rect.x = Aspect_X;	
				UIManager.UI_Watermark_Rect.y = Aspect_Y;
				
				return( true );
			}
			case "Photo16x10":
			{
				Aspect_W = ScreenShot_16x10.displayBoundingBox.width;
				Aspect_H = ScreenShot_16x10.displayBoundingBox.height;		
				
				Aspect_X = (ScreenShot_16x10.anchor.position.x + ScreenShot_16x10.displayBoundingBox.center.x) - (Aspect_W/2.0f);
				Aspect_Y = (ScreenShot_16x10.anchor.position.y + ScreenShot_16x10.displayBoundingBox.center.y) - (Aspect_H/2.0f);
				
				ScreenShot_16x10.hidden = false;
				ScreenShot_16x9.hidden = true;
				ScreenShot_1x1.hidden = true;
				
				// 16x10 reuses the 16x9 watermark texture and corner placement.
				UIManager.UI_Watermark_Texture = (Texture2D)Resources.Load( UIManager.UI_Watermark_16x9_Name );					
				UIManager.UI_Watermark_Rect.width = Aspect_W * .25f;
				UIManager.UI_Watermark_Rect.height = UIManager.UI_Watermark_Rect.width * .25f;
				UIManager.UI_Watermark_Rect.x = Screen.width - Aspect_X - UIManager.UI_Watermark_Rect.width;	
				UIManager.UI_Watermark_Rect.y = Screen.height - Aspect_Y - UIManager.UI_Watermark_Rect.height;
				
				return( true );
			}
			
			// DROPDOWN HANDLERS			
			case "DropdownSelectionChanged":
			{
				// _value starts with the sending drop-down's scene name; background and preset
				// selections read that drop-down's current value, and for the filter drop-down
				// every effect receives the event, with _value2 true only for the effect whose
				// DisplayName is selected.
				if( _value.StartsWith( backgroundDropDownSceneName ) )
				{	
					ChangeBackground( backgroundDropDown.GetValue() );
				}
				else if( _value.StartsWith( presetsDropDownSceneName ) )
				{
					Preset_Load_Current( presetsDropDown.GetValue() );
				}
				else if( _value.StartsWith( dropDownSceneName ) )
				{
					string val = null;
					string val2 = null;
					
					foreach( CameraFX fx in camFX )
					{						
						_value2 = "false";
						
						if( fx.DisplayName == camFXDropDown.GetValue() )
						{
							_value2 = "true";
							
							val = fx.FXName;
							val2 = fx.Get_FXValues();
						}
						
						fx.ProcessEvent( _event, _value, _value2 );
					}
				}
				return( true );
			}
			case "DropdownToggleChanged":
			{
				// _value is the drop-down scene name, a pipe, then the entry's label; only the
				// effect whose DisplayName equals that label gets the event.
				string[] valueSplit = _value.Split( '|' );
				
				if( dropDownSceneName == valueSplit[0] )
				{
					foreach( CameraFX fx in camFX )
					{
						if( fx.DisplayName == valueSplit[1] )
						{	
							fx.ProcessEvent( _event, _value, _value2 );
						}
					}
				}
				return( true );
			}
			
			default:
			{
				break;
			}
		}
		
		// Check FX items last
		
		foreach( CameraFX fx in camFX )
		{
			if( fx.ProcessEvent( _event, _value, null ) == true )
				return( true );
		}
		
		return( false );
	}
	
	/// <summary>
	/// Callback for the room asset load started in ChangeBackground. It instantiates the room,
	/// carries the previous lights' colour, intensity and enabled state over to the new room's
	/// lights, destroys every existing child of Room_Node, parents the new room there and closes
	/// the downloading screen.
	/// </summary>
	public void roomLoadFinished( UnityEngine.Object prefabObject, string identifier )
	{		
		if( prefabObject == null )
		{
			UnityEngine.Debug.LogError( "[roomLoadFinished] prefabObject was null" );
			return;
		}
		
		GameObject obj = null;	
		
		if( prefabObject is GameObject )
		{
			obj = (GameObject)prefabObject;
		}
		
		if( obj == null )
		{
			UnityEngine.Debug.LogError( "[roomLoadFinished] Download callback passed wrong kind of object" );
			return;
		}
		
		GameObject newRoom = (GameObject)GameObject.Instantiate( obj, Vector3.zero, Quaternion.identity );
		ShaderCopyHACK.HACKFixShadersFromAssetBundle( newRoom, false );
		// Instantiate appends (Clone), seven characters, so ENV_Flat(Clone) becomes ENV_Flat, the
		// name LoadUI later finds under Room_Node.
		newRoom.name = newRoom.name.Substring( 0, newRoom.name.Length - 7 );
		
		GameObject roomParent = GameObject.Find( "Room_Node" );
		
		ActiveBackground = newRoom.transform;
		
		Light old_Directional = directionalLight;
		Light old_Fill = fillLight;
		Light old_Main = mainLight;
		
		directionalLight = CameraManager.CameraDirectionalLight;
		fillLight = GetLightByName( ActiveBackground, "PornFill" );
		mainLight = GetLightByName( ActiveBackground, "PornFill_Back" );
		
		// The old light references were kept before the new lookups replaced them; the directional
		// light also has its shadows turned off.
		directionalLight.color = old_Directional.color;
		directionalLight.intensity = old_Directional.intensity;
		directionalLight.enabled = old_Directional.enabled;
		directionalLight.shadows = LightShadows.None;
		
		fillLight.color = old_Fill.color;
		fillLight.intensity = old_Fill.intensity;
		fillLight.enabled = old_Fill.enabled;
		
		mainLight.color = old_Main.color;
		mainLight.intensity = old_Main.intensity;
		mainLight.enabled = old_Main.enabled;
		
		// Children are destroyed from the last index down; the new room is not yet a child here,
		// so it is not destroyed.
		for( int i = roomParent.transform.childCount - 1; i >= 0; i-- )
		{
			GameObject.Destroy( roomParent.transform.GetChild(i).gameObject );
		}
		
		SceneUtils.ParentAndResetTransform( newRoom.transform, roomParent.transform );
		UIManager.DisplayDownloadingScene(false, false);
	}
	
	/// <summary>
	/// Accepts either a bundle name starting with ENV_, as stored in presets, or a drop-down label
	/// mapped to a bundle name, so FORUM ROOM becomes ENV_Feet. Colour sliders are hidden first and
	/// shown only for the NONE label; an unknown label logs and returns with them hidden.
	/// </summary>
	void ChangeBackground( string _background )
	{
		string backgroundBundleName = "None";
		
		// Set these to default first, and look to see if we need to change them
		background_Color_R.hidden = true;
		Background_Color_Label.hidden = true;
		background_Color_B.hidden = true;
		background_Color_G.hidden = true;
		foreach( UILabel l in background_Color_Labels )
		{
			l.hidden = true;
		}
		
		if( _background.StartsWith( "ENV_" ) )
		{
			backgroundBundleName = _background;
		}
		else
		{
			switch( _background )
			{
			case "FLAT":
				backgroundBundleName = "ENV_Flat";
				break;
			case "CONCRETE BUNKER":
				backgroundBundleName = "ENV_ConcreteBunker";
				break;
			case "NONE":
				backgroundBundleName = "ENV_None";
				background_Color_R.hidden = false;
				Background_Color_Label.hidden = false;
				background_Color_B.hidden = false;
				background_Color_G.hidden = false;
				foreach( UILabel l in background_Color_Labels )
				{
					l.hidden = false;
				}
				break;
			case "MOUNTAIN LOOKOUT":
				backgroundBundleName = "ENV_DugOut";
				break;
			case "CLEAN ROOM":
				backgroundBundleName = "ENV_WhiteWalls";
				break;
			case "WORKSHOP":
				backgroundBundleName = "ENV_Workshop";
				break;
			case "FORUM ROOM":
				backgroundBundleName = "ENV_Feet";
				break;
			case "WINTER RANGE":
				backgroundBundleName = "ENV_WinterRange";
				break;
			case "CEMENT FLOOR":
				backgroundBundleName = "ENV_Cement";
				break;
			case "BRICK WALL":
				backgroundBundleName = "ENV_BrickWall";
				break;
			default:
				UnityEngine.Debug.LogError( "[PhotoMode] Could not find background named " + _background );
				return;
			}
		}
		
		UnityEngine.Debug.Log( "[PhotoMode] Changing background to " + backgroundBundleName );
		
		// A load starts only when the bundle differs from currentBackground, which is updated at
		// once, before roomLoadFinished runs.
		if( currentBackground != backgroundBundleName )
		{
			UIManager.DisplayDownloadingScene(true, false);
			WebUtils.LoadAsset( backgroundBundleName, Revision.RoomRevision, roomLoadFinished, false );
			currentBackground = backgroundBundleName;
		}
	}
		
	/// <summary>
	/// Prepares the screenshot camera, then runs the capture coroutine, which hands the cropped
	/// texture to WriteFileToDisk after the frame ends.
	/// </summary>
	public void SaveToCameraRoll()
	{
		TakeScreenshot_Pre();
		ModeManager.Coroutine( TakeScreenshot( WriteFileToDisk ) );
	}
	
	/// <summary>
	/// Writes the PNG under the persistent data path with a name built from local time to the
	/// second, in the pattern screenshot-yyyy-MM-dd_HH-mm-ss.png, so captures in the same second
	/// share a file name; it then asks the gallery to import the file and shows the saved notice.
	/// </summary>
	public static void WriteFileToDisk( Texture2D myTexture2D )
	{
		string _64base = Convert.ToBase64String(myTexture2D.EncodeToPNG());
		byte[] bytes = myTexture2D.EncodeToPNG();
		Texture2D.Destroy( myTexture2D );
		
		string fileName = Application.persistentDataPath + "/screenshot-" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
		
		File.WriteAllBytes( fileName, bytes );
		
		bool _worked = EtceteraAndroid.saveImageToGallery( fileName, "Screenshots" );
		
		UIManager.DisplayMessageScene( savingToCameraRoll, SAVE_TO_CAMERA_ROLL, string.Empty );
	}
			
	/// <summary>
	/// Forces the 1x1 frame before capture, so the crop is square and the on-screen frame stays 1x1
	/// afterwards.
	/// </summary>
	public void SaveToInstagram()
	{
		ProcessEvent( "Photo1x1", null, null );
		TakeScreenshot_Pre();
		ModeManager.Coroutine( TakeScreenshot( WriteToInstagram ) );
	}
	
	/// <summary>
	/// Saves the PNG as Image.ig in the persistent data path, replacing any earlier one, and passes
	/// the path to the Java sharing class's static Android_Instagram method.
	/// </summary>
	public static void WriteToInstagram( Texture2D myTexture2D )
	{
		string fileName = Application.persistentDataPath + "/Image.ig";
		File.WriteAllBytes( fileName, myTexture2D.EncodeToPNG() );
		jChocoInstagram.CallStatic( "Android_Instagram", fileName );
		
		Texture2D.Destroy( myTexture2D );
	}
	
	public void SaveToFaceBook()
	{
	}
	
	public static void WriteToFaceBook( Texture2D myTexture2D )
	{
		WWWForm form = new WWWForm();
		form.AddBinaryData( "image", myTexture2D.EncodeToPNG(), "test.png" );
		form.AddField("message", "Check out my build in @GUNSTRUCTION.\nThe Ultimate 3D Firearm Configurator.");
		
		Texture2D.Destroy( myTexture2D );
		
		UIManager.DisplayMessageScene( "Posted on your Facebook Wall!", SAVE_TO_CAMERA_ROLL, string.Empty );
	}
	
	/// <summary>
	/// Stores the id for the static callback and starts an upload of Texture2D_FacebookTemp as PNG;
	/// WriteToFacebookWeb receives the upload location, and this returns true as soon as the upload
	/// is started.
	/// </summary>
	public static bool ShareGunFacebook( string _guid )
	{
		callbackGuid = _guid;
		ModeManager.Coroutine( Backpack.UploadScreenshotToWeb( WriteToFacebookWeb, Texture2D_FacebookTemp.EncodeToPNG(), callbackGuid ) );
		return( true );
	}
	/// <summary>
	/// FAILED marks a failed upload; otherwise a UIManager flag chooses between a fixed page and a
	/// share URL built from callbackGuid. Either way the temp texture is destroyed and the id
	/// cleared.
	/// </summary>
	public static void WriteToFacebookWeb( string _screenshotLocation )
	{
		if( _screenshotLocation.Equals( "FAILED" ) == true )
		{
			UnityEngine.Debug.Log( "FACEBOOK: Uploading screenshot to web failed!" );
		}
		else
		{
			if( UIManager.GUNSTRUCTION_SOLSANIA )
				WebUtils.PostShareToFacebook( "http://www.coating-partner.example/", WebUtils.ScreenshotURL( _screenshotLocation ) );
			else
				WebUtils.PostShareToFacebook( WebUtils.ShareURL( callbackGuid ), WebUtils.ScreenshotURL( _screenshotLocation ) );
		}
		
		Texture2D.Destroy( Texture2D_FacebookTemp );
		callbackGuid = string.Empty;
	}
	
	private static Texture2D Texture2D_FacebookTemp;
	
	/// <summary>
	/// Hides the share menu, copies the main camera's settings onto the SS_Camera and points it at
	/// myRenderTexture, then calls CopyFX_Component for each effect with that camera; the camera is
	/// enabled here and disabled again by TakeScreenshot.
	/// </summary>
	public void TakeScreenshot_Pre()
	{
		photoShareMenuScene.hidden = true;
		
		Camera camFXCam = GameObject.Find("SS_Camera").GetComponent<Camera>();
		
		camFXCam.enabled = true;
		camFXCam.CopyFrom( mainCamera );
		// Set after CopyFrom, because CopyFrom also copies the main camera's target texture.
		camFXCam.targetTexture = myRenderTexture;
		
		foreach( CameraFX fx in camFX )
		{				
			fx.CopyFX_Component( ref camFXCam );
		}
			
		TakeScreenshot_Analytics();
	}
	
	/// <summary>
	/// Sets UIManager.UIRenderToCameraTexture, waits for the end of the frame so the SS_Camera has
	/// rendered, and reads the crop rectangle from its target into a new RGB24 texture. It then
	/// disables the camera, clears the flag, restores the previously active render texture and
	/// passes the texture to the callback, which owns it from then on.
	/// </summary>
	public static IEnumerator TakeScreenshot( TakeScreenshotCallback _cb )
	{
		UIManager.UIRenderToCameraTexture = true;
		
		yield return new WaitForEndOfFrame();
		
		RenderTexture RT = RenderTexture.active;
		
		Camera ss_Cam = GameObject.Find("SS_Camera").GetComponent<Camera>();
		RenderTexture.active = ss_Cam.targetTexture;
		
		// The int cast applies to Aspect_W and Aspect_H before the multiplier, so fractions are
		// truncated first; 640.7 becomes 640 at a multiplier of 1. ReadPixels reads from the
		// active render texture, which is why the SS_Camera's target was made active above.
		Texture2D myTexture2D = new Texture2D(  (int)Aspect_W * screenShotSize_Mult, (int)Aspect_H * screenShotSize_Mult, TextureFormat.RGB24, false );

		myTexture2D.ReadPixels( 
			new Rect( Aspect_X * screenShotSize_Mult, Aspect_Y * screenShotSize_Mult,
					Aspect_W * screenShotSize_Mult, Aspect_H * screenShotSize_Mult ), 
			0, 0 );

		myTexture2D.Apply();
		
		ss_Cam.enabled = false;
		
		UIManager.UIRenderToCameraTexture = false;
		RenderTexture.active = RT;
		
		_cb( myTexture2D );
	}
	
	public void TakeScreenshot_Analytics()
	{
		string aspectRatio = null;
		
		if( ScreenShot_16x9.hidden == false )
		{
			aspectRatio = "16x9";
		}
		if( ScreenShot_1x1.hidden == false )
		{
			aspectRatio = "1x1";
		}
		if( ScreenShot_16x10.hidden == false )
		{
			aspectRatio = "16x10";
		}		
	}
}
