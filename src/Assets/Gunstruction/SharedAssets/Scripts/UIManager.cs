/*
 * Holds the whole UI model in static state: the lists of scenes, elements and anchors parsed from
 * an XML resource, the screen size and scale, and a set of special pop-up scenes such as message,
 * confirmation, download, buy and overlay. Awake resets the lists. Start begins font preparation,
 * and its callback loads the XML, lays everything out, sets loaded and hands control to
 * ModeManager. Each frame, Update passes input to the loaded scenes and OnGUI draws them, with
 * inputOnlyScene deciding which scene is active. Scene lookups pick a named variant by OEM, free
 * and device state, and every UI event passes through ProcessEvent to ModeManager.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;

/// <summary>
/// Only one instance is expected. Awake stores it in singleton, and the dealer buy methods keep
/// their default button textures on that instance.
/// </summary>
public class UIManager : MonoBehaviour {

	#region Consts

	private const string APP_ID = "YOUR_APP_ID";
	
    /// <summary>
    /// Shown by ProcessEvent when it handles the "UpgradePrompt" event.
    /// </summary>
    private const string UPGRADE_SAVESLOT_MESSAGE = "YOU MUST UPGRADE TO\nACCESS THIS FEATURE.\nSEE MAIN MENU FOR DETAILS";

	// local push messages
	private const string LOCAL_PUSH_MESSAGE1 = "Come and Make Them!";
	private const string LOCAL_PUSH_MESSAGE3 = "Wouldn't you rather be building ARs?";
	private const string LOCAL_PUSH_MESSAGE7 = "We give away an AR every month. Shouldn't you be working on an entry?";
	private const string LOCAL_PUSH_BUTTON_PROMPT = "Launch";

    /// <summary>
    /// Loaded from Resources in Awake into missingPartImage; the cast leaves it null if no
    /// Texture2D exists at that path.
    /// </summary>
    public const string missingPartImageName = "UI/UI_But_Blank";
	private const string downloadingSceneName = "Downloading";                  // used when download gun data
	private const string downloadingIconSceneName = "DownloadingIcon_Scene";    // used when update icon data
	/// <summary>
	/// This is the same name the non-OEM AR15 download path builds (downloadingSceneName plus
	/// "_Scene"), so both resolve to the same base scene name.
	/// </summary>
	private const string uploadingSceneName = "Downloading_Scene";
	private const string confirmationSceneName = "ConfirmBox_Scene";
	private const string confirmationSceneTextName = "ConfirmBox_Text";
	private const string messageSceneName = "MessageBox_Scene";
	private const string messageSceneTextName = "MessageBox_Text";
	private const string fullImageSceneName = "Reticle_Scene";
	private const string partSelectOverlaySceneName = "PartSelect_Overlay_Scene";
	private const string headsUpScenename = "HeadsUp_Scene";
	/// <summary>
	/// A dealer with this id is always placed in the first buy-scene button slot, ahead of the
	/// dictionary order.
	/// </summary>
	public const int PriorityDealerLinkId = 12;
	public const int INVALID_DEALER_LINK_ID = -1;
	private const string dealerBuySceneName = "Buy_Scene";

	// default UIButton  used by persistent dealer link menu
	private Texture2D DealerButton_Default_Nrml;
	private Texture2D DealerButton_Default_Hover;
	private Texture2D DealerButton_Default_Pressed;
	private UIEvent DealerButton_Default_Event;
	
    // UIButton with event that closes the current MessageScene
    private const string messageSceneExitButtonName = "MessageBox_Exit";
    private const string messageSceneExitButtonNameiPhone = "MessageBox_Exit_iPhone5";

    /// <summary>
    /// Default close event for the message box; DisplayMessageScene puts it on the exit button
    /// unless the caller passes another event.
    /// </summary>
    public const string MESSAGE_SCENE_EXIT_BUTTON_EVENT = "CloseMessageBox";                        // Event passed by message scene exit button
    public const string EVENT_REFRESH_MSRP_TOTAL = "RefreshBackpackMSRPTotal";
    public const string EVENT_DISABLE_CHECK_OUT_BUTTON = "DisableCheckOutButton";

    public const string EVENT_ON_OEM_CHECK_OUT = "OEM_CheckOut";
    public const string EVENT_ON_OEM_BUY_NOW = "OEM_BuyNow";

	private const string storedKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	#endregion


	#region Static Vars

	/// <summary>
	/// Becomes true only at the end of fontLoadedCb, after the XML is parsed and the layout is
	/// computed.
	/// </summary>
	public bool loaded = false;

	/// <summary>
	/// RecalculateUI uses these to pick the scale base: scaleX is the screen width when xWidthBased
	/// is true and the height otherwise, and scaleY follows the same rule. Awake sets both to true,
	/// and LoadFromXml may override them.
	/// </summary>
	public static bool xWidthBased = false;
	public static bool yHeightBased = false;
	/// <summary>
	/// scenes holds every scene parsed from the XML. loadedScenes holds only those opened through
	/// LoadScene without _doNotAddToLoadedList, and these are what Update and OnGUI walk.
	/// </summary>
	public static List<UIScene> scenes = null;
	public static List<UIScene> loadedScenes = null;
	/// <summary>
	/// When non-null, only this scene receives Update calls and is displayed as active; every other
	/// loaded scene is drawn inactive.
	/// </summary>
	public static UIScene inputOnlyScene = null;
	public static List<UIElement> elements = null;
	public static List<UIAnchor> anchors = null;

	/// <summary>
	/// Refreshed in Awake and again in Update whenever the resolution changes.
	/// </summary>
	public static float screenWidth = 0.0f;
	public static float screenHeight = 0.0f;
	public static float halfScreenWidth = 0.0f;
	public static float halfScreenHeight = 0.0f;

	public static float scaleX = 0.0f;
	public static float scaleY = 0.0f;
	
	/// <summary>
	/// Set by Awake. A second instance replaces the first, with only a warning.
	/// </summary>
	private static UIManager singleton = null;
	public static bool UnsupportedDevice = false;

	/// <summary>
	/// Chooses which XML resource LoadFromXml reads: "Data/UI_Solsania" when true, "Data/UI"
	/// otherwise.
	/// </summary>
	public static bool GUNSTRUCTION_SOLSANIA = false;
	public static string GUNSTRUCTION_VERSION = "8.01";
	public static string GUNSTRUCTION_VERSION_IOS = "8.01";
	public static string GUNSTRUCTION_VERSION_IOS_HD = "8.03";
	public static string GUNSTRUCTION_VERSION_ANDROID = "8.03";
	public static string GUNSTRUCTION_VERSION_ANDROID_HD = "8.03";
	/// <summary>
	/// Starts true and is cleared in Awake when the PlayerPrefs key "FullVersionPaid" holds "true".
	/// While set, AppendSceneName prefers the "_L" scene variants.
	/// </summary>
	public static bool GUNSTRUCTION_FREE = true;
	public static bool GUNSTRUCTION_ADSUPPORT = true;

	public static Texture2D missingPartImage = null;

	/// <summary>
	/// Reset to KeyCode.None on every OnGUI pass and set only during a KeyDown event, so it holds a
	/// key just for that pass.
	/// </summary>
	public static KeyCode pressedKey;

#endregion
  
#region Private Static Vars

	/// <summary>
	/// Filled from the buy scene's link buttons in scene element order, so an index here is a
	/// display slot. Emptied by CloseDealerBuyScene.
	/// </summary>
	private static List<UIButton> DealerButtons = new List<UIButton>();

	/// <summary>
	/// Stored by DisplayConfirmationScene and swapped in by ProcessEvent as the second value of any
	/// "ConfirmBoxResult" event.
	/// </summary>
	public static string CONFIRMATIONBOX_EVENT_VALUE2 = null;
		
	/// <summary>
	/// The special scenes are loaded with _doNotAddToLoadedList, so they never appear in
	/// loadedScenes. OnGUI draws them after the normal scenes, in a fixed order, and each field is
	/// nulled when its scene closes.
	/// </summary>
	private static UIScene downloadingScene = null;
	private static UIScene downloadingIconScene = null;
	private static UIScene uploadingScene = null;
	private static UIScene confirmationScene = null;
	private static UILabel confirmationSceneText = null;
	private static UIScene messageScene = null;
	private static UIScene dealerBuyScene = null;
	private static UIScene headsUpScene = null;
	private static UIScene fullImageScene = null;
	public  static UIScene partSelectOverlayScene = null;
	/// <summary>
	/// The overlay button's normal-state texture, saved when the overlay opens so that deselecting
	/// can put it back.
	/// </summary>
	private static Texture2D partSelectOverlay_DefaultLabel = null;

	/// <summary>
	/// When true, OnGUI only draws the splash and the watermark into the SS_Camera target texture
	/// and skips all scenes.
	/// </summary>
	public static bool UIRenderToCameraTexture = false;				// Calculations for UI vs Rendering to Camera texture
	public static Texture2D UI_Watermark_Texture = null;			// Normally for rendering to camera texture
	public static string UI_Watermark_16x9_Name = "UI/UI_Watermark_16x9";			
	public static string UI_Watermark_1x1_Name = "UI/UI_Watermark_1x1";			
	/// <summary>
	/// Set to an all-zero rect in fontLoadedCb whenever the watermark texture is loaded there.
	/// </summary>
	public static Rect UI_Watermark_Rect;

	/// <summary>
	/// Drawn at the start of each OnGUI call until fontLoadedCb destroys it.
	/// </summary>
	public static Texture2D UI_Splash_Texture = null;				// Temporary Splash screen
	public static string UI_Splash_iPad_Name = "ApIcons/SplashPage_01_4x3";
	public static string UI_Splash_iPhone16x9_Name = "ApIcons/SplashPage_01_16x9";
	public static Rect UI_Spash_Texture_Rect;

	
	/// <summary>
	/// The member's ToString() text is appended to scene names in AppendSceneName. Default turns
	/// off the device-specific lookups.
	/// </summary>
	public enum DeviceOptions
	{
		Default = 0,
		iPhone4 = 1,
		iPhone5 = 2,
		iPad = 3,
		
	}

	public static AssetBundle vendorLogos = null;
	public static AssetBundle camoSwatches = null;


	/// <summary>
	/// OnGUI assigns guiSkin first, then replaces it with guiSkin_iPad or guiSkin_iPad_NoBars
	/// depending on touch and scroll activity.
	/// </summary>
	public GUISkin guiSkin = null;  // **IMPORTANT** Used by DisplayScenes
    public GUISkin guiSkin_iPad = null; // **IMPORTANT** Used by DisplayScenes
	public GUISkin guiSkin_iPad_NoBars = null; // **IMPORTANT** Used by DisplayScenes
	public GUISkin guiSkin_iPadMini = null; // **IMPORTANT** Used by DisplayScenes
	public GUISkin guiSkin_iPadMini_NoBars = null; // **IMPORTANT** Used by DisplayScenes

	/// <summary>
	/// Overwritten in Start with the value GetAndroidDeviceOptions derives from the main camera's
	/// aspect.
	/// </summary>
	public static DeviceOptions _deviceName = DeviceOptions.Default;

	#endregion

	#region HackControl

	/// <summary>
	/// DropFocus records a focused control's name here, and the next OnGUI pass moves focus away
	/// from it and back to null.
	/// </summary>
	public static string hackCurrentControlName = null;
	public const string hackControlName = "None";	// this button will always be "focus" lets us drop focus on text fields.
	/// <summary>
	/// The button sits at x -100 with zero size, so it takes focus without being visible or
	/// clickable.
	/// </summary>
	private static Rect hackControlBoundingBox = new Rect(-100, 0, 0, 0); // may need to tweak this if it ever shows.

	#endregion
 
#region MonoBehavior

	/// <summary>
	/// Recreates every static list, so anything a previous instance had loaded is discarded before
	/// the XML is parsed again.
	/// </summary>
	public void Awake()
	{
		if(singleton != null)
		{
			Debug.LogWarning("[UIManager] UIManager script already initialized");
		}
		singleton = this;

		Debug.Log("[UIManager] Awake()");
		scenes = new List<UIScene>();
		loadedScenes = new List<UIScene>();
		inputOnlyScene = null;
		elements = new List<UIElement>();
		anchors = new List<UIAnchor>();
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		halfScreenWidth = screenWidth / 2.0f;
		halfScreenHeight = screenHeight / 2.0f;
		
        xWidthBased = true;
        yHeightBased = true;

		missingPartImage = Resources.Load(missingPartImageName) as Texture2D;

		if (GUNSTRUCTION_FREE && PlayerPrefs.GetString("FullVersionPaid", "false").Equals("true")) {
			GUNSTRUCTION_FREE = false;
		}

		Debug.Log("[UIManager] XML.ImportUI() - Generic scenes");

	}

	void OnApplicationPause(bool pausedStatus)
	{
		if(pausedStatus)
		{
		}
	}

	/// <summary>
	/// Runs once the fonts are ready. The order matters: the lists must be filled before
	/// RecalculateUI positions anchors and elements, and ModeManager.Load runs only after loaded is
	/// set. An XML failure is logged, but the rest still runs against whatever was parsed.
	/// </summary>
	void fontLoadedCb () {
		bool result = LoadFromXml();
		if(result == false)
		{	Debug.LogError("[UIManager] Failed to import UI - generic scenes");		}
		
		if(!UI_Watermark_Texture)
		{	
			UI_Watermark_Texture = Resources.Load(UI_Watermark_16x9_Name) as Texture2D; 		
			UI_Watermark_Rect = new Rect(0,0,0,0);
		}
		
		// Computes scale, anchor positions and bounding boxes for the freshly parsed content
		// before any scene is displayed.
		RecalculateUI();
		
		loaded = true;
		ModeManager.Load(); // Done with UIManager

		// Destory any temporary splash screen
		if(UI_Splash_Texture)
		{
			// Passes allowDestroyingAssets true because the splash texture may be an asset loaded
			// from Resources.
			Texture2D.DestroyImmediate(UI_Splash_Texture,true);
			UI_Splash_Texture =null;
		}

		MiscDeviceSetup();
	}

	
	// This is a good spot to test out particular hardware
	private void MiscDeviceSetup ( ) {
	}
	
	// Initialization called before loading.
	public void Start() {
		// Font preparation runs as a coroutine through ModeManager, so fontLoadedCb and the XML
		// load happen on a later frame, not inside Start.
		ModeManager.Coroutine(FontManager.Instance.PrepareFonts(fontLoadedCb));
        _deviceName = DeviceOptions.Default;

		// Camera.main must exist when Start runs, since the device option is read from its aspect.
		_deviceName = GetAndroidDeviceOptions(); // iOS is built based on device chosen


		// Initialize the IAB
		Prime31.GoogleIAB.init(storedKey);
	}

	/// <summary>
	/// Polls for resolution changes and relays per-frame input to the loaded scenes.
	/// </summary>
	public void Update()
	{
		// Recalculate boundaries on screen resolution change
		if(screenWidth != Screen.width || screenHeight != Screen.height)
		{
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			halfScreenWidth = screenWidth / 2.0f;
			halfScreenHeight = screenHeight / 2.0f;

			RecalculateUI();
		}


		// Check input values
		if(loadedScenes == null){return;}
		// Iterates a copy because a scene's Update can load or unload scenes, which replaces or
		// grows loadedScenes mid-loop.
		foreach(UIScene scene in loadedScenes.ToArray())
		{
			if(inputOnlyScene == null || scene == inputOnlyScene)
			{	scene.Update();		}
		}
	}

	/// <summary>
	/// Resolves the scale base, then anchor positions, then element boxes, then the boxes of
	/// container scene types, in that order. Example: a 1024x768 screen with xWidthBased false
	/// gives scaleX = 768 and scaleY = 768.
	/// </summary>
	public static void RecalculateUI()
	{
		if(xWidthBased)			   {	scaleX = screenWidth;  }
		else					   {    scaleX = screenHeight; }
		if(yHeightBased)	{	scaleY = screenHeight; }
		else				{   scaleY = screenWidth;  }

		if(anchors != null)
		{
			foreach(UIAnchor anchor in anchors)
			{	anchor.CalculatePosition(); }
		}
		
		if(elements != null)
		{
			foreach(UIElement element in elements)
			{	element.CalculateBoundingBox();	}
		}

		if(scenes != null)
		{
			foreach(UIScene scene in scenes)
			{
				// Only these four scene types keep a bounding box of their own; Normal and the
				// other types need nothing here.
				switch (scene.type)
				{

				case UISceneType.DropDown:	
					UIDropDown dropDownScene = (UIDropDown)scene;
					dropDownScene.CalculateBoundingBox();
					break;

				case UISceneType.ScrollView:	
					UIScrollViewScene svScene = (UIScrollViewScene)scene;
					svScene.CalculateBoundingBox();
					break;
	
				case UISceneType.ImageSelect:	
					ImageSelectScene isScene = (ImageSelectScene)scene;
					isScene.CalculateBoundingBox();
					break;

				case UISceneType.PartList:	
					PartListScene plScene = (PartListScene)scene;
					plScene.CalculateBoundingBox();
					break;
				}
			}
		}
	}
	
#endregion

#region Static Functions

	/// <summary>
	/// Element names must be unique; a duplicate name is logged and the new element is dropped.
	/// </summary>
	public static void AddUIElement(UIElement _element)
	{
		if(_element == null) {return;}
		if(FindElement(_element.name) != null)
		{
			Debug.LogWarning("[UIManager] Could not add duplicate UIElement: "+_element.name);
			return;
		}
		elements.Add (_element);
	}


	/// <summary>
	/// Tests one candidate scene against the name variants in priority order. A true return ends
	/// the caller's search; a weak match sets _loadedScene but returns false, so a later candidate
	/// can replace it. Example: free mode, device D, base "X": "X_D_L" ends the search at once,
	/// "X_D" is kept but the search continues, and a later "X_L" or plain "X" overwrites it.
	/// </summary>
	private static bool AppendSceneName(UIScene _scene, string _sceneName, ref UIScene _loadedScene)
	{
		// An "_OEM" variant wins over every other variant when the OEM mode is on.
		if (OEMManager.IsOEM() && _scene.name.Equals(_sceneName + "_OEM"))
		{
			_loadedScene = _scene;
			return true;
		}
		if(GUNSTRUCTION_FREE && _deviceName != DeviceOptions.Default 
		   && _scene.name.Equals(_sceneName+"_"+_deviceName.ToString()+"_L" )) 
        {
			_loadedScene = _scene;
			return true; // Shouldn't need search for more than one Free scene
		}

        // In the paid version a device-specific match is final. In free mode it stays only as a
        // fallback.
        if (_deviceName != DeviceOptions.Default && _scene.name.Equals(_sceneName + "_" + _deviceName.ToString() ) )
        {
			_loadedScene = _scene;
			if(!GUNSTRUCTION_FREE)
				return true;
		}

		if(GUNSTRUCTION_FREE && _scene.name.Equals(_sceneName+"_L"))
		{
			_loadedScene = _scene;
			return true;
		}

		if(_scene.name.Equals(_sceneName))
		{	_loadedScene = _scene;		}

		return false;
	}

	/// <summary>
	/// Finds a scene by base name using the variant rules, loads and unhides it, and returns null
	/// if nothing matched. Special scenes pass _doNotAddToLoadedList so they stay out of
	/// loadedScenes and are drawn separately by OnGUI.
	/// </summary>
	public static UIScene LoadScene(string _sceneName, bool _isinputOnlyScene = false, bool _doNotAddToLoadedList = false)
	{
		UIScene scene = null;
		foreach(UIScene element in scenes)
		{
			if (AppendSceneName(element, _sceneName, ref scene))
				break;
		}
		if(scene == null) {return null;}

		Debug.Log("<color=red>[UIManager]</color> LoadScene() - Loading scene: "+scene.name);
		scene.Load();
		scene.hidden = false;
		
		// A blocking scene becomes the only one that receives Update and is displayed as active.
		if(_isinputOnlyScene)
		{	inputOnlyScene = scene;		}
		
		if(_doNotAddToLoadedList)
		{	return scene;		}
		
		loadedScenes.Add (scene);
		return scene;
	}
	
	/// <summary>
	/// Searches only scenes already in loadedScenes, with the same variant rules. The default hide
	/// of false unhides, and ProcessEvent passes true for "HideScene" and false for "UnhideScene".
	/// </summary>
	public static void HideScene(string _sceneName, bool hide = false)
	{
		UIScene element = null;
		foreach(UIScene scene in loadedScenes)
		{
			if (AppendSceneName(scene, _sceneName, ref element))
				break;
		}
		if(element != null)
		{
			Debug.Log("[UIManager] HideScene() - Unloading scene from list: "+ _sceneName);
			element.hidden = hide;
		} else {
			Debug.Log("[UIManager] HideScene() - Unable to find the "+ _sceneName +" scene in the list of loaded scenes");
		}
	}
	
	/// <summary>
	/// Unloads a loaded scene and releases the input block if that scene held it.
	/// </summary>
	public static void UnloadScene(string _sceneName)
	{
		UIScene element = null;
		foreach(UIScene scene in loadedScenes)
		{
			if (AppendSceneName(scene, _sceneName, ref element))
				break;
		}
		if(element != null)
		{
			Debug.Log("[UIManager] UnloadScene() - Unloading scene from list: "+ _sceneName);
			element.hidden = true;
			element.Unload();
			if(inputOnlyScene == element)
			{inputOnlyScene = null;}
			
			// Builds a new list instead of removing inside the foreach. This also drops null
			// entries and every duplicate reference to the unloaded scene.
			List<UIScene> newLoadedScenes = new List<UIScene>();
			foreach(UIScene scene in loadedScenes)
			{
				if(scene == null || scene == element){continue;}
				newLoadedScenes.Add (scene);
			}
			loadedScenes.Clear();
			loadedScenes = newLoadedScenes;
		} else {
			Debug.Log("[UIManager] UnloadScene() - Unable to find the "+ _sceneName +" scene in the list of loaded scenes");
		}
	}
	
	/// <summary>
	/// Draws the splash, then either the render-to-texture watermark or the normal scene stack.
	/// </summary>
	public void OnGUI()
	{
	    if(UI_Splash_Texture)
		{	GUI.DrawTexture(UI_Spash_Texture_Rect, UI_Splash_Texture);	}
		
		if(UIRenderToCameraTexture)
		{
			// Saves RenderTexture.active so the watermark can be drawn into the camera's texture
			// and the previous target restored before returning.
			RenderTexture tempRenderTexture = RenderTexture.active;
			
			Camera primaryCamera = GameObject.Find("SS_Camera").GetComponent<Camera>();
			RenderTexture.active = primaryCamera.targetTexture;
			
			// No Seeker for renderToTexture mode
			if(UI_Watermark_Texture)
			{	GUI.DrawTexture(UI_Watermark_Rect, UI_Watermark_Texture);		}
			
			RenderTexture.active = tempRenderTexture;
			return;
		}

		GUI.skin = guiSkin;
        // The skin with bars is used only while a touch moved this frame or scroll momentum
        // remains; otherwise the NoBars skin is used.
        bool touchedThisFrame = false;
        if (Input.touchCount > 0 && InputManager.MovedThisFrame) touchedThisFrame = true;
        if (InputManager.scrollMomentum.magnitude > 0) touchedThisFrame = true;

        if (touchedThisFrame)
            GUI.skin = guiSkin_iPad;
        else
            GUI.skin = guiSkin_iPad_NoBars;



		//HACK until Unity fixes GUI.GetNameOfFocusedControl();
		GUI.SetNextControlName(hackControlName);
		// The off-screen "None" button is emitted on every pass. When DropFocus has recorded a
		// name and that control still has focus, a hidden button with that name is emitted and
		// focus moves to "None", which takes focus off the text field. If focus has already moved,
		// the record is cleared.
		GUI.Button(hackControlBoundingBox, GUIContent.none);
		if(hackCurrentControlName != null)
		{
			if(GUI.GetNameOfFocusedControl().Equals(hackCurrentControlName))
			{
				GUI.SetNextControlName(hackCurrentControlName);
				GUI.Button(hackControlBoundingBox, GUIContent.none);
				GUI.FocusControl(hackControlName);
			} else {
				hackCurrentControlName = null;
			}
		}

		// OnGUI runs several event passes per frame, so the key survives only during the KeyDown
		// pass that set it.
		pressedKey = KeyCode.None; // Janky, need to add Callback for GUI.SetNextControlName()
		Event keyEvent = Event.current;
		if(keyEvent != null && keyEvent.type == EventType.KeyDown)
		{
		    pressedKey = keyEvent.keyCode;
			if(pressedKey != KeyCode.None) {
				Debug.Log("[UIManager] DisplayScenes() - Key pressed "+pressedKey.ToString()+" "+GUI.GetNameOfFocusedControl());
			}
		}

		if(loadedScenes == null){return;}
        // The part-select overlay and the heads-up scene are left out, so they never make the
        // normal scenes inactive.
        bool displayingSpecialScenes = (messageScene != null || confirmationScene != null || uploadingScene != null || downloadingIconScene != null || downloadingScene != null || fullImageScene != null || dealerBuyScene != null);                        // Special scene active
		foreach(UIScene scene in loadedScenes.ToArray())
		{
			bool active = !displayingSpecialScenes && (inputOnlyScene == null || scene == inputOnlyScene);
			scene.Display(active);
		}

		// Special scenes are drawn in this order, so a later one, such as the full image or the
		// heads-up, is drawn over the earlier ones.
		if(partSelectOverlayScene != null)
		{
			partSelectOverlayScene.Display( inputOnlyScene == null || partSelectOverlayScene == inputOnlyScene );
		}

		if(messageScene != null)
		{
			messageScene.Display( inputOnlyScene == null || messageScene == inputOnlyScene );
		}
		
		if(confirmationScene != null)
		{
			confirmationScene.Display( inputOnlyScene == null || confirmationScene == inputOnlyScene );
		}
		
		if(uploadingScene != null)
		{
			uploadingScene.Display( inputOnlyScene == null || uploadingScene == inputOnlyScene );
		}
		
		if(downloadingIconScene != null)
		{
			downloadingIconScene.Display( inputOnlyScene == null || downloadingIconScene == inputOnlyScene );
		}
		
		if(downloadingScene != null)
		{
			downloadingScene.Display( inputOnlyScene == null || downloadingScene == inputOnlyScene );
		}

		if(dealerBuyScene != null)
		{
			dealerBuyScene.Display( inputOnlyScene == null || dealerBuyScene == inputOnlyScene );
		}

		if(fullImageScene != null)
		{
			fullImageScene.Display( inputOnlyScene == null || fullImageScene == inputOnlyScene );
		}
		
		if(headsUpScene != null)
		{
			headsUpScene.Display( inputOnlyScene == null || headsUpScene == inputOnlyScene );
		}

	}

    /// <summary>
    /// Only records the name if that control has focus right now; the focus is actually released in
    /// the next OnGUI pass.
    /// </summary>
    public static void DropFocus(string _name)
    {
       if ( GUI.GetNameOfFocusedControl().Equals(_name))
        {
            hackCurrentControlName = _name;
        }
   }


	/// <summary>
	/// Returns the first element with that name, and with that type unless _type is Invalid; null
	/// when none matches.
	/// </summary>
	public static UIElement GetUIElement(string _name, UIElementType _type = UIElementType.Invalid)
	{
		foreach(UIElement element in elements)
		{
			if(element.name.Equals(_name))
			{	
				if(_type == UIElementType.Invalid || _type == element.type)
				{	return element;		}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Handles scene-management events here first, then forwards every event, including unknown
	/// ones, to ModeManager, whose result is returned.
	/// </summary>
	public static bool ProcessEvent(string _event, string _value = null, string _value2 = null)
	{
		Debug.Log("[UIManager] Processing Event: "+ _event + " Data: " + _value);
		
		switch(_event)
		{
			case "LoadScene": LoadScene(_value); break;
			// Same as "LoadScene", except that the scene becomes the input-only scene.
			case "LoadBlockingScene": LoadScene(_value, true); break;
			case "UnloadScene": UnloadScene(_value); break;
			case "HideScene": HideScene(_value, true); break;
			case "UnhideScene": HideScene(_value, false); break;
			
			case "ConfirmBoxResult": _value2 = CONFIRMATIONBOX_EVENT_VALUE2; break;
            case "UpgradePrompt": DisplayMessageScene(UPGRADE_SAVESLOT_MESSAGE); break;
				
			default: break;
		}
		
		return ModeManager.ProcessEvent(_event, _value, _value2);
	}

	/// <summary>
	/// Shows or hides the spinner and the matching download scene. Showing never reloads a scene
	/// that is already open, and hiding stops the spinner and unloads both the full and the
	/// icon-only scene.
	/// </summary>
	public static void DisplayDownloadingScene(bool _show = true, bool _iconOnly = false)
	{
		if(_show)
		{
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
			Handheld.StartActivityIndicator();
			// In OEM mode nothing loads while downloadingScene is open, even for an icon-only
			// request. The OEM scene gets the vendor logo and a random tip for the current gun
			// type.
			if(OEMManager.IsOEM())
			{
				if(downloadingScene == null)
				{
					if(!_iconOnly)
					{
						downloadingScene = LoadScene(downloadingSceneName+"_Scene_OEM", true, true);

						foreach(SceneElementInformation sei in downloadingScene.elements)
						{
							UIElement element = sei.element;
							switch(element.name)
							{
								case "Downloading_OEMLogo_SwapOEM":
									//set logo.
									Texture2D logo = OEMManager.Instance.GetLogo();
									if (logo != null)
									{
										element.SetDynamicLabel(logo, true, true, true);
										element.hidden = false;
									}
									break;
								case "LoadingScreenTip_OEM":
									element.SetDynamicText(OEMManager.Instance.GetRandomTip(SceneManager.GunType));
									break;
							}
						}
					}
					else
					{   downloadingIconScene = LoadScene(downloadingIconSceneName, true, true);		}
				}
			}
			else
			{
				string suffix = string.Empty;
				// Example: GunType "AR15" looks up "Downloading_Scene", and GunType "AK" looks up
				// "DownloadingAK_Scene".
				if(SceneManager.GunType == "AR15"){suffix = "_Scene";} else { suffix = SceneManager.GunType + "_Scene";}
				if(_iconOnly==false && downloadingScene == null)
				{   downloadingScene = LoadScene(downloadingSceneName+suffix, true, true);
					UIElement tipLabel = downloadingScene.GetUIElement("LoadingScreenTip");
					if(tipLabel != null) 
					{	UILabel dynTipLabel = tipLabel as UILabel;
						if(dynTipLabel != null)
						{	dynTipLabel.SetDynamicText( SceneManager.GetNextTip() );	}
					}
				} else if (_iconOnly == true && downloadingIconScene == null)
				{   downloadingIconScene = LoadScene(downloadingIconSceneName, true, true);		}
			}
		} else {
			Handheld.StopActivityIndicator();
			if(downloadingScene != null)
			{	UnloadSpecialScene(downloadingScene);	}
			downloadingScene = null;
			
			if(downloadingIconScene != null)
			{	UnloadSpecialScene(downloadingIconScene);	}
			downloadingIconScene = null;

		}

	}
	
	public static void DisplayUploadingScene(bool _show)
	{
		if(_show)
		{
			if(uploadingScene == null)
			{uploadingScene = LoadScene(uploadingSceneName, true, true);}
		} else {
			if(uploadingScene != null)
			{	UnloadSpecialScene(uploadingScene);	}
			uploadingScene = null;
		}
		
	}

	/// <summary>
	/// Coroutine that opens the reticle scene and downloads an image into its "Reticle_Reticle"
	/// label. Calling it while the scene is open does nothing. The request is disposed on failure
	/// too, and the texture is destroyed later in CloseFullImageScene.
	/// </summary>
	public static IEnumerator DisplayFullImageScene(string imageFileName)
	{
		if(fullImageScene == null)
		{

			UILabel largeImage = null;

			fullImageScene = LoadScene(fullImageSceneName, true, true);
			foreach(SceneElementInformation sei in fullImageScene.elements)
			{
				UIElement element = sei.element;
				if(element.name.Equals("Reticle_Reticle"))
			   	{largeImage = (UILabel)element;}
			}

			// The target texture is sized to the label's bounding box, truncated to whole pixels.
			Texture2D imageData = new Texture2D((int)largeImage.boundingBox.width,(int)largeImage.boundingBox.height);
            DownloadRequest request = WebUtils.ReticleImageQuery(imageFileName, imageData);
			yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
			if(!string.IsNullOrEmpty(request.error))
			{   Debug.LogError("[UIManager] DownloadFullImageScene failed to load image error " + request.error);            }
			else
			{	largeImage.SetDynamicLabel(imageData, true, true, true);		}
            request.WWWDispose();
		} 
	}

	/// <summary>
	/// Destroys the downloaded texture held by the label before unloading, since it was created at
	/// runtime and is not otherwise released.
	/// </summary>
	public static void CloseFullImageScene()
	{
		if(fullImageScene != null)
		{
			foreach(SceneElementInformation sei in fullImageScene.elements)
			{
				UIElement element = sei.element;
				if(element.name.Equals("Reticle_Reticle"))
			   	{
					UILabel largeImage = (UILabel)element;
					Texture2D imageData = largeImage.GetDynamicLabel(true, true, true);
					Texture2D.DestroyImmediate(imageData);
				}
			}
			
			UnloadSpecialScene(fullImageScene);
			fullImageScene = null;
		}
	}

	/// <summary>
	/// Opens the overlay without blocking input. The overlay button's press events are replaced by
	/// the single given event, and its normal texture is saved for SelectPartSelectOverlay. The
	/// conflict label is shown only when showConflicts is true.
	/// </summary>
	public static void DisplayPartSelectOverlay(Texture2D _buttonImage, UIEvent _event, bool showConflicts = false)
	{
		if(partSelectOverlayScene == null)
		{
			UILabel overlaylabel = null; 
			UIButton overlayButton = null;
			partSelectOverlayScene = LoadScene(partSelectOverlaySceneName, false, true);
			foreach(SceneElementInformation sei in partSelectOverlayScene.elements)
			{
				UIElement element = sei.element;
				if(element.name.Equals("PartSelect_Overlay_Conflict_Label"))
				{	
					overlaylabel = (UILabel)element;
					overlaylabel.hidden = !showConflicts;
				}
			   	if(element.name.Equals("PartSelect_Overlay_Label"))
			   	{	
					overlaylabel = (UILabel)element;
					overlaylabel.SetDynamicLabel(_buttonImage, true, true, true);			
				}
			   	if(element.name.Equals("PartSelect_Overlay_Button"))
			   	{
					overlayButton = (UIButton)element;
					overlayButton.pressEvents.Clear();
					overlayButton.pressEvents.Add(_event);
					partSelectOverlay_DefaultLabel = overlayButton.GetDynamicLabel(true, false, false);
				}
			}
		}
	}
	/// <summary>
	/// Selecting copies the button's hover texture into all three states. Deselecting puts only the
	/// saved normal texture back.
	/// </summary>
	public static void SelectPartSelectOverlay(bool _selected)
	{
		if(partSelectOverlayScene != null)
		{
			UIButton overlayButton = null; 
			foreach(SceneElementInformation sei in partSelectOverlayScene.elements)
			{
				UIElement element = sei.element;
			   	if(element.name.Equals("PartSelect_Overlay_Button"))
			   	{
					overlayButton = (UIButton)element;
					if(_selected)
					{
						Texture2D selectedTexture = overlayButton.GetDynamicLabel(false, true, false);
						overlayButton.SetDynamicLabel(selectedTexture, true, true, true);
					} else {
						overlayButton.SetDynamicLabel(partSelectOverlay_DefaultLabel, true, false, false);
					}
				}
			}
		}
	}
	/// <summary>
	/// Deselects first so the button's normal texture is restored before the scene unloads and the
	/// saved default is dropped.
	/// </summary>
	public static void ClosePartSelectOverlay()
	{
		SelectPartSelectOverlay(false);
		if(partSelectOverlayScene != null)
		{	UnloadSpecialScene(partSelectOverlayScene);	}
		partSelectOverlayScene = null;
		partSelectOverlay_DefaultLabel = null;
	}

// Normal scene attached to gun configurator
	public static void DisplayBuyScene(ref Dictionary<Dealer, string> dealers, string name, string manu, string category, string msrp, int isHeroPart, int partId, int bundleId = -1)
	{
		// Runs only while the buy scene is closed. Each Buy_DealerLink01 to 09 button is collected
		// in scene order, and defaults are captured from the 01 button. Example with dealer ids 5,
		// 12, 7 and nine buttons: buttons 3 to 8 are hidden, slot 0 gets dealer 12, slot 1 dealer
		// 5 and slot 2 dealer 7.
		if(dealerBuyScene == null)
		{
			dealerBuyScene = LoadScene(dealerBuySceneName, true, true);
			foreach(SceneElementInformation sei in dealerBuyScene.elements)
			{
				UIElement element = sei.element;
				if(element.name.StartsWith("Buy_DealerLink01"))
				{
					if (singleton.DealerButton_Default_Nrml == null)
						singleton.DealerButton_Default_Nrml = ((UIButton)element).GetDynamicLabel(true, false, false);

					if (singleton.DealerButton_Default_Hover == null)
						singleton.DealerButton_Default_Hover = ((UIButton)element).GetDynamicLabel(false, true, false);

					if (singleton.DealerButton_Default_Pressed == null)
						singleton.DealerButton_Default_Pressed = ((UIButton)element).GetDynamicLabel(false, false, true);

					if (singleton.DealerButton_Default_Event == null)
					{
						List<UIEvent> pressEvents = ((UIButton)element).pressEvents;
						// The first press event of the first link button becomes the event that
						// CloseDealerBuyScene puts back on every button.
						singleton.DealerButton_Default_Event = pressEvents[0];
					}

					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink02")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink03")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink04")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink05")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink06")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink07")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink08")){
					DealerButtons.Add((UIButton)element);
				}
				else if(element.name.StartsWith("Buy_DealerLink09")){
					DealerButtons.Add((UIButton)element);
				}
			}

			if(dealers != null)
			{
				// Hide unused buttons
				for(int i = 0; i < DealerButtons.Count; ++i)
				{	DealerButtons[i].hidden = ( i >= dealers.Count);	}

				int dealersPlaced = 0;

				// Set PriorityDealerLinkId first, done before looping through rest of dealers
				foreach(KeyValuePair<Dealer, string> dealerLink in dealers)
				{
					if(dealerLink.Key.id == PriorityDealerLinkId)
					{
						SetDealerLinkButton(dealersPlaced, dealerLink, name, manu, category, msrp, partId, bundleId);
						++dealersPlaced;
					}
				}

				foreach(KeyValuePair<Dealer, string> dealerLink in dealers)
				{
					// Skip PriorityDealerLinkId already set 
					if(dealerLink.Key.id == PriorityDealerLinkId) {continue;}

					SetDealerLinkButton(dealersPlaced, dealerLink, name, manu, category, msrp, partId, bundleId);

					++dealersPlaced;
					// Will drop any excess dealers if count somehow exceeds number of available UIElement buttons
					if(dealersPlaced >= DealerButtons.Count)
					{	break;	}
				}
			}


		}
	}

	/// <summary>
	/// Puts the dealer logo on the button and replaces its events with one "LaunchDealerLink" event
	/// carrying a comma-joined payload. Example: name "Stock", category "Furniture", manu "M", msrp
	/// "99", link "U", dealer "D", part 4, bundle -1 gives "Stock,Furniture,M,99,U,D,4,-1".
	/// </summary>
	private static void SetDealerLinkButton (int index, KeyValuePair<Dealer, string> entry, string name, string manu, string category, string msrp, int partId, int bundleId)
	{

		DealerButtons[index].SetDynamicLabel(entry.Key.GetLogo(), true, true, true);
		DealerButtons[index].hidden = false;
		DealerButtons[index].pressEvents.Clear();
		string firstParam = string.Empty;
		// With a dealerPreURL, the dictionary value is URL-escaped and appended to that prefix.
		// Otherwise it is used as is.
		if(!string.IsNullOrEmpty(entry.Key.dealerPreURL)) {
			firstParam = name+","+category+","+manu+","+msrp+","+entry.Key.dealerPreURL+WWW.EscapeURL( entry.Value )+","+ entry.Key.name +","+partId +","+bundleId;		
		} else {
			firstParam = name+","+category+","+manu+","+msrp+","+entry.Value+","+ entry.Key.name +","+partId +","+bundleId;
		}
		
		DealerButtons[index].pressEvents.Add(
			new UIEvent("LaunchDealerLink", firstParam)
             );
	}

	/// <summary>
	/// The buttons are scene elements that are reused the next time the scene opens, so their
	/// default textures, hidden state and default event are restored. The list is then emptied so
	/// the next open collects them again.
	/// </summary>
	public static void CloseDealerBuyScene()
	{
		foreach(UIButton db in DealerButtons)
		{
			db.SetDynamicLabel(singleton.DealerButton_Default_Nrml, true, false, false);
            db.SetDynamicLabel(singleton.DealerButton_Default_Hover, false, true, false);
            db.SetDynamicLabel(singleton.DealerButton_Default_Pressed, false, false, true);
			db.hidden = true;
			db.pressEvents.Clear();
			db.pressEvents.Add(singleton.DealerButton_Default_Event);
		}
		DealerButtons.Clear();
		singleton.DealerButton_Default_Hover = null;
		singleton.DealerButton_Default_Hover = null;
		singleton.DealerButton_Default_Pressed = null;
		singleton.DealerButton_Default_Event = null;

		if(dealerBuyScene != null)
		{	UnloadSpecialScene(dealerBuyScene);	}
		dealerBuyScene = null;
	}

	/// <summary>
	/// Opens a non-blocking notice with text, an optional link and an image. The link button raises
	/// "LaunchURL" with _url. If the scene is already open nothing changes, yet true is still
	/// returned.
	/// </summary>
	public static bool DisplayHeadsUpScene(string _textBox, string _url, string _urlText, Texture2D image)
	{
		if(headsUpScene == null)
		{
			headsUpScene = LoadScene(headsUpScenename, false, true);
			foreach(SceneElementInformation sei in headsUpScene.elements)
			{
				UIElement element = sei.element;
				if(element.name.StartsWith("HeadsUp_TextBlock"))
				{
					UILabel dl = (UILabel)element;
					dl.SetDynamicText(_textBox);
				}
				
				if(element.name.StartsWith("HeadsUp_Link"))
				{
					UIButton link = (UIButton)element;
					link.SetDynamicText(_urlText);
					link.pressEvents.Clear();
				
					link.pressEvents.Add(
						new UIEvent("LaunchURL", _url)
						);
				}

				if(element.name.StartsWith("HeadsUp_ImageBlock"))
				{
					UILabel l = (UILabel)element;
					l.SetDynamicLabel(image, true, true, true);
				}
			}
		}
		return true;
	}

	public static void CloseHeadsUpScene()
	{
		if(headsUpScene != null)
		{	
			UnloadSpecialScene(headsUpScene);	
			headsUpScene = null;
		}		
	}


// ConfirmBox Scene to replace iPhone BOX
	
	public static bool DisplayConfirmationScene(string _dynamicText, string _eventValue2 = null)
	{	
		// Returns false when a box is already open or the text is null. Otherwise it returns true,
		// even when no matching scene was found.
		if(confirmationScene == null && _dynamicText != null)
		{
			confirmationScene = LoadScene(confirmationSceneName, true, true);
			if(confirmationScene != null)
			{
				// Stored for ProcessEvent, which attaches it to the "ConfirmBoxResult" event
				// raised by the box.
				CONFIRMATIONBOX_EVENT_VALUE2 = _eventValue2;
				foreach(SceneElementInformation sei in confirmationScene.elements)
				{
					if(sei.element.name.Equals(confirmationSceneTextName))
					{
						confirmationSceneText = ((UILabel)sei.element);
						break;
					}
				}
				if(confirmationSceneText != null)
				{ confirmationSceneText.SetDynamicText(_dynamicText);	}
			}

			return true;
		}
		return false;
	}

	public static void CloseConfirmationScene()
	{
		if(confirmationScene != null)
		{	UnloadSpecialScene(confirmationScene);	}
		confirmationScene = null;
	}

// Helper scene. Supports variable text. 2 Handled events supported, close the messagebox scene and event handed to messagebox scene button	
private static float originalMessageBottomY = -1;		// x set to 0 for center
/// <summary>
/// These hold the layout values read the first time the box opens (-1 means not read yet). Later
/// openings therefore offset from the original positions and not from ones already shifted.
/// </summary>
private static float originalMessageExitY = -1;
private static float originalMessageHeight = -1;

	/// <summary>
	/// Closes any confirmation box first, then sizes the message box to its text. The text label is
	/// widened to its widest line plus 30 and centred on x 0. Items below it are pushed down, and
	/// the border grows, by partial, the label's y plus its height.
	/// </summary>
	public static void DisplayMessageScene(string _dynamicText, string _eventName = MESSAGE_SCENE_EXIT_BUTTON_EVENT, string _eventValue = "")
	{
		CloseConfirmationScene();


		if(messageScene == null && _dynamicText != null)
		{
			messageScene = LoadScene(messageSceneName, true, true);
			if(messageScene != null)
			{
				UILabel messageBox = null;
				float textHeight = 0;
				float minWidth = 0;
				float prefWidth = 0; 
				float maxWidth = 0;

				foreach(SceneElementInformation sei in messageScene.elements)
				{
					UIElement element = sei.element;
					
					switch(element.name)
					{
						case messageSceneTextName: 
							Debug.Log("[UIManager] DisplayMessageScene: "+_dynamicText);
							messageBox = (UILabel)element;
							messageBox.SetDynamicText(_dynamicText);
							messageBox.RecalculateHeight();
							textHeight = messageBox.displayBoundingBox.y;
							messageBox.style.CalcMinMaxWidth(messageBox.content, out minWidth, out maxWidth);
							{prefWidth = maxWidth+30;}
							// Set size since UITexture doesn't expand.
							messageBox.displayBoundingBox.width = prefWidth;
							// Example: a widest line of 200 gives a width of 230 and an x of -115.
							messageBox.displayBoundingBox.x = -(prefWidth/2);
							
							break;
					}
				}
				
				// Example: a text label at y 20 with height 60 gives partial 80, so an exit button
				// originally at y 40 moves to 120.
				float partial = textHeight+messageBox.displayBoundingBox.height;
				
				foreach(SceneElementInformation sei in messageScene.elements)
				{
					UIElement element = sei.element;

					switch(element.name)
					{
						case UIManager.messageSceneExitButtonNameiPhone:
                        case UIManager.messageSceneExitButtonName:     //Reposition close button
						if(originalMessageExitY == -1) {originalMessageExitY = element.displayBoundingBox.y;}
							UIButton closeButton = (UIButton)element;
							closeButton.pressEvents.Clear();
							closeButton.pressEvents.Add(
								new UIEvent(_eventName, _eventValue)
								);
							closeButton.displayBoundingBox.y = partial + originalMessageExitY;
							break;
						case "MessageBox_OrangeLine01":
						case "MessageBox_Lines01":
				        if(originalMessageBottomY == -1) {originalMessageBottomY = element.displayBoundingBox.y;}
							element.displayBoundingBox.y = partial + originalMessageBottomY;
							element.displayBoundingBox.width = prefWidth;
							element.displayBoundingBox.x = -(prefWidth/2);
							break;
						case "MessageBox_Border":
						case "MessageBox_FlatGrey01":
							if(originalMessageHeight == -1) {originalMessageHeight = element.displayBoundingBox.height;}
							element.displayBoundingBox.height = partial + originalMessageHeight ;
							element.displayBoundingBox.width = prefWidth;
							element.displayBoundingBox.x = -(prefWidth/2);
							break;
					}
				}
				
			}
		}
	}
	
	/// <summary>
	/// Closing is a no-op when no message box is open; the field is nulled either way.
	/// </summary>
	public static void CloseMessageScene()
	{
		if(messageScene != null)
		{	UnloadSpecialScene(messageScene);		}
		messageScene = null;
	}

	/// <summary>
	/// Returns null unless a confirmation box is open and its text label was found.
	/// </summary>
	public static string GetConfirmationSceneText()
	{
		if(confirmationScene == null || confirmationSceneText == null)
		{	return null;	}

		return confirmationSceneText.text;
	}
	
	/// <summary>
	/// Lifts the input block if this scene held it. loadedScenes is not touched because special
	/// scenes are never added to it.
	/// </summary>
	private static void UnloadSpecialScene(UIScene _scene)
	{
		if(_scene == null) {return;}
		
		if(inputOnlyScene == _scene)
		{	inputOnlyScene = null;	}
		
		_scene.Unload();
	}
	
	/// <summary>
	/// _ignore lets a caller look for a different anchor with the same name as one it already
	/// holds.
	/// </summary>
	public static UIAnchor FindAnchor(string _name, UIAnchor _ignore = null)
	{
		if(anchors == null) {return null;}
		foreach(UIAnchor anchor in anchors)
		{
			if(anchor == _ignore) {continue;}
			if(anchor.name.Equals(_name))
			{return anchor;}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first element with that name other than _ignoreElement. AddUIElement uses it for
	/// its duplicate check.
	/// </summary>
	public static UIElement FindElement(string _name, UIElement _ignoreElement = null)
	{
		if(elements == null) {return null;}
		foreach(UIElement element in elements)
		{
			if(element == _ignoreElement) {continue;}
			if(element.name.Equals(_name))
			{return element;}
		}
		return null;
	}
	
	/// <summary>
	/// Returns false only when the root node cannot be loaded; bad entries are logged and skipped.
	/// Anchors, elements and scenes are read in three separate passes, so each list is complete
	/// before the next kind is parsed, whatever order the collections have in the file.
	/// </summary>
	public static bool LoadFromXml()
	{
		float t = Time.realtimeSinceStartup;
		Debug.Log("UIManager.LoadFromXml() start="+t);

		XmlNode rootNode; 
		if(GUNSTRUCTION_SOLSANIA)
		{ 	rootNode = XML.LoadRootXmlNodeFromFile("Data/UI_Solsania", "UI");	}
		else
		{ 	rootNode = XML.LoadRootXmlNodeFromFile("Data/UI", "UI");	}

		if(rootNode == null)
		{	return false;	}
		
		// Both attributes must be present. Only the exact text "True" counts as true, so "true"
		// sets the flag to false.
		if(rootNode.Attributes["xWidthBased"] != null && rootNode.Attributes["yHeightBased"] != null)
		{	  xWidthBased = rootNode.Attributes["xWidthBased"].Value.Equals("True");
		      yHeightBased = rootNode.Attributes["yHeightBased"].Value.Equals("True");		}
		
		// Load anchors from Xml
		foreach(XmlNode collectionNode in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(collectionNode, "UIAnchors") == true) {continue;}
			
			foreach(XmlNode node in collectionNode.ChildNodes)
			{
				if(XML.InvalidXmlNode(node, "UIAnchor") == true) {continue;}
				
				UIAnchor anchor = UIAnchor.CreateInstance<UIAnchor>() as UIAnchor;
				if(anchor == null) {continue;}
				
				if(anchor.LoadFromXml(node))
				{	anchors.Add(anchor);	}
			}
		}
		
		// Load elements from Xml
		foreach(XmlNode collectionNode in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(collectionNode, "UIElements") == true) {continue;}
			
			foreach(XmlNode node in collectionNode.ChildNodes)
			{
				if(XML.InvalidXmlNode(node, "UIElement") == true) {continue;}
				if(node.Attributes["type"] == null) {continue;}
				
				string elementType = node.Attributes["type"].Value;
				UIElementType type = UIElementType.Invalid;
				switch(elementType)
				{
					case "Label":	type = UIElementType.Label;		break;
					case "Button":	type = UIElementType.Button;	break;
					case "TextField":	type = UIElementType.TextField;	break;
					case "ScrollBar":	type = UIElementType.ScrollBar;	break;
					case "Animation":	type = UIElementType.Animation;	break;
					case "Slider":	type = UIElementType.Slider;	break;
					case "Texture":	type = UIElementType.Texture;	break;
					// This continue applies to the inner foreach, so an unknown type skips just
					// that node.
					default: Debug.LogWarning("[UIManager] Unable to load UIElement "+elementType+" - invalid type"); continue;
				}
				
				// An element enters the list only after it parses and Initialize has run.
				UIElement element = UIElement.Create(type, null);
				if(element != null && element.LoadFromXml(node))
				{
					element.Initialize();
					elements.Add(element);
				} else {
					Debug.LogWarning("[UIManager] Unable to load UIElement "+elementType+" - invalid xml data");
				}
			}
		}
		
		// Load scenes from Xml
		foreach(XmlNode collectionNode in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(collectionNode, "UIScenes") == true) {continue;}
			
			foreach(XmlNode node in collectionNode.ChildNodes)
			{
				if(XML.InvalidXmlNode(node, "UIScene") == true) {continue;}
				if(node.Attributes["type"] == null) {continue;}
				
				string sceneType = node.Attributes["type"].Value;
				UISceneType type = UISceneType.Invalid;
				switch(sceneType)
				{
					case "Normal":		   type = UISceneType.Normal;		break;
					case "ScrollView":	   type = UISceneType.ScrollView;	break;
					case "ImageSelect":	   type = UISceneType.ImageSelect;	break;
					case "PartList":	   type = UISceneType.PartList;	break;
					case "DropDown":	   type = UISceneType.DropDown;	break;
					case "FilterScene":	   type = UISceneType.FilterScene;	break;
					case "LoadScene":	   type = UISceneType.LoadScene;	break;
					case "SaveScene":	   type = UISceneType.SaveScene;	break;
					default: Debug.LogWarning("[UIManager] Unable to load UIScene "+sceneType+" - invalid type"); continue;
				}
				
				UIScene scene = UIScene.Create(type);
				if(scene != null && scene.LoadFromXml(node))
				{
					scene.Initialize();
					scenes.Add(scene);
				} else {
					Debug.LogWarning("[UIManager] Unable to load UIScene "+sceneType+" - invalid xml data");
				}
			}
		}

		float d = Time.realtimeSinceStartup;
		Debug.Log("UIManager.LoadFromXml() end="+d + " timeElapsed=" +(d-t));

		return true;
	}

	/// <summary>
	/// Chooses the device option from the aspect ratio alone. Example: 1920x1080 (about 1.78) gives
	/// DeviceOptions.iPhone5, and 2048x1536 (about 1.33) gives DeviceOptions.iPad.
	/// </summary>
	private static DeviceOptions GetAndroidDeviceOptions()
	{
		DeviceOptions iOS_Device = DeviceOptions.iPad;
		if(Camera.main.aspect >= 1.5) {iOS_Device = DeviceOptions.iPhone5;} else {iOS_Device = DeviceOptions.iPad;}	

		Debug.Log("GetAndroidDeviceOptions() : DeviceOptions="+iOS_Device + " Camera.main.aspect=" + Camera.main.aspect);
		return iOS_Device;
	}
	
	/// <summary>
	/// Reports whether the pointer is over visible UI in any loaded scene. Special scenes are not
	/// in loadedScenes, so they are not checked here.
	/// </summary>
	public static bool UIConsumesInput()
	{
		Vector2 mousePos = (Vector2)InputManager.mousePosition;
		// Flips y to GUI coordinates with the origin at the top. Example: a screen height of 768
		// and a mouse y of 100 give 668.
		mousePos.y = screenHeight - mousePos.y;
		
		foreach(UIScene scene in loadedScenes)
		{
            if(scene == null || scene.hidden) {continue;}
			if(scene.UISceneConsumesInput(mousePos)) {return true;}

			// Scenes of other types answer only through UISceneConsumesInput. Normal scenes are
			// also hit-tested element by element.
			if(scene.type != UISceneType.Normal) {continue;}
			
			foreach(SceneElementInformation element in scene.elements)
			{
				if(element == null) {continue;}
				
				UIElement ele = element.element;
                if (ele == null || ele.hidden || !ele.consumesInput) { continue; }

				if(ele.GetScreenBoundingBox().Contains(mousePos))
				{	return true;	}
			}
		}
		
		
		return false;
	}
	
	/// <summary>
	/// Maps main-menu button names to a platform string, and only when T is MainerMenuMode. The
	/// first matching prefix wins. Example: "MainerMenu_AR308_Btn" fails the AR15 prefix and
	/// returns "AR308".
	/// </summary>
	public static bool IsPlatformButton<T> (UIElement element, out string platform) where T : Mode
	{
		platform = string.Empty;
		if (element == null) {return false;}
		if (element.type != UIElementType.Button) {return false;}
		string xx = element.name;
		if (string.IsNullOrEmpty(xx)) {return false;}

		if(typeof(T) == typeof(MainerMenuMode))
		{	if(xx.StartsWith("MainerMenu_AR15")) { platform = "AR15"; }
			else if(xx.StartsWith("MainerMenu_AR308")) { platform = "AR308"; }
			else if(xx.StartsWith("MainerMenu_R700")) { platform = "R700"; }
			else if(xx.StartsWith("MainerMenu_AK")) { platform = "AK"; }
			else if(xx.StartsWith("MainerMenu_T22")) { platform = "T22"; }
			else if(xx.StartsWith("MainerMenu_GLOCK")) { platform = "GLOCK"; }
			else if(xx.StartsWith("MainerMenu_HK9X")) { platform = "HK9X"; }
		}

		return !string.IsNullOrEmpty(platform);
	}
	
	/// <summary>
	/// Maps submenu button names to a subplatform and a group for the current GunType, and only
	/// when T is MainMenuMode. Prefix order matters: "MainMenuAR308_308WinGII_Btn" matches the GII
	/// test first and gets group 1; it also starts with "MainMenuAR308_308Win", which would give
	/// group 3.
	/// </summary>
	public static bool IsSubPlatformButton<T> (UIElement element, out string subplatform, out int group) where T : Mode
	{
		subplatform = string.Empty;
		group = -1;
		if (element == null) {return false;}
		if (element.type != UIElementType.Button) {return false;}
		string xx = element.name;
		if (string.IsNullOrEmpty(xx)) {return false;}
		
		if(typeof(T) == typeof(MainMenuMode))
		{
			switch(SceneManager.GunType)
			{
			case "AR15" : 
				if(xx.StartsWith("AR15")) { subplatform = "AR15"; group =0; }
				else if(xx.StartsWith("MainMenu_22LR")) { subplatform = "MainMenu_22LR"; group =1; }
				else if(xx.StartsWith("MainMenu_223Rem")) { subplatform = "MainMenu_223Rem"; group =1; }
				else if(xx.StartsWith("MainMenu_6.5Grendel")) { subplatform = "MainMenu_6.5Grendel"; group =1; }
				else if(xx.StartsWith("MainMenu_6.8SPC")) { subplatform = "MainMenu_6.8SPC"; group =1; }
				else if(xx.StartsWith("MainMenu_300BLK")) { subplatform = "MainMenu_300BLK"; group =1; }
				else if(xx.StartsWith("MainMenu_9mm")) { subplatform = "MainMenu_9mm"; group =1; }
				break;
			case "AR308" : 
				if(xx.StartsWith("AR308")) { subplatform = "AR308"; group = 0; }
				else if(xx.StartsWith("MainMenuAR308_MagnumAR")) { subplatform = "MainMenuAR308_MagnumAR"; group = 0; }
				else if(xx.StartsWith("MainMenuAR308_308GenII")) { subplatform = "MainMenuAR308_308GenII"; group = 0; }
				else if(xx.StartsWith("MainMenuAR308_308WinGII")) { subplatform = "MainMenuAR308_308WinGII"; group = 1; }
				else if(xx.StartsWith("MainMenuAR308_300WinMag")) { subplatform = "MainMenuAR308_300WinMag"; group = 2; }
				else if(xx.StartsWith("MainMenuAR308_308Win")) { subplatform = "MainMenuAR308_308Win"; group = 3; }
				else if(xx.StartsWith("MainMenuAR308_6.5Creedmoor")) { subplatform = "MainMenuAR308_6.5Creedmoor"; group = 3; }
				break;
			case "R700" : 
				if(xx.StartsWith("R700")) { subplatform = "R700"; group = 0; } 
				else if(xx.StartsWith("MainMenuR700_223Rem")) { subplatform = "MainMenuR700_223Rem"; group = 1; }
				else if(xx.StartsWith("MainMenuR700_65cm")) { subplatform = "MainMenuR700_65cm"; group = 1; }
				else if(xx.StartsWith("MainMenuR700_308Win")) { subplatform = "MainMenuR700_308Win"; group = 1; }
				break;
			case "AK" : 
				if(xx.StartsWith("MainMenuAK_AKM")) { subplatform = "MainMenuAK_AKM"; group = 0; } 
				else if(xx.StartsWith("MainMenuAK_223Rem")) { subplatform = "MainMenuAK_223Rem"; group = 1; }
				else if(xx.StartsWith("MainMenuAK_545x39")) { subplatform = "MainMenuAK_545x39"; group = 1; }
				else if(xx.StartsWith("MainMenuAK_762x39")) { subplatform = "MainMenuAK_762x39"; group = 1; }
				break;
			case "T22" : 
				// Here the second test is a separate if, not an else-if, so a later match would
				// overwrite the first.
				if(xx.StartsWith("T22")) { subplatform = "T22"; group = 0;}
				if(xx.StartsWith("MainMenuT22_22lr")) { subplatform = "MainMenuT22_22lr"; group = 1; }
				break;
			case "GLOCK" : 
				if(xx.StartsWith("GLOCK")) { subplatform = "GLOCK"; group = 0;}
				if(xx.StartsWith("MainMenuGLOCK_9mm")) { subplatform = "MainMenuGLOCK_9mm"; group = 1; } 
				else if(xx.StartsWith("MainMenuGLOCK_22lr")) { subplatform = "MainMenuGLOCK_22lr"; group = 1; }
				break;
			case "HK9X" : 
				if(xx.StartsWith("HK9X")) { subplatform = "HK9X"; group = 0;}
				if(xx.StartsWith("MainMenuHK9X_9mm")) { subplatform = "MainMenuHK9X_9mm"; group = 1; }
				break;
			}
		}
		return !string.IsNullOrEmpty(subplatform);
	}
	
#endregion
}
