/*
 * Drives the screen where the user picks one accessory from a category and previews it floating
 * beside the ghosted gun. Enter or Resume loads the UI scenes and starts the
 * DownloadPartsInformation coroutine, which fetches the category's part list and starts loading
 * hero part models. Update then polls downloadingState each frame to finish or fail those model
 * loads. ProcessEvent handles paging, selection, sorting, filtering, owned-state and buy events,
 * and most list changes end in FilterAndSortParts, which rebuilds the visible page and the info
 * box through ShowPartInfoUI. The chosen part is handed back through
 * AccessoriesManagerMode.partInfoPart before the mode exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using IXTADOR;
using IXTADOR.Analytics;
using Newtonsoft.Json;

/// <summary>
/// The part list is fetched for the category whose name is in categoryName, which must be set
/// before Enter runs.
/// </summary>
public class AccessoriesPartSelectMode : Mode {
	// Scene names
	private const string initialCameraName = "Cam_AccessoriesManager";
	private const string initialSceneName = "PartSelect_Scene";
	private const string infoSceneName = "PartSelectInfoBox_Scene";
	private const string imageSelectionSceneName = "ImageSelection_PanelScene"; 
	private const string dropDownSceneName = "Sort_DropDown";

	private UIDropDown sortDropDown;

	//Event string constants
	private const string SELECT_PART_EVENT = "SelectPart";

	private const string backPromptMessage = "USE SELECTED PART?";
	private const string backModularFilterPromptMessage = "Your current handguard does not support\nmodular parts. To use modular parts, please\nselect a modular handguard.";
	private const string backSuppressorFilterPromptMessage = "Your current muzzle device does not support\na quick detach suppressor. To use a QD suppessor,\nplease select a QD muzzle device.";
	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD PART.";

	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
	private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";
	private const string DOWNLOADING_PART_FAILED_EVENT = "PartDownloadFailed";

	public string categoryName;//set by the Accessory config manager

	private Category category;

	private GunModelPart selectedPart;

	/// <summary>
	/// Caches every GunModelPart created here, keyed by part id, so reselecting a part reuses its
	/// loaded model instead of creating and loading another instance.
	/// </summary>
	private Dictionary<int, GunModelPart> downloadedParts = new Dictionary<int, GunModelPart>();

	/// <summary>
	/// availableParts holds the full list for the category, built by LoadSpecifiedCategory;
	/// displayAvailableParts is that list after filtering and sorting in FilterAndSortParts.
	/// </summary>
	private List<PartInformation> availableParts;
	private List<PartInformation> displayAvailableParts;
	
	// Keeps track of the parts that are currently displayed: it is the same length 
	// or shorter than partsAvailable depending on the filters. 
	// Used for actually displaying parts in the scene
	private List<PartInformation> currentlyDisplayedParts;
	
	/// <summary>
	/// Index into displayAvailableParts where the current page of ordinary parts starts; featured,
	/// hero and selected parts are shown whatever its value.
	/// </summary>
	private int currentItemOffset;

	/// <summary>
	/// Each filter's FilterPartInformation returning true drops a part from the displayed list; the
	/// list is replaced as a whole by ApplyFilters.
	/// </summary>
	private List<PartFilter> filters = new List<PartFilter>();  
	
	private PartInformationComparer comparer;
	
	/// <summary>
	/// Page size for ordinary parts only; pinned parts are added on top of this count.
	/// </summary>
	private int maxItemsPerScreen = 50;

	private UIScene infoScene;

	private ImageSelectScene imageSelectionScene;

	private UIButton ownedCheckButton;

	private FilterScene filterScene;

	private UIButton sortAscendingButton;
	private UIButton sortDecendingButton;

	//Constructor
	public AccessoriesPartSelectMode() : base(ModeType.AccessoriesPartSelect) {
		categoryName = null;
	}

	//Begin CompatibilityMode functions
	public void ResetFilters() {
		// Clearing alone does not refresh the displayed list; the next FilterAndSortParts call
		// does that.
		filters.Clear();
	}

	public void AddFilter(PartFilter _filter) {
		// Null filters are ignored, so FilterAndSortParts never sees a null entry.
		if(_filter != null) {
			filters.Add(_filter);
		}
	}
	//End CompatibilityMode functions

	public override void Enter() {
		base.Enter();

		Debug.Log("[AccessoriesPartSelectMode] Enter()");

		//Set the initial camera.
		SetInitialCamera();

		// A fresh comparer on each Enter means the sort choice and direction start from their
		// defaults every time the mode is entered.
		comparer = new PartInformationComparer();

		// The category must be found before LoadUI, since LoadUI reads its relevantMetadata to
		// build the sort choices.
		category = Category.GetCategory(categoryName);

		if(category == null) {
			Debug.Log("[AccessoriesPartSelectMode] Failed to load specified category: " + categoryName);
			ModeManager.ExitCurrentMode(true);
			return;
		}

		// Ghost all gun parts so we can see our accessories
		GunModel.currentGun.GhostAllPartsExceptAccessories();

		// The part list itself is filled later by the coroutine, so the UI starts out empty.
		LoadUI();

		if(SceneUtils.GetAccessoriesFloatAreaTransform() == null) {
			Debug.LogError("[AccessoriesPartSelectMode] - Failed to get accessories float area transform");
			ModeManager.ExitCurrentMode(true);
		}

		// Runs over several frames; the mode is marked Active right away while the download
		// continues.
		ModeManager.Coroutine(DownloadPartsInformation());

		state = ModeState.Active;
	}

	/// <summary>
	/// Every downloaded model except the selected one is destroyed and dropped from the cache, so
	/// the selected part survives while another mode runs.
	/// </summary>
	public override void Suspend(ModeType _nextModeType) {
		Debug.Log("[AccessoriesPartSelectMode] Suspend()");
		UnloadUI();

		// Can't remove while iterating the dictionary so save the ids to a list
		// and remove that way instead
		List<int> partsToRemove = new List<int>();
		foreach(GunModelPart part in downloadedParts.Values) {
			if(part == selectedPart) continue;
			part.Destroy();
			partsToRemove.Add(part.partInfo.id);
		}

		foreach(int id in partsToRemove) {
			downloadedParts.Remove(id);
		}

		// Both lists are emptied; the coroutine started in Resume downloads and rebuilds them.
		displayAvailableParts.Clear();
		availableParts.Clear();

		state = ModeState.Suspended;
	}

	/// <summary>
	/// Mirrors Enter but keeps the existing category, comparer, filters and selected part.
	/// </summary>
	public override void Resume(ModeType _previousModeType) {
		Debug.Log("[AccessoriesPartSelectMode] Resume()");
		//Set the initial camera.
		SetInitialCamera();

		// Ghost all gun parts
		GunModel.currentGun.GhostAllPartsExceptAccessories();

		LoadUI();
		ModeManager.Coroutine(DownloadPartsInformation());

		//Refresh the current list of parts
		if(availableParts.Count > 0) {
			// Only refreshes if parts are already present; otherwise the restarted coroutine calls
			// FilterAndSortParts once its download completes.
			FilterAndSortParts();
		}

		state = ModeState.Active;
	}

	/// <summary>
	/// Exit is refused while a download is running or the mode is not Active.
	/// </summary>
	public override bool CanExit() {
		Debug.Log("[AccessoriesPartSelectMode] CanExit()");
		if(IsDownloading()) {
			return false;
		}
		if(state != ModeState.Active) return false;

		if(selectedPart == null) {
			return true;
		}

		// With a part selected the user must answer this prompt first; the answer comes back as a
		// ConfirmBoxResult event, and both answers exit the mode from there.
		UIManager.DisplayConfirmationScene(backPromptMessage);
		return false;
	}

	/// <summary>
	/// State is set to Exitting before cleanup, which makes IsModeActive-style checks and CanExit
	/// treat the mode as no longer active.
	/// </summary>
	public override void Exit() {
		base.Exit();
		Debug.Log("[AccessoriesPartSelectMode] Exit()");
		UIManager.DisplayDownloadingScene(false, false);

		state = ModeState.Exitting;

		// Unghost gun model parts
		GunModel.currentGun.UnghostAllParts();
		GunModel.currentGun.CheckForConflicts();

		// Destroy models we downloaded in this mode
		foreach(GunModelPart part in downloadedParts.Values) {
			// The selected part is kept because it was handed to
			// AccessoriesManagerMode.partInfoPart.
			if(part == selectedPart) continue;
			part.Destroy();
		}

		//Free memory
		category = null;
		selectedPart = null;
		displayAvailableParts = null;
		availableParts = null;
		comparer = null;
		UnloadUI();
		// Persists owned-part changes made through the OwnedCheckToggled event.
		Backpack.SavedOwnedLists();
	}

	/// <summary>
	/// Points the camera at the named camera settings target and snaps there straight away.
	/// </summary>
	public void SetInitialCamera() {
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.StaticMode();
		CameraManager.SnapToTarget(false);
	}

	/// <summary>
	/// Loads four UI scenes and stores references to the buttons and drop-down that later events
	/// and ShowPartInfoUI use.
	/// </summary>
	protected override void LoadUI() {
		Debug.Log("[AccessoriesPartSelectMode] LoadUI()");
		UIScene initialScene = UIManager.LoadScene(initialSceneName);

		foreach(SceneElementInformation element in initialScene.elements) {
			if(element.element.name.StartsWith("PartSelect_ConflictToggleTitle")) {//It's not a toggle! But besides a couple lines of code it is quite similar.
				element.element.hidden = true;
			}

			if(element.element.name.StartsWith("PartSelect_ConflictToggle")) {//This is just a piece of UI need to change its name so the wrong coll. is not called
				element.element.hidden = true; 
			}
			if(element.element.name.StartsWith("PartSelect_Title")) {
				element.element.SetDynamicText("ACCESSORIES PART SELECT");
			}

			if(element.element.name.StartsWith("PartSelect_SortAscending")) {
				sortAscendingButton = (UIButton) element.element;
			}

			if(element.element.name.StartsWith("PartSelect_SortDescending")) {
				sortDecendingButton = (UIButton) element.element;
			}
		}

		infoScene = UIManager.LoadScene(infoSceneName);
		if(infoScene == null) {
			Debug.LogError("[AccessoriesPartSelectMode] Unable to load PartSelectMode's part info box scene - Exiting to previous mode");
			ModeManager.ExitCurrentMode(true);
			return;
		}
		// The info box stays hidden until ShowPartInfoUI has a part to show.
		infoScene.hidden = true;

		foreach(SceneElementInformation element in infoScene.elements) {
			// Only button elements are inspected here; other element types are skipped.
			if(element.element != null && element.element.type != UIElementType.Button) continue;
			if(element.element.name.StartsWith("Remove")) {
                element.element.hidden = true;
            }

			if(element.element.name.StartsWith("PartSelect_OwnedCheck")) {
				ownedCheckButton = (UIButton) element.element;
			}
		}

		imageSelectionScene = (ImageSelectScene) UIManager.LoadScene(imageSelectionSceneName);
		sortDropDown = (UIDropDown) UIManager.LoadScene(dropDownSceneName);
		// Five fixed choices come first; DropdownSelectionChanged treats "Default" as a reset and
		// passes the other fixed names to the comparer as field names.
		sortDropDown.AddSelection("Default", false);
		sortDropDown.AddSelection("MSRP", false);
		sortDropDown.AddSelection("Weight", false);
		sortDropDown.AddSelection("Manufacturer", false);
		sortDropDown.AddSelection("Newly Added", false);

		// Metadata flagged with inSortList == 1 is appended under its display name, which
		// DropdownSelectionChanged later maps back to its internal name.
		foreach(CategoryMetadata m in category.relevantMetadata) {
			if(m.inSortList == 1) {
				sortDropDown.AddSelection(m.displayName, false);
			}
		}
	}

	/// <summary>
	/// Also closes the featured-part overlay that FilterAndSortParts may have opened.
	/// </summary>
	protected override void UnloadUI() {
		Debug.Log("[AccessoriesPartSelectMode] UnloadUI()");
		UIManager.ClosePartSelectOverlay();
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(imageSelectionSceneName);
		sortDropDown.Unload();
		UIManager.UnloadScene(dropDownSceneName);
		sortDropDown = null;
		imageSelectionScene = null;
	}

	/// <summary>
	/// First downloads the part records and their image data, then builds the lists, then starts
	/// loading the hero part models, and finally draws the first page.
	/// </summary>
	public IEnumerator DownloadPartsInformation(){
		Debug.Log("[AccessoriesPartSelectMode] DownloadPartsInformation");
		downloadingState = DownloadingState.XmlData;

		UIManager.DisplayDownloadingScene(true);

		// The request asks for the parts of the current category by its id.
		DownloadRequest request = WebUtils.PartSelectListQuery(category.id);

		List<PartInformation> downloadedGunModelParts = new List<PartInformation>();

		yield return PartInformation.DownloadInformation(request, downloadedGunModelParts, true);

		// On failure the coroutine stops and Update reacts to the Failed state by showing the
		// failure message, whose event exits the mode.
		if(PartInformation.DownloadFailed()) {
			Debug.LogError("[AccessoriesPartSelectMode] Failed to load part information from the web");
			downloadingState = DownloadingState.Failed;
			yield break;
		}

		// Image information is only requested when at least one part record came back.
		if(downloadedGunModelParts.Count > 0) {
			yield return PartInformation.DownloadImageInformation(downloadedGunModelParts);
		}

		// Load the part list
		if(!LoadSpecifiedCategory()) {
			// A false result means there is no gun, the category is a bundle, or the part list
			// could not be built.
			Debug.LogError("[AccessoriesPartSelectMode] Unable to load PartSelectMode - Exiting to previous mode");
			ModeManager.ExitCurrentMode(true);
			yield break;
		}

		// Hero parts get models loaded up front but hidden; ones already cached from an earlier
		// visit are skipped.
		downloadingState = DownloadingState.HeroModelData;
		bool hasHeroPart = false;
		foreach(PartInformation heroInfo in availableParts) {
			if(heroInfo == null || heroInfo.isHeroPart == 0 || downloadedParts.ContainsKey(heroInfo.id)) continue;
			hasHeroPart = true;
			// Example: part id 42 with display name "X" gives the object name
			// "42_X_AccessoriesPartSelect".
			string gameObjName = heroInfo.id + "_" + heroInfo.displayName + "_AccessoriesPartSelect";
			GunModelPart heroModelPart = GunModelPart.CreateInstance(gameObjName);
			heroModelPart.SetPartInfo(heroInfo, true);
			downloadedParts.Add(heroInfo.id, heroModelPart);
			heroModelPart.ShowPart(false);
			heroModelPart.LoadPrefab();
		}

		// When at least one hero model is loading, Update finishes the download state once every
		// cached model reports modelLoaded.
		if(!hasHeroPart) {//We have loaded all the hero part models and there are non so we can load the remainder of the scene.
			UIManager.DisplayDownloadingScene(false);
			downloadingState = DownloadingState.Finished;
		}

		// Drawn straight away, even while hero models are still loading.
		FilterAndSortParts();
	}

	/// <summary>
	/// Callback for OEMManager.RetrieveProduct, requested in SetSelectedPart; it is ignored unless
	/// the mode is still active.
	/// </summary>
	private void OnRetrieveOEMProductInfo( bool success )
	{
		Debug.Log("<color=cyan>[AccessoriesPartSelectMode]</color> onRetrieveOEMProductInfo");
		if( IsModeActive() )
		{
			if( success )
			{
				if(selectedPart != null)
				{
					// Redrawing the info box lets the OEM-dependent elements, such as the buy
					// button and stock header, use the retrieved product data.
					ShowPartInfoUI( selectedPart );
				}
			}
			else
			{
				OEMSetMSRPTextNotAvailable( selectedPart );
			}
		}
	}

	/// <summary>
	/// Does nothing outside OEM mode; otherwise it replaces the price text in the info box with the
	/// OEM "not available" text.
	/// </summary>
	private void OEMSetMSRPTextNotAvailable(GunModelPart _partInfo)
	{
		if( !OEMManager.IsOEM() )
		{
			return;
		}

		foreach(SceneElementInformation element in infoScene.elements)
		{
			var uiElement = element.element;

			if( uiElement == ownedCheckButton )
			{
				continue;
			}

			if(uiElement.hasText && uiElement.dynamicText)
			{
				if(uiElement.name.StartsWith("PartSelect_Price"))
				{
					uiElement.SetDynamicText( OEMManager.Instance.GetProductMSRPNotAvailableText() );
				}
			}
		}
	}

	/// <summary>
	/// Polls the download state each frame; the Finished and Idle states need no work.
	/// </summary>
	public override void Update() {

		switch(downloadingState) {
			case DownloadingState.HeroModelData:
				UpdateModelDownloading(true);
				break;
			case DownloadingState.ModelData:
				UpdateModelDownloading(false);
				break;
			case DownloadingState.Failed:
				Debug.LogWarning("[AccessoriesPartSelectMode] Downloading Failed");
				UIManager.DisplayDownloadingScene(false);
				downloadingState = DownloadingState.Idle;

				UIManager.DisplayMessageScene(downloadingFailedMessage, DOWNLOADING_FAILED_EVENT);
				break;
		}
	}

	/// <summary>
	/// A part still counts as unfinished while modelLoaded is false, even if it has not failed yet.
	/// </summary>
	private void UpdateModelDownloading(bool _heroModel) {
		bool finishedDownloading = true;
		List<GunModelPart> failedDownloadParts = new List<GunModelPart>();
		foreach(GunModelPart part in downloadedParts.Values) {
			if(part.modelLoaded) continue;

			finishedDownloading = false;

			if(part.loadFailed) {
				failedDownloadParts.Add(part);
			}
		}

		// Failed parts are removed from the cache and destroyed, and the selection is cleared if
		// it was one of them, so selecting it again starts a new load.
		if(failedDownloadParts.Count > 0) {
			foreach(GunModelPart part in failedDownloadParts) {
				if(part == selectedPart) {
					selectedPart = null;
				}
				downloadedParts.Remove(part.partInfo.id);
				part.Destroy();
			}

			string eventName = null;
			if(_heroModel) {
				eventName = DOWNLOADING_HERO_PART_FAILED_EVENT;
			} else {
				eventName = DOWNLOADING_PART_FAILED_EVENT;
			}

			UIManager.DisplayMessageScene(downloadingPartFailedMessage, eventName);
			// Failed makes the next Update hide the downloading scene, move to Idle and also show
			// the general failure message, whose event exits the mode.
			downloadingState = DownloadingState.Failed;

		} else if(finishedDownloading) {
			// Reached only when every cached model has loaded and none failed.
			UIManager.DisplayDownloadingScene(false);
			downloadingState = DownloadingState.Finished;
		}
	}

	/// <summary>
	/// Returns true when the event is handled here; cases that break out return false so the event
	/// also reaches earlier modes.
	/// </summary>
	public override bool ProcessEvent(string _event, string _value, string _value2) {
		Debug.Log("[AccessoriesPartSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");

		switch(_event) {
			case "NextEvent":
				Debug.Log("[PartSelectMode] Go To Next List Items: " + _value);

				// Paging past the end wraps around: FilterAndSortParts resets any offset at or
				// beyond the list length to 0.
				currentItemOffset += maxItemsPerScreen;
				FilterAndSortParts();

				break;
			case "PrevEvent":
				Debug.Log("[PartSelectMode] Go To Prev List Items: " + _value);
				// Clamped at 0, so Prev on the first page redraws the same page.
				currentItemOffset -= maxItemsPerScreen;
				if(currentItemOffset < 0) {
					currentItemOffset = 0;
				}
				FilterAndSortParts();

				break;
			case SELECT_PART_EVENT:
				Debug.Log("[PartSelectMode] SelectPart: " + _value);
				int partId = -1;
				// Non-numeric or negative ids are ignored; the event still counts as handled.
				if(int.TryParse(_value, out partId) && partId >= 0) {
					SetSelectedPart(PartInformation.GetPartInformation(partId));
					
					if(selectedPart != null) {
						imageSelectionScene.SetSelectedButton(partId);
					
					}
				}
				return true;
			case "InfoMode":
				// Without a selection the event is swallowed and no info mode is opened.
				if(selectedPart == null) return true;
				PartInfoMode infoMode = (PartInfoMode) ModeManager.CreateMode(ModeType.PartInfo);
				infoMode.partInfo = selectedPart.partInfo;
				ModeManager.EnterMode(infoMode);
				return true;
			case "Buy":
				if(selectedPart != null) {
					UIManager.DisplayBuyScene(ref selectedPart.partInfo.dealers, selectedPart.partInfo.displayName, selectedPart.partInfo.manufacturer.name, selectedPart.partInfo.category.name, (string) selectedPart.partInfo.MSRPVal.ToString(), selectedPart.partInfo.isHeroPart, selectedPart.partInfo.id, -1);
				}
				break;
			case "BuyClose":
				UIManager.CloseDealerBuyScene();
				break;
			case "Select":
				if(filterScene != null) {
					filterScene.ProcessEvent(_event, _value, _value2);
				} else {
					// Parts whose "MountGroup" metadata is "Yes" are wrapped in a new object that
					// sits where the part's parent was and carries a ScopeGroup that links back to
					// the part.
					if(selectedPart && selectedPart.partInfo.GetMetadataValue("MountGroup") == "Yes")
					{
						GameObject jankScopeGroupObject = new GameObject("MountGroup");
						SceneUtils.ParentAndResetTransform(jankScopeGroupObject.transform, selectedPart.transform.parent);
						selectedPart.transform.parent = jankScopeGroupObject.transform;
						ScopeGroup group = jankScopeGroupObject.AddComponent<ScopeGroup>();
						group.scope = selectedPart;
						selectedPart.scopeGroup = group;
					}

					// Handing the part to AccessoriesManagerMode before exiting is how the choice
					// leaves this mode.
					AccessoriesManagerMode.partInfoPart = selectedPart;
					AnalyticsManager.Instance.PartAttached(GunModel.currentGun.gunType, selectedPart.partInfo);
					ModeManager.ExitCurrentMode(true);
				}
				return true;
			case "CloseSelectBox":
				UIManager.CloseMessageScene();
				return true;
			case "DisplayMessageScene":
				UIManager.CloseMessageScene();
				ModeManager.ExitCurrentMode(true);
				break;

			case "ConfirmBoxResult":
				// The text is read before the scene closes and is used to tell which prompt was
				// answered; only the backPromptMessage prompt is handled.
				string confirmBoxText =UIManager.GetConfirmationSceneText() ;
				UIManager.CloseConfirmationScene();
					switch(confirmBoxText) {
						case backPromptMessage:
							switch(_value) {
								case "Yes":
							// Same grouping and hand-off as the "Select" case.
							if(selectedPart && selectedPart.partInfo.GetMetadataValue("MountGroup") == "Yes")
							{
								GameObject jankScopeGroupObject = new GameObject("MountGroup");
								SceneUtils.ParentAndResetTransform(jankScopeGroupObject.transform, selectedPart.transform.parent);
								selectedPart.transform.parent = jankScopeGroupObject.transform;
								ScopeGroup group = jankScopeGroupObject.AddComponent<ScopeGroup>();
								group.scope = selectedPart;
								selectedPart.scopeGroup = group;
							}

									AccessoriesManagerMode.partInfoPart = selectedPart;
									AnalyticsManager.Instance.PartAttached(GunModel.currentGun.gunType, selectedPart.partInfo);
									ModeManager.ExitCurrentMode(true);
									break;
								case "No":
									// Declining destroys the previewed part and clears the
									// hand-off, so the mode exits with nothing selected.
									if(selectedPart != null) {
										GameObject.Destroy(selectedPart.gameObject);
									}
									AccessoriesManagerMode.partInfoPart = null;
									ModeManager.ExitCurrentMode(true);
									break;
							}
						break;
					}
				return true;

			case "OwnedCheckToggled":
				if(ownedCheckButton == null || selectedPart == null || selectedPart.partInfo == null) {
					return true;
				}
				Backpack b = UserInformation.backpack;
				if(b == null) return true;

				// The button's own text carries the owned state: "X" means owned, so its absence
				// means the toggle turns ownership on.
				bool newOwnState = !ownedCheckButton.text.Equals("X");
				if(newOwnState) {
					b.AddOwnedPart(selectedPart.partInfo);
					ownedCheckButton.SetDynamicText("X");
				} else {
					b.RemoveOwnedPart(selectedPart.partInfo);
					ownedCheckButton.SetDynamicText(string.Empty);
				}
				
				if(imageSelectionScene != null) {
					imageSelectionScene.SetSelectedButtonOwnedIcon(selectedPart.partInfo.id.ToString(), newOwnState);
				}

				return true;

			case DOWNLOADING_FAILED_EVENT:
				UIManager.CloseMessageScene();
				ModeManager.ExitCurrentMode(true);
				return true;
			case DOWNLOADING_HERO_PART_FAILED_EVENT:
			case DOWNLOADING_PART_FAILED_EVENT:
				UIManager.CloseMessageScene();
				return true;

			case "EnterFilterMode":
				UIManager.LoadScene("Filter_Scene");//just the black background that desensitizes the buttons behind it.
				filterScene = (FilterScene) UIManager.LoadScene("Filter_PanelScene");
				// The filter panel is built from the full part list and the current filters; while
				// filterScene is set, Select, DropdownSelectionChanged and Expand events go to it.
				filterScene.CreateFromParts(availableParts, filters);
				UIManager.ClosePartSelectOverlay();
				return true;
			case "ExitFilterMode":
				// Leaving filter mode redraws the list so filters applied through ApplyFilters
				// take effect.
				filterScene.Unload();
				filterScene = null;
				UIManager.UnloadScene("Filter_Scene");
				UIManager.UnloadScene("Filter_PanelScene");
				UIManager.HideScene(imageSelectionSceneName);
				UIManager.HideScene(initialSceneName);
				FilterAndSortParts();
				break;

			case "DropdownSelectionChanged":
				if(filterScene != null) {
					filterScene.ProcessEvent(_event, _value, _value2);
				} else if(sortDropDown != null) {
					string selectedChoice = sortDropDown.GetValue();

					// "Default" resets the comparer and skips the field settings below.
					if(selectedChoice == "Default") {
						comparer.Reset();
					} else {
						string dataType = string.Empty;
						// A choice that matches no metadata display name, such as "MSRP", is
						// passed as-is with an empty data type; when several match, the last one
						// wins.
						string metadataName = selectedChoice;
						foreach(CategoryMetadata meta in category.relevantMetadata) {
							if(meta.displayName.Equals(selectedChoice)) {
								dataType = meta.dataType;
								metadataName = meta.name;
							}
						}

						// A custom sort turns off the hero, vendor-complete and conflict ordering
						// and keeps the current direction.
						comparer.compareHeroParts = false;
						comparer.sortVendorCompleteParts = false;
						comparer.sortConflicts = false;
						comparer.SetComparisonField(metadataName, comparer.descendingOrder, dataType);
					}
					FilterAndSortParts();
				}
				return true;
			case "SortOrderToggled":
				if(sortDropDown != null) {
					string selectedChoice = sortDropDown.GetValue();
					// Direction only flips for a non-default sort, and only the arrow button for
					// the current direction is shown; the list is redrawn in either case.
					if(selectedChoice != "Default") {
						comparer.descendingOrder = !comparer.descendingOrder;

						if(comparer.descendingOrder) {
							sortDecendingButton.hidden = false;
							sortAscendingButton.hidden = true;
						} else {
							sortDecendingButton.hidden = true;
							sortAscendingButton.hidden = false;
						}
					}
				}
				FilterAndSortParts();
				return true;
			case "ApplyFilters":
				// Only replaces the filter list; the visible parts change when ExitFilterMode
				// calls FilterAndSortParts.
				ResetFilters();
				List<PartFilter> filteredFilters = filterScene.getFilters();

				foreach(PartFilter pf in filteredFilters) {
					foreach(string f in pf.filterValues) {
						Debug.Log("[PartSelectMode] adding filterField: " + pf.filterField + " value: " + f);
					}
					AddFilter(pf);
				}

				return true;
			case "Expand":
				if(filterScene != null) { // pass events to filter scene
					filterScene.ProcessEvent(_event, _value, _value2);
				}
				return true;
			case "LoadPartURL":
				if(selectedPart != null && selectedPart.partInfo != null && selectedPart.partInfo.manufacturer != null && selectedPart.partInfo.manufacturer.valid) {
					string url = selectedPart.partInfo.manufacturer.url;
					if(url != null) {
						WebUtils.OpenUrl(url, "VendorLogo");
					}
				}
				return true;
			case "ReticlePopUp":
				ModeManager.Coroutine(UIManager.DisplayFullImageScene(selectedPart.partInfo.reticleImageFilename));
				return true;
			case "ReticleClose":
				UIManager.CloseFullImageScene();
				return true;
            case "OEM_BuyNow":
                if (OEMManager.IsOEM())
                {
                    List<int> productIds = new List<int>(); // Multiple items for which to create a cart
                    productIds.Add(selectedPart.partInfo.id); // add part we selected
                    // Creates a cart holding only the selected part; the callback just logs the
                    // result.
                    OEMManager.Instance.CreateCart(productIds, null, "Buy It Now", onCreateCart);
                }
                return true;                
		}

		return false; //Let the event propagate backwards
	}


    private void onCreateCart(bool success )
    {
        Debug.Log("<color=cyan>[AccessoriesPartSelectMode]</color> onCreateCart! success=" + success );
    }


	/// <summary>
	/// Builds availableParts for the category and resets the paging state; FilterAndSortParts must
	/// not run before this has succeeded, because it creates the display lists.
	/// </summary>
	private bool LoadSpecifiedCategory() {
		if(GunModel.currentGun == null) {
			Debug.LogError("[AccessoriesPartSelectMode] Current gun model is null");
			return false;
		}

		// Bundle categories are refused here.
		if(category.isBundle) {
			Debug.LogError("[AccessoriesPartSelectMode] " + categoryName + " category is a bundle category - exiting");
			return false;
		}

		availableParts = PartInformation.CreatePartInformationList(category, true);

		if(availableParts == null) {//Failed to load info for some reason
			Debug.LogError("[AccessoriesPartSelectMode] EnterMode() - Could not find any available parts for " + this.categoryName + " category " + category.id);
			// For QDSuppressor a missing list becomes an empty one plus an explanatory message, so
			// the mode stays open; any other category fails.
			if(categoryName == "QDSuppressor") {//We want to let the user continue in this mode/let them go back to filtering in this case
				UIManager.DisplayMessageScene(backSuppressorFilterPromptMessage, "DisplayMessageScene");
				availableParts = new List<PartInformation>();
			} else {
				return false;
			}
		}

		GunModel.currentGun.MoveToNormalPosition();

		Debug.Log("[AccessoriesPartSelectMode] GhostAllPartsExcept " + category.name);

		// New display lists and a zero offset put the view on the first page.
		displayAvailableParts = new List<PartInformation>();
		currentlyDisplayedParts = new List<PartInformation>();
		currentItemOffset = 0;
		return true;
	}

	//Destroy and recreate the left part select box.
	private void FilterAndSortParts() {
		// Filters and sorts availableParts into displayAvailableParts, builds the current page in
		// currentlyDisplayedParts, and refreshes the image list, info box and overlay.
		displayAvailableParts.Clear();
		currentlyDisplayedParts.Clear();

		bool defaultPartsList = true;
		// Only include being PartInformations that pass this filter
		foreach(PartInformation part in availableParts) {
			bool includePart = true;

			if(filters != null) {
				foreach(PartFilter filter in filters) {
					// The list only counts as the default one when no filter exists at all; this
					// flag is only cleared when there is at least one part to loop over.
					defaultPartsList = false;
					// A single filter returning true is enough to drop the part.
					if(filter.FilterPartInformation(part)) {
						includePart = false;
						break;
					}
				}
			}

			if(UIManager.GUNSTRUCTION_FREE && !part.manufacturer.valid) {//Guntruction free doesn't enable the user to download image assets.
				includePart = false;
			}

			if(includePart) {
				displayAvailableParts.Add(part);
			}
		}

		// A comparer that is not on its default sort also makes the list non-default.
		if(comparer != null) {
			displayAvailableParts.Sort(comparer);
			if(!comparer.defaultSort) {
				defaultPartsList = false;//Not so sure if this is a good check to see if its the default list
			}
		}

		bool extraItemsToDisplay = false;

		int itemIndex = 0;
		int featuredItems = 0;

		// Example: 120 parts and offset 150 after a NextEvent gives an offset of 0, so the first
		// page is shown again.
		if(currentItemOffset >= displayAvailableParts.Count) {//are we past the end of the list?
			currentItemOffset = 0;
		}

		// Featured-plus, hero and selected parts are pinned: they appear on every page and do not
		// count toward maxItemsPerScreen.
		foreach(PartInformation part in displayAvailableParts) {
			if(part.isFeaturedPlus) {//Featured parts are always displayed
				currentlyDisplayedParts.Add(part);
				featuredItems++;
			} else if(part.isHeroPart > 0) {//Hero Parts are always displayed - and they are not just featured they are paid parts?
				currentlyDisplayedParts.Add(part);
				featuredItems++;
			} else if(selectedPart != null && selectedPart.partInfo == part) {//Selected part info is always included
				currentlyDisplayedParts.Add(part);
				featuredItems++;
			} else if(itemIndex >= currentItemOffset) {//Add in other parts to fill the list up to the max items per screen
				// Example with 120 ordinary parts and offset 50: items 50 to 99 fill the 50 slots
				// and later ones are skipped.
				if(currentlyDisplayedParts.Count - featuredItems < maxItemsPerScreen) {
					currentlyDisplayedParts.Add(part);
				} 
			}
			itemIndex++;
			// In that example the 50th slot is filled at item 99, while 100 is still below 120, so
			// a next page is flagged; at offset 100 only 20 slots fill and none is flagged.
			if(currentlyDisplayedParts.Count - featuredItems >= maxItemsPerScreen && itemIndex < displayAvailableParts.Count) {
				extraItemsToDisplay = true;
			}
		}

		// The previous button is offered whenever the page does not start at 0.
		bool hasPreviousItems = !(currentItemOffset == 0);

		imageSelectionScene.AddParts(SELECT_PART_EVENT, currentlyDisplayedParts, extraItemsToDisplay, hasPreviousItems);

		//Ensure that the selected part is actually still in the list.
		if(selectedPart != null) {
			// Will return false if the selected part isn't displayed
			if(imageSelectionScene.SetSelectedButton(selectedPart.partInfo.id)) {
				ShowPartInfoUI(selectedPart);
			} else {
				ShowPartInfoUI(null);
			}
		} else {
			ShowPartInfoUI(null);
		}

		// The overlay only appears on the unfiltered default list, and only when its first
		// displayed part is featured-plus; selecting it sends the normal SelectPart event.
		if(defaultPartsList && currentlyDisplayedParts.Count > 0) {
			PartInformation part = currentlyDisplayedParts[0];
			if(part.isFeaturedPlus) {
				UIManager.DisplayPartSelectOverlay(part.image, new UIEvent(SELECT_PART_EVENT, part.id.ToString()));
			}
		} else {
			UIManager.ClosePartSelectOverlay();
		}

		// An empty result for these two categories shows the message, whose event exits the mode.
		if(displayAvailableParts.Count <= 0) {
			if(categoryName == "Modular") {
				UIManager.DisplayMessageScene(backModularFilterPromptMessage, "DisplayMessageScene");
			}
			if(categoryName == "QDSuppressor") {
				UIManager.DisplayMessageScene(backSuppressorFilterPromptMessage, "DisplayMessageScene");
			}
		}
	}
	
	/// <summary>
	/// Fills the info box from the part's record and the category metadata, or hides the whole box
	/// for no part, a scratch part or one not currently shown.
	/// </summary>
	private void ShowPartInfoUI(GunModelPart _modelPart) {
		if(_modelPart == null || _modelPart.isScratchPart || !_modelPart.shown) { //hide everything	
			infoScene.hidden = true;
			return;
		}

		// Update the owned state button - done directly here instead of in the loop below so the old behavior still works
		if(ownedCheckButton != null) {
			// The owned mark reflects selectedPart rather than the argument, and stays as it is
			// when there is no backpack.
			if(selectedPart == null || selectedPart.partInfo == null) {
				ownedCheckButton.hidden = true;
			} else {
				Backpack b = UserInformation.backpack;
				if(b != null) {
					if(b.OwnsPart(selectedPart.partInfo)) {
						ownedCheckButton.SetDynamicText("X");
					} else {
						ownedCheckButton.SetDynamicText(string.Empty);
					}
				}
			}
		}

		// The two lists stay parallel: index i of each is the label and value of the same metadata
		// entry.
		List<string> fieldsToDisplay = new List<string>();
		List<string> fieldValues = new List<string>();

		// Populate display fields
		foreach(CategoryMetadata meta in category.relevantMetadata) {
			// displayOrder only acts as a filter here; the kept entries follow the order of
			// relevantMetadata, and ones without a value for this part are skipped.
			if(meta.displayOrder < 0) { // not discriminatory
				continue;
			}

			string metadataValue = _modelPart.partInfo.GetMetadataValue(meta.name);
			if(metadataValue != null) {
				fieldsToDisplay.Add(meta.displayName);
				fieldValues.Add(metadataValue);
			}
		}

		foreach(SceneElementInformation element in infoScene.elements) {
			var uiElement = element.element;

			if(uiElement == ownedCheckButton) {
			continue;
			}

			// "Buy_OEM" is shown only in OEM mode and is disabled when the product cannot be
			// bought now; every other Buy element is hidden when there are no dealers or in OEM
			// mode.
			if(uiElement.name.StartsWith("Buy")) {
				switch(uiElement.name) {
					case "Buy_OEM":
						uiElement.hidden = true; // hide by default
						if( OEMManager.IsOEM() == true )
						{
							UIButton buyBtn = (UIButton)uiElement;
							if( buyBtn != null )
							{
								buyBtn.hidden = false; // this is oem buy button so unhide it
								// only show buy button if partner has chosen PDP2.0+ (PDP version v2 or later has CartAPI)
								buyBtn.Disabled = ( OEMManager.Instance.CanBuyProductNow( _modelPart.partInfo.id, true ) == false );
							}
						}
					break;
					default : 	
						uiElement.hidden = false;
						if(_modelPart.partInfo.dealers == null || _modelPart.partInfo.dealers.Count == 0 ) {
							uiElement.hidden = true;
						}
						else if( OEMManager.IsOEM() == true ) {
							// oem mode - always disable other buy buttons
							// only now we use buy_oem buttons right now.
							uiElement.hidden = true;
						}
					break;
				}
			}

		
			// Logo and reticle elements are shown only when their data exists; each element can
			// also fall through to the text handling below.
			switch(uiElement.name) {
				case "PartSelect_ManufacturerLogoFrame":
					uiElement.hidden = !_modelPart.partInfo.manufacturer.valid;
					break;
				case "PartSelect_VendorLogo":
					if(!_modelPart.partInfo.manufacturer.valid) {
						uiElement.hidden = true;
						break;
					}
					Texture2D vendorLogo = null;
					if(_modelPart.partInfo.manufacturer != null) {
						vendorLogo = _modelPart.partInfo.manufacturer.GetLogo();
					}

					if(vendorLogo != null) {
						uiElement.SetDynamicLabel(vendorLogo, true, true, true);
						uiElement.hidden = false;
					} else {
						uiElement.hidden = true;
					}
					break;
				case "PartSelect_ReticleBackdrop":
					uiElement.hidden = true;
					if(_modelPart.partInfo.reticleImage != null) {
						uiElement.hidden = false;
					}
					break;
				case "PartSelect_Reticle":
					uiElement.hidden = true;
					if(_modelPart.partInfo.reticleImage != null) {
						UILabel reticleLabel = (UILabel) uiElement;
						reticleLabel.SetDynamicLabel(_modelPart.partInfo.reticleImage, true, true, true); //Maybe not the best solution scaling could be off :(
						uiElement.hidden = false;
					}
					break;
			}

			if(uiElement.hasText && uiElement.dynamicText) {
				if(uiElement.name.StartsWith("PartSelect_CategoryName")) {
					uiElement.SetDynamicText(categoryName);
				} else if(uiElement.name.StartsWith("PartSelect_PartName")) {
					uiElement.SetDynamicText(_modelPart.partInfo.displayName);
				} else if(uiElement.name.StartsWith("PartSelect_Price")) {
					uiElement.SetDynamicText(_modelPart.partInfo.MSRPDisplay);
				} else if(uiElement.name.StartsWith("PartSelect_Manufacturer")) {
					if(_modelPart.partInfo.manufacturer != null) {
						uiElement.SetDynamicText(_modelPart.partInfo.manufacturer.name);
					}
				} else if(uiElement.name.StartsWith("PartSelect_Weight")) {
					float weight = _modelPart.partInfo.weight;
					string weightString = null;
					// Values above 16 oz are split into pounds and ounces: 35.5 gives "2 lbs 3.50
					// oz"; exactly 16 stays "16.00 oz".
					if(weight > 16.0f) {
						weightString = (((int)(weight / 16.0f)).ToString("0") + " lbs " + (weight % 16.0f).ToString("0.00") + " oz");
					} else {
						weightString = weight.ToString("0.00") + " oz";
					}
					uiElement.SetDynamicText(weightString);
				} else if( uiElement.name.Equals( "PartSelect_OutOfStock_OEM" ) )
				{
					uiElement.hidden = true;
					if( OEMManager.IsOEM() == true )
					{
						string text = OEMManager.Instance.GetProductSelectHeaderText( _modelPart.partInfo.id, true );
						if(!string.IsNullOrEmpty(text))
						{
							uiElement.hidden = false;
							uiElement.SetDynamicText(text);
						}
					}
				}else {
					//These are all the complicated ones.
					int index = uiElement.name.Length;
					// The last two characters of the name are the slot number:
					// "PartSelect_Field03" parses to 3.
					string indexString = (uiElement.name.Substring(index - 2, 2));

					int pos = -1;
					if(!int.TryParse(indexString, out pos) || pos < 0) {
						Debug.LogWarning("[AccessoriesPartSelectMode] Unable parse int in element name "+uiElement.name);
						// Elements without a numeric suffix are logged and skipped.
						continue;
					}
					// Slots are numbered from 1, so slot 3 reads index 2 of the lists.
					pos--;

					// Category slots take labels and Field slots take values; slots past the end
					// of the lists are cleared.
					if(uiElement.name.StartsWith("PartSelect_Category")) {
						if(pos < fieldsToDisplay.Count) {
							uiElement.SetDynamicText(fieldsToDisplay[pos]);
						} else {
							uiElement.SetDynamicText(string.Empty);
						}
					} else if(uiElement.name.StartsWith("PartSelect_Field")) {
						if(pos < fieldValues.Count) {
							uiElement.SetDynamicText(fieldValues[pos]);
						} else {
							uiElement.SetDynamicText(string.Empty);
						}
					}
				}
			}
		}
		infoScene.hidden = false;
	}
	
	
	/// <summary>
	/// Ignores null and the part that is already selected; otherwise it logs analytics, requests
	/// OEM data when relevant, and swaps the floating preview to the new part.
	/// </summary>
	public void SetSelectedPart(PartInformation _partInfo) {
		if(_partInfo == null) return; 

		if(selectedPart != null && _partInfo == selectedPart.partInfo) return;//no need to create another part

		AnalyticsManager.Instance.PartSelected(GunModel.currentGun.gunType, _partInfo);

		if(OEMManager.IsOEM())
		{
			OEMManager.Instance.RetrieveProduct( _partInfo.id, true, OnRetrieveOEMProductInfo );
		}

		GunModelPart newPart = null; 
		// A cached part is shown again; an uncached one is created, cached and loaded, and
		// ModelData makes Update watch its download.
		if(downloadedParts.ContainsKey(_partInfo.id)) {
			newPart = downloadedParts[_partInfo.id];
			newPart.ShowPart(true);
		} else {
			newPart = GunModelPart.CreateInstance(_partInfo.displayName);
			newPart.SetPartInfo(_partInfo, true);
			downloadedParts.Add(_partInfo.id, newPart);
			newPart.LoadPrefab();
			UIManager.DisplayDownloadingScene(true, true);
			downloadingState = DownloadingState.ModelData;
		}

		if(newPart == null) {
			Debug.LogError("[AccessoriesPartSelectMode] Failed to create/get newly selected part");
			return;
		}

		// The old part is only hidden, staying in the cache so it can be reselected without
		// another download.
		if(selectedPart != null) {
			selectedPart.ShowPart(false);
		}

		selectedPart = newPart;
		// Hand-off is immediate, so AccessoriesManagerMode sees the latest preview even before
		// "Select" is sent.
		AccessoriesManagerMode.partInfoPart = selectedPart;

		SceneUtils.ParentAndResetTransform(selectedPart.transform, SceneUtils.GetAccessoriesFloatAreaTransform());

		// The spawn position and rotation come from a point looked up by the part's category name.
		Transform spawnInfo = SceneUtils.GetAccesorySpawnPoint(selectedPart.partInfo.category.name);

		selectedPart.transform.position = spawnInfo.position;
		selectedPart.transform.rotation = spawnInfo.rotation;
		
		ShowPartInfoUI(selectedPart);

		// Parts with "SelectPrompt" metadata show that text after selection; the box closes
		// through the CloseSelectBox event.
		string selectPrompt = _partInfo.GetMetadataValue("SelectPrompt");
		if(selectPrompt != null) {
			UIManager.DisplayMessageScene(selectPrompt, "CloseSelectBox", string.Empty);
		}
	}
}
