/*
 * Runs a screen that lists newly available gun parts and bundles and shows details for the one
 * selected. On Enter or Resume it hides the current gun, sets the camera, loads three UI scenes
 * and starts DownloadPartsInformation. That coroutine fetches an XML list, loads each entry's
 * image from an asset bundle, fills the image-selection scene and selects the first entry through
 * SetSelectedPart. The shared downloadingState field ties the coroutines to Update: coroutines set
 * it, and Update shows the failure message when it reaches Failed. ProcessEvent handles UI events
 * such as picking another entry, buying, opening the info modes or opening the manufacturer's URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class NewPartsMode : Mode
{
    private const string initialSceneName = "NewPartsSelect_Scene";
	private const string infoSceneName = "NewPartsSelectInfoBox_Scene";
	private const string imageSelectionSceneName = "NewPartsImageSelection_PanelScene";

	private const string initialCameraName = "Cam_MainerMenu";
	
	private const string SELECT_PART_EVENT = "SelectPart";

	private const string backPromptMessage = "ACCEPT CHANGES?";

	private const string downloadingFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
    private const string downloadingCrackedMessage = "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD PART.";
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
	private const string DOWNLOADING_HERO_PART_FAILED_EVENT = "HeroPartDownloadFailed";
	private const string DOWNLOADING_PART_FAILED_EVENT = "PartDownloadFailed";
	
	/// <summary>
	/// Both lists are reset to null when the mode is suspended or exited.
	/// </summary>
	private List<PartInformation> availableParts = null;
	private List<PartInformation> displayAvailableParts = null;
	private UIScene infoScene = null;
	private ImageSelectScene imageSelectionScene = null;

    /// <summary>
    /// Rebuilt by DownloadPartsInformation, and passed by ref to the image-selection scene.
    /// ProcessEvent searches it to learn whether a chosen id is a bundle.
    /// </summary>
    private List<NewPartListInfo> downloadedNewPartList = new List<NewPartListInfo>();

	/// <summary>
	/// SetSelectedPart clears both selections before each download, so normally at most one of them
	/// is non-null. Buy, Info and LoadPartURL check the part first, then the bundle.
	/// </summary>
	private BundleInformation selectedBundleInfo = null;	
	private PartInformation selectedPartInfo = null;
	
	/// <summary>
	/// Keyed by part id, as the removal in UpdateModelDownloading shows. Suspend and Exit destroy
	/// every part held here.
	/// </summary>
	private Dictionary<int, GunModelPart> downloadedParts = new Dictionary<int, GunModelPart>();

	static Dictionary<string, int> FixManDict;

	public NewPartsMode()
		:base(ModeType.NewPartsMode)
	{
	}
	
	// Public Functions
	public override void Enter()
	{
		base.Enter();
		Debug.Log("[NewPartsMode] Enter()");
	
		// The gun is hidden so that only the new-parts UI is shown while this mode is active.
		GunModel.currentGun.Show(false);
		
		SetInitialCamera();
		LoadUI();

		// The download runs as a coroutine, so the state below becomes Active before any
		// information has arrived.
		ModeManager.Coroutine(DownloadPartsInformation());

		state = ModeState.Active;
	}
	
	/// <summary>
	/// Destroys the loaded 3D parts and drops the part lists before unloading the UI. Resume
	/// therefore has to download everything again.
	/// </summary>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[NewPartsMode] Suspend()");
		
		// Unload 3D parts
		foreach(GunModelPart part in downloadedParts.Values)
		{
			part.Destroy();
		}
		downloadedParts.Clear();
		
        displayAvailableParts = null;
        availableParts = null;

        UnloadUI();
		
		state = ModeState.Suspended;
	}
	
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[NewPartsMode] Resume()");
		
		// Resume repeats Enter's steps, because Suspend released the UI and the data.
		GunModel.currentGun.Show(false);
		
		SetInitialCamera();
		LoadUI();

		ModeManager.Coroutine(DownloadPartsInformation());

		state = ModeState.Active;
	}
	
	/// <summary>
	/// Exit is refused while a download is in progress, or while the mode is Suspended or already
	/// Exitting.
	/// </summary>
	public override bool CanExit()
	{
		Debug.Log("[NewPartsMode] CanExit()");
		if (IsDownloading()) {
			return false;
		}
		
		if(state != ModeState.Active) {
			return false;
		}		
		return true;
	}
	
	public override void Exit()
	{
		base.Exit();
		
		Debug.Log("[NewPartsMode] Exit()");
		
		// Hides the downloading overlay in case a coroutine left it on screen.
		UIManager.DisplayDownloadingScene(false,false);

		state = ModeState.Exitting;
		
		// Unload 3D parts
		foreach(GunModelPart part in downloadedParts.Values)
		{
			part.Destroy();
		}
		
        displayAvailableParts = null;
        availableParts = null;

        UnloadUI();
	}

	public void SetInitialCamera()
	{
		// Places the camera target from the named settings and snaps there at once instead of
		// moving. StaticMode is then applied.
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		
		CameraManager.SnapToTarget(false);
		CameraManager.StaticMode();
	}

	protected override void LoadUI()
	{
		Debug.Log("[NewPartsMode] LoadUI()");
		
		// Element names are split on underscores and the second piece picks the element's role.
		// For example, "NewPartsSelect_Title" gives "Title" and receives the mode's heading. Names
		// without an underscore are skipped.
		UIScene initialScene = UIManager.LoadScene(initialSceneName, false, false);
		foreach(SceneElementInformation element in initialScene.elements) {
			string[] namePieces = element.element.name.Split('_');
			if(namePieces.Length <= 1) {
				continue;
			}
			switch(namePieces[1]) {
			case "Title":
				element.element.SetDynamicText("NEW PARTS MODE");
				break;
			}
		}
		
		// The info box starts hidden and is shown only when ShowPartInfoUI or ShowBundleInfoUI has
		// data to display.
		infoScene = UIManager.LoadScene(infoSceneName, false, false);
		infoScene.hidden = true;
		foreach(SceneElementInformation element in infoScene.elements) {
			if(element.element != null && element.element.type == UIElementType.Button) {
			}
		}
	
		// The cast requires the scene loaded under this name to be an ImageSelectScene.
		imageSelectionScene = (ImageSelectScene)UIManager.LoadScene(imageSelectionSceneName, false, false);
	}
	
	protected override void UnloadUI()
	{
		Debug.Log("[NewPartsMode] UnloadUI()");
		
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(imageSelectionSceneName);
		// Only the image-selection reference is cleared; infoScene keeps its reference after its
		// scene is unloaded.
		imageSelectionScene = null;
    }

    public IEnumerator DownloadImages()
    {
        // Fetches the bundle that holds the preview images for the entries in
        // downloadedNewPartList.
        BundleDownloadRequest request = WebUtils.ImageBundleQuery("ExportedNewParts");

        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        // If the bundle fails to download, the method stops and leaves every entry's image unset;
        // the caller still goes on to fill the selection scene.
        if (!request.Success) {

            Debug.LogError("[NewPartsMode] DownloadImages failed to load! Error=" + request.Error);
            yield break;
        }

        foreach (NewPartListInfo info in downloadedNewPartList)
        {
            Texture2D partTexture = request.LoadTexture2D(info.fileName);
            if (partTexture == null)
            {
                Debug.LogWarning("[NewPartsMode] Failed to load gun model part image (" + info.fileName + ") from the bundle ");
                // An entry whose file is not in the bundle gets the shared missing-part image, so
                // every entry ends up with some texture.
                info.image = UIManager.missingPartImage;
            }
            else
            {
                info.image = partTexture;
            }
            
        }

        //making sure the bundle is cleaned up
        if (request != null)
        {
            // CleanUp runs only after every texture has been taken from the bundle.
            request.CleanUp();
        }
    }

    public IEnumerator DownloadPartsInformation()
	{
		Debug.Log("[NewPartsMode] DownloadPartsInformation");
		// Setting XmlData makes no change in Update; only the Failed state triggers the error path
		// there.
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene(true, false);

        downloadedNewPartList.Clear();

        DownloadRequest request = WebUtils.NewPartListQuery();

        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        // A null root or one with no children sets Failed, and Update then hides the downloading
        // scene and shows the failure message.
        XmlNode rootNode = XML.LoadRootXmlNode(request.Text, "NewPartList");
        if (rootNode == null || rootNode.ChildNodes.Count == 0) {
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        foreach (XmlNode node in rootNode.ChildNodes) {
            // Children that are not valid "Item" nodes are skipped, and the rest of the list is
            // still read.
            if (XML.InvalidXmlNode(node, "Item"))
                continue;  //File is not valid

            NewPartListInfo info = new NewPartListInfo();

            String typeValue = node.Attributes["type"].Value;
            // Only the exact value "bundle" marks an entry as a bundle; any other type is treated
            // as a single part.
            if (typeValue.Equals("bundle")) {
                info.isBundle = true;
            }
            else
            {
                info.isBundle = false;
            }
            info.id = int.Parse(node.Attributes["id"].Value);
            info.name = node.Attributes["name"].Value;

            foreach (XmlNode child in node.ChildNodes) {
                switch (child.Name) {
                    case "Category":
                        info.category = child.InnerText;
                        break;
                    case "Manufacturer":
                        int manuId = -1;
                        // int.TryParse leaves manuId at 0 when parsing fails, so GetManufacturer
                        // is called with 0 after the warning is logged.
                        if (!int.TryParse(child.InnerText, out manuId)) {
                            Debug.LogWarning("[NewPartsMode] Unable to parse manufacturer id " + child.InnerText + " for part " + info.name);
                        }
                        info.manufacturer = Manufacturer.GetManufacturer(manuId);
                        break;
                    case "Filename":
                        info.fileName = child.InnerText;
                        break;
                    case "Description":
                        info.desc = child.InnerText;
                        break;
                    // Unknown child elements are ignored, so fields missing from an item keep
                    // their default values.
                    default:
                        break;
                }
            }
            downloadedNewPartList.Add(info);
        }

        // Fails when every item was skipped. This check also makes the [0] access below safe.
        if (downloadedNewPartList.Count == 0) {
            downloadingState = DownloadingState.Failed;
            yield break;
        }

        // The images are loaded first so that each entry already has its texture when the list
        // reaches AddNewParts.
        yield return ModeManager.Coroutine(DownloadImages());
        imageSelectionScene.AddNewParts(SELECT_PART_EVENT, ref downloadedNewPartList, false, false);

        //next start the process of changing the display to the base part
        yield return ModeManager.Coroutine(SetSelectedPart(downloadedNewPartList[0].id, downloadedNewPartList[0].isBundle));

        // This line is reached only when the selection succeeded. A failed selection sets Failed,
        // and Update then removes the overlay.
        UIManager.DisplayDownloadingScene(false, false);
	}

	/// <summary>
	/// Fetches full information for one part or one bundle id and shows it in the info box. If the
	/// selection scene has no button for that id, the box is hidden instead.
	/// </summary>
	public IEnumerator SetSelectedPart(int partID, bool bundle = false)
	{
		selectedPartInfo = null;
		selectedBundleInfo = null;
		downloadingState = DownloadingState.XmlData;

        // The web queries take a list of ids, so the single id is wrapped in a one-element list.
        List<int> _partList = new List<int>();
        _partList.Add(partID);

        if (bundle) {
			DownloadRequest request = WebUtils.BundleListQuery(_partList);
			yield return BundleInformation.DownloadInformation(request, true, true);
			
			if(BundleInformation.DownloadFailed()) {
				Debug.LogError("[NewPartsMode] Failed to load bundle information from the web");
				downloadingState = DownloadingState.Failed;
				yield break;
			}
			
			selectedBundleInfo = BundleInformation.GetBundleInformation(partID);
			// SetSelectedButton's result decides whether the box shows this bundle or is hidden.
			if(imageSelectionScene.SetSelectedButton(selectedBundleInfo.id))
			{
				ShowBundleInfoUI(selectedBundleInfo);
			}
			else
			{
				ShowBundleInfoUI(null);
			}
		}
		else
		{
			List<PartInformation> downloaded = new List<PartInformation>();
			
			DownloadRequest request = WebUtils.PartListQuery(_partList, true);
			yield return PartInformation.DownloadInformation(request, downloaded, false);
            if (PartInformation.DownloadFailed())
            {
                Debug.LogError("[NewPartsMode] Failed to load part information from the web");
                downloadingState = DownloadingState.Failed;
                yield break;
            }

            // The part is looked up by id after the download, on the assumption that
            // DownloadInformation has stored it where GetPartInformation can find it.
            selectedPartInfo = PartInformation.GetPartInformation(partID);
            if (imageSelectionScene.SetSelectedButton(selectedPartInfo.id))
            {
                ShowPartInfoUI(selectedPartInfo);
            }
            else
            {
                ShowPartInfoUI(null);
            }
        }
		
		// Idle is set only on success; each failure path leaves the state at Failed for Update to
		// handle.
		downloadingState = DownloadingState.Idle;
	}
		
	public override void Update()
	{
		// Polls each frame. The two model states check progress through UpdateModelDownloading,
		// and Failed is handled once before returning to Idle so that the message is not shown
		// again.
		switch (downloadingState)
		{
			case DownloadingState.HeroModelData:
				UpdateModelDownloading(true);
				break;
			
			case DownloadingState.ModelData:
				UpdateModelDownloading(false);
				break;
			
			case DownloadingState.Failed:
				Debug.LogWarning("[NewPartsMode] Downloading Failed");
				UIManager.DisplayDownloadingScene(false, false);
				downloadingState = DownloadingState.Idle;
				// When WebUtils._CrackedDevice is set, a different message is shown, and its close
				// event is "CloseMessageBox" instead of DOWNLOADING_FAILED_EVENT.
				if(WebUtils._CrackedDevice)
                {
                    UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox", string.Empty);
				}else{
					// Closing this message raises DOWNLOADING_FAILED_EVENT, which leaves the mode.
					UIManager.DisplayMessageScene(downloadingFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);

                }
				break;
				
			default:
				break;
		}
	}
	
	/// <summary>
	/// success stays true only if every part in downloadedParts has finished loading. Parts that
	/// are still loading keep the state unchanged, so the check runs again next frame.
	/// </summary>
	private void UpdateModelDownloading(bool _heroModel)
	{
		bool success = true;
		List<GunModelPart> failedParts = new  List<GunModelPart>();
		foreach(GunModelPart part in downloadedParts.Values)
		{
			if(part.modelLoaded)
			{
				continue;
			}
			success = false;
			if(part.loadFailed)
			{
				failedParts.Add(part);
			}
		}
		// Failed parts are removed and destroyed, and the selection is cleared if it pointed at
		// one of them. Setting Failed means the next Update also shows the general download-failed
		// message.
		if(failedParts.Count > 0)
		{
			foreach(GunModelPart part in failedParts)
			{
				if(part.partInfo == selectedPartInfo) {
					selectedPartInfo = null;
				}
				downloadedParts.Remove(part.partInfo.id);
				part.Destroy();
			}
			string message = null;
			// The message's close event is DOWNLOADING_HERO_PART_FAILED_EVENT whatever the value
			// of _heroModel.
			message = DOWNLOADING_HERO_PART_FAILED_EVENT;
			UIManager.DisplayMessageScene(downloadingPartFailedMessage, message, string.Empty);
			
			downloadingState = DownloadingState.Failed;
		}
		else if (success)
		{
			UIManager.DisplayDownloadingScene(false, false);
			downloadingState = DownloadingState.Finished;
		}
	}

	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[NewPartsMode] ProcessEvent( "+_event+" Data:"+_value+" )");
		
		switch(_event) {
		case SELECT_PART_EVENT:
			Debug.Log("[PartSelectMode] SelectPart: "+_value);
			int partID = -1;
			// Values that are negative or not numbers are ignored but still reported as handled.
			// The id is looked up in the downloaded list to learn whether it names a bundle.
			if(int.TryParse(_value, out partID) && partID >= 0)
			{
				foreach(NewPartListInfo info in downloadedNewPartList)
				{
					if(info.id == partID)
					{
						ModeManager.Coroutine(SetSelectedPart(partID, info.isBundle));
					}
				}
			}
			return true;

		case "Buy": //BuyProduct
			if(selectedPartInfo != null)
			{
				// The part id is passed and -1 takes the bundle-id slot; the bundle call below
				// does the opposite.
				UIManager.DisplayBuyScene(ref selectedPartInfo.dealers, selectedPartInfo.displayName, selectedPartInfo.manufacturer.name, selectedPartInfo.category.name, selectedPartInfo.MSRPVal.ToString(), selectedPartInfo.isHeroPart, selectedPartInfo.id, -1);
			}
			else if(selectedBundleInfo != null)
			{
				UIManager.DisplayBuyScene(ref selectedBundleInfo.dealers, selectedBundleInfo.displayName, selectedBundleInfo.manufacturer.name, selectedBundleInfo.category.name, selectedBundleInfo.MSRPVal.ToString(), selectedBundleInfo.isHeroBundle, -1, selectedBundleInfo.id);
			}
			// Buy and BuyClose break out of the switch, so for these events the method returns
			// false, as it does for unhandled events.
			break;

		case "BuyClose":
			UIManager.CloseDealerBuyScene();
			break;

        case "Info":
            if (selectedPartInfo != null)
            {
                PartInfoMode mode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
                mode.partInfo = selectedPartInfo;
                mode.ShowSelectButton = false;
                ModeManager.EnterMode(mode);
            }
            else if (selectedBundleInfo != null)
            {
                // Every part of the bundle is un-hidden and the bundle is applied to the current
                // gun before BundleInfoMode is entered.
                foreach (BundlePart part in selectedBundleInfo.bundleParts)
                {
                    part.part.hidePart = false;
                }
                GunModel.currentGun.ApplyBundle(selectedBundleInfo, null);

                BundleInfoMode mode = (BundleInfoMode)ModeManager.CreateMode(ModeType.BundleInfo);
                mode.selectedBundle = selectedBundleInfo;
                mode.categoryName = selectedBundleInfo.category.name;
                mode.ShowSelectButton = false;
                ModeManager.EnterMode(mode);
            }
            return true;
		
		case DOWNLOADING_FAILED_EVENT:
			UIManager.CloseMessageScene();
			// Failing to load the part list leaves this mode entirely, after the message box is
			// closed.
			ModeManager.ExitCurrentMode(true);
			return true;
		
		case DOWNLOADING_HERO_PART_FAILED_EVENT:
		case DOWNLOADING_PART_FAILED_EVENT:
			UIManager.CloseMessageScene();
			return true;
		
		case "LoadPartURL":
			// Part details are used first; the bundle is consulted only when no part is selected
			// or the part's manufacturer is not usable.
			if(selectedPartInfo != null && selectedPartInfo.manufacturer != null && selectedPartInfo.manufacturer.valid)
			{
				string url = selectedPartInfo.manufacturer.url;
				if (url != null)
				{
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			}
			else if(selectedBundleInfo != null && selectedBundleInfo.manufacturer != null && selectedBundleInfo.manufacturer.valid)
			{
				string url = selectedBundleInfo.manufacturer.url;
				if (url != null)
				{
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			}

			return true;
		default:
			break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Fills the info box from a bundle; a null bundle just hides the box. fieldNames and
	/// fieldValues are filled in step, skipping metadata with a negative displayOrder and values
	/// that are null, so index i in one list matches index i in the other.
	/// </summary>
	private void ShowBundleInfoUI(BundleInformation _partInfo)
	{
		if(_partInfo == null)
		{
			infoScene.hidden = true;
			return;
		}
		
		List<string> fieldNames = new List<string>();
		List<string> fieldValues = new List<string>();

        foreach (CategoryMetadata metadata in _partInfo.category.relevantMetadata)
        {
            if (metadata.displayOrder < 0)
            {
                continue;
            }
            string metadataValue = _partInfo.GetMetadataValue(metadata.name);
            if (metadataValue != null)
            {
                fieldNames.Add(metadata.displayName);
                fieldValues.Add(metadataValue);
            }
        }
		
		foreach(SceneElementInformation info in infoScene.elements)
		{
			UIElement element = info.element;
			switch(element.name)
			{
			case "NewPartsSelect_VendorLogo":
				if(!_partInfo.manufacturer.valid) {
					element.hidden = true;
				}
				else
				{
					Texture2D vendorLogo = null;
					if(_partInfo.manufacturer != null)
					{
						vendorLogo = _partInfo.manufacturer.GetLogo();
					}
					if(vendorLogo != null)
					{
						element.SetDynamicLabel((Texture2D)vendorLogo, true, true, true);
						element.hidden = false;
					}
					else
					{
						element.hidden = true;
					}
				}
				break;
			case "NewPartsSelect_ManufacturerLogoFrame":
				// The frame's visibility is based on the selectedBundleInfo field, not on the
				// parameter.
				if(selectedBundleInfo != null && selectedBundleInfo.manufacturer != null && selectedBundleInfo.manufacturer.valid) {
					element.hidden = false;
				}
				else
				{
					element.hidden = true;
				}
				break;
			default:
				break;
			}
			
			if(element.hasText && element.dynamicText)
			{
                string[] namePieces = element.name.Split('_');
				if(namePieces.Length > 1 && namePieces[1].Equals("CategoryName")) {
					element.SetDynamicText(_partInfo.category.name);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("PartName")) {
					element.SetDynamicText(_partInfo.displayName);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Price")) {
					element.SetDynamicText(_partInfo.MSRPDisplay);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Manufacturer")) {
					if(_partInfo.manufacturer != null)
					{
						element.SetDynamicText(_partInfo.manufacturer.name);
					}
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Weight")) {
					float weight = 0;
                    // The bundle's weight is the sum of its parts' weights. A part with no
                    // PartInformation adds nothing.
                    foreach (BundlePart part in _partInfo.bundleParts)
                    {
                        PartInformation tempInfo = PartInformation.GetPartInformation(part.id);

                        if (tempInfo != null)
                        {
                            weight += tempInfo.weight;
                        }
                    }
                    string weightDis = null;
                    // Weights are in ounces. For example, 40 gives 40/16 = 2.5, truncated to 2,
                    // and 40 % 16 = 8, so the text is "2 lbs 8.00 oz". Exactly 16 is not greater
                    // than 16, so it shows "16.00 oz".
                    if (weight > 16)
                    {
                        weightDis = ((int)(weight / 16)).ToString("0") + " lbs " + (weight % 16).ToString("0.00") + " oz";
                    }
                    else
                    {
                        weightDis = weight.ToString("0.00") + " oz";
                    }
                    element.SetDynamicText(weightDis);
				}
				else
				{
					// Remaining text elements end in a two-digit, one-based slot number. For
					// example, "NewPartsSelect_Field03" gives "03", which is 3 and becomes index
					// 2. Slots beyond the collected fields are blanked.
					int last = element.name.Length;
					string sub = element.name.Substring(last-2, 2);
					int num = -1;
					if(!int.TryParse(sub, out num) || num < 0)
					{
						Debug.LogWarning("[PartSelectMode] Unable parse int in element name "+element.name);
						// Moves on to the next element, so the rest of the box is still filled.
						continue;
					}
					num -= 1;
					
					if(element.name.StartsWith("NewPartsSelect_Category")) {
						if(num < fieldNames.Count)
						{
							element.SetDynamicText(fieldNames[num]);
						}
						else
						{
							element.SetDynamicText(string.Empty);
						}
					}
					else if(element.name.StartsWith("NewPartsSelect_Field")) {
						if(num < fieldValues.Count)
						{
							element.SetDynamicText(fieldValues[num]);
						}
						else
						{
							element.SetDynamicText(string.Empty);
						}
					}
				}
			}
		}
		
		infoScene.hidden = false;
	}
	
	/// <summary>
	/// Works the same way as ShowBundleInfoUI, but for one part. The weight comes from the part
	/// itself, and the logo frame follows selectedPartInfo.
	/// </summary>
	private void ShowPartInfoUI(PartInformation _partInfo)
	{
		if(_partInfo == null)
		{
			infoScene.hidden = true;
			return;
		}
		
		List<string> fieldNames = new List<string>();
		List<string> fieldValues = new List<string>();

        foreach (CategoryMetadata metadata in _partInfo.category.relevantMetadata)
        {
            if (metadata.displayOrder < 0)
            {
                continue;
            }
            string metadataValue = _partInfo.GetMetadataValue(metadata.name);
            if (metadataValue != null)
            {
                fieldNames.Add(metadata.displayName);
                fieldValues.Add(metadataValue);
            }
        }
		
		foreach(SceneElementInformation info in infoScene.elements)
		{
			UIElement element = info.element;
			switch(element.name)
			{
			case "NewPartsSelect_VendorLogo":
				if(!_partInfo.manufacturer.valid) {
					element.hidden = true;
				}
				else
				{
					Texture2D vendorLogo = null;
					if(_partInfo.manufacturer != null)
					{
						vendorLogo = _partInfo.manufacturer.GetLogo();
					}
					if(vendorLogo != null)
					{
						element.SetDynamicLabel((Texture2D)vendorLogo, true, true, true);
						element.hidden = false;
					}
					else
					{
						element.hidden = true;
					}
				}
				break;
			case "NewPartsSelect_ManufacturerLogoFrame":
				if(selectedPartInfo != null && selectedPartInfo.manufacturer != null && selectedPartInfo.manufacturer.valid) {
					element.hidden = false;
				}
				else
				{
					element.hidden = true;
				}
				break;
			default:
				break;
			}
			
			if(element.hasText && element.dynamicText)
			{
                string[] namePieces = element.name.Split('_');
				if(namePieces.Length > 1 && namePieces[1].Equals("CategoryName")) {
					element.SetDynamicText(_partInfo.category.name);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("PartName")) {
					element.SetDynamicText(_partInfo.displayName);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Price")) {
					element.SetDynamicText(_partInfo.MSRPDisplay);
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Manufacturer")) {
					if(_partInfo.manufacturer != null)
					{
						element.SetDynamicText(_partInfo.manufacturer.name);
					}
				}
				else if(namePieces.Length > 1 && namePieces[1].Equals("Weight")) {
					// Uses the same ounce conversion as the bundle case. For example, 20 gives "1
					// lbs 4.00 oz".
					float weight = _partInfo.weight;
                    string weightDis = null;
                    if (weight > 16)
                    {
                        weightDis = ((int)(weight / 16)).ToString("0") + " lbs " +(weight % 16).ToString("0.00") + " oz";
                    }
                    else
                    {
                        weightDis = weight.ToString("0.00") + " oz";
                    }
                    element.SetDynamicText(weightDis);
				}
				else
				{
					int last = element.name.Length;
					// Uses the same two-digit suffix rule as the bundle view, with slot numbers
					// starting at 1.
					string sub = element.name.Substring(last-2, 2);
					int num = -1;
					if(!int.TryParse(sub, out num) || num < 0)
					{
						Debug.LogWarning("[PartSelectMode] Unable parse int in element name "+element.name);
						continue;
					}
					num -= 1;
					
					if(element.name.StartsWith("NewPartsSelect_Category")) {
						if(num < fieldNames.Count)
						{
							element.SetDynamicText(fieldNames[num]);
						}
						else
						{
							element.SetDynamicText(string.Empty);
						}
					}
					else if(element.name.StartsWith("NewPartsSelect_Field")) {
						if(num < fieldValues.Count)
						{
							element.SetDynamicText(fieldValues[num]);
						}
						else
						{
							element.SetDynamicText(string.Empty);
						}
					}
				}
			}
		}
		
		// The box is shown only after every element has been updated.
		infoScene.hidden = false;
	}
}
