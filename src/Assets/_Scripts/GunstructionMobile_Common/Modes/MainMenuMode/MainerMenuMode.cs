/*
 * Runs the top-level platform selection screen. Entering it points the camera at a fixed shot,
 * loads two UI scenes and a downloaded room model, and starts a coroutine that fetches user
 * information, optional flavor text and tip text for each platform in a fixed order. Update cycles
 * the camera through a few shots once the room has arrived. It also enters MainMenu mode when a
 * shared gun or a purchase has been flagged. ProcessEvent turns UI events into purchases, cache
 * clearing, heads-up messages, shared-gun loading or a direct platform choice. Every path that
 * enters MainMenu first writes SceneManager.GunRootCategory, and most also write
 * SceneManager.GunType and the active caliber.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;

public class MainerMenuMode : Mode
{
    #region Protected Members

    /// <summary>
    /// Shown both when the room asset arrives as null and when the shared-gun query fails; its
    /// close event is "DownloadFailed", which ProcessEvent handles.
    /// </summary>
    private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.\nTRY RESTARTING THE APP.";

    private const string initialCameraName = "Cam_MainerMenu";
    private const string initialSceneName = "MainerMenu_Scene";
    private const string loadSceneName = "LoadWebLink_Scene";

    /// <summary>
    /// Event name for a direct platform choice, whose _value is a numeric code from "1" to "7".
    /// </summary>
    private const string EVT_LoadMenu = "EVT_LoadMenu";

    private const string AR308_FreeVersionMessage = "AR308 Platform available for purchase\n\nPlease upgrade to full version\nbefore adding AR308.";
    private const string AR308_PaidVersionMessage = "AR308 Platform available for purchase\n\nPlease click YES to begin\nin-app purchase.";

    private const string R700_FreeVersionMessage = "R700 Platform available for purchase\n\nPlease upgrade to full version\nbefore adding R700.";
    private const string R700_PaidVersionMessage = "R700 Platform available for purchase\n\nPlease click YES to begin\nin-app purchase.";

    private const string clearCachePromptMessage = "Clearing cache will force all\nparts to re-download.\nIf you are having issues with\nparts not loading, please try this.";
    private const string cacheClearedMessage = "Cache Cleared";

    /// <summary>
    /// Text field found in the hidden web-link scene by LoadUI. ProcessEvent reads it on
    /// "TextFieldChanged" and UnloadUI empties it, so both need LoadUI to have run first.
    /// </summary>
    private UITextField LoadWebLink_URL;

    #endregion
    #region Public Members

    /// <summary>
    /// Static so it can be raised without a reference to this mode; Update acts on it and clears
    /// it, and Resume clears it.
    /// </summary>
    public static bool JustPurchasedR700;

    #endregion
    #region Constructors
    /// <summary>
    /// The base constructor records the type and starts the mode in the Created state with
    /// downloading Idle.
    /// </summary>
    public MainerMenuMode()
      : base(ModeType.MainerMenu)
    {
    }
    #endregion

    #region Unity/MonoBehavior Functions

    /// <summary>
    /// Camera and UI are set up before the download coroutine is started, and the mode is marked
    /// Active last.
    /// </summary>
    public override void Enter()
    {
      base.Enter();
      Debug.Log("[MainerMenuMode] Enter()");

      SetInitialCamera();
      LoadUI();
      ModeManager.Coroutine(DownloadInformation());
      state = ModeState.Active;
    }

    /// <summary>
    /// Coroutine started by Enter. A failure to get user information is only logged and the
    /// sequence goes on. A failure on flavor text or any tip text ends the coroutine, so later
    /// platforms, the shared gun load and the in-app messages are then skipped.
    /// </summary>
    public IEnumerator DownloadInformation()
    {
      UserInformation.Initialize();

      DownloadRequest userInfoQueryResult = WebUtils.UserInfoQuery();
      yield return WebUtils.singleton.StartCoroutine(userInfoQueryResult.WaitForDownloadRequest());
      if (string.IsNullOrEmpty(userInfoQueryResult.error))
      {
        if (!UserInformation.LoadFromXml(userInfoQueryResult.Text))
        {
          Debug.LogError("[MainMenuMode] Failed to load user information");
        }
      }
      else
      {
        Debug.LogError("[MainMenuMode] Failed to load user information from the web " + userInfoQueryResult.error);
      }

      // Runs whether or not the user information loaded.
      IXTADOR.Analytics.AnalyticsManager.Instance.InitializeProviders();

      if (UIManager.GUNSTRUCTION_SOLSANIA)
      {
        string platformFlavorText = "Solsania";
        DownloadRequest flavorQueryResult = WebUtils.CustomFlavorTextQuery(platformFlavorText);
        yield return WebUtils.singleton.StartCoroutine(flavorQueryResult.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(flavorQueryResult.error))
        {
          Debug.LogError("[MainerMenuMode] Failed to load FlavorText xml from the web " + flavorQueryResult.error);
          yield break;
        }
        MainMenuMode.LoadFlavorTextFromXML(flavorQueryResult.Text);
      }

      // Tip text is fetched one platform at a time in this order: AR15, AR308, R700, AK, T22,
      // GLOCK, HK9X. Each is stored under its platform name.
      string platform = "AR15";

      DownloadRequest TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "AR308";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "R700";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "AK";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "T22";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "GLOCK";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);

      platform = "HK9X";

      TipTextQueryResult = WebUtils.TipTextQuery(platform);
      yield return WebUtils.singleton.StartCoroutine(TipTextQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(TipTextQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load TipText xml from the web " + TipTextQueryResult.error);
        yield break;
      }
      SceneManager.LoadTipTextFromXML(TipTextQueryResult.Text, platform);
      
      // Only after every tip text has loaded: a pending shared gun takes priority, and otherwise
      // in-app messages are downloaded.
      if (WebUtils.SharedGunGUID != null)
      {
        ModeManager.Coroutine(LoadSharedGun());
      }
      else
      {
        ModeManager.Coroutine(WebUtils.DownloadInAppMessages());
      }

    }

    /// <summary>
    /// Drops the UI and the instantiated room so a suspended mode holds no scene objects; LoadUI in
    /// Resume rebuilds them.
    /// </summary>
    public override void Suspend(ModeType _nextModeType)
    {
      Debug.Log("[MainerMenuMode] Suspend()");

      UnloadUI();

      state = ModeState.Suspended;
    }

    /// <summary>
    /// Clearing both purchase flags here means a purchase flagged before resuming does not trigger
    /// the jump to MainMenu in the next Update.
    /// </summary>
    public override void Resume(ModeType _previousModeType)
    {
      Debug.Log("[MainerMenuMode] Resume()");

      JustPurchasedAR308 = false; 
      JustPurchasedR700 = false;
      SetInitialCamera();
      SceneManager.ResetNextTip(); // if we have dynamic tips get a new one when we resume the mode

      LoadUI();

      state = ModeState.Active;
    }

    /// <summary>
    /// Returns false in every state, unlike the base version, which allows exit while Active.
    /// </summary>
    public override bool CanExit()
    {
      Debug.Log("[MainerMenuMode] CanExit()");

      return false;
    }

    /// <summary>
    /// State is set to Exitting before the UI is torn down.
    /// </summary>
    public override void Exit()
    {
      base.Exit();
      Debug.Log("[MainerMenuMode] Exit()");

      state = ModeState.Exitting;

      UnloadUI();
    }

    #endregion

    /// <summary>
    /// Used on Enter and Resume; the same camera settings name is also the first shot in Update's
    /// cycle.
    /// </summary>
    public void SetInitialCamera()
    {
      CameraManager.SetTargetFromCameraSettings(initialCameraName);
      CameraManager.StaticMode();
      CameraManager.SnapToTarget(false);
    }

    /// <summary>
    /// Camera shots cycled by Update. Only Cam_01 to Cam_03 have a case. On reaching Cam_04 or
    /// Cam_05 the timer stays below zero, so the state advances again on each following frame until
    /// it wraps to Cam_01.
    /// </summary>
    public enum CameraShotCams
    {
      Cam_01,
      Cam_02,
      Cam_03,
      Cam_04,
      Cam_05,
      Cam_END
    }

    /// <summary>
    /// Starts at the default Cam_01, so the first advance in Update moves to Cam_02.
    /// </summary>
    public CameraShotCams CamState;
    /// <summary>
    /// Seconds until the next camera shot. The large start value holds the camera still until
    /// roomLoadFinished sets it to zero.
    /// </summary>
    float CamTimer = 2000f;

    #region Protected Functions

    /// <summary>
    /// Shows the downloading overlay and asks for the room asset, with roomLoadFinished as the
    /// callback that hides the overlay again. It then walks both UI scenes, picking behaviour from
    /// element names split on '_'.
    /// </summary>
    protected override void LoadUI()
    {
      UIManager.DisplayDownloadingScene(true, false);

      WebUtils.LoadAsset("ENV_GunRack_Mobile", Revision.RoomRevision, roomLoadFinished, false);

      UIScene initialScene = UIManager.LoadScene(initialSceneName, false, false);

      foreach (SceneElementInformation element in initialScene.elements)
      {
        UIElement theElement = element.element;
        // The second name segment picks the behaviour. For example, "MainerMenu_Version" gives
        // "Version"; names with no underscore are skipped.
        string[] elementNames = theElement.name.Split('_');

        if (elementNames.Length < 2)
        {
          continue;
        }

        switch (elementNames[1])
        {
          case "Version":
            // Prefix is "DEV " for the development target, "SHOT " for the other listed target and
            // empty otherwise. Which version string follows depends on the device option.
            string webDev = string.Empty;
            if (WebUtils.GetTarget() == WebUtils.WebLocation.Development)
              webDev = "DEV ";
            if (WebUtils.GetTarget() == WebUtils.WebLocation.ASUS_PC)
              webDev = "SHOT ";
            if (UIManager._deviceName == UIManager.DeviceOptions.iPhone5)
              theElement.SetDynamicText(webDev + UIManager.GUNSTRUCTION_VERSION_ANDROID);
            else
              theElement.SetDynamicText(webDev + UIManager.GUNSTRUCTION_VERSION_ANDROID_HD);
            break;
        }

        if (OEMManager.IsOEM())
        {
            switch (theElement.name)
            {
                case "MainerMenu_OEMLogo_SwapOEM":
                    Texture2D tex = OEMManager.Instance.GetLogo();
                    if (tex != null)
                    {
                        theElement.SetDynamicLabel(tex, true, true, true);
                        theElement.hidden = false;
                    }
                    break;

                case "MainerMenu_OEMSplash_SwapOEM":

                    Texture2D tex2 = OEMManager.Instance.GetSplash();
                    if (tex2 != null)
                    {
                        theElement.SetDynamicLabel(tex2, true, true, true);
                        theElement.hidden = false;
                    }
                    break;

                // Any other element that UIManager recognises as a platform button is hidden, with
                // an override flag, when the OEM does not support that platform. It is registered
                // with the OEM manager whether it is hidden or not.
                default:

                    // do button update
                    String platformString;

                    if (UIManager.IsPlatformButton<MainerMenuMode>(theElement, out platformString))
                    {
                        bool supported = OEMManager.Instance.IsSupported(platformString);
                        if (!supported)
                        {
                            theElement.hidden = true;
                            theElement.HasHiddenOverride = true;
                        }

                        OEMManager.Instance.Add_MAINER_MENU_Button(theElement as UIButton);
                    }
                    break;
            }
        }
      }

        // Realigning runs after the loop so it sees every registered button.
        if (OEMManager.IsOEM())
        {
            OEMManager.Instance.Realign_MAINER_MENU_Buttons();
        }

      // The web-link scene is loaded hidden; only its text field is kept.
      UIScene newScene = UIManager.LoadScene(loadSceneName, false, false);
      newScene.hidden = true;
      foreach (SceneElementInformation element in newScene.elements)
      {
        UIElement theElement = element.element;
        string[] elementNames = theElement.name.Split('_');
        if (elementNames.Length < 2)
        {
          continue;
        }
        switch (elementNames[1])
        {
          case "TextField":
            LoadWebLink_URL = (UITextField)theElement;
            break;
        }
      }
    }

    /// <summary>
    /// Destroys every child under Room_Node, which is where roomLoadFinished parents the room,
    /// counting down from the last child. The text field is emptied before its scene is unloaded.
    /// </summary>
    protected override void UnloadUI()
    {
      GameObject rootRoomObject = GameObject.Find("Room_Node");
      for (int i = rootRoomObject.transform.childCount - 1; i >= 0; i--)
      {
        UnityEngine.Object.Destroy(rootRoomObject.transform.GetChild(i).gameObject);
      }

      UIManager.UnloadScene(initialSceneName);
      LoadWebLink_URL.text = string.Empty;
      UIManager.UnloadScene(loadSceneName);
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Per-frame work in three independent parts: the camera shot cycle, the delayed shared-gun
    /// transition, and the purchase-flag transition.
    /// </summary>
    public override void Update()
    {
      CamTimer -= Time.deltaTime;
      if (CamTimer < 0)
      {
        CamState++;
        // Wraps past the last enum value; for example, Cam_05 plus one is Cam_END, which resets to
        // Cam_01.
        if ((int)CamState >= (int)CameraShotCams.Cam_END)
          CamState = CameraShotCams.Cam_01;
        switch (CamState)
        {
          case CameraShotCams.Cam_01:
            CameraManager.SetTargetFromCameraSettings(initialCameraName);
            CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
            CamTimer = 10f;
            break;
          case CameraShotCams.Cam_02:
            CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_01");
            CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
            CamTimer = 10f;
            break;
          case CameraShotCams.Cam_03:
            CameraManager.SetTargetFromCameraSettings("Cam_MainerMenuAnim_02");
            CameraManager.TransitionToTarget("Gun_Porn_LONG", null, false);
            CamTimer = 10f;
            break;
        }
      }

      // Set by LoadSharedGun once the gun type and caliber are read. The overlay stays up while
      // ShareGunTimer counts down from one second.
      if (ShareGunDownloaded)
      {
        UIManager.DisplayDownloadingScene(true, false);

        // wait a second before triggering next mode
        ShareGunTimer -= Time.deltaTime;
        if (ShareGunTimer < 0f)
        {
          ShareGunDownloaded = false;
          UIManager.DisplayDownloadingScene(true, false);

          // for some reason we need to give the SceneManager hints on what models to load
          switch (SceneManager.GunType)
          {
            // GLOCK maps to "Frame". The other listed types map to "Receiver", and anything else,
            // such as AR15 or AR308, maps to "LowerReceiver".
            case "R700":
              SceneManager.GunRootCategory = "Receiver";
              break;
            case "AK":
              SceneManager.GunRootCategory = "Receiver";
              break;
            case "T22":
              SceneManager.GunRootCategory = "Receiver";
              break;
            case "GLOCK":
              SceneManager.GunRootCategory = "Frame";
              break;
            case "HK9X":
              SceneManager.GunRootCategory = "Receiver";
              break;
              
            default:
              SceneManager.GunRootCategory = "LowerReceiver";
              break;
          }

          ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
        }
      }

      // If both flags are set, AR308 wins, and both are cleared either way. The R700 branch leaves
      // the current caliber unchanged.
      if (JustPurchasedAR308)
      {
        JustPurchasedAR308 = false;
        JustPurchasedR700 = false;
        SceneManager.GunType = "AR308";
        SceneManager.GunRootCategory = "LowerReceiver";
        GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString( "cal308Win" );
        ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
      } 
      else  if (JustPurchasedR700)
      {
        JustPurchasedR700 = false;
        JustPurchasedAR308 = false;
        SceneManager.GunType = "R700";
        SceneManager.GunRootCategory = "Receiver";
        ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
      }
    }
    /// <summary>
    /// Raised outside this method and consumed by Update, like JustPurchasedR700.
    /// </summary>
    public static bool JustPurchasedAR308 = false;

    /// <summary>
    /// Returns true for events that end in a return inside the switch. ConfirmBoxResult and
    /// EVT_LoadMenu break out instead, so they reach the final return false even after acting.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
      Debug.Log("[MainerMenuMode] ProcessEvent( " + _event + " Data:" + _value + " )");

      switch (_event)
      {
        case "Upgrade":

          Prime31.GoogleIAB.purchaseProduct("net.gunstruction.full.fullupgrade", "voodoobullshittestpayload3");
          // RefreshInAppPurchases only reads the saved "FullVersionPaid" preference, so the free
          // flag changes here only if that preference already says "true".
          RefreshInAppPurchases();
          
          return true;

        case "RestorePurchases":
          
          // Asks the billing plugin for the state of the full, AR308 and R700 products.
          string[] skus = new string[] { "net.gunstruction.full.fullupgrade","net.gunstruction.full.ar308upgrade","net.gunstruction.full.r700upgrade"}; 
          Prime31.GoogleIAB.queryInventory( skus );
          
          RefreshInAppPurchases();
          
          return true;

        case "TextFieldChanged":
          // GetSavedGunGUID pulls a saved-gun id out of the typed text; a null result means
          // nothing is loaded.
          string savedGunGUID = WebUtils.GetSavedGunGUID(LoadWebLink_URL.text);
          if (savedGunGUID != null)
          {
            WebUtils.singleton.LoadSharedGun(savedGunGUID);
            ModeManager.Coroutine(LoadSharedGun());
          }
          return true;

        case "CloseMessageBox":
        case "DownloadFailed":
          UIManager.CloseMessageScene();
          return true;

        case "HeadsUp_Close":
          UIManager.CloseHeadsUpScene();
          return true;

        case "HeadsUp":
      
          ModeManager.Coroutine(LoadHeadsupMenu( "Android" ));
          return true;

        // Opens a yes/no box tagged "CLEARCACHE"; the answer comes back as ConfirmBoxResult with
        // that tag in _value2 and "Yes" in _value.
        case "ClearCache":
          UIManager.DisplayConfirmationScene(clearCachePromptMessage, "CLEARCACHE");
          return true;

        case "ConfirmBoxResult":
          // _value2 carries the tag given when the confirmation box was opened, and each action
          // runs only on "Yes". The box is closed after any answer.
          switch (_value2)
          {
            case "CLEARCACHE":
              if (_value == "Yes")
              {
                Debug.Log("[MainerMenuMode] Clearing Cache");
                if (UIManager.camoSwatches != null)
                {
                  // Both asset bundles are unloaded with their loaded objects and nulled. The
                  // counter on Revision is then incremented.
                  UIManager.camoSwatches.Unload(true);
                  UIManager.camoSwatches = null;
                }
                if (UIManager.vendorLogos != null)
                {
                  UIManager.vendorLogos.Unload(true);
                  UIManager.vendorLogos = null;
                }
                Revision.ClearCacheModifier++;
                UIManager.DisplayMessageScene(cacheClearedMessage, "CloseMessageBox", string.Empty);
              }
              break;
            case "AR308":
              if (_value == "Yes")
              {
                Prime31.GoogleIAB.purchaseProduct("net.gunstruction.full.ar308upgrade", "voodoobullshittestpayload");
              }
              break;
            case "R700":
              if (_value == "Yes")
              {
                Prime31.GoogleIAB.purchaseProduct("net.gunstruction.full.r700upgrade", "voodoobullshittestpayload2");
              }
              break;
            case "FREE":
              if (_value == "Yes")
              {
                // Takes the free AR15 path, setting DirectLoad on MainMenuMode before entering it.
                MainMenuMode.DirectLoad = true;
                SceneManager.GunType = "AR15";
                SceneManager.GunRootCategory = "LowerReceiver";
                GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("223Rem");
                ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              }
              break;
          }
          UIManager.CloseConfirmationScene();
          break;

        
        case EVT_LoadMenu:
          // Codes match the Gun numbering in LoadSharedGun. For example, "5" selects R700 with the
          // 308 caliber, and "6" selects GLOCK with root category "Frame". Unknown codes do
          // nothing.
          switch (_value)
          {
            case "1":
              SceneManager.GunType = "AR15";
              SceneManager.GunRootCategory = "LowerReceiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal223rem");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              break;
            case "2":
              SceneManager.GunType = "AR308";
              SceneManager.GunRootCategory = "LowerReceiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal308Win");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
             
              break;
            case "5":
            
              SceneManager.GunType = "R700";
              SceneManager.GunRootCategory = "Receiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal308Win");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
           
              break;
            case "3":
              SceneManager.GunType = "AK";
              SceneManager.GunRootCategory = "Receiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal762x39");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              break;
            case "4":
              SceneManager.GunType = "T22";
              SceneManager.GunRootCategory = "Receiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal22lr");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              break;
            case "6":
              SceneManager.GunType = "GLOCK";
              SceneManager.GunRootCategory = "Frame";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal9mm");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              break;
            case "7":
              SceneManager.GunType = "HK9X";
              SceneManager.GunRootCategory = "Receiver";
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString("cal9mm");
              ModeManager.EnterMode(ModeManager.CreateMode(ModeType.MainMenu));
              break;
          }


          break;
      }

      return false;
    }

    /// <summary>
    /// Fetches the heads-up XML, then hands parsing to a coroutine run on WebUtils' object without
    /// waiting for it, so this coroutine ends right after. ProcessEvent passes "Android" as the
    /// platform.
    /// </summary>
    public IEnumerator LoadHeadsupMenu( String platform )
    {
      DownloadRequest HeadsUpQueryResult = WebUtils.HeadsUpQuery();
      yield return WebUtils.singleton.StartCoroutine(HeadsUpQueryResult.WaitForDownloadRequest());
      if (!string.IsNullOrEmpty(HeadsUpQueryResult.error))
      {
        Debug.LogError("[MainerMenuMode] Failed to load HeadsUp xml from the web " + HeadsUpQueryResult.error);
        yield break;
      }

      WebUtils.singleton.StartCoroutine(LoadHeadsUpFromXML (HeadsUpQueryResult.Text, platform ));
    }

    /// <summary>
    /// Looks up the type of the gun whose id is WebUtils.SharedGunGUID. On failure it clears the
    /// shared gun, hides the overlay and shows the failure message. On success it sets the gun type
    /// and caliber and raises ShareGunDownloaded, so Update makes the mode change.
    /// </summary>
    public IEnumerator LoadSharedGun()
    {
      UIManager.DisplayDownloadingScene(true, false);
      DownloadRequest savedGunResult = WebUtils.SharedGunTypeQuery(WebUtils.SharedGunGUID);
      yield return WebUtils.singleton.StartCoroutine(savedGunResult.WaitForDownloadRequest());

      if (!string.IsNullOrEmpty(savedGunResult.error))
      {
        Debug.LogWarning("[MainerMenu] ShareCurrentGunType Failed to save specified gun: " + savedGunResult.error);
        WebUtils.singleton.ClearSharedGun();
        UIManager.DisplayDownloadingScene(false, false);
        UIManager.DisplayMessageScene(downloadingFailedMessage, "DownloadFailed", string.Empty);
        yield break;
      }

      Debug.Log("[MainerMenu] ShareCurrentGunType save query Result:\n" + savedGunResult.Text);

      // If the reply has no SavedGun root, no flag is raised and no mode change follows.
      XmlNode gunNode = XML.LoadRootXmlNode(savedGunResult.Text, "SavedGun");
      if (gunNode != null)
      {
        bool validConfig = true;
        foreach (XmlNode childNode in gunNode.ChildNodes)
        {
          switch (childNode.Name)
          {
            case "Gun":
              // Same numbering as the EVT_LoadMenu codes; an unknown number leaves GunType as it
              // was.
              switch (childNode.InnerText)
              {
                case "1":
                  SceneManager.GunType = "AR15";
                  break;
                case "2":
                  SceneManager.GunType = "AR308";
                  break;
                case "3":
                  SceneManager.GunType = "AK";
                  break;
                case "4":
                  SceneManager.GunType = "T22";
                  break;
                case "5":
                  SceneManager.GunType = "R700";
                  break;
                case "6":
                  SceneManager.GunType = "GLOCK";
                  break;
                case "7":
                  SceneManager.GunType = "HK9X";
                  break;
              }
              break;

            case "Caliber":
              GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString(childNode.InnerText);
              break;
          }
        }

        if (validConfig)
        {
          ShareGunDownloaded = true;
        }
      }
    }
    /// <summary>
    /// Raised by LoadSharedGun and lowered by Update when it starts MainMenu.
    /// </summary>
    private Boolean ShareGunDownloaded = false;
    /// <summary>
    /// Seconds of delay before the shared-gun transition; Update lowers it each frame.
    /// </summary>
    float ShareGunTimer = 1.0f;

    #endregion

    #region Private Functions

    /// <summary>
    /// Callback given to WebUtils.LoadAsset in LoadUI. It hides the overlay first in every case,
    /// then instantiates the room at the origin and parents it under Room_Node.
    /// </summary>
    public void roomLoadFinished(UnityEngine.Object prefabObject, string identifier)
    {
      UIManager.DisplayDownloadingScene(false, false);

      // NULL Checks ----------------------
      if (prefabObject == null)
      {
        Debug.LogError("[MainerMenuMode] room finished loading. prefabObject was null");
        UIManager.DisplayMessageScene(downloadingFailedMessage, "DownloadFailed", string.Empty);
        return;
      }


      GameObject newObject = null;
      if (prefabObject is GameObject)
      {
        newObject = (GameObject)prefabObject;
      }

      // A non-null object that is not a GameObject is only logged; no message box is shown.
      if (newObject == null)
      {
        Debug.LogError("[MainerMenuMode] room finihsed loading, Download callback passed wrong kind of object");
        return;
      }
      GameObject newRoom = (GameObject)UnityEngine.Object.Instantiate(newObject, Vector3.zero, Quaternion.identity);
      ShaderCopyHACK.HACKFixShadersFromAssetBundle(newRoom, false);
      //unity adds "(Clone)" to the end of the name when we instantiate an object
      newRoom.name = newRoom.name.TrimEnd("(Clone)".ToCharArray());
      // add the room into the root gameobject
      GameObject rootRoomObject = GameObject.Find("Room_Node");
      SceneUtils.ParentAndResetTransform(newRoom.transform, rootRoomObject.transform);

      // Zero makes the next Update drop below zero and start the camera cycle.
      CamTimer = 0f;

      WebUtils.singleton.SetiOSPlayer(string.Empty);
    }

    /// <summary>
    /// Only ever turns the free flag off, and only when the saved preference is exactly "true".
    /// </summary>
    public static void RefreshInAppPurchases()
    {
      if (UIManager.GUNSTRUCTION_FREE)
      {
        if (PlayerPrefs.GetString("FullVersionPaid", "false").Equals("true"))
        {
          UIManager.GUNSTRUCTION_FREE = false;
        }
      }
    }

    /// <summary>
    /// Finds the Platform node whose id equals platform and reads text, link with its button text,
    /// and image file from its children. A later child overwrites an earlier value. With no match,
    /// the heads-up scene is shown with null values.
    /// </summary>
    public IEnumerator LoadHeadsUpFromXML(String _content, String platform)
    {
      XmlNode rootNode = XML.LoadRootXmlNode(_content, "HeadsUp");
      if (rootNode == null)
        yield break;

      String textBox = null;
      String url = null;
            String urlbuttontext = null;
            Texture2D image = null;

            foreach (XmlNode childNode in rootNode.ChildNodes)
            {
                if (XML.InvalidXmlNode(childNode, "Platform")) continue;

                if ((childNode.Attributes["id"] != null ) && (childNode.Attributes["id"].InnerText.Equals(platform)))
                {

                    foreach (XmlNode grandchildNode in childNode.ChildNodes)
                    {
                        if (grandchildNode.Attributes["text"] != null)
                        {
                            String value = grandchildNode.Attributes["text"].Value;
                            // Turns the two-character sequence backslash-n in the attribute into
                            // real line breaks.
                            textBox = value.Replace("\\n", "\n");
                        }
                        if (grandchildNode.Attributes["link"] != null)
                        {
                            String value = grandchildNode.Attributes["link"].Value;
                            String val = grandchildNode.Attributes["urltext"].Value;
                            url = value;
                            urlbuttontext = val;
                        }
                        if (grandchildNode.Attributes["file"] != null)
                        {
                            String value = grandchildNode.Attributes["file"].Value;
                            // An 80 by 80 texture is made first and passed to the image query, and
                            // the coroutine waits for that download before reading further
                            // children.
                            image = new Texture2D(80, 80);
                            DownloadRequest result = WebUtils.HeadsUpImageQuery(value, image);
                            yield return WebUtils.singleton.StartCoroutine(result.WaitForDownloadRequest());
                        }
                    }
                }
            }
            UIManager.DisplayHeadsUpScene(textBox, url, urlbuttontext , image);
            yield return true;
        }
    #endregion
  }
