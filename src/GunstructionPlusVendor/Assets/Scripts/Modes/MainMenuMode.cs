/*
 * Runs the main menu mode of a gun-building app. On first entry it starts DownloadInformation,
 * which fetches the catalog data one query after another, stops at the first required failure and
 * sets downloadingState. It then starts a hero gun download or a shared gun download. Update polls
 * downloadingState every frame: it shows the loaded gun, opens the model viewer, or shows a
 * failure message. It also cycles the canned camera shots. ProcessEvent turns UI button events
 * into scratch or new-parts gun downloads and mode changes. GunModel's static heroGun, currentGun
 * and downloadingGun are shared with other modes, so each hand-off destroys or replaces them in a
 * fixed order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;
using Newtonsoft.Json;

/// <summary>
/// A Mode subclass driven by ModeManager, which calls Enter, Suspend, Resume, Exit, Update and
/// ProcessEvent; downloadingState and state are inherited from Mode.
/// </summary>
public class MainMenuMode : Mode {
    // Constants
    public const string DOWNLOADING_SAVED_GUN = "DownloadingSavedGun";

    // Internal
    private const string initialCameraName = "Cam_MainMenu";
    private const string initialSceneName = "MainMenu";

    /// <summary>
    /// Shown by Update's Failed case instead of the normal failure text when
    /// WebUtils._CrackedDevice is set.
    /// </summary>
    private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
    /// <summary>
    /// Shown by Update's Failed case and by roomLoadFinished when the room asset comes back null.
    /// </summary>
    private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.\nTRY RESTARTING THE APP.";
    /// <summary>
    /// Shown by CheckGunModelDownloadStatus when a hero, scratch or shared gun model reports a
    /// failed download.
    /// </summary>
    private const string downloadingGunFailedMessage = "FAILED TO DOWNLOAD GUN.";

    /// <summary>
    /// Toggles the build options: true means the next BuildButtonPressed shows them, false means it
    /// hides them.
    /// </summary>
    private bool buildButtonSelectable = false;

    /// <summary>
    /// Holds the UIScene returned by LoadUI; ProcessEvent sends Show and Hide events to it, so it
    /// must be loaded before build or scratch buttons can be handled.
    /// </summary>
    private UIScene mainMenuScene;

    /// <summary>
    /// Set when a scratch or new-parts download starts; Update checks it on load to call
    /// ScratchModel, then clears it.
    /// </summary>
    private bool downloadingScratchGun = false;
    /// <summary>
    /// Set only by NewPartsButtonPressed; EnterModelViewer reads and clears it to choose
    /// NewPartsMode over the model viewer.
    /// </summary>
    private bool newPartsModeChosen = false;

    /// <summary>
    /// The current canned camera shot; Update increments it each time CamTimer runs out and wraps
    /// it at Cam_END.
    /// </summary>
    public CameraShotCams CamState;
    /// <summary>
    /// Seconds left in a frame-counting window; Update counts frames only while it is positive, and
    /// it is set to 3 after the hero gun loads.
    /// </summary>
    private float fpsSampleTime;
    private int fpsFrameTotal;
    /// <summary>
    /// Countdown to the next camera shot in seconds; the first shot after construction starts after
    /// 8 seconds and each later one lasts 10.
    /// </summary>
    private float CamTimer = 8f;

    // Instantiation

    public MainMenuMode()
        : base(ModeType.MainMenu) {
    }
    
    // Enter/Exit

    public override void Enter() {
        // Enter does not load the UI itself; DownloadInformation calls LoadUI once revision and
        // backpack data are in.
        base.Enter();
        Debug.Log("[MainMenuMode] Enter()");
        // The free flag is cleared only when the stored preference is exactly "true"; a missing
        // key reads as "false". Nothing here sets the flag back to true.
        if (UIManager.GUNSTRUCTION_FREE && PlayerPrefs.GetString("FullVersionPaid", "false").Equals("true")) {
            UIManager.GUNSTRUCTION_FREE = false;
        }
        SetInitialCamera();
        // Reset so the first build button press shows the options and the first finished download
        // is not treated as a scratch gun.
        buildButtonSelectable = true;
        downloadingScratchGun = false;
        // The download chain runs as a coroutine, so Enter returns at once and the mode is marked
        // Active while the data is still arriving.
        ModeManager.Coroutine(DownloadInformation());
        state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType) {
        // The camera is reset before leaving, so a later Resume or re-entry starts from the main
        // menu view.
        SetInitialCamera();

        Debug.Log("[MainMenuMode] Suspend()");
        UnloadUI();
        // The hero gun belongs to this mode, so it is destroyed on suspend; currentGun is left for
        // the next mode.
        if (GunModel.heroGun != null) {
            UnityEngine.Object.Destroy(GunModel.heroGun.gameObject);
            GunModel.heroGun = null;
        }
        state = ModeState.Suspended;
    }
    
    /// <summary>
    /// Resume always rebuilds the menu: it destroys both guns, reloads the UI and starts a fresh
    /// hero gun download.
    /// </summary>
    public override void Resume(ModeType _previousModeType) {
        Debug.Log("[MainMenuMode] Resume()");
        // Same paid-version check as Enter, in case the purchase happened while another mode was
        // active.
        if (UIManager.GUNSTRUCTION_FREE && PlayerPrefs.GetString("FullVersionPaid", "false").Equals("true")) {
            UIManager.GUNSTRUCTION_FREE = false;
        }
        if (GunModel.heroGun != null) {
            UnityEngine.Object.Destroy(GunModel.heroGun.gameObject);
            GunModel.heroGun = null;
        }
        // currentGun is destroyed only if it is a separate object; the gun the next mode used is
        // not kept once the menu returns.
        if (GunModel.currentGun != GunModel.heroGun && GunModel.currentGun != null) {
            UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
        }
        GunModel.currentGun = null;
        SetInitialCamera();
        buildButtonSelectable = true;
        downloadingScratchGun = false;
        LoadUI();
        // heroGun was cleared above, so this takes the download path. The downloading scene stays
        // up until Update sees the model loaded and sets Finished.
        if (GunModel.heroGun == null) {
            UIManager.DisplayDownloadingScene(true);
            DownloadHeroGun();
        } else {
            GunModel.heroGun.Show(true);
        }

        state = ModeState.Active;

        // Starting at Cam_01 with 2 seconds left means the first switch comes after 2 seconds and
        // goes to Cam_02, because Update increments before choosing.
        CamTimer= 2f;          //show first scene quickly.
        CamState = CameraShotCams.Cam_01;

    }

    /// <summary>
    /// The main menu never blocks leaving.
    /// </summary>
    public override bool CanExit() {
        return true;
    }

    public override void Exit() {
        base.Exit();
        Debug.Log("[MainMenuMode] Exit()");
        // Marked Exitting before the UI and hero gun are torn down.
        state = ModeState.Exitting;
        UnloadUI();
        // Only the hero gun is destroyed on exit; currentGun is left for whatever mode follows.
        if (GunModel.heroGun != null) {
            UnityEngine.Object.Destroy(GunModel.heroGun.gameObject);
        }
        GunModel.heroGun = null;
    }

    // State

    public void SetInitialCamera() {
        // Aims the camera at the named settings, switches it to static mode and snaps straight
        // there, so the animated shots in Update always restart from this view.
        CameraManager.SetTargetFromCameraSettings(initialCameraName);
        CameraManager.StaticMode();
        CameraManager.SnapToTarget(false);
    }

    // UI

    protected override void LoadUI() {
        // The scene name depends on the gun type. AR15 loads "MainMenu_Scene"; any other type
        // inserts its name, for example AK gives "MainMenuAK_Scene". UnloadUI must build the same
        // name.
        string gunscenname = string.Empty;
        if (SceneManager.GunType == "AR15")
            gunscenname = "_Scene";
        else
            gunscenname = SceneManager.GunType + "_Scene";
        mainMenuScene = UIManager.LoadScene(initialSceneName + gunscenname);
        // Grab the info labels
        UILabel flavorInfoHeader = null;
        // These two labels are found by name while walking the elements; they stay null if the
        // scene has no Info01 or Info02 element.
        UILabel flavorInfoBody = null;
        foreach (var sceneElementInformation in mainMenuScene.elements) {
            UIElement element = sceneElementInformation.element;
            // Element names are split on underscores and only the second token is matched, so
            // "MainMenu_Version" matches "Version". Names without an underscore skip this switch.
            string[] splitName = element.name.Split('_');
            if (splitName.Length >= 2) {
                switch(splitName[1])
                {
                case "Version":
                    string _popup = string.Empty;
                    // The prefix marks non-release web targets. If neither target matches it stays
                    // empty and only the version string is shown.
                    if(WebUtils.GetTarget() == WebUtils.WebLocation.Development)
                        _popup = "DEV ";
                    if(WebUtils.GetTarget() == WebUtils.WebLocation.ASUS_PC)
                        _popup = "SHOT ";
                    // The iPhone5 device option gets the non-HD version string; every other device
                    // gets the HD one.
                    if(UIManager._deviceName == UIManager.DeviceOptions.iPhone5)
                        element.SetDynamicText(_popup + UIManager.GUNSTRUCTION_VERSION_ANDROID);
                    else
                        element.SetDynamicText(_popup + UIManager.GUNSTRUCTION_VERSION_ANDROID_HD);
                    break;
                case "Info01":
                    flavorInfoHeader = (UILabel)element;
                    break;
                case "Info02":
                    flavorInfoBody = (UILabel)element;
                    break;
                case "Platform":
                    // Each known gun type maps to a fixed platform label. An unmatched type leaves
                    // the static StoredPlatformName unchanged, so it keeps its previous or initial
                    // value.
                    switch(SceneManager.GunType)
                    {
                    case "AR15":
                        StoredPlatformName = "AR15 PLATFORM";
                        break;
                    case "AR308":
                        StoredPlatformName = "AR308 PLATFORM";
                        break;
                    case "R700":
                        StoredPlatformName = "R700 PLATFORM";
                        break;
                    case "AK":
                        StoredPlatformName = "AK PLATFORM";
                        break;
                    case "T22":
                        StoredPlatformName = "T22 PLATFORM";
                        break;
                    case "GLOCK":
                        StoredPlatformName = "GLK PLATFORM";
                        break;
                    case "HK9X":
                        StoredPlatformName = "HK9X PLATFORM";
                        break;                        
                    }
                    element.SetDynamicText(StoredPlatformName);
                    break;
                }

            }
            
            // OEM builds check every element, not only the underscore-matched ones, so the OEM
            // logo and sub-platform buttons are found by full name.
            if (OEMManager.IsOEM()) {
                switch(element.name) {
                    case "MainMenu_OEMLogo_SwapOEM":
                        Texture2D logo = OEMManager.Instance.GetLogo();
                        // If the OEM has no logo texture, the element keeps its default hidden
                        // state.
                        if (logo != null) {
                            element.SetDynamicLabel(logo, true, true, true);
                            element.hidden = false;
                        }
                        break;
                    default:
                        string _caliber;
                        int _seqNum;
                        // For sub-platform buttons, the caliber and sequence number come from the
                        // button itself. The button is force-hidden when the OEM does not support
                        // that caliber for the current gun type, then registered so it can be laid
                        // out.
                        if (UIManager.IsSubPlatformButton<MainMenuMode>(element, out _caliber, out _seqNum)) {
                            element.HasHiddenOverride = !OEMManager.Instance.IsSupported(SceneManager.GunType, _caliber);
                            OEMManager.Instance.Add_MAIN_MENU_Button(element as UIButton, _seqNum);
                        }
                        break;  
                }
            }
        }
        
        // Realigning runs after the loop so it sees every registered button at once.
        if (OEMManager.IsOEM()) {
            OEMManager.Instance.Realign_MAIN_MENU_Buttons();
        }
        // Set a random line of text for display
        if (flavorInfoHeader != null && flavorInfoBody != null && FlavorTxtData.Count > 0) {
            // The int overload of Random.Range excludes the upper bound. With 3 entries the index
            // is 0, 1 or 2, so it stays in range.
            int random = UnityEngine.Random.Range(0, FlavorTxtData.Count);
            _FlavorTxtData data = FlavorTxtData[random];
            flavorInfoHeader.SetDynamicText(data.Header);
            flavorInfoBody.SetDynamicText(data.Body);
        }
    }

    protected override void UnloadUI() {
        // Must give the same name LoadUI used, or the loaded scene is not unloaded; both read the
        // current SceneManager.GunType.
        string gunscenname = string.Empty;
        if (SceneManager.GunType == "AR15")
            gunscenname = "_Scene";
        else
            gunscenname = SceneManager.GunType + "_Scene";
        UIManager.UnloadScene(initialSceneName + gunscenname);
    }

    /// <summary>
    /// Callback for the ExplodeGroups asset requested in DownloadInformation. It places a copy of
    /// the prefab under the object named "Gunstruction".
    /// </summary>
    public void explodeLoadFinished(UnityEngine.Object prefabObject, string identifier) {
        // A null result is only logged here; the room callback also shows a message.
        if (prefabObject == null) {
            Debug.LogError("[explodeLoadFinished] prefabObject was null");
            return;
        }
        
        GameObject explodePrefab = null;
        // An object that is not a GameObject leaves explodePrefab null and is rejected below.
        if (prefabObject is GameObject) explodePrefab = (GameObject)prefabObject;

        if (explodePrefab == null) {
            Debug.LogError("[explodeLoadFinished] Download callback passed wrong kind of object");
            return;
        }
        
        // instantiate the explode prefab
        GameObject newObject = GameObject.Instantiate(explodePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // HACK: Fix shaders as they were not serialized into the AssetBundle
        ShaderCopyHACK.HACKFixShadersFromAssetBundle(newObject);
        
        //strip the (clone) off.
        newObject.name = newObject.name.TrimEnd("(Clone)".ToCharArray());
        
        // Finds the parent by name each time, so a scene object named "Gunstruction" must exist
        // when the asset arrives.
        GameObject explodenode = GameObject.Find("Gunstruction");
        
        SceneUtils.ParentAndResetTransform(newObject.transform, explodenode.transform);        
    }
    
    /// <summary>
    /// Callback for the "ENV_Flat" room asset. It replaces whatever is under Room_Node with a fresh
    /// instance.
    /// </summary>
    public void roomLoadFinished(UnityEngine.Object prefabObject, string identifier) {
        if (prefabObject == null) {
            Debug.LogError("[roomLoadFinished] prefabObject was null");
            // Unlike a wrong object type, a null room shows the failure message with the
            // "DownloadFailed" event.
            UIManager.DisplayMessageScene(downloadingFailedMessage, "DownloadFailed", string.Empty);
            return;
        }
        
        GameObject roomPrefab = null;
        if (prefabObject is GameObject) roomPrefab = (GameObject)prefabObject;

        if (roomPrefab == null) {
            Debug.LogError("[roomLoadFinished] Download callback passed wrong kind of object");
            return;
        }
        
        // instantiate the room prefab
        GameObject newRoom = GameObject.Instantiate(roomPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // HACK: Fix shaders as they were not serialized into the AssetBundle
        ShaderCopyHACK.HACKFixShadersFromAssetBundle(newRoom);
        
        //strip the (clone) off.
        newRoom.name = newRoom.name.TrimEnd("(Clone)".ToCharArray());
        
        GameObject roomNode = GameObject.Find("Room_Node");
        // Walks child indices from last to first so every existing child is destroyed before the
        // new room is attached.
        for (int i = roomNode.transform.childCount - 1; i >= 0; --i) {
            UnityEngine.Object.Destroy(roomNode.transform.GetChild(i).gameObject);
        }
        
        // Parenting after the clear means the new room is never among the destroyed children.
        SceneUtils.ParentAndResetTransform(newRoom.transform, roomNode.transform);        
        
        WebUtils.singleton.SetiOSPlayer(string.Empty);
    }
    
    // Download
    public  IEnumerator DownloadInformation() {
        // Each query waits for its download, checks request.error, then parses the text. Most
        // failures set Failed and stop the coroutine, and Update then shows the failure message.
        // Revision data comes first because its revision numbers are passed to the asset loads
        // below.
        Debug.Log("[MainMenuMode] DownloadInformation");
        // Download master revision data first, if this fails, the whole app is fubar.
        DownloadRequest request = WebUtils.RevisionQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load revision information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        } 
        else {
            if (!Revision.LoadRevisionFromXml(request.Text)) {
                Debug.LogError("[MainMenuMode] Failed to load revisions from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
    
            // Load the backpack information
            yield return ModeManager.Coroutine(Backpack.DownloadBackpack(false));

            LoadUI();

            // The downloading scene stays up until Update sees a gun model loaded or a failure.
            UIManager.DisplayDownloadingScene(true);
                
            // Check and load the ExplodeGroups and Room prefabs - this is the default startup scene
            WebUtils.LoadAsset("ExplodeGroups_" + SceneManager.GunType, Revision.FullgunRevision, explodeLoadFinished, false);
            // Both assets load in the background; this coroutine does not wait for them, and their
            // callbacks place the results whenever they arrive.
            WebUtils.LoadAsset("ENV_Flat", Revision.RoomRevision, roomLoadFinished, false);
            
            // XmlData is not handled by Update, so the menu just waits while the rest of the data
            // downloads.
            downloadingState = DownloadingState.XmlData;
        }
        
        // Download the gun information
        request = WebUtils.GunQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load gun information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        if (!Gun.LoadGunInformationFromXml(request.Text)) {
            Debug.LogError("[MainMenuMode] Failed to load gun information from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        
        // Do the bundles required for this startup scene
        List<int> bundleIds = new List<int>();
        {
            // Hero Gun        
            int bundleId;
            // OEM builds show the OEM's showcase gun for this gun type instead of the catalog hero
            // gun; DownloadHeroGun makes the same choice.
            if (OEMManager.IsOEM()) {
                bundleId = OEMManager.Instance.GetShowcaseGun(SceneManager.GunType);
                if(bundleId >= 0) bundleIds.Add(bundleId);
            } else {

                bundleId = Gun.GetHeroGunBundleId();
                if (bundleId >= 0) bundleIds.Add(bundleId);
            }
            
            // Scratch Guns
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal22lr);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal223rem);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal300blk);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal65grendel);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal68spc);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal9mm);
            if (bundleId >= 0) bundleIds.Add(bundleId);
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal308Win);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal65cm);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal308GII);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal545x39);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal762x39);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
            bundleId = Gun.GetScratchGunBundleId(Caliber.Diameter.cal300wm);
            if (bundleId >= 0) bundleIds.Add(bundleId);            
        }
        
        // Download manufacturer information
        request = WebUtils.ManufacturerQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load manufacturer information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        if (!Manufacturer.LoadManufacturersFromXml(request.Text)) {
            Debug.LogError("[MainMenuMode] Failed to load manufacturers from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        // Download dealer list if needed
        if(Dealer.NeedToLoadDealers())
        {
            request = WebUtils.DealerQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
            if(!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("[MainMenuMode] Failed to load dealer information from the web " + request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if(!Dealer.LoadDealersFromXml(request.Text))
            {
                Debug.LogError("[MainMenuMode] Failed to load dealers from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
        }
        
        // Load the RailInformation used at start of Application
        request = WebUtils.RailInformationQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load RailSpacing xml from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        // Rail data is parsed without a success check; only a web error stops the chain here.
        RailInformation.LoadFromXML(request.Text);

        // Load the vendor logos imagebundle
        if(UIManager.vendorLogos == null)
        {
            BundleDownloadRequest bundleRequest = WebUtils.ImageBundleQuery("ExportedLogos");
            yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
            if (bundleRequest.Success) {
                UIManager.vendorLogos = bundleRequest.Bundle;
            } else {
                Debug.LogError("[MainMenuMode] Failed to load Streamed Vendor Logos from " + bundleRequest.URL + " error " + bundleRequest.Error);
            }
        
        }
        // Load the camo swatch images asset bundle
        if(UIManager.camoSwatches == null)
        {
            BundleDownloadRequest bundleRequest = WebUtils.ImageBundleQuery("ExportedCamos");
            yield return WebUtils.singleton.StartCoroutine(bundleRequest.WaitForDownloadRequest());
            if (bundleRequest.Success) {
                UIManager.camoSwatches = bundleRequest.Bundle;
            } else {
                Debug.LogError("[MainMenuMode] Failed to load camo swatch imagebundle from " + bundleRequest.URL + " error " + bundleRequest.Error);
            }
        }
        // Load the swatch options for camo, graphics, stickers, color from the Web
        if(Swatches.NeedToLoadSwatches())
        {
            request = WebUtils.SwatchesQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
            if (!string.IsNullOrEmpty(request.error)) {
                Debug.LogError("[MainMenuMode] Failed to load swatches information from the web " + request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if (!Swatches.LoadSwatchesFromXml(request.Text)) {
                Debug.LogError("[MainMenuMode] Failed to load swatches from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            
        }

        // Download category information
        request = WebUtils.CategoryQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load category information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        if (!Category.LoadCategoriesFromXml(request.Text)) {
            Debug.LogError("[MainMenuMode] Failed to load categories from database");
            downloadingState = DownloadingState.Failed;
        }
        
        // Download either or group information
        request = WebUtils.EitherOrGroupQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load either or group information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        // Either-or groups are loaded with the collected bundle ids before any bundle information
        // exists; SetBundleInformation below links them once it arrives.
        if (!EitherOrGroup.LoadFromXml(request.Text, bundleIds)) {
            Debug.LogError("[MainMenuMode] Failed to load either or groups from database");
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        
        // Download the bundle information needed
        if (bundleIds.Count > 0) {
            // Yielding the returned routine waits for the bundle information; success is then
            // checked through BundleInformation.DownloadFailed.
            yield return BundleInformation.DownloadInformation(WebUtils.BundleListQuery(bundleIds), false);
            if (BundleInformation.DownloadFailed()) {
                Debug.LogError("[MainMenuMode] Failed to load required bundles from database");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
            if (!EitherOrGroup.SetBundleInformation()) {
                Debug.LogError("[MainMenuMode] Failed to set bundle information for required bundles");
                downloadingState = DownloadingState.Failed;
                yield break;
            }
        }
        
        // Download the conflicts xml(Finally)
        request = WebUtils.ConflictsQuery();
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[MainMenuMode] Failed to load conflict xml from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }
        // Conflicts are parsed without a success check, like the rail data.
        PartConflicts.LoadFromXML(request.Text);
        
        // Load ad-spot xml (optional for non-paid version)
        if(UIManager.GUNSTRUCTION_FREE && UIManager.GUNSTRUCTION_ADSUPPORT)
        {
            request = WebUtils.AdSpotQuery();
            yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
            if (!string.IsNullOrEmpty(request.error)) {
                Debug.LogError("[MainMenuMode] Failed to load AdSpot xml from the web " + request.error);
                downloadingState = DownloadingState.Failed;
                yield break;
	        }
            ModelViewerMode.LoadAdFromXML(request.Text);
        }

        // Load the hero gun or a shared gun
        if (WebUtils.SharedGunGUID == null) {
            DownloadHeroGun();
        } else {
            downloadingState = DownloadingState.ModelData;
            GunModel downloadingSharedGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
			downloadingSharedGun.name = "Shared Gun";
            ModeManager.Coroutine(downloadingSharedGun.DownloadSavedGunFromGUID(WebUtils.SharedGunGUID));
            // Cleared so Update does not call ScratchModel on a shared gun.
            downloadingScratchGun = false;
            GunModel.downloadingGun = downloadingSharedGun;
            // Called once the download has started.
            WebUtils.singleton.ClearSharedGun();
        }
    }
    
    /// <summary>
    /// Starts the hero gun download and puts Update in HeroModelData, where it is polled until it
    /// loads or fails. It needs bundle information from DownloadInformation; without it, it returns
    /// with no state change.
    /// </summary>
    public void DownloadHeroGun() {
        Debug.Log("[MainMenuMode] DownloadHeroGun");
        int bundleId = Gun.GetHeroGunBundleId();
        // handle OEM
        if (OEMManager.IsOEM()) {
            // OEM builds replace the catalog hero id with the showcase gun for this gun type, the
            // same id DownloadInformation added to the bundle list.
            bundleId = OEMManager.Instance.GetShowcaseGun(SceneManager.GunType);
        }
        BundleInformation bundle = BundleInformation.GetBundleInformation(bundleId);
        if (bundle == null) {
            return;
        }
        downloadingState = DownloadingState.HeroModelData;
        GunModel.heroGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
        // Runs as a coroutine, so the model is not loaded when this returns; Update checks
        // IsLoaded.
        ModeManager.Coroutine(GunModel.heroGun.DownloadFullGun(bundle, "HeroGun"));
        // Resets only the parts already on the model when this line runs.
        foreach (GunModelPart part in GunModel.heroGun.parts) {
            part.SetToOriginalColor();
        }
    }

    /// <summary>
    /// Advances the canned camera shots, counts frames while the sample window is open, and acts on
    /// the current downloadingState.
    /// </summary>
    public override void Update() {
        // canned camera shots in the main menu, there are 5 shots now
        CamTimer -= Time.deltaTime;
        if (CamTimer<0) {
            // Increments before choosing, then wraps at Cam_END. From Cam_05 (value 4) the
            // increment gives 5, which equals Cam_END and wraps to Cam_01, so the five shots
            // repeat every 50 seconds.
            CamState++;
            if (CamState >= CameraShotCams.Cam_END)
                CamState = CameraShotCams.Cam_01;
        
            // Every shot moves the target to its camera settings, plays the same transition and
            // lasts 10 seconds.
            switch(CamState)
            {
            case CameraShotCams.Cam_01:
                CameraManager.SetTargetFromCameraSettings(initialCameraName);
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer = 10f;          //length of each shot
                break;
            case CameraShotCams.Cam_02:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_01");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer= 10f;          //length of each shot
                break;
            case CameraShotCams.Cam_03:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_02");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer= 10f;          //length of each shot
                break;
            case CameraShotCams.Cam_04:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_03");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer= 10f;          //length of each shot
                break;
            case CameraShotCams.Cam_05:
                CameraManager.SetTargetFromCameraSettings("Cam_MainMenuAnim_04");
                CameraManager.TransitionToTarget("Gun_Porn_LONG");
                CamTimer= 10f;          //length of each shot
                break;
            }
        }
        
        // The window opens only when the hero gun finishes loading without DirectLoad. It counts
        // frames until 3 seconds of deltaTime have passed.
        if (fpsSampleTime > 0) {
            fpsSampleTime -= Time.deltaTime;
            fpsFrameTotal++;
        }

        // Only HeroModelData, ModelData and Failed are handled. Other states, such as XmlData,
        // Finished and Idle, do nothing here.
        switch(downloadingState) {
        case DownloadingState.HeroModelData:
            // On a failed hero download, CheckGunModelDownloadStatus has already shown the message
            // and set Idle; here the partial model is destroyed and heroGun is cleared.
            if (CheckGunModelDownloadStatus(GunModel.heroGun)) {
                if (GunModel.heroGun != null) {
                    UnityEngine.Object.Destroy(GunModel.heroGun.gameObject);
                }
                GunModel.heroGun = null;
            }
            else if (GunModel.heroGun.IsLoaded()) {
                UIManager.DisplayDownloadingScene(false);
                downloadingState = DownloadingState.Finished;
                // DirectLoad skips the menu: it is cleared, a copy of the hero gun becomes
                // currentGun and the model viewer opens straight away.
                if (DirectLoad) {
                    DirectLoad = false;
                    GunModel.currentGun = GunModel.heroGun.CreateCopy();
                    ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
                }else{
                    fpsSampleTime = 3f;
                    fpsFrameTotal = 0;    
                }
            }
            break;
		case DownloadingState.ModelData:
			// On a failed scratch, new-parts or shared download, the partial model is destroyed
			// and the menu goes back to the hero gun.
			if (CheckGunModelDownloadStatus(GunModel.downloadingGun)) {
                if (GunModel.downloadingGun != null) {
                    UnityEngine.Object.Destroy(GunModel.downloadingGun.gameObject);
                }
				GunModel.downloadingGun = null;
                if (GunModel.heroGun) GunModel.heroGun.Show(true);
                // If the hero gun failed for some reason, try it again.
                if (GunModel.heroGun == null) {
                    UIManager.DisplayDownloadingScene(true);
                    DownloadHeroGun();
                }
            }
			else if (GunModel.downloadingGun.IsLoaded()) {
                UIManager.DisplayDownloadingScene(false);
                downloadingState = DownloadingState.Finished;

				// Only guns started by the scratch or new-parts buttons get ScratchModel; shared
				// and saved guns keep their parts.
				if (downloadingScratchGun) GunModel.downloadingGun.ScratchModel();
				downloadingScratchGun = false;
                // The finished download replaces any existing currentGun, so two gun objects do
                // not stay in the scene at once.
                if (GunModel.currentGun != null) {
                    UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
                }
				GunModel.currentGun = GunModel.downloadingGun;
				GunModel.downloadingGun = null;
                GunModel.currentGun.Show(true);
                EnterModelViewer();
            }
			break;
        // Set by DownloadInformation. The failure message shows once and then the state becomes
        // Idle, so Update does not show it every frame.
        case DownloadingState.Failed:
            Debug.LogError("[MainMenuMode] Failed to load required data");
            if (GunModel.heroGun) GunModel.heroGun.Show(true);
            // Show failure message
            if (WebUtils._CrackedDevice) {
                UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox");
            } else {
                UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox");
            }
            UIManager.DisplayDownloadingScene(false);
            downloadingState = DownloadingState.Idle;
            break;
        }
    }

    /// <summary>
    /// Returns true only when a non-null model reports a failed download. It then hides the
    /// downloading scene, shows the failure message and sets Idle, and the caller destroys the
    /// model. It returns false both for a null model and for a download still in progress.
    /// </summary>
    private bool CheckGunModelDownloadStatus(GunModel _model)
    {
        if (_model == null) {
            return false; // nothing to be checked
        }
        // Model not loaded at this point, check result.
        if (_model.DownloadFailed()) {
            Debug.LogError("[MainMenuMode] Failed to download gun model");
            UIManager.DisplayDownloadingScene(false);
            UIManager.DisplayMessageScene(downloadingGunFailedMessage, "CloseMessageBox");
            downloadingState = DownloadingState.Idle;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true for events it fully handled. ExitMainMenu and LoadHeroGun act but then fall
    /// through to false, as do unknown events.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2) {
        Debug.Log("[MainMenuMode] ProcessEvent: " + _event + " Data:" + _value);
        switch (_event) {
        case "ExitMainMenu":
            ResetAndExitToMainerMenu();
            break;
        case "LoadHeroGun":
            // Works on a copy, so the hero gun stays intact for the menu while the viewer changes
            // currentGun.
            GunModel.currentGun = GunModel.heroGun.CreateCopy();
            if (OEMManager.IsOEM() && GunModel.currentGun != null &&
                GunModel.currentGun.bundles != null && GunModel.currentGun.bundles.Count > 0) {
                // OEM builds fetch custom product data for the copy's first bundle; the callback
                // recalculates MSRP when the data arrives.
                OEMManager.Instance.RetrieveProduct(GunModel.currentGun.bundles[0].id, false, this.onRetrieveOEMShowcaseProduct);
            }
            ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
            break;
        case "BuildButtonPressed":
            Debug.Log("[MainMenuMode] buildButtonSelectable: " + buildButtonSelectable);
            // Alternates between showing and hiding the build options on each press by way of
            // buildButtonSelectable.
            if (buildButtonSelectable) {
                mainMenuScene.ProcessEvent("Show", "AR15");
                buildButtonSelectable = false;
            } else {
                // Reuses the HideBuildOptions case, which also sets buildButtonSelectable back to
                // true.
                ProcessEvent("HideBuildOptions", null, null);            
            }
            return true;
        case "HideBuildOptions":
            mainMenuScene.ProcessEvent("Hide", "AR15");
            mainMenuScene.ProcessEvent("Hide", "Template");
            mainMenuScene.ProcessEvent("Hide", "Scratch");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_22LR");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_223Rem");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.5Grendel");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.8SPC");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_300BLK");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_9mm");
            buildButtonSelectable = true;
            return true;
        case "DisplayLoadDialog":
            Backpack.DisplayLoadDialog();
            return true;
        case "TemplateButtonPressed":
            if (GunModel.heroGun != null) GunModel.heroGun.Show(false);
            // The hero gun is hidden, not destroyed, before another mode takes over.
            ModeManager.EnterMode(ModeManager.CreateMode(ModeType.VendorSelect));
            return true;
        case "ScratchButtonPressed":
			// Hides the iPhone5 caliber buttons before the scratch download starts.
			mainMenuScene.ProcessEvent("Hide", "MainMenu_22LR_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_223Rem_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.5Grendel_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_6.8SPC_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_300BLK_iPhone5");
            mainMenuScene.ProcessEvent("Hide", "MainMenu_9mm_iPhone5");
            
			// Looks up the scratch bundle for the caliber last set by SetActiveCaliber.
			// DownloadInformation requested these bundle ids, so missing information means the
			// press is ignored.
			BundleInformation bundle = BundleInformation.GetBundleInformation(Gun.GetScratchGunBundleId(GunModel.activeCaliber.calSize));
            if (bundle == null) {
                return true;
            }
            if (GunModel.currentGun != null) {
                UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
            }
            UIManager.DisplayDownloadingScene(true);
            if (GunModel.heroGun) GunModel.heroGun.Show(false);
            // ModelData makes Update watch GunModel.downloadingGun; downloadingScratchGun makes it
            // call ScratchModel when loading finishes.
            downloadingState = DownloadingState.ModelData;
            GunModel downloadingGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
            ModeManager.Coroutine(downloadingGun.DownloadFullGun(bundle, "ScratchGun"));
            downloadingScratchGun = true;
			GunModel.downloadingGun = downloadingGun;
            return true;
        case "SetActiveCaliber":
			// Converts the caliber string from the button into a diameter; later scratch and
			// new-parts presses use it to pick a bundle.
			GunModel.activeCaliber.calSize = Caliber.GetDiameterFromString(_value);
            return true;
        // Starts no download; it only hides the hero gun and makes Update watch
        // GunModel.downloadingGun.
        case DOWNLOADING_SAVED_GUN:
            if (GunModel.heroGun) GunModel.heroGun.Show(false);
            downloadingState = DownloadingState.ModelData;
            return true;
        case "CloseMessageBox":
            UIManager.CloseMessageScene();
            return true;
        case "NewPartsButtonPressed":
			// Set before the bundle check, so it stays set even if this press returns early
			// without a download.
			newPartsModeChosen = true;
			BundleInformation bundle2 = BundleInformation.GetBundleInformation(Gun.GetScratchGunBundleId(GunModel.activeCaliber.calSize));
            if (bundle2 == null) {
                return true;
            }
            if (GunModel.currentGun != null) {
                UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
            }
            UIManager.DisplayDownloadingScene(true);
			if (GunModel.heroGun) GunModel.heroGun.Show(false);
				// Same download path as ScratchButtonPressed; only newPartsModeChosen differs, and
				// EnterModelViewer uses it to choose NewPartsMode.
				downloadingState = DownloadingState.ModelData;
				GunModel downloadingGun2 = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
				ModeManager.Coroutine(downloadingGun2.DownloadFullGun(bundle2, "ScratchGun"));
                downloadingScratchGun = true;
				GunModel.downloadingGun = downloadingGun2;
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Recalculates MSRP only when the OEM product data was retrieved and a current gun exists;
    /// otherwise the gun keeps its existing total.
    /// </summary>
    private void onRetrieveOEMShowcaseProduct(bool success) {
        Debug.Log("<color=blue>[MainMenuMode]</color> : onRetrieveOEMShowcaseProduct() success=" + success);
        // re-calculate the MSRP after custom products are applied.
        // use gun's totalMSRP if retrieving fails
        if (success && GunModel.currentGun != null) {
            GunModel.currentGun.CalculateTotalMSRP();
        }
    }

    /// <summary>
    /// Called by Update once a downloaded gun has become currentGun. It hides the hero gun and
    /// opens NewPartsMode or the model viewer.
    /// </summary>
    private void EnterModelViewer() {
        if (GunModel.currentGun == null) {
            return;
        }
        if (GunModel.heroGun != null) GunModel.heroGun.Show(false);
		// The flag is cleared as it is used, so the next finished download goes to the model
		// viewer unless new parts is chosen again.
		if (newPartsModeChosen) {
			newPartsModeChosen = false;
			NewPartsMode mode = (NewPartsMode)ModeManager.CreateMode(ModeType.NewPartsMode);
			ModeManager.EnterMode(mode);
		} else {
            // MSRP is recalculated only on the model viewer path.
            GunModel.currentGun.CalculateTotalMSRP();
			ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
		}
    }

    /// <summary>
    /// Tears down the menu scene and the static catalogs filled by DownloadInformation, then leaves
    /// the mode, so a later Enter downloads everything again.
    /// </summary>
    private void ResetAndExitToMainerMenu() {
        UIManager.DisplayDownloadingScene(true);
        
        if (GunModel.heroGun != null) {
            UnityEngine.Object.Destroy(GunModel.heroGun.gameObject);
        }
        if (GunModel.currentGun != null) {
            UnityEngine.Object.Destroy(GunModel.currentGun.gameObject);
        }
        GunModel.heroGun = null;
        GunModel.currentGun = null;
        
        // Looks up the explode root by the name explodeLoadFinished gave it after trimming the
        // clone suffix.
        GameObject explodeRoot = GameObject.Find("ExplodeGroups_" + SceneManager.GunType);
        if (null != explodeRoot) {
            UnityEngine.Object.Destroy(explodeRoot.gameObject);
        }
        GameObject roomNode = GameObject.Find("Room_Node");
        // Clears the room from last child to first, like roomLoadFinished.
        for (int i = roomNode.transform.childCount - 1; i >= 0; --i) {
            UnityEngine.Object.Destroy(roomNode.transform.GetChild(i).gameObject);
        }
        // Resets the either-or, manufacturer, gun and category data, clears part and bundle
        // information, and then exits the mode.
        EitherOrGroup.ResetEitherOrGroup();
        Manufacturer.ResetManufacturers();
        Gun.ResetGun();
        Category.ResetCategories();
        PartInformation.ClearPartInformation();
        BundleInformation.ClearBundleInformation();
        ModeManager.ExitCurrentMode(false);
    }
    
    /// <summary>
    /// Fills the static flavor text list that LoadUI picks from at random. It returns false only
    /// when the FlavorText root node is missing.
    /// </summary>
    public static bool LoadFlavorTextFromXML(string _content) {
        XmlNode allFlavorTextNode = XML.LoadRootXmlNode(_content, "FlavorText");
        if (allFlavorTextNode == null) {
            return false;
        }
        // Appends to the shared list without clearing it, so entries build up across calls.
        foreach (XmlNode flavorTextNode in allFlavorTextNode.ChildNodes) {
            // Child nodes that XML.InvalidXmlNode rejects for "Text" are skipped.
            if (XML.InvalidXmlNode(flavorTextNode, "Text")) continue;

            // Only nodes with a header attribute are added; the body is read from the body
            // attribute of the same node.
            if (flavorTextNode.Attributes["header"] != null)
            {
                _FlavorTxtData d = new _FlavorTxtData();
                d.Header = flavorTextNode.Attributes["header"].Value;
                d.Body = flavorTextNode.Attributes["body"].Value;
                FlavorTxtData.Add(d);
            }
        }
        return true;
    }

	//store the current platform name
    public static string StoredPlatformName = "AR15 Platform";
    
    /// <summary>
    /// Cam_01 to Cam_05 are the five shots Update cycles through; Cam_END is not a shot but the
    /// bound where CamState wraps.
    /// </summary>
    public enum CameraShotCams
    {
        Cam_01 = 0,
        Cam_02,
        Cam_03,
        Cam_04,
        Cam_05,
        Cam_END,
    };
//**************************************************//
    private static List<_FlavorTxtData> FlavorTxtData = new List<_FlavorTxtData>();
    
    /// <summary>
    /// Static, so another mode can set it before the menu loads. When it is set, the finished hero
    /// gun goes straight to the model viewer, and the flag is cleared after one use.
    /// </summary>
    public static bool DirectLoad = false;
    /// <summary>
    /// One header and body pair, shown in the Info01 and Info02 labels by LoadUI.
    /// </summary>
    public class _FlavorTxtData
    {
        public string Header = string.Empty;
        public string Body = string.Empty;
    }
}
