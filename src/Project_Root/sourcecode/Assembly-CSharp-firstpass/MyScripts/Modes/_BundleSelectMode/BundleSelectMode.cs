/*
 * Runs the screen where the user picks a bundle of parts for one category of the current gun.
 * Enter resolves categoryName to a category, points the camera, ghosts the current gun and keeps
 * it hidden as originalGun, makes a working copy the current gun, loads the UI and starts the
 * DownloadBundleInformation coroutine. When the downloads succeed, BundlesLoaded builds
 * availableBundles and FilterAndSortBundles fills the image grid. UI events come in through
 * ProcessEvent: picking a bundle rebuilds the working copy from originalGun and applies the
 * bundle, keeping it goes through AttachSelectedPart, and dropping it goes through
 * RemoveSelectedPart. Update reads downloadingState each frame to close the downloading overlay or
 * show failure messages, and categoryName must be set before Enter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using IXTADOR.CameraEvents;

public class BundleSelectMode : Mode
{
	
	/// <summary>
	/// The camera settings key is this prefix, "_", SceneManager.GunType, "_" and categoryName, so
	/// for categoryName "Stock" it reads "Cam_PART_" + gun type + "_Stock"; Enter and Resume build
	/// the same key.
	/// </summary>
	private const string BUNDLESELECT_CAMERA_PREPEND = "Cam_PART" ;

    private const string initialSceneName = "PartSelect_Scene" ;
    private const string infoSceneName = "PartSelectInfoBox_Scene" ;
    private const string imageSelectionSceneName = "ImageSelection_PanelScene" ;
    private const string dropDownSceneName = "Sort_DropDown" ;
    /// <summary>
    /// Serves both as the confirmation box text and as the key matched in ConfirmBoxResult, so
    /// changing the text keeps both sides in step.
    /// </summary>
    private const string backPromptMessage = "ACCEPT CHANGES?" ;
    private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
    private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
    private const string noBundlesMessage = "NO SUPPORTED BUNDLES\nIN THIS CALIBER.";
	/// <summary>
	/// Event attached to the no-bundles message; ProcessEvent handles it by closing the message and
	/// exiting the mode.
	/// </summary>
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
    /// <summary>
    /// Event name given to every grid button and to the featured overlay; its value is a bundle id
    /// that ProcessEvent parses back to an int.
    /// </summary>
    private const string SELECT_BUNDLE = "SelectBundle";

	private UIDropDown sortDropDown = null;
    private UIScene infoScene = null;
    private ImageSelectScene imageSelectionScene = null;

	/// <summary>
	/// Must be set by the caller before Enter, which exits the mode when Category.GetCategory finds
	/// nothing; it also feeds the camera key and the category name label.
	/// </summary>
	public string categoryName;
	private Category category = null;

    /// <summary>
    /// Set by the first SelectBundle event and not cleared in this class; CanExit uses it to choose
    /// between leaving at once and asking backPromptMessage.
    /// </summary>
    private bool isChanged = false;
	/// <summary>
	/// Name the gun had before Enter renamed it; both RemoveSelectedPart and AttachSelectedPart put
	/// it back on whichever model survives.
	/// </summary>
	private string originalName = null;
	/// <summary>
	/// The ghosted, hidden base model; every selection copies it afresh, so parts from an earlier
	/// bundle never pile up on the working gun.
	/// </summary>
	private GunModel originalGun = null;
	/// <summary>
	/// Full bundle list for the category; null until BundlesLoaded runs, and emptied (not nulled)
	/// by Suspend.
	/// </summary>
	private List<BundleInformation> availableBundles = null;
    private List<BundleInformation> loadingBundles = null;
    /// <summary>
    /// Filtered and sorted subset shown in the grid, rebuilt from availableBundles on every
    /// FilterAndSortBundles call.
    /// </summary>
    private List<BundleInformation> displayBundles = new List<BundleInformation>();
    private BundleInformationComparer comparer = null;
    /// <summary>
    /// Outlives filtering and sorting so the grid can highlight it again when it is still listed.
    /// </summary>
    private BundleInformation selectedBundle = null;
    /// <summary>
    /// A bundle is hidden as soon as one filter's FilterBundle returns true for it.
    /// </summary>
    private List<BundleFilter> filters = new List<BundleFilter>();
    /// <summary>
    /// Set only while the filter panel is open; while set, dropdown, Expand and Select events go to
    /// the panel instead of this mode.
    /// </summary>
    private FilterScene filterScene;
    private UIButton sortAscendingButton;
    private UIButton sortDecendingButton;

    public BundleSelectMode() : base(ModeType.BundleSelect)
    {
		categoryName = null ;
    }

    /// <summary>
    /// Takes effect only at the next FilterAndSortBundles call.
    /// </summary>
    public void ResetFilters()
    {
        filters.Clear();
    }
    
    /// <summary>
    /// Like ResetFilters, nothing is redrawn here; ExitFilterMode refreshes the grid.
    /// </summary>
    public void AddFilter(BundleFilter _filter)
    {
        if (_filter != null)
        {
            filters.Add(_filter);
        }
    }

    /// <summary>
    /// Order matters here: the category must resolve before the camera key and UI use it, and the
    /// UI must exist before the download coroutine reaches FilterAndSortBundles.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        Debug.Log("[BundleSelectMode] Enter()");

        // On failure the mode exits before the gun or UI are touched.
        category = Category.GetCategory(categoryName);
        if (category == null)
        {
            Debug.LogError("[BundleSelectMode] Category was not set before entering bundle select mode");
            ModeManager.ExitCurrentMode(true);
            return;
        }

	    CameraManager.SetTargetFromCameraSettings( BUNDLESELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName ) ;
        CameraManager.TransitionToTarget(null, CustomCameraMode.Static);

        // graphically remove the current part

        originalName = GunModel.currentGun.name;
        // The gun present on entry becomes the base model; it is renamed so it can be told apart
        // from the working copy, which later takes originalName.
        originalGun = GunModel.currentGun;
        originalGun.name = "originalGun";

        // rename and retain this original gun model for reuse, with all parts ghosted

        originalGun.GhostAllParts();
        GunModel.currentGun = originalGun.CreateCopy();

        originalGun.Show(false);

        // A fresh comparer each entry, so the sort choice from an earlier visit is not kept.
        comparer = new BundleInformationComparer();

        LoadUI();
        // Enter returns at once; the coroutine moves downloadingState through XmlData to Finished
        // or Failed while Update and CanExit react to it.
        ModeManager.Coroutine(DownloadBundleInformation(true));

        state = ModeState.Active;
    }

	/// <summary>
	/// Drops the bundle lists and UI but keeps originalGun, the working copy, selectedBundle,
	/// filters and comparer so Resume can rebuild the screen.
	/// </summary>
	public override void Suspend( ModeType _nextModeType)
    {
        Debug.Log("[BundleSelectMode] Suspend()");

        if (displayBundles != null) displayBundles.Clear();
        if (availableBundles != null) availableBundles.Clear();

        UnloadUI();

        state = ModeState.Suspended;
    }

	/// <summary>
	/// Reloads the UI and downloads the list again. The FilterAndSortBundles call below runs before
	/// that download finishes, on the list Suspend emptied, and the grid is filled again when
	/// BundlesLoaded runs.
	/// </summary>
	public override void Resume( ModeType _previousModeType)
    {
        Debug.Log("[BundleSelectMode] Resume()");
        
	    CameraManager.SetTargetFromCameraSettings( BUNDLESELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName ) ;
        CameraManager.TransitionToTarget(null, CustomCameraMode.Static);
	    
		LoadUI();

		ModeManager.Coroutine( DownloadBundleInformation(true) ) ;

        FilterAndSortBundles();
        
        state = ModeState.Active;
    }

    /// <summary>
    /// Closes the overlay, empties the lists and unloads the UI; the gun models are left as the
    /// caller's path set them, since CanExit, Select, ConfirmBoxResult and CloseMessageBox call
    /// RemoveSelectedPart or AttachSelectedPart before exiting.
    /// </summary>
    public override void Exit()
    {
        base.Exit();

        Debug.Log("[BundleSelectMode] Exit()");

        UIManager.DisplayDownloadingScene(false, false);

        state = ModeState.Exitting;

        if (displayBundles != null)
        {
            displayBundles.Clear();
        }

        displayBundles = null;

        if (availableBundles != null)
        {
            availableBundles.Clear();
        }

        comparer = null;

        UnloadUI();
    }

    /// <summary>
    /// Refuses while the mode is not active, while the list or model is downloading, or while the
    /// working gun is still loading. With no bundle ever picked it restores originalGun and allows
    /// exit; otherwise it shows the accept prompt and refuses, leaving the outcome to
    /// ConfirmBoxResult.
    /// </summary>
    public override bool CanExit()
    {
        Debug.Log("[BundleSelectMode] CanExit()");

        if (state != ModeState.Active)
        {
            return false;
        }

        // Failed, Finished and Idle fall through to the load check.
        switch (downloadingState)
        {
            case DownloadingState.XmlData :
            case DownloadingState.ModelData :
                return false;
        }

		if ( GunModel.currentGun != null )
		{
	        if (!GunModel.currentGun.IsLoaded())
	        {
	            return false;
	        }
		}

        if (!isChanged)
        {
            RemoveSelectedPart();
            return true;
        }
        else
        {
            UIManager.DisplayConfirmationScene(backPromptMessage, null);
        }

        return false;
    }

    /// <summary>
    /// Loads the part select, image grid, info box and sort dropdown scenes and sets them up by
    /// element name.
    /// </summary>
    protected override void LoadUI()
    {
        UIScene uiScene = UIManager.LoadScene(initialSceneName, false, false);

        imageSelectionScene = (ImageSelectScene)UIManager.LoadScene(imageSelectionSceneName, false, false);

        foreach (SceneElementInformation _element in uiScene.elements)
        {
            // Names are split on underscores and the second token picks the behaviour, so
            // "PartSelect_Title" is matched as "Title"; names without an underscore are skipped.
            string[] nameTokens = _element.element.name.Split('_');
            if (nameTokens.Length <= 1)
            {
                continue;
            }

            switch (nameTokens[1])
            {
                case "ConflictToggleTitle":
                case "ConflictToggle":
                    _element.element.hidden = true;
                    break;
                case "Title":
                    _element.element.SetDynamicText("BUNDLE PART SELECT");
                    break;
                case "SortAscending":
                    // The two sort buttons are kept so SortOrderToggled can show the one matching
                    // the current direction.
                    sortAscendingButton = (UIButton)_element.element;
                    break;
                case "SortDescending":
                    sortDecendingButton = (UIButton)_element.element;
                    break;
            }
        }

        infoScene = UIManager.LoadScene(infoSceneName, false, false);
        // The info box stays hidden until ShowBundleInfoUI gets a bundle.
        infoScene.hidden = true;

        foreach (SceneElementInformation _element in infoScene.elements)
        {
            string elementName = _element.element.name;
            // Ownership and remove controls are hidden on the bundle screen by name prefix.
            if (elementName.StartsWith("PartSelect_OwnedCheck") || elementName.StartsWith("PartSelect_OwnedTitle") ||
                elementName.StartsWith("Remove") || elementName.StartsWith("Remove_iPhone5"))
            {
                _element.element.hidden = true;
            }
        }

        sortDropDown = (UIDropDown)UIManager.LoadScene(dropDownSceneName, false, false);
        // The fixed entries come first, then every metadata entry with inSortList == 1 in category
        // order; DropdownSelectionChanged maps the chosen label back to metadata through
        // displayName.
        sortDropDown.AddSelection("Default", false);
        sortDropDown.AddSelection("MSRP", false);
        sortDropDown.AddSelection("Weight", false);
        sortDropDown.AddSelection("Manufacturer", false);
        sortDropDown.AddSelection("Newly Added", false);

        foreach (CategoryMetadata metadata in category.relevantMetadata)
        {
            if (metadata.inSortList == 1)
            {
                sortDropDown.AddSelection(metadata.displayName, false);
            }
        }
    }

    protected override void UnloadUI()
    {
        UIManager.ClosePartSelectOverlay();
        UIManager.UnloadScene(initialSceneName);
        UIManager.UnloadScene(infoSceneName);
        UIManager.UnloadScene(imageSelectionSceneName);
        // The Unity object test is true only while the dropdown still exists, and it is unloaded
        // through its own Unload before its scene is unloaded.
        if (sortDropDown)
            sortDropDown.Unload();
        UIManager.UnloadScene(dropDownSceneName);

        sortDropDown = null;
        imageSelectionScene = null;
    }

    /// <summary>
    /// Returns true when an event is consumed; "Buy" and "BuyClose" break out of the switch and end
    /// at the final return false, as do unknown events.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[BundleSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");
        switch (_event)
        {
			case "Buy" :
                if (selectedBundle != null)
                {
                    // The buy scene gets the selected bundle's dealers by reference along with its
                    // name, manufacturer, category, MSRP, hero flag and id.
                    UIManager.DisplayBuyScene(ref selectedBundle.dealers, selectedBundle.displayName,
                        selectedBundle.manufacturer.name, selectedBundle.category.name, selectedBundle.MSRPVal.ToString(), selectedBundle.isHeroBundle,
                        -1, selectedBundle.id);
                }
				break;

			case "BuyClose" :
    			UIManager.CloseDealerBuyScene();
				break ;

            case DOWNLOADING_FAILED_EVENT:
                UIManager.CloseMessageScene();
                ModeManager.ExitCurrentMode(true);
                return true;
            // isChanged is set before the id is parsed, so even a value that fails to parse counts
            // as a change for CanExit.
            case SELECT_BUNDLE:
				isChanged = true;
				int _id = 0;
				if (Int32.TryParse(_value,out _id))
				{
                    BundleInformation bundleInfo = BundleInformation.GetBundleInformation(_id);
                    SetSelectedBundle(bundleInfo);
				}
                return true;
            case "InfoMode":
                // With no selection this is consumed and does nothing; otherwise a BundleInfo mode
                // is created with this selection and category and entered.
                if (selectedBundle == null)
                {
                    return true;
                }
                BundleInfoMode infoMode = (BundleInfoMode)ModeManager.CreateMode(ModeType.BundleInfo);
                infoMode.selectedBundle = selectedBundle;
                infoMode.categoryName = categoryName;
                ModeManager.EnterMode(infoMode);
                return true;
            case "EnterFilterMode":
                // The panel is built from the full availableBundles and the current filters, and
                // the featured overlay is closed while the panel is open.
                UIManager.LoadScene("Filter_Scene", false, false);
                filterScene = (FilterScene)UIManager.LoadScene("Filter_PanelScene", false, false);
                filterScene.CreateFromBundles(availableBundles, filters);
                UIManager.ClosePartSelectOverlay();
                return true;
            case "ExitFilterMode":
                // Needs an open panel; it unloads the panel, shows the grid and part select scenes
                // again and reapplies filters and sort.
                filterScene.Unload();
                filterScene = null;
                UIManager.UnloadScene("Filter_Scene");
                UIManager.UnloadScene("Filter_PanelScene");
                UIManager.HideScene(imageSelectionSceneName, false);
                UIManager.HideScene(initialSceneName, false);
                FilterAndSortBundles();
                return true;
            case "DropdownSelectionChanged":
                if (filterScene != null)
                {
                    filterScene.ProcessEvent(_event, _value, _value2);
                }
                else if (sortDropDown != null)
                {
                    // "Default" resets the comparer. Any other label is looked up by displayName
                    // in relevantMetadata to get its data type and internal name; with no match,
                    // as for "MSRP" or "Weight", the label itself is the field name and the type
                    // stays empty.
                    string selection = sortDropDown.GetValue();
                    if (selection == "Default")
                    {
                        comparer.Reset();
                    }
                    else
                    {
                        string fieldType = string.Empty;
                        string fieldName = selection;
                        switch (selection)
                        {
                            default:
                                foreach (CategoryMetadata metadata in category.relevantMetadata)
                                {
                                    if (metadata.displayName.Equals(selection))
                                    {
                                        fieldType = metadata.dataType;
                                        fieldName = metadata.name;
                                    }
                                }
                                break;
                        }
                        // Hero and vendor ordering are turned off for an explicit sort, and the
                        // current direction is kept.
                        comparer.compareHeroParts = false;
                        comparer.sortVendorCompleteParts = false;
                        comparer.SetComparisonField(fieldName, comparer.descendingOrder, fieldType);
                    }
                    FilterAndSortBundles();
                }
                return true;
            case "SortOrderToggled":
                if (sortDropDown != null)
                {
                    string selection = sortDropDown.GetValue();
                    if (selection != "Default")
                    {
                        // The direction only flips under a non-default sort, and the visible
                        // button follows it; the list is redrawn in either case.
                        comparer.descendingOrder = !comparer.descendingOrder;


                        if (comparer.descendingOrder)
                        {
                            sortDecendingButton.hidden = false;
                            sortAscendingButton.hidden = true;
                        }
                        else
                        {
                            sortDecendingButton.hidden = true;
                            sortAscendingButton.hidden = false;
                        }
                    }
                }
                FilterAndSortBundles();
                return true;
            case "ApplyFilters":
                ResetFilters();
                // Replaces the filters with the panel's set; the grid is refreshed only when
                // ExitFilterMode runs.
                List<BundleFilter> createdFilters = filterScene.getBundleFilters();
                foreach (BundleFilter filter in createdFilters)
                {
                    Debug.Log("[PartSelectMode] adding filterField: " + filter.filterField + " value: " + filter.filterValue);
                    AddFilter(filter);
                }
                return true;
            case "Expand":
                if (filterScene != null)
                {
                    filterScene.ProcessEvent(_event, _value, _value2);
                }
                return true;
            case "Select":
                // While the panel is open this is the panel's Select. Otherwise it returns false
                // until the working gun has loaded, then keeps it and leaves.
                if (filterScene != null)
                {
                    filterScene.ProcessEvent(_event, _value, _value2);
                    return true;
                }

                if (!GunModel.currentGun.IsLoaded()) {
                    return false ;
                }

                AttachSelectedPart();
                ModeManager.ExitCurrentMode(true);

                return true;
            case "Remove":
                RemoveSelectedPart();
                return true;
            case "CloseSelectBox":
                UIManager.CloseMessageScene();
                return true;
            case "ConfirmBoxResult":
                // The box text is read before the box is closed, since it tells which prompt was
                // answered. For backPromptMessage, "Yes" keeps the working gun and "No" restores
                // the original before exiting, and any other answer only closes the box.
                string buttonPressed = UIManager.GetConfirmationSceneText();
                UIManager.CloseConfirmationScene();
                switch (buttonPressed)
                {
                    case backPromptMessage:
                        switch (_value)
                        {
                            case "Yes":
                                AttachSelectedPart();
                                ModeManager.ExitCurrentMode(true);
                                break;
                            case "No":
                                RemoveSelectedPart();
                                ModeManager.ExitCurrentMode(true);
                                break;
                        }
                        break;
                }
                return true;
            case "CloseMessageBox":
                // Follows the download failure messages shown by Update: the original gun is
                // restored and the mode exits.
                UIManager.CloseMessageScene();
                RemoveSelectedPart();
                ModeManager.ExitCurrentMode(true);
                return true;
            case "LoadPartURL":
                // Opens the manufacturer URL only for a selected bundle whose manufacturer exists,
                // is valid and has a non-null url.
                if (selectedBundle != null && selectedBundle.manufacturer != null && selectedBundle.manufacturer.valid)
                {
                    // Open up the associated URL
                    string manufacturerUrl = selectedBundle.manufacturer.url;
                    if (manufacturerUrl != null)
                    {
                        WebUtils.OpenUrl(manufacturerUrl, "VendorLogo", true);
                    }
                }
                return true;
            case "OEM_BuyNow":
                if (OEMManager.IsOEM())
                {
                    // The cart holds only the selected bundle's id, and its result is only logged
                    // in onCreateCart.
                    List<int> productIds = new List<int>();
                    productIds.Add(selectedBundle.id);
                    OEMManager.Instance.CreateCart(null, productIds, "Buy It Now", onCreateCart);
                }
                return true;
        }

        return false;
    }

    private void onCreateCart(bool success)
    {
        Debug.Log("<color=orange>[BundleSelectMode]</color> onCreateCart! success=" + success);
    }

    /// <summary>
    /// Runs four stages in turn: the list query by category id, XML parsing with the OEM filter
    /// flag, part information, then image information, ending in BundlesLoaded. A failure in the
    /// first three stages sets Failed and stops, leaving Update to close the overlay and show the
    /// message.
    /// </summary>
    public IEnumerator DownloadBundleInformation(bool _applyOEMFilter) {
        Debug.Log("[BundleSelectMode] DownloadBundleInformation");

        // XmlData makes CanExit refuse for the whole download.
        downloadingState = DownloadingState.XmlData;
        UIManager.DisplayDownloadingScene(true, false);
        DownloadRequest request = WebUtils.BundleSelectListQuery(category.id);

        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogError("[BundleSelectMode] Failed to load bundle information from the web " + request.error);
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        List<BundleInformation> loadedBundles = BundleInformation.LoadBundlesFromXml(request.Text, _applyOEMFilter);

        // An empty parse result is treated like a download error.
        if (loadedBundles == null || loadedBundles.Count <= 0) {
            Debug.LogError("[BundleSelectMode] Failed to load bundle information from:\n" + request.Text);
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        // Failures in this stage are read afterwards through BundleInformation.DownloadFailed
        // rather than from the yielded value.
        yield return BundleInformation.DownloadPartInformation(loadedBundles, true);
        if (BundleInformation.DownloadFailed()) {
            Debug.LogError("[BundleSelectMode] Failed to load associated bundle information");
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        yield return ModeManager.Coroutine(BundleInformation.DownloadImageInformation(loadedBundles));

        // The overlay is closed and the grid built only after the image stage completes.
        UIManager.DisplayDownloadingScene(false, false);
        downloadingState = DownloadingState.Finished;
        BundlesLoaded();
    }

    /// <summary>
    /// Null from CreateBundleInformationList shows the no-bundles message, whose close event exits
    /// the mode; the gun is unghosted so it looks normal behind the message.
    /// </summary>
    private void BundlesLoaded() {
        availableBundles = BundleInformation.CreateBundleInformationList(category, true);

        if (availableBundles == null) {
            UIManager.DisplayMessageScene(noBundlesMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
            GunModel.currentGun.UnghostAllParts();
            return;
        }
        FilterAndSortBundles();
    }

    /// <summary>
    /// Callback from RetrieveProduct in SetSelectedBundle that acts only while the mode is active:
    /// success redraws the info box for the selection, and failure replaces the price text.
    /// </summary>
    private void OnRetrieveOEMProductInfo(bool success) {

        Debug.Log("<color=orange>[BundleSelectMode]</color> OnRetrieveOEMProductInfo");

        if (IsModeActive()) { 
            if (success) {
                if (selectedBundle != null) {
                    ShowBundleInfoUI(selectedBundle);
                }
            }
            else {
                OEMSetMSRPTextNotAvailable(selectedBundle);
            }
        }
    }

    /// <summary>
    /// Outside OEM mode nothing changes; otherwise only the dynamic text element named
    /// "PartSelect_Price" is rewritten.
    /// </summary>
    private void OEMSetMSRPTextNotAvailable(BundleInformation _accessoryInfo) {

        if (!OEMManager.IsOEM()) { 
            return; 
        }

        foreach (SceneElementInformation _element in infoScene.elements) {

            UIElement uiElement = _element.element;
            string uiElementName = uiElement.name;

            if (uiElementName.StartsWith("PartSelect_OwnedCheck")) {
                continue;
            }

            // Change the price text to "Not Available"
            if (uiElement.hasText && uiElement.dynamicText) {
                if (uiElementName.Equals("PartSelect_Price")) {
                    uiElement.SetDynamicText(OEMManager.Instance.GetProductMSRPNotAvailableText());
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds displayBundles from availableBundles, which must be non-null: a bundle is dropped
    /// when OEM mode excludes it or any filter rejects it. The result is sorted, pushed to the
    /// grid, and the selection is highlighted again.
    /// </summary>
    private void FilterAndSortBundles()
    {
        displayBundles.Clear();
        bool addFeaturedPlus = true;
        foreach (BundleInformation bundleInfo in availableBundles)
        {
			
            bool addBundle = true;

            if ( OEMManager.IsOEM() && !OEMManager.Instance.ShouldIncludeInSelectList(bundleInfo.id, false)) {
                addBundle = false ;
            }

            if (filters != null)
            {
                foreach (BundleFilter filter in filters)
                {
                    // Cleared while checking the first bundle against any filter, so an active
                    // filter suppresses the featured overlay.
                    addFeaturedPlus = false;
                    if (filter.FilterBundle(bundleInfo))
                    {
                        addBundle = false;
                        break;
                    }
                }
            }
            if (addBundle)
            {
                displayBundles.Add(bundleInfo);
            }
        }

        if (comparer != null)
        {
            displayBundles.Sort(comparer);
        }

        // Each grid button raises SELECT_BUNDLE with its bundle's id.
        imageSelectionScene.AddBundles(SELECT_BUNDLE, displayBundles);

        if (selectedBundle != null)
        {
            // When filtering removed the selected bundle the info box hides, but selectedBundle is
            // kept, so the box returns once the bundle is listed again.
            if (imageSelectionScene.SetSelectedButton(selectedBundle.id))
            {
                ShowBundleInfoUI(selectedBundle);
            }
            else
            {
                ShowBundleInfoUI(null);
            }
        }

        // For example, with no filters and a first sorted bundle flagged isFeaturedPlus, its image
        // opens as an overlay that raises SelectBundle with its id; in every other case the
        // overlay is closed.
        if (addFeaturedPlus && displayBundles.Count > 0)
        {
            BundleInformation featuredPlus = displayBundles[0];
            if (featuredPlus.isFeaturedPlus)
            {
                UIManager.DisplayPartSelectOverlay(featuredPlus.image, new UIEvent(SELECT_BUNDLE, featuredPlus.id.ToString()));
            }
        }
        else
        {
            UIManager.ClosePartSelectOverlay();
        }
    }

    private void ShowBundleInfoUI(BundleInformation _bundleInfo)
    {
        // Null hides the info box and leaves its contents as they were.
        if (_bundleInfo == null) {
            infoScene.hidden = true ;
            return;
        }

        // Parallel label and value lists in relevantMetadata order, holding only entries with
        // displayOrder >= 0 and a non-null value, so gaps close up: if the second entry has no
        // value, the third entry's pair lands in slot two.
        List<string> _metaNames = new List<string>();
        List<string> _metaValues = new List<string>();

        foreach (CategoryMetadata metadata in category.relevantMetadata)
        {
            if (metadata.displayOrder < 0)
            {
                continue;
            }
            string _value = _bundleInfo.GetMetadataValue(metadata.name);
            if (_value != null)
            {
                _metaNames.Add(metadata.displayName);
                _metaValues.Add(_value);
            }
        }

        foreach (SceneElementInformation _element in infoScene.elements)
        {
            UIElement uiElement = _element.element;
            string uiElementName = uiElement.name;

            if (uiElementName.StartsWith("PartSelect_OwnedCheck")) {
                continue;
            }

            // "Buy_OEM" is shown only in OEM mode and is disabled when the product cannot be
            // bought now; any other "Buy" element is shown only outside OEM mode and when the
            // bundle has dealers.
            if (uiElementName.StartsWith("Buy")) { 

                switch (uiElementName) {
                    
                    case "Buy_OEM":
                        uiElement.hidden = true;
                        if (OEMManager.IsOEM()) {
                            UIButton buyOEM = uiElement as UIButton;
                            if ( buyOEM != null) {
                                buyOEM.hidden = false;
                                buyOEM.Disabled = !OEMManager.Instance.CanBuyProductNow(_bundleInfo.id, false);
                            }
                        }
                        break;

                    default:
                        uiElement.hidden = false;
                        if (_bundleInfo.dealers == null || _bundleInfo.dealers.Count == 0) { 
                            uiElement.hidden = true;
                        }
                        else if (OEMManager.IsOEM()) { 
                            uiElement.hidden = true;
                        }
                        break;
                }
            }

            switch (uiElementName)
            {
                case "PartSelect_ManufacturerLogoFrame":
                    uiElement.hidden = !_bundleInfo.manufacturer.valid;
                    break;
                case "PartSelect_VendorLogo":
                    if (!_bundleInfo.manufacturer.valid)
                    {
                        uiElement.hidden = true;
                        break;
                    }
                    // The logo is shown only when the manufacturer is valid and GetLogo returns a
                    // texture.
                    Texture2D logo = null;
                    if (_bundleInfo.manufacturer != null)
                    {
                        logo = _bundleInfo.manufacturer.GetLogo();
                    }

                    if (logo != null)
                    {
                        uiElement.SetDynamicLabel(logo, true, true, true);
                        uiElement.hidden = false;
                    }
                    else
                    {
                        uiElement.hidden = true;
                    }
                    break;
                // Reticle elements are always hidden for bundles.
                case "PartSelect_ReticleBackdrop":
                    uiElement.hidden = true;
                    break;
                case "PartSelect_Reticle":
                    uiElement.hidden = true;
                    break;
            }

            // If we're a text field
            if (uiElement.hasText && uiElement.dynamicText)
            {
                if (uiElementName.Equals("PartSelect_CategoryName"))
                {
                    uiElement.SetDynamicText(categoryName);
                }
                else if (uiElementName.Equals("PartSelect_PartName"))
                {
                    uiElement.SetDynamicText(_bundleInfo.displayName);
                }
                else if (uiElementName.Equals("PartSelect_Price"))
                {
                    uiElement.SetDynamicText(_bundleInfo.MSRPDisplay);
                }
                else if (uiElementName.Equals("PartSelect_Manufacturer"))
                {
                    if (_bundleInfo.manufacturer != null)
                    {
                        uiElement.SetDynamicText(_bundleInfo.manufacturer.name);
                    }
                }
                else if (uiElementName.Equals("PartSelect_Weight"))
                {
                    // Adds up the weight of each part of selectedBundle that PartInformation
                    // knows; unknown parts add nothing.
                    float weight = 0f;
                    foreach (BundlePart @part in selectedBundle.bundleParts)
                    {
                        PartInformation partInfo = PartInformation.GetPartInformation(@part.id);
                        if (partInfo != null)
                        {
                            weight += partInfo.weight;
                        }
                    }

                    string weightString = null;
                    // Above 16 oz the weight splits into pounds and ounces: 35.5 gives 2 lbs and
                    // 35.5 % 16 = 3.5, shown as "2 lbs 3.50 oz", while exactly 16 stays "16.00
                    // oz".
                    if (weight > 16f)
                    {
                        weightString = ((int)(weight/16f)).ToString("0") + " lbs " + (weight%16).ToString("0.00") + " oz";
                    }
                    else
                    {
                        weightString = weight.ToString("0.00") + " oz";
                    }
                    uiElement.SetDynamicText(weightString);
                }
                else if (uiElementName.Equals("PartSelect_OutOfStock_OEM")) {

                    // Shown only in OEM mode and only with a non-empty header text for this
                    // product.
                    uiElement.hidden = true;

                    if (OEMManager.IsOEM()) {
                        string headerText = OEMManager.Instance.GetProductSelectHeaderText(_bundleInfo.id, false);
                        if (!string.IsNullOrEmpty(headerText)) {
                            uiElement.hidden = false;
                            uiElement.SetDynamicText(headerText);
                        }
                    }
                }
                else
                {
                    // Any other text element is read as numbered metadata: "PartSelect_Category03"
                    // parses to 3, becomes index 2 and gets _metaNames[2], and
                    // "PartSelect_Field03" gets the matching value; indexes past the lists get
                    // empty text.
                    int nameLen = uiElementName.Length;
                    
                    // Guaranteed that the last two digits will be the metadata index
                    string numString = uiElementName.Substring(nameLen - 2, 2);
                    int metaIndex = -1;
                    
                    // Try to parse the remaining two digits into an int.
                    // If it fails then something is wrong outside this scene
                    if (!Int32.TryParse(numString, out metaIndex) || metaIndex < 0)
                    {
                        Debug.LogWarning("[BundleSelectMode] Unable parse int in element name " + uiElementName);
                        continue;
                    }

                    // Convert to 0-based index.
                    metaIndex--;

                    if (uiElementName.StartsWith("PartSelect_Category"))
                    {
                        if (metaIndex < _metaNames.Count)
                        {
                            uiElement.SetDynamicText(_metaNames[metaIndex]);
                        }
                        else
                        {
                            uiElement.SetDynamicText(string.Empty);
                        }
                    }
                    else if (uiElementName.StartsWith("PartSelect_Field"))
                    {
                        if (metaIndex < _metaValues.Count)
                        {
                            uiElement.SetDynamicText(_metaValues[metaIndex]);
                        }
                        else
                        {
                            uiElement.SetDynamicText(string.Empty);
                        }
                    }
                }
            }
        }

        // The box is shown only after every element has been updated.
        infoScene.hidden = false;
    }

    /// <summary>
    /// Passed to ApplyBundle as its callback; Update detects load completion by polling IsLoaded
    /// instead.
    /// </summary>
    public void ApplyBundleCallback() {        
    }

    /// <summary>
    /// Shows the overlay, reports the choice to analytics and asks OEM for product data. It then
    /// discards the working copy, copies the ghosted base again and applies the bundle. bundleInfo
    /// is dereferenced with no null check.
    /// </summary>
    public void SetSelectedBundle( BundleInformation bundleInfo ) 
    {
        UIManager.DisplayDownloadingScene(true, false);
        IXTADOR.Singleton<IXTADOR.Analytics.AnalyticsManager>.Instance.BundleSelected(GunModel.currentGun.gunType, bundleInfo);

        if ( OEMManager.IsOEM() ) {
            OEMManager.Instance.RetrieveProduct( bundleInfo.id, false, OnRetrieveOEMProductInfo ) ;
        }

        // Rebuilding from originalGun each time means no parts from an earlier bundle remain.
        GameObject.Destroy(GunModel.currentGun.gameObject);
        GunModel.currentGun = originalGun.CreateCopy();
        originalGun.Show(false);
        GunModel.currentGun.ApplyBundle( bundleInfo, ApplyBundleCallback );
        selectedBundle = bundleInfo;
        imageSelectionScene.SetSelectedButton(selectedBundle.id);
        // A bundle may carry "SelectPrompt" metadata, which is shown as a closable message.
        string _popupMessage = bundleInfo.GetMetadataValue("SelectPrompt");
        if (_popupMessage != null)
        {
            UIManager.DisplayMessageScene(_popupMessage, "CloseSelectBox", string.Empty);
        }
        GunModel.currentGun.CalculateTotalMSRP();
        ShowBundleInfoUI(selectedBundle);
        GunModel.currentGun.CheckForConflicts();
        // Set last, so Update starts waiting for the new model to load and CanExit refuses until
        // it does.
        downloadingState = DownloadingState.ModelData;
    }

    /// <summary>
    /// Discards the working copy and reinstates originalGun under its original name, unghosted and
    /// with its MSRP recalculated; originalGun must have been set by Enter.
    /// </summary>
    public void RemoveSelectedPart()
    {
        if (GunModel.currentGun != null)
        {
            GameObject.Destroy(GunModel.currentGun.gameObject);
        }
        GunModel.currentGun = originalGun;
        GunModel.currentGun.name = originalName;
        GunModel.currentGun.UnghostAllParts();
        GunModel.currentGun.CalculateTotalMSRP();
    }

    /// <summary>
    /// The reverse of RemoveSelectedPart: the base model is destroyed and the working copy stays as
    /// the gun under the original name, then the attachment is reported to analytics.
    /// </summary>
    public void AttachSelectedPart()
    {
        if (originalGun != null)
        {
            GameObject.Destroy(originalGun.gameObject);
        }
        GunModel.currentGun.name = originalName;
        GunModel.currentGun.UnghostAllParts();
        GunModel.currentGun.CalculateTotalMSRP();
        IXTADOR.Singleton<IXTADOR.Analytics.AnalyticsManager>.Instance.BundleAttached(
            GunModel.currentGun.gunType, selectedBundle);
    }

    public override void Update()
    {
        // Both outcomes below return to Idle, so each message appears only once.
        switch (downloadingState)
        {
            // Wait for the gun model to report loadFailed or isComplete
            case DownloadingState.ModelData:
                if (GunModel.currentGun == null) break ;

                if (GunModel.currentGun.IsLoaded())
                {
                    downloadingState = DownloadingState.Idle;
                    UIManager.DisplayDownloadingScene(false, false);
                }
                else if (GunModel.currentGun.loadFailed)
                {
                    Debug.LogWarning("[AccessoriesPartSelectMode] Downloading bundle failed");
                    downloadingState = DownloadingState.Idle;
                    UIManager.DisplayDownloadingScene(false, false);
                    // The message text depends on WebUtils._CrackedDevice, and both use
                    // CloseMessageBox, which restores the original gun and exits.
                    if (WebUtils._CrackedDevice)
                    {
                        UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
                    }
                    else
                    {
                        UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox", string.Empty);
                    }
                }
                break;
            // Display failure message for the Xml and everything else
            // Set to idle so that we don't loop back around and display it multiple times
            case DownloadingState.Failed:
                // Failed is set only by the download coroutine; the overlay it left open is closed
                // here.
                Debug.LogWarning("[AccessoriesPartSelectMode] Downloading Failed");
                UIManager.DisplayDownloadingScene(false, false);
                downloadingState = DownloadingState.Idle;
                if (WebUtils._CrackedDevice){
                    UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
                }
                else {
                    UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox", string.Empty);
                }
                break;
        }
    }
}
