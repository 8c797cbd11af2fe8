/*
 * Lets the user pick a replacement part for one category of the current gun, previewing each
 * choice on a copy of the gun while keeping the gun it started with for rollback. Enter or Resume
 * caches that gun, ghosts the other categories, loads the UI and starts DownloadPartsInformation.
 * That coroutine fetches the part list, resolves the original and parent parts in
 * LoadSpecifiedCategory, preloads hero part models and calls FilterAndSortParts to build the
 * visible page. Update watches model loading through downloadingState, and ProcessEvent routes UI
 * events to paging, selection, filtering, sorting and buying. Leaving either keeps the preview
 * copy (AttachSelectedPartAndExit) or restores the starting gun (AttachOriginalPartAndExit).
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using IXTADOR.Analytics;

public class PartSelectMode : Mode
{
	/// <summary>
	/// Prefix of the camera settings key that SetInitialCamera builds as prefix + "_" + gun type +
	/// "_" + categoryName.
	/// </summary>
	private const string PARTSELECT_CAMERA_PREPEND = "Cam_PART";

	private const string initialSceneName = "PartSelect_Scene";
	private const string infoSceneName = "PartSelectInfoBox_Scene";
	private const string imageSelectionSceneName = "ImageSelection_PanelScene";
	/// <summary>
	/// Page size for ordinary parts. Featured plus, hero and selected parts are added to every page
	/// on top of this count.
	/// </summary>
	private int maxItemsPerScreen = 50;
	private const string dropDownSceneName = "Sort_DropDown";
	/// <summary>
	/// Filled in LoadUI with fixed sort names plus category metadata marked for sorting; read back
	/// in DropdownSelectionChanged and SortOrderToggled.
	/// </summary>
	private UIDropDown sortDropDown = null;
	
	/// <summary>
	/// Static, so the choice to hide incompatible parts carries over to later entries into the
	/// mode, and LoadUI restores the toggle mark from it.
	/// </summary>
	private static bool hideIncompatible = false;
	
	/// <summary>
	/// Event sent by the image buttons, the featured plus overlay and SelectFeaturedPlusPart; its
	/// value carries the part id as text.
	/// </summary>
	private const string SELECT_PART_EVENT = "SelectPart";
	
	/// <summary>
	/// Serves both as the prompt text and as the key ProcessEvent uses to recognise which
	/// confirmation a ConfirmBoxResult answers.
	/// </summary>
	private const string backPromptMessage = "ACCEPT CHANGES?";
	
	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD PART.";
	
	/// <summary>
	/// Events attached to the failure message boxes. ProcessEvent exits the mode for this one and
	/// only closes the message for the two part events.
	/// </summary>
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
	private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";
	private const string DOWNLOADING_PART_FAILED_EVENT = "PartDownloadFailed";

	/// <summary>
	/// Must be set before Enter. It selects the Category, forms part of the camera key and is shown
	/// in the info panel.
	/// </summary>
	public string categoryName = null;
	
	private Category category = null;
	/// <summary>
	/// The gun as it was on entry. Previews are built on copies of it, so it can be shown again or
	/// thrown away at exit.
	/// </summary>
	private GunModel originalGun = null;
	/// <summary>
	/// True when the category slot held a scratch placeholder. The original is then not
	/// preselected, and a featured plus part is selected automatically.
	/// </summary>
	private bool originalPartIsScratch = false;
	private PartInformation originalPartInfo = null;
	private PartInformation parentPartInfo = null;
	private PartInformation selectedPartInfo = null;
	/// <summary>
	/// Full part list for the category; displayAvailableParts is the filtered and sorted subset,
	/// and currentlyDisplayedParts is the current page plus pinned parts.
	/// </summary>
	private List<PartInformation> availableParts = null;
	private List<PartInformation> displayAvailableParts = null;
	private List<PartInformation> currentlyDisplayedParts = null;
	/// <summary>
	/// Position in displayAvailableParts where the current page starts. Pinned parts count toward
	/// this position but are shown on every page.
	/// </summary>
	private int currentItemOffset = 0;
	/// <summary>
	/// Preview models keyed by part id: hero models preloaded by the download coroutine and the
	/// model being loaded for a new selection. Update polls these.
	/// </summary>
	private Dictionary<int, GunModelPart> downloadedParts = new Dictionary<int, GunModelPart>();
	
	private PartInformationComparer comparer = null;
	
	private UIScene infoScene = null;
	private ImageSelectScene imageSelectionScene = null;
	private UIButton ownedCheckButton = null;
	private UIButton incompatibleButton = null;
	
	private List<PartFilter> filters = new List<PartFilter>();
	private FilterScene filterScene;
	private UIButton sortAscendingButton = null;
	private UIButton sortDecendingButton = null;
	
	/// <summary>
	/// Shared placeholder part that part infos point at when the gun has no part in this category,
	/// so they can refer to a parent part.
	/// </summary>
	private GameObject tempGunModelPartObj = null;
	private GunModelPart tempGunModelPart = null;
	
	private bool _hasRetrievedOEMProductInfo = false;

#region InstanceMethods
	public PartSelectMode() : base( ModeType.PartSelect )
	{
	}
	
	/// <summary>
	/// Keeps only the part info; a null argument leaves the previous value. LoadSpecifiedCategory
	/// may replace it from the gun.
	/// </summary>
	public void SetParentPart( GunModelPart _parentPart )
	{
		if ( _parentPart != null )
		{			
			parentPartInfo = _parentPart.partInfo;
		}
	}
	
	public void ResetFilters()
	{
		// The new filter set is applied on the next FilterAndSortParts call.
		filters.Clear();
	}
	
	public void AddFilter( PartFilter _filter )
	{
		// Null filters are dropped. In FilterAndSortParts a part matching any filter is hidden.
		if (_filter != null) {
			filters.Add(_filter);
		}
	}
	
	/// <summary>
	/// Exits at once when there is no current gun or the category name is unknown; in both cases no
	/// UI is loaded. Otherwise the state becomes Active while the download coroutine is still
	/// running, and CanExit blocks leaving until the download is done.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		
		Debug.Log( "[PartSelectMode] Enter()" );
		
		// Set and transition to initial camera
		SetInitialCamera();
		
		// create the temp GunModelPart object
		if( tempGunModelPartObj == null )
		{
			// Created once per instance and reused across Suspend and Resume; Exit destroys it.
			tempGunModelPartObj = new GameObject();
			tempGunModelPart = tempGunModelPartObj.AddComponent<GunModelPart>();
		}
		
		// Cache the current gun so we can restore it if the user backs out of this mode
		if ( GunModel.currentGun == null )
		{
			Debug.LogError( "[PartSelectMode] Current gun model is null in PartSelectMode::Enter()" );
			ModeManager.ExitCurrentMode( true );
			return;
		}
		// Captured before any preview copy exists, so it is the gun every preview is copied from.
		originalGun = GunModel.currentGun;
		
		// Load the specified category
		category = Category.GetCategory( categoryName );
		if ( category == null )
		{
			Debug.Log( "[PartSelectMode] Failed to load specified category: " + categoryName );
			ModeManager.ExitCurrentMode( true );
			return;
		}		
		GunModel.currentGun.GhostAllPartsExceptCategory( category );

		// A fresh comparer drops any sort choice from an earlier visit.
		this.comparer = new PartInformationComparer();

		// Load the mode's UI
		LoadUI();
		
		// Start the coroutine to download part information
		ModeManager.Coroutine( DownloadPartsInformation() );
		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Frees the preview models and list data but keeps category, originalGun, originalPartInfo and
	/// selectedPartInfo. Resume can then rebuild everything by downloading again, and the selection
	/// survives a visit to PartInfoMode.
	/// </summary>
	public override void Suspend( ModeType _nextModeType )
	{
		Debug.Log( "[PartSelectMode] Suspend()" );
		
		// Unghost the GunModel parts
		GunModel.currentGun.UnghostAllParts();
		
		// Destroy downloaded gun part models
 		foreach ( GunModelPart part in downloadedParts.Values )
		{
			part.Destroy();
		}
		// Cleared so the next Update or selection does not touch destroyed models.
		downloadedParts.Clear();
		
		// Cleanup member data
		parentPartInfo = null;
		displayAvailableParts = null;
		currentlyDisplayedParts = null;
		currentItemOffset = 0;
		availableParts = null;
		this.comparer = null;
		
		// Unload the mode's UI
		UnloadUI();
		
		state = ModeState.Suspended;
	}
	
	/// <summary>
	/// Suspend dropped availableParts, so the list is downloaded and rebuilt again here.
	/// </summary>
	public override void Resume( ModeType _previousModeType )
	{
		Debug.Log( "[PartSelectMode] Resume()" );
		
		// Set and transition to initial camera
		SetInitialCamera();
		
		// Ghost all parts and then unghost the only category being selected
		GunModel.currentGun.GhostAllPartsExceptCategory( category );
		
		// Load the mode's UI
		LoadUI();
		
		this.comparer = new PartInformationComparer();
		
		// Start the coroutine to download part information
		ModeManager.Coroutine( DownloadPartsInformation() );
		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Refuses while downloading or inactive. If the gun was changed, it shows the accept prompt
	/// and refuses. The answer comes back as ConfirmBoxResult, which calls one of the Attach
	/// methods, so a changed gun can only be left through that prompt.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log( "[PartSelectMode] CanExit()" );

		// If the parts are still downloading don't allow the mode to exit
		if ( IsDownloading() )
		{
			return false;
		}

		// If the PartSelectMode is not currently active don't allow the mode to exit
		if ( state != ModeState.Active )
		{
			return false;
		}
		
		// If the chosen gun is different than that when the gun was entered
		if ( GunModel.currentGun != originalGun )
		{
			UIManager.DisplayConfirmationScene( backPromptMessage, null );
		
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Tears down in order: the temp part, the downloading scene, ghosting, the conflict check, the
	/// preview models, the member state, then MSRP, the UI, and finally the backpack save, which
	/// persists ownership changed through OwnedCheckToggled.
	/// </summary>
	public override void Exit()
	{
		base.Exit();
		
		Debug.Log( "[PartSelectMode] Exit()" );

		if( tempGunModelPart != null )
			tempGunModelPart.Destroy();
		tempGunModelPart = null;
		if( tempGunModelPartObj != null )
			GameObject.Destroy( tempGunModelPartObj );
		tempGunModelPartObj = null;
			
		// Disable the downloading
		UIManager.DisplayDownloadingScene( false, false );
		
		state = ModeState.Exitting;

		// By this point the Attach methods have made currentGun either the accepted copy or the
		// original.
		GunModel.currentGun.UnghostAllParts();
		GunModel.currentGun.CheckForConflicts();
 		foreach ( GunModelPart part in downloadedParts.Values )
		{
			part.Destroy();
		}

		// Cleanup member data
	    category = null; 
		originalPartInfo = null;
		parentPartInfo = null;
		selectedPartInfo = null;
		displayAvailableParts = null;
		currentlyDisplayedParts = null;
		currentItemOffset = 0;
		availableParts = null;
		this.comparer = null;

 		GunModel.currentGun.CalculateTotalMSRP();
		// Unload the mode's UI
		UnloadUI();
		
		Backpack.SavedOwnedLists();
	}
#endregion

#region Methods
	public void SetInitialCamera()
	{
		// For category "Stock" the key reads Cam_PART_<gun type>_Stock.
		CameraManager.SetTargetFromCameraSettings( PARTSELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + categoryName );
		CameraManager.TransitionToTarget( null, CustomCameraMode.Static, false );
	}
	
	protected override void LoadUI()
	{
		Debug.Log( "[PartSelectMode] LoadUI()" );
		UIScene initialScene = UIManager.LoadScene( initialSceneName, false, false );
		foreach ( SceneElementInformation element in initialScene.elements )
		{
			// Element names are split on '_' and the second segment gives the role, e.g.
			// "PartSelect_ConflictToggle" matches "ConflictToggle".
			string[] nameParts = element.element.name.Split( '_' );
			if ( nameParts.Length > 1 )
			{
				if ( nameParts[1] == "ConflictToggle" )
				{
					incompatibleButton = (UIButton)element.element;
					// "X" is how the button shows the toggle is on; it mirrors the static
					// hideIncompatible flag.
					if ( hideIncompatible )
					{
						incompatibleButton.SetDynamicText( "X" );
					}
					else 
					{
						incompatibleButton.SetDynamicText( string.Empty );
					}
				}
				else if ( nameParts[1] == "Title" ) 
				{
					element.element.SetDynamicText( "PART SELECT" );
				}
				else if ( nameParts[1] == "SortAscending" )
				{
					sortAscendingButton = (UIButton)element.element;
				}
				else if ( nameParts[1] == "SortDescending" )
				{
					sortDecendingButton = (UIButton)element.element;
				}
			}
		}
		
		infoScene = UIManager.LoadScene( infoSceneName, false, false );
		// The info panel starts hidden, and ShowPartInfoUI shows it once a part is selected.
		infoScene.hidden = true;
		foreach ( SceneElementInformation element in infoScene.elements )
		{
			if ( element.element != null && element.element.type == UIElementType.Button )
			{
				string[] nameParts = element.element.name.Split( '_' );
				// The owned check button is kept so ShowPartInfoUI and OwnedCheckToggled can use
				// its text as the owned flag.
				if ( nameParts.Length > 1 && nameParts[1].Equals( "OwnedCheck" ) )
				{
					ownedCheckButton = (UIButton)element.element;
				}
			}
		}

		imageSelectionScene = (ImageSelectScene)UIManager.LoadScene( imageSelectionSceneName, false, false );
		
		sortDropDown = (UIDropDown)UIManager.LoadScene( dropDownSceneName, false, false );
		
		// The first five entries are fixed. Choosing "Default" resets the comparer; other names
		// are matched against metadata display names in DropdownSelectionChanged.
		if (sortDropDown != null) {
			sortDropDown.AddSelection("Default", false);
			sortDropDown.AddSelection("MSRP", false);
			sortDropDown.AddSelection("Weight", false);
			sortDropDown.AddSelection("Manufacturer", false);
			sortDropDown.AddSelection("Newly Added", false);

			foreach(CategoryMetadata cm in category.relevantMetadata)
			{
				// Only metadata whose inSortList equals 1 becomes a sort option, and it is listed
				// under its display name.
				if(cm.inSortList == 1)
					sortDropDown.AddSelection(cm.displayName, false);
			}
		}
	}

	protected override void UnloadUI()
	{
		Debug.Log( "[PartSelectMode] UnloadUI()" );
		
		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( infoSceneName );
		UIManager.UnloadScene( imageSelectionSceneName );
		imageSelectionScene = null;
		// The dropdown is unloaded before its scene.
		sortDropDown.Unload();
		UIManager.UnloadScene( dropDownSceneName );
		sortDropDown = null;
		
		// Also closes the featured plus overlay that FilterAndSortParts may have opened.
		UIManager.ClosePartSelectOverlay();
	}

	/// <summary>
	/// Runs in stages: the part list query (XmlData), image information, LoadSpecifiedCategory,
	/// hero model creation (HeroModelData), then FilterAndSortParts. A web failure sets Failed and
	/// stops before any list is built, and Update then reports it.
	/// </summary>
	public IEnumerator DownloadPartsInformation()
	{
		float startTime = Time.realtimeSinceStartup;
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : START : startTime=" + startTime );
		
		// Set initial state
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene( true, false );
		
		DownloadRequest request = WebUtils.PartSelectListQuery( category.id );
		List<PartInformation> downloadedGunModelParts = new List<PartInformation>();
		float downloadStartTime = Time.realtimeSinceStartup;
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : DOWNLOAD START : downloadStartTime=" + downloadStartTime );
		// Results are appended to downloadedGunModelParts, but that list only decides whether to
		// fetch images. availableParts is built afterwards from the category by
		// CreatePartInformationList.
		yield return PartInformation.DownloadInformation( request, downloadedGunModelParts, true );
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : DOWNLOAD FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + ( Time.realtimeSinceStartup - downloadStartTime )  );
		if ( PartInformation.DownloadFailed() )
		{
			Debug.LogError( "[PartSelectMode] Failed to load part information from the web" );
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		// An empty result skips the image step.
		if (downloadedGunModelParts.Count > 0) {
			float downloadImageStartTime = Time.realtimeSinceStartup;
			Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : DOWNLOAD IMAGE START : downloadStartTime=" + downloadImageStartTime );
			yield return PartInformation.DownloadImageInformation(downloadedGunModelParts);
			Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : DOWNLOAD IMAGE FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + ( Time.realtimeSinceStartup - downloadImageStartTime )  );
		}

		// Load the part information available for the category
		float loadSpecificCategoryStart = Time.realtimeSinceStartup;
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : LOAD SPECIFIC CATEGORY START : loadSpecificCategoryStart=" + loadSpecificCategoryStart );
		// On failure the mode exits and the coroutine ends, so no hero models or list are made.
		if ( !LoadSpecifiedCategory() )
		{
			Debug.LogError( "[PartSelectMode] Unable to load PartSelectMode - Exiting to previous mode" );
			ModeManager.ExitCurrentMode( true );
			yield break;
		}
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : LOAD SPECIFIC CATEGORY FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + ( Time.realtimeSinceStartup - loadSpecificCategoryStart )  );
		
		// Create gun models for all hero parts
		downloadingState = DownloadingState.HeroModelData;
		bool hasHeroPart = false;
		foreach ( PartInformation partInfoIt in availableParts )
		{
			if ( partInfoIt == null || partInfoIt.isHeroPart == 0 )
			{
				continue;
			}
			
			hasHeroPart = true;
			// For id 42 with display name "Grip" the object is named "42_Grip_PartSelect".
			string gunModelPartName = partInfoIt.id + "_" + partInfoIt.displayName + "_PartSelect";
			GunModelPart newGunModelPart = GunModelPart.CreateInstance( gunModelPartName, null );
			newGunModelPart.SetPartInfo( partInfoIt );
			// Keyed by id, so two hero entries with the same id would make Dictionary.Add throw.
			downloadedParts.Add( partInfoIt.id, newGunModelPart );
			SceneUtils.ParentAndResetTransform( newGunModelPart.transform, SceneUtils.GetGunModelNodeTransform() );
			// Hero models are loaded hidden under the gun node, ready to be swapped in when
			// selected.
			newGunModelPart.ShowPart( false );
			newGunModelPart.LoadPrefab();
		}
		
		// If there was no hero part then mark the downloading as finished
		if ( !hasHeroPart )
		{
			UIManager.DisplayDownloadingScene( false, false );
			downloadingState = DownloadingState.Finished;	
		}
		
		// May start SelectFeaturedPlusPart when the original part was scratch.
		FilterAndSortParts();
		
		Debug.Log( "<color=yellow>[PartSelectMode]</color> DownloadPartsInformation : FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + ( Time.realtimeSinceStartup - startTime )  );
	}

	/// <summary>
	/// Callback for OEMManager.RetrieveProduct. It is ignored once the mode is no longer active.
	/// Success redraws the info panel for the current selection; failure replaces the price text.
	/// </summary>
	private void OnRetrieveOEMProductInfo( bool success )
	{
		Debug.Log( "<color=yellow>[PartSelectMode]</color> OnRetrieveOEMProductInfo" );
		if(IsModeActive() == false)
			return;
		if(success)
		{
			_hasRetrievedOEMProductInfo = true;
			if( selectedPartInfo != null )
			{
				ShowPartInfoUI( selectedPartInfo );
			}
		}else
		{
			OEMSetMSRPTextNotAvailable(selectedPartInfo);
		}
	}

	private void OEMSetMSRPTextNotAvailable(PartInformation _partInfo)
	{
		// Does nothing outside OEM. Otherwise every dynamic text element whose second name segment
		// is "Price" gets the not-available text.
		if(OEMManager.IsOEM() == false)
			return;
		foreach ( SceneElementInformation element in infoScene.elements )
		{
			UIElement uiElement = element.element;
			if ( uiElement == ownedCheckButton )
			{
				continue;
			}
			if ( uiElement.hasText && uiElement.dynamicText )
			{
				string[] nameParts = uiElement.name.Split( '_' );
				if ( nameParts.Length > 1 && nameParts[1].Equals( "Price" ) )
				{
					uiElement.SetDynamicText( OEMManager.Instance.GetProductMSRPNotAvailableText() );
				}
			}
		}
	}
#endregion

#region Updates
	public override void Update()
	{
		// Only the model loading states and Failed need per-frame work; other states are left
		// alone.
		switch ( downloadingState )
		{
			case DownloadingState.HeroModelData:
				{
					UpdateModelDownloading( true );
				}
				break;
				
			case DownloadingState.ModelData:
				{
					UpdateModelDownloading( false );
				}
				break;
		
			case DownloadingState.Failed:
				{
					Debug.LogWarning( "[PartSelectMode] Downloading Failed" );
					UIManager.DisplayDownloadingScene( false, false );
					// Moving to Idle makes the failure message appear only once.
					downloadingState = DownloadingState.Idle;
					
					// On WebUtils._CrackedDevice a different message is shown with a plain close
					// event, so the mode stays. The normal failure sends DownloadFailed, which
					// exits the mode.
					if ( WebUtils._CrackedDevice )
					{
						UIManager.DisplayMessageScene( downloadingCrackedMessage, "CloseMessageBox", string.Empty );
					}
					else
					{
						UIManager.DisplayMessageScene( downloadingFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty );
					}
				}
				break;	
		}
	}
	
	/// <summary>
	/// Polls every preview model each frame. The download is finished only when every model has
	/// loaded. Any failure removes the failed models, shows a message and sets Failed, so the next
	/// Update also runs the Failed branch.
	/// </summary>
	private void UpdateModelDownloading( bool _heroModel )
	{
		bool modelDownloadFinished = true;
		// Failed models are collected first and removed after the loop, because changing a
		// Dictionary while enumerating its Values throws.
		List<GunModelPart> failedModelList = new List<GunModelPart>();
		foreach ( GunModelPart gunModelPart in downloadedParts.Values )
		{
			if ( gunModelPart.modelLoaded )
			{
				continue;
			}
			
			modelDownloadFinished = false;
			if ( gunModelPart.loadFailed )
			{
				failedModelList.Add( gunModelPart );
			}
		}
		
		if ( failedModelList.Count > 0 )
		{
			foreach ( GunModelPart failedModel in failedModelList )
			{
				// Clears the selection so nothing later refers to a part whose model is gone.
				if ( failedModel.partInfo == selectedPartInfo )
				{
					selectedPartInfo = null;
				}
				
 				downloadedParts.Remove( failedModel.partInfo.id );
				failedModel.Destroy();
			}
			
			string failedModelEvent = null;
			if ( !_heroModel )
			{
				// A failed selected part discards the preview copy and puts the original gun back
				// on show.
				if ( GunModel.currentGun != originalGun && GunModel.currentGun != null )
				{
					GameObject.Destroy( GunModel.currentGun.gameObject );
				}
				GunModel.currentGun = originalGun;
				GunModel.currentGun.Show( true );
				
				failedModelEvent = DOWNLOADING_PART_FAILED_EVENT;
			}
			else
			{
				failedModelEvent = DOWNLOADING_HERO_PART_FAILED_EVENT;
			}
			
			UIManager.DisplayMessageScene( downloadingPartFailedMessage, failedModelEvent, string.Empty );
			downloadingState = DownloadingState.Failed;
		}
		else if ( modelDownloadFinished )
		{
			UIManager.DisplayDownloadingScene( false, false );
			downloadingState = DownloadingState.Finished;
		}
	}
#endregion

#region EventHandling
	/// <summary>
	/// Returns true when the event is consumed. NextEvent, PrevEvent, Buy, BuyClose and
	/// ExitFilterMode end with break and reach the final return false, as do unknown events.
	/// </summary>
	public override bool ProcessEvent( string _event, string _value, string _value2 )
	{
		Debug.Log( "[PartSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )" );
		switch ( _event )
		{
			case "NextEvent":
				Debug.Log( "[PartSelectMode] Go To Next List Items: " + _value );
				// From offset 0 this moves to 50; if that passes the end of the filtered list,
				// FilterAndSortParts wraps it back to 0.
				currentItemOffset += maxItemsPerScreen;
				FilterAndSortParts();
				break;
			case "PrevEvent":
				Debug.Log( "[PartSelectMode] Go To Prev List Items: " + _value );
				currentItemOffset -= maxItemsPerScreen;
				if ( currentItemOffset < 0 )
				{
					currentItemOffset = 0;
				}
				FilterAndSortParts();
				break;
			case SELECT_PART_EVENT:				
				Debug.Log( "[PartSelectMode] SelectPart: " + _value );
				int partID = -1;
				// Non-numeric or negative ids are ignored, but the event still counts as handled.
				if ( int.TryParse( _value, out partID ) && partID >= 0 )
				{
					SetSelectedPart( PartInformation.GetPartInformation( partID ) );
				}
				return true;
			case "InfoMode":
				{
					if ( selectedPartInfo == null )
					{
						return true;
					}
					
					// Does nothing without a selection. Entering PartInfoMode suspends this mode,
					// and Resume later rebuilds the list.
					PartInfoMode partInfoMode = (PartInfoMode)ModeManager.CreateMode( ModeType.PartInfo );
					partInfoMode.partInfo = selectedPartInfo;
					ModeManager.EnterMode( partInfoMode );
				}
				return true;
			case "Buy":
				{
					// setup the buy scene
					if (selectedPartInfo != null) {
						UIManager.DisplayBuyScene( ref selectedPartInfo.dealers, selectedPartInfo.displayName, selectedPartInfo.manufacturer.name, selectedPartInfo.category.name, selectedPartInfo.MSRPVal.ToString(), selectedPartInfo.isHeroPart, selectedPartInfo.id );
					}
				}
				break;
			case "BuyClose":
				{
					UIManager.CloseDealerBuyScene();
				}
				break;
			case "Select":
				// While the filter scene is open, Select, DropdownSelectionChanged and Expand are
				// forwarded to it instead.
				if (filterScene != null) {
					filterScene.ProcessEvent(_event, _value, _value2);
				} else {
					AttachSelectedPartAndExit();
				}
				return true;
			case "Remove":
				// If the preview has no real part in this category, returns to the original gun.
				// Otherwise it makes a fresh copy of the original and scratches or removes the
				// category part there. GameObject.Destroy takes effect at the end of the frame, so
				// currentGun can still be read on the next lines.
				UIManager.SelectPartSelectOverlay( false );
				if ( GunModel.currentGun != originalGun )
				{
					GameObject.Destroy( GunModel.currentGun.gameObject );
				}
				GunModelPart part = GunModel.currentGun.GetCategoryPart( category );
				if ( part == null || part.isScratchPart )
				{
					GunModel.currentGun = originalGun;
					GunModel.currentGun.Show( true );
					imageSelectionScene.SetSelectedButton( null );
					ShowPartInfoUI( null );
				}
				else
				{
					GunModel.currentGun = originalGun.CreateCopy();
					originalGun.Show( false );
					part = GunModel.currentGun.GetCategoryPart( category );
					if ( part != null )
					{
						GunModel.currentGun.ScratchOrRemovePart( part );
						imageSelectionScene.SetSelectedButton( null );
						ShowPartInfoUI( null );
					}
				}
				return true;
			case "CloseMessageBox":
				UIManager.CloseMessageScene();
				return true;
			case "ConfirmBoxResult":
				// The confirmation text tells which prompt was answered. Only the back prompt is
				// recognised: "Yes" keeps the preview, "No" restores the original, and both exit
				// the mode.
				string tempText = UIManager.GetConfirmationSceneText();
				UIManager.CloseConfirmationScene();
				switch ( tempText  )
				{
					case backPromptMessage:
						switch ( _value )
						{
							case "Yes":
								AttachSelectedPartAndExit();
								break;
							case "No":
								AttachOriginalPartAndExit();
								break;
						}
						break;
				}
				return true;
			case "OwnedCheckToggled":
				{
					if ( ownedCheckButton == null || selectedPartInfo == null )
					{
						return true;
					}
					
					Backpack backpack = UserInformation.backpack;
					if ( backpack == null )
					{
						return true;
					}
					
					// The button text doubles as the owned flag: "X" means owned, so a click on a
					// blank button adds the part and a click on "X" removes it.
					bool ownedSelected = !ownedCheckButton.text.Equals( "X" );
					if ( ownedSelected )
					{
						backpack.AddOwnedPart( selectedPartInfo );
						ownedCheckButton.SetDynamicText( "X" );
					}
					else
					{
						backpack.RemoveOwnedPart( selectedPartInfo );
						ownedCheckButton.SetDynamicText( string.Empty );
					}
					
					if ( imageSelectionScene != null )
					{
						imageSelectionScene.SetSelectedButtonOwnedIcon( selectedPartInfo.id.ToString(), ownedSelected );
					}
				}
				return true;
			case "IncompatibleToggled":
				{
					// Flips the static flag and rebuilds the list. Parts for which
					// PartCausesConflict returns true are then hidden.
					hideIncompatible = !hideIncompatible;
					if ( hideIncompatible )
					{
						incompatibleButton.SetDynamicText( "X" );
					}
					else
					{
						incompatibleButton.SetDynamicText( string.Empty );
					}
					FilterAndSortParts();
				}
				return true;
			case "EnterFilterMode":
				UIManager.LoadScene("Filter_Scene", false, false);
				// The filter scene is built from the full availableParts list and the current
				// filters. Filters take effect only after ApplyFilters and ExitFilterMode.
				filterScene = (FilterScene)UIManager.LoadScene("Filter_PanelScene", false, false);
				filterScene.CreateFromParts(availableParts, filters);
				UIManager.ClosePartSelectOverlay();
				return true;
			case "ExitFilterMode":
				filterScene.Unload();
				filterScene = null;
				// After the filter scenes are unloaded, the list scenes are unhidden and the list
				// is rebuilt with any applied filters.
				UIManager.UnloadScene("Filter_Scene");
				UIManager.UnloadScene("Filter_PanelScene");
				UIManager.HideScene(imageSelectionSceneName, false);
				UIManager.HideScene(initialSceneName, false);
				FilterAndSortParts();
				break;
			case "DropdownSelectionChanged":
				if (filterScene != null) {
					filterScene.ProcessEvent(_event, _value, _value2);
				} else if(sortDropDown != null) {
					string selection = sortDropDown.GetValue();
					// "Default" restores the comparer's default ordering.
					if(selection == "Default") {
						comparer.Reset();
					} 
					else {
						string dataType = string.Empty;
						string internalName = selection;
						
						// Looks up the data type and internal name through the display name.
						// Built-in names with no matching metadata, such as "MSRP", keep the
						// selection string and an empty data type.
						foreach(CategoryMetadata cm in category.relevantMetadata)
						{
							if(cm.displayName.Equals(selection))
							{
								dataType = cm.dataType;
								internalName = cm.name;
							}
						}
						
						// Hero, vendor-complete and conflict grouping are switched off so only the
						// chosen field orders the list; the current direction is kept.
						comparer.compareHeroParts = false;
						comparer.sortVendorCompleteParts = false;
						comparer.sortConflicts = false;
						comparer.SetComparisonField(internalName, comparer.descendingOrder, dataType);
					}
					FilterAndSortParts();
				}
				return true;
			case "SortOrderToggled":
				if(sortDropDown != null)
				{
					string selection = sortDropDown.GetValue();
					
					if(selection != "Default")
					{
						// The direction flips only for a non-default sort, and the two buttons
						// show whichever direction is active. The list is rebuilt in either case.
						comparer.descendingOrder = !comparer.descendingOrder;
						
						if(comparer.descendingOrder)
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
				FilterAndSortParts();				
				return true;
			case "ApplyFilters":
				// Replaces the filter list with the scene's filters but does not rebuild;
				// ExitFilterMode does that.
				ResetFilters();
				List<PartFilter> pftemp = filterScene.getFilters();
				foreach (PartFilter pf in pftemp) {
					foreach (string s in pf.filterValues) {
						Debug.Log("[PartSelectMode] adding filterField: " + pf.filterField + " value: " + s);
					}
					AddFilter (pf);
				}
				return true;
			case "Expand":
				if (filterScene != null) {
					filterScene.ProcessEvent(_event, _value, _value2);
				}
				return true;
			case DOWNLOADING_FAILED_EVENT:
				UIManager.CloseMessageScene();
				ModeManager.ExitCurrentMode( true );
				return true;
			case DOWNLOADING_HERO_PART_FAILED_EVENT:
			case DOWNLOADING_PART_FAILED_EVENT:
				UIManager.CloseMessageScene();
				return true;
			case "LoadPartURL":
				// The manufacturer page opens only for a valid manufacturer with a non-null url.
				if ( selectedPartInfo != null &&
					selectedPartInfo.manufacturer != null &&
					selectedPartInfo.manufacturer.valid )
				{
					string vendorLink = selectedPartInfo.manufacturer.url;
					if(vendorLink != null)
					{
						WebUtils.OpenUrl(vendorLink, "VendorLogo", true);
					}
				}
				return true;
			case "ReticlePopUp":
				ModeManager.Coroutine (UIManager.DisplayFullImageScene (selectedPartInfo.reticleImageFilename));
				return true;
			case "ReticleClose":
				UIManager.CloseFullImageScene();
				return true;
			case "OEM_BuyNow":
			{
				if(OEMManager.IsOEM())
				{
					// Creates an OEM cart holding only the selected part's id; the result is just
					// logged in onCreateCart.
					List<int> products = new List<int>() { selectedPartInfo.id };
					OEMManager.Instance.CreateCart(products
						, null
						, "Buy It Now"
						, onCreateCart);
				}
			}
				return true;
			default:
				return false;
		}
		return false;
	}
	void onCreateCart(bool success)
	{
		Debug.Log("<color=yellow>[PartSelectMode]</color> onCreateCart! success=" + success);
	}
#endregion

#region Selection
	/// <summary>
	/// Returns false when no parent part is known and the category cannot attach, or when there is
	/// no part list. Otherwise it records the original part, preselects it unless it is scratch or
	/// a selection exists, resolves the parent part, points every part info at a gun part, and
	/// resets the page.
	/// </summary>
	private bool LoadSpecifiedCategory()
	{
		// Check for no parent part and cannot attach to current gun
		if ( parentPartInfo == null && !GunModel.currentGun.CanAttachCategory( category ) )
		{
			Debug.LogWarning( "[PartSelectMode] Could not find a parent part that supports attaching part in the category: " + categoryName );
			return false;
		}
		
		availableParts = PartInformation.CreatePartInformationList( category );
		if ( availableParts == null )
		{
			Debug.LogError( "[PartSelectMode] Could not find any available parts for category: " + categoryName + "\nExiting current mode" );
			return false;
		}

		// Move the gun back to its normal position - parts that are scratched could cause the gun to be off-center
		GunModel.currentGun.MoveToNormalPosition();
				
		Debug.Log( "[PartSelectMode] GhostAllPartsExcept " + category.name );
		GunModelPart gunModelPart = null;
		// On first entry the current gun is the original. After a resume, currentGun may be a
		// preview copy, so originalPartInfo is set and the original gun is consulted instead.
		if(originalPartInfo == null)
			gunModelPart = GunModel.currentGun.GetCategoryPart( category );
		else
			gunModelPart = originalGun.GetCategoryPart( category );
		
		// If there was an original part then set state based on that
		if ( gunModelPart != null )
		{
			originalPartInfo = gunModelPart.partInfo;
			originalPartIsScratch = gunModelPart.isScratchPart;
			if ( !originalPartIsScratch && selectedPartInfo == null )
			{
				SetSelectedPart( originalPartInfo );
			}
		}
				
		// If there is no parent part info then try to find a parent part
		if ( gunModelPart == null )
		{
			if ( parentPartInfo == null )
			{
				// For category "Stock" the mount point name is "MNT_Stock".
				GunModelPart parentPart = GunModel.currentGun.GetPartWithMountPointByName( "MNT_" + category.name );
				if ( parentPart != null )
				{
					parentPartInfo = parentPart.partInfo;
				}
			}
			
			if ( parentPartInfo == null )
			{
				Debug.LogError( "[PartSelectMode] Parent part and original part are both null" );
				// Both the original part and the parent are unknown, so there is nothing to attach
				// to.
				ModeManager.ExitCurrentMode( true );
				return false;
			}
		}
		else
		{
			GunModelPart parentPart = gunModelPart.GetParentPart();
			if( parentPart != null)
			{
				parentPartInfo = parentPart.partInfo;
			}
		}
		
		// Handle temporary part info creation
		foreach ( PartInformation partInfo in availableParts )
		{
			// Uses the Unity object bool conversion, which treats a destroyed or missing part as
			// false.
			if( gunModelPart )
			{
				partInfo.gunModelPart = gunModelPart;
			}
			else
			{
				partInfo.gunModelPart = tempGunModelPart;
				// parentPartInfo is non-null here, because the branch above returned false when it
				// stayed null.
				partInfo.gunModelPart.parentPart = parentPartInfo.gunModelPart;
				// the temp part might have a scratch version of the same category from a previous part select that
				// had a part with that spot
				partInfo.gunModelPart.isScratchPart = false;
			}
		}
		
		// Setup the display lists
		displayAvailableParts = new List<PartInformation>();
		currentlyDisplayedParts = new List<PartInformation>();
		currentItemOffset = 0;
		
		return true;
	}
	
	/// <summary>
	/// Runs in two passes. The first pass excludes parts for OEM rules, user filters, hidden
	/// conflicts and GUNSTRUCTION_FREE with an invalid manufacturer, then sorts the rest. The
	/// second pass builds the page. defaultSorting tracks whether the featured plus overlay may
	/// show.
	/// </summary>
	private void FilterAndSortParts()
	{
		displayAvailableParts.Clear();
		currentlyDisplayedParts.Clear();

		bool defaultSorting = true; // Set the flag for default sorting

		//Setup the filtered and sorted results list
		foreach ( PartInformation partInfo in availableParts )
		{
			if ( partInfo == null )
			{
				continue;
			}
			
			bool addToResults = true;
			
			//If this is OEM may the part information is illegal to be included, the just filter it out
			if(OEMManager.IsOEM() && !OEMManager.Instance.ShouldIncludeInSelectList(partInfo.id,true))
			{
				addToResults = false;
			}
			
			if (filters != null) {
				foreach (PartFilter pf in filters) {
					if (pf == null) {
						continue;
					}
					// If a filter is applied - do not use default sorting
					defaultSorting = false;
					// A true result means the filter rejects the part.
					if (pf.FilterPartInformation(partInfo)) {
						addToResults = false;
						break;
					}
				}
			}
			
			if (addToResults && hideIncompatible)
			{
				if ( GunModel.currentGun.PartCausesConflict( partInfo, false ) ) 
				{
					addToResults = false;
				}
				// If we are hiding incompatible - do not use default sorting
				defaultSorting = false;
			}
			
			if(UIManager.GUNSTRUCTION_FREE && partInfo.manufacturer.valid == false)
			{
				addToResults = false;
			}
			
			if ( addToResults )
			{
				displayAvailableParts.Add( partInfo );
				// Whenever a parent is known, every listed part is pointed at the shared temp
				// part, replacing the assignment made in LoadSpecifiedCategory.
				if (parentPartInfo != null) 
				{
					partInfo.gunModelPart = tempGunModelPart;
					tempGunModelPart.parentPart = parentPartInfo.gunModelPart;	
				}
			}
		}
				
		if(comparer != null) // sort the results
		{
			displayAvailableParts.Sort(comparer);
			// A comparer set to a chosen field also turns off default sorting.
			if (!comparer.defaultSort) {
			defaultSorting = false;
			}
		}

		bool addItems = false;
		int partCount = 0;
		int heroPartCount = 0; // can still exceed maxitems, need to manage centering
		
		//Cut off the list of parts at the max size
		if( currentItemOffset >= displayAvailableParts.Count )
		{
			currentItemOffset = 0;
		}
		
		// Featured plus, hero and selected parts are pinned: always added and counted in
		// heroPartCount. Other parts join when their position is at least the offset and fewer
		// than maxItemsPerScreen unpinned parts are on the page. With offset 50, the unpinned
		// parts at positions 50 to 99 are shown along with every pinned part.
		for ( int partIndex = 0; partIndex < displayAvailableParts.Count; ++partIndex )
		{
			PartInformation partInfo = displayAvailableParts[partIndex];
			if ( partInfo == null )
			{
				continue;
			}
		
			
			if ( partInfo.isFeaturedPlus )
			{
				currentlyDisplayedParts.Add( partInfo );
				heroPartCount++;
			}
			else if ( partInfo.isHeroPart > 0 )
			{
				currentlyDisplayedParts.Add( partInfo );
				heroPartCount++;
			}
			else if ( selectedPartInfo != null && selectedPartInfo == partInfo )
			{
				currentlyDisplayedParts.Add( partInfo );
				heroPartCount++;
			}
			else if ( partCount >= currentItemOffset && (currentlyDisplayedParts.Count - heroPartCount) < maxItemsPerScreen )
			{
				currentlyDisplayedParts.Add( partInfo );
			}
			
			
			partCount++;
			//Set Flag for spacing of UIImageButtons
			if (( currentlyDisplayedParts.Count - heroPartCount ) >= maxItemsPerScreen && partCount < displayAvailableParts.Count )
			{
				addItems = true;
			}
			
		}
		
		bool enableDecrement = (currentItemOffset != 0);
		imageSelectionScene.AddParts( SELECT_PART_EVENT, currentlyDisplayedParts, addItems, enableDecrement );
		// The selection may be filtered off the page, in which case SetSelectedButton fails and
		// the info panel is hidden.
		if ( selectedPartInfo != null )
		{		
			if ( imageSelectionScene.SetSelectedButton( selectedPartInfo.id ) )
			{
				ShowPartInfoUI( selectedPartInfo );
			}
			else
			{
				ShowPartInfoUI( null );
			}
		}
		else
		{
			ShowPartInfoUI( null );
		}
		
		// The overlay shows only with default ordering and a featured plus part in first place.
		// When the original slot was scratch, that part is also selected automatically.
		if ( defaultSorting && currentlyDisplayedParts.Count > 0 )
		{
			PartInformation partInfo = currentlyDisplayedParts[0];
			if ( partInfo.isFeaturedPlus )
			{
				bool hasConflict = GunModel.currentGun.PartCausesConflict( partInfo, false );
				UIManager.DisplayPartSelectOverlay( partInfo.image, new UIEvent( SELECT_PART_EVENT, partInfo.id.ToString() ), hasConflict );
				
				// If the original part was scratched go ahead and select the featured plus part
				if ( originalPartIsScratch )
				{
					ModeManager.Coroutine( SelectFeaturedPlusPart( partInfo.id ) );
				}
			}
		}
		else
		{
			UIManager.ClosePartSelectOverlay();
		}
	}
	
	// This coroutine is used when a GunModelPart is marked as scratch and a featured plus part is found
	// It selects the featured plus part after a short delay on the first screen in order to not confuse the user
	public IEnumerator SelectFeaturedPlusPart( int _partID )
	{
		UIManager.SelectPartSelectOverlay( true );
		yield return new WaitForSeconds( 1.25f );
		// Routes through ProcessEvent so the same id parsing and selection path is used; the wait
		// is in scaled game time.
		ProcessEvent( SELECT_PART_EVENT, _partID.ToString(), null );
	}
	
	/// <summary>
	/// Recomputes the gun MSRP and hides the panel when no part is given. Otherwise it syncs the
	/// owned button, gathers the metadata to show, then updates each info element by name: buy
	/// buttons, logos, reticle, and text fields keyed by the second name segment or a numbered
	/// suffix.
	/// </summary>
	private void ShowPartInfoUI( PartInformation _partInfo )
	{
		GunModel.currentGun.CalculateTotalMSRP();
		
		if ( _partInfo == null )
		{
			infoScene.hidden = true;
			return;
		}
		
		if ( ownedCheckButton != null ) 
		{
			// The owned toggle reflects the selected part, not _partInfo, and is hidden without a
			// selection or a backpack.
			if ( selectedPartInfo == null || UserInformation.backpack == null )
			{
				ownedCheckButton.hidden = true;
			}
			else
			{
				Backpack backpack = UserInformation.backpack;
				if ( backpack != null )
				{
					if ( backpack.OwnsPart( selectedPartInfo ) )
					{
						ownedCheckButton.SetDynamicText( "X" );
					}
					else
					{
						ownedCheckButton.SetDynamicText( string.Empty );
					}
				}
			}
		}
		
		List<string> metadataDisplayNames = new List<string>();
		List<string> metadataValues = new List<string>();
		// Only entries with a non-negative displayOrder and a value are kept, so the lists are
		// compacted: Category03 shows the third entry present, not the third in metadata order.
		foreach ( CategoryMetadata entry in category.relevantMetadata )
		{
			if ( entry.displayOrder < 0 )
			{
				continue;
			}
			
			string metadataValue = _partInfo.GetMetadataValue( entry.name );
			if ( metadataValue != null )
			{
				metadataDisplayNames.Add( entry.displayName );
				metadataValues.Add( metadataValue );
			}
		}
		
		foreach ( SceneElementInformation element in infoScene.elements )
		{
			UIElement uiElement = element.element;
			if ( uiElement == ownedCheckButton)
			{
					continue;
			}
			// Buy_OEM is shown only under OEM and is disabled when the product cannot be bought
			// now. Other Buy elements are hidden when the part has no dealers or when running as
			// OEM.
			if ( uiElement.name.StartsWith( "Buy" ) )
			{
				switch(uiElement.name)
				{
					case "Buy_OEM":
					{
						uiElement.hidden = true;
						if(OEMManager.IsOEM())
						{
							UIButton oemBuy = (UIButton)uiElement;
                            if (oemBuy != null)
                            {
                                oemBuy.hidden = false;
                                oemBuy.Disabled = !OEMManager.Instance.CanBuyProductNow(selectedPartInfo.id,true);
                            }
						}
					}
					break;
					default:
					{
						uiElement.hidden = false;
						if ( _partInfo.dealers == null || _partInfo.dealers.Count == 0 )
						{
							uiElement.hidden = true;
						}
						else if(OEMManager.IsOEM())
						{
							uiElement.hidden = true;
						}
					}
					break;
				}
			}
			switch ( uiElement.name )
			{
				case "PartSelect_VendorLogo":
					{
						if (!_partInfo.manufacturer.valid)
						{
							uiElement.hidden = true;
							break;
						}
						Texture2D gunLogo = null;
						if ( _partInfo.manufacturer != null )
						{
							gunLogo = _partInfo.manufacturer.GetLogo();
						}
						
						if ( gunLogo != null )
						{
							uiElement.SetDynamicLabel( gunLogo, true, true, true);
							uiElement.hidden = false;
						}
						else
						{
							uiElement.hidden = true;
						}						
					}
					break;
				// Depends on the selected part rather than _partInfo.
				case "PartSelect_ManufacturerLogoFrame": // only show the frame if we have a manufacturer information and the name is not no manufacturer
				{
					if(selectedPartInfo != null && selectedPartInfo.manufacturer != null && selectedPartInfo.manufacturer.valid)
					{
						uiElement.hidden = false;
					} 
					else
					{
						uiElement.hidden = true;
					}
				}
					break;
				case "PartSelect_ReticleBackdrop":
					uiElement.hidden = true;
					// The backdrop and the reticle image are both shown only when the part has a
					// reticle image.
					if ( _partInfo.reticleImage != null )
					{
						uiElement.hidden = false;
					}
					break;
				case "PartSelect_Reticle":
					uiElement.hidden = true;
					if ( _partInfo.reticleImage != null )
					{
						UILabel uiLabel = (UILabel)uiElement;
						uiLabel.SetDynamicLabel( _partInfo.reticleImage, true, true, true );
						uiElement.hidden = false;
					}
					break;
			}
			if ( uiElement.hasText && uiElement.dynamicText )
			{
				string[] nameParts = uiElement.name.Split( '_' );
				if ( nameParts.Length > 1 && nameParts[1].Equals( "CategoryName" ) )
				{
					uiElement.SetDynamicText( categoryName );
				}
				else if ( nameParts.Length > 1 && nameParts[1].Equals( "PartName" ) )
				{
					uiElement.SetDynamicText( _partInfo.displayName );
				}
				else if ( nameParts.Length > 1 && nameParts[1].Equals( "Price" ) )
				{
					uiElement.SetDynamicText( _partInfo.MSRPDisplay );
				}
				else if ( nameParts.Length > 1 && nameParts[1].Equals( "Manufacturer" ) )
				{
					if ( _partInfo.manufacturer != null )
					{
						uiElement.SetDynamicText( _partInfo.manufacturer.name );
					}
				}
				else if ( nameParts.Length > 1 && nameParts[1].Equals( "Weight" ) )
				{
					// Weight is in ounces. 40 oz gives (int)(40/16)=2 and 40%16=8, so "2 lbs 8.00
					// oz". Exactly 16 oz stays "16.00 oz" because the test is strictly greater.
					float weightInOunces = _partInfo.weight;
					string weightDisplay = null;
					if ( weightInOunces > 16 )
					{
						weightDisplay = ( (int)( weightInOunces / 16 ) ).ToString( "0" ) + " lbs " + ( weightInOunces % 16 ).ToString( "0.00" ) + " oz";
					}
					else
					{
						weightDisplay = weightInOunces.ToString( "0.00" ) + " oz";
					}
					
					uiElement.SetDynamicText( weightDisplay );
				}
				else if( uiElement.name.Equals( "PartSelect_OutOfStock_OEM" ))
				{
					uiElement.hidden = true;
					if(OEMManager.IsOEM())
					{
						// The out-of-stock header is shown only under OEM and only when the header
						// text is not empty.
						string headerText = OEMManager.Instance.GetProductSelectHeaderText(selectedPartInfo.id,true);
						if(string.IsNullOrEmpty(headerText) == false)
						{
							uiElement.hidden = false;
							uiElement.SetDynamicText(headerText);
						}
					}
				}
				else
				{
					int listIndexEnd = uiElement.name.Length;
					// The last two characters are the 1-based slot: "PartSelect_Field03" gives
					// "03", then 3, then list index 2. A name without a numeric suffix logs a
					// warning, and the loop moves on to the next element.
					string valueIndexString = uiElement.name.Substring( ( listIndexEnd - 2 ), 2 );
					int valueIndex = -1;
					if ( !int.TryParse( valueIndexString, out valueIndex ) || valueIndex < 0 )
					{
						Debug.LogWarning( "[PartSelectMode] Unable parse int in element name " + uiElement.name );
						continue;
					}
					valueIndex--; // subtract one because list is zero based and element 01 should point at list 00
					 
					if ( uiElement.name.StartsWith( "PartSelect_Category" ) )
					{
						if ( valueIndex < metadataDisplayNames.Count )
						{
							uiElement.SetDynamicText( metadataDisplayNames[valueIndex] );
						}
						else
						{
							uiElement.SetDynamicText( string.Empty );
						}
					}
					else if ( uiElement.name.StartsWith( "PartSelect_Field" ) )
					{
						if ( valueIndex < metadataValues.Count )
						{
							uiElement.SetDynamicText( metadataValues[valueIndex] );
						}
						else
						{
							uiElement.SetDynamicText( string.Empty );
						}
					}
				}
			}
		}
		
		infoScene.hidden = false;
	}
	
	/// <summary>
	/// Destroys every preview model first, hero models included; a null part stops after that.
	/// Otherwise it records the selection, updates the overlay, info panel and prompt, then
	/// rebuilds the preview. Reselecting a non-scratch original shows the original gun again. Any
	/// other part goes into a fresh copy of the original, with a model that is loaded on demand.
	/// </summary>
	public void SetSelectedPart( PartInformation _partInfo )
	{
		// Handle downloaded gun models
 		foreach ( GunModelPart part in downloadedParts.Values )
		{
			part.Destroy();
		}
		downloadedParts.Clear();

		if ( _partInfo == null )
		{
			return;
		}
		
		AnalyticsManager.Instance.PartSelected(GunModel.currentGun.gunType, _partInfo);
		
		if(OEMManager.IsOEM())
			OEMManager.Instance.RetrieveProduct(_partInfo.id,true,OnRetrieveOEMProductInfo);
		selectedPartInfo = _partInfo;
		if ( _partInfo.isFeaturedPlus )
		{
			UIManager.SelectPartSelectOverlay( true );
		}
		else
		{
			UIManager.SelectPartSelectOverlay( false );
		}
		if ( imageSelectionScene.SetSelectedButton( selectedPartInfo.id ) )
		{
			ShowPartInfoUI( selectedPartInfo ); 
		}
		else
		{
			ShowPartInfoUI( null );
		}
		
		// handle select prompts
		string selectPrompt = _partInfo.GetMetadataValue( "SelectPrompt" );
		if (selectPrompt != null) {
			UIManager.DisplayMessageScene(selectPrompt, "CloseMessageBox", string.Empty);
		}

		// Destroy the current gun model if its not the original gun
		if ( GunModel.currentGun != null && GunModel.currentGun != originalGun )
		{
			// Each selection starts from a new copy, so the previous preview copy is discarded.
			GameObject.Destroy( GunModel.currentGun.gameObject );
		}
			
		// If the select part is the original part and its not scratched simply do nothing more
		if ( _partInfo == originalPartInfo && !originalPartIsScratch )
		{
			GunModel.currentGun = originalGun;
			GunModel.currentGun.Show( true );
			GunModel.currentGun.CalculateTotalMSRP();
			return;
		}

		// Otherwise swap in the new part
		GunModel.currentGun = originalGun.CreateCopy();
		// The original is hidden, not destroyed, so it can be restored on "No", Remove or a load
		// failure.
		originalGun.Show( false );
		if ( originalPartInfo != null )
		{
			GunModelPart originalGunModelPart = GunModel.currentGun.GetPart( originalPartInfo );
			if ( originalGunModelPart != null )
			{
				// Hides the old part in the copy while the new model loads; SwapOrAddSelectedPart
				// replaces it afterwards.
				originalGunModelPart.ShowPart( false );
			}
		}
		
		// Check if the part is already downloaded
		if ( downloadedParts.ContainsKey( _partInfo.id ) )
		{
			SwapOrAddSelectedPart( downloadedParts[_partInfo.id] );
			return;
		}
		
		// If the part is not already downloaded create an empty gun model part to download the information
		GunModelPart newGunModelPart = GunModelPart.CreateInstance( _partInfo.displayName, null );
		newGunModelPart.SetPartInfo( _partInfo );
		newGunModelPart.ShowPart( false );
		// SwapOrAddSelectedPart runs when loading finishes and puts the model into the current
		// copy.
		newGunModelPart.loadFinishedCb += SwapOrAddSelectedPart;
		downloadedParts.Add( _partInfo.id, newGunModelPart );
		SceneUtils.ParentAndResetTransform( newGunModelPart.transform, SceneUtils.GetGunModelNodeTransform() );
		// Switches Update to watching this model, so a failed load restores the original gun.
		downloadingState = DownloadingState.ModelData;
		newGunModelPart.LoadPrefab();
		UIManager.DisplayDownloadingScene( true, true );
	}

	/// <summary>
	/// Puts an instantiated clone into the gun, so the loaded model stays in downloadedParts and is
	/// destroyed with it later. It swaps out the original part when the current gun still has it;
	/// otherwise it attaches the clone under the parent part. With neither, it only logs an error.
	/// </summary>
	private void SwapOrAddSelectedPart( GunModelPart _selectedPart )
	{
		GunModelPart tempPart = (GunModelPart)GameObject.Instantiate( _selectedPart );
		tempPart.name = _selectedPart.name;
		tempPart.FinishCopying( _selectedPart );
		
		if ( originalPartInfo != null )
		{
			GunModelPart originalPart = GunModel.currentGun.GetPart( originalPartInfo );

			if ( originalPart != null )
			{
				GunModel.currentGun.SwapParts( originalPart, tempPart );
				GunModel.currentGun.CheckForConflicts();
				GunModel.currentGun.CalculateTotalMSRP();
				return;
			}
		}
		
		if ( parentPartInfo != null )
		{
			GunModelPart parentPart = GunModel.currentGun.GetPart( parentPartInfo );
			
			// try to find another potential parent on the current part			
			if( !tempPart.AttachToPossibleParentPart( parentPart ) )
			{
				Debug.LogWarning("[GunModel] Failed to attach swap part to original part's parent part");
			}
			
			GunModel.currentGun.AddGunModelPart( tempPart );
			GunModel.currentGun.CheckForConflicts();
			GunModel.currentGun.CalculateTotalMSRP();
			return;
		}
		
		Debug.LogError( "[PartSelectMode] SwapOrAddSelectedPart - no valid original part or parent part found" );
	}
	
	/// <summary>
	/// Keeps the preview: the copy takes the original's name and the original is destroyed, then
	/// the mode exits.
	/// </summary>
	public void AttachSelectedPartAndExit()
	{
		//make sure to rename it to the original game object
		//so that when it is changed or reloaded from the world it is seamless
		if ( GunModel.currentGun != originalGun )
		{			
			GunModel.currentGun.name = originalGun.name;
			GameObject.Destroy( originalGun.gameObject );
		}
		
		AnalyticsManager.Instance.PartAttached(GunModel.currentGun.gunType, selectedPartInfo);
		
		GunModel.currentGun.UnghostAllParts();
		GunModel.currentGun.CalculateTotalMSRP();
		ModeManager.ExitCurrentMode( true );
	}
	
	/// <summary>
	/// Discards any preview copy, puts the original gun back and exits.
	/// </summary>
	public void AttachOriginalPartAndExit()
	{
		if ( GunModel.currentGun != originalGun )
		{
			GameObject.Destroy( GunModel.currentGun.gameObject );
			GunModel.currentGun = originalGun;
		}
		GunModel.currentGun.UnghostAllParts();
		GunModel.currentGun.CalculateTotalMSRP();
		ModeManager.ExitCurrentMode( true );
	}
#endregion
}
