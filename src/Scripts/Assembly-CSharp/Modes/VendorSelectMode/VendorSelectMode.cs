/*
 * Drives the vendor selection screen: the player picks a manufacturer that makes parts for the
 * active caliber, sees its contact details and bio, then browses and previews that vendor's
 * prebuilt full guns before going on to the model viewer. Enter starts a coroutine that fetches
 * the caliber's manufacturer ids, and the UI scenes are loaded only after it finishes, because the
 * vendor panel is built from that id set. ProcessEvent handles UI events and switches between the
 * vendor view (ShowVendorInformation) and the full-gun view (ShowVendorFullGuns,
 * ShowSelectedFullGunInformation), starting downloads when needed. Downloads report progress
 * through the shared downloadingState, which Update polls each frame to close the downloading
 * scene, cache finished gun models or show an error.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using IXTADOR.Analytics;

public class VendorSelectMode : Mode
{
	/// <summary>
	/// Joined with the gun type and "FullGun" to form the camera settings key. For example, a gun
	/// type of Rifle gives "Cam_PART_Rifle_FullGun".
	/// </summary>
	private const string BUNDLESELECT_CAMERA_PREPEND = "Cam_PART";
	private const string initialSceneName =             "VendorSelect_Scene";
	private const string vendorPanelSceneName =         "VendorSelect_CompanyPanelScene";
	private const string infoSceneName =                "VendorSelect_InfoScene";
	private const string companyInfoSceneName =         "VendorSelect_CompanyInfoScene";
	private const string gunInfoSceneName =             "VendorSelectGun_InfoScene";
	private const string panelSceneName =               "VendorSelect_PanelScene";
	private const string SELECT_FULL_GUN =              "SelectFullGun";
	private const string SELECT_VENDOR =                "SelectVendor";
	private const string downloadingFailedMessage =     "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	/// <summary>
	/// Shown instead of the other failure messages when WebUtils._CrackedDevice is set.
	/// </summary>
	private const string downloadingCrackedMessage =    "ERROR CODE: 0x01CE4FF (FAILED TO DOWNLOAD).";
	private const string downloadingFullGunFailedMessage = "FAILED TO DOWNLOAD\nPREBUILT GUN:\n";

	public string categoryName = null;
	Category category = null;
	UIScene informationScene = null;
	UIScene companyInformationScene = null;
	UIScene gunInfoScene = null;
	ImageSelectScene vendorPanelScene = null;
	ImageSelectScene panelScene = null;
	UIButton infoButton = null;
	/// <summary>
	/// True while the panel lists the vendor's full guns rather than the vendor grid. CanExit and
	/// the "Select" event branch on this flag.
	/// </summary>
	bool displayingFullGuns = false;
	public Manufacturer selectedVendor = null;
	public FullGunBundle selectedFullGun = null;
	
	/// <summary>
	/// Cache of gun models by full-gun bundle id. Update adds a model once it has loaded,
	/// ShowSelectedFullGunInformation reuses a cached model instead of downloading it again, and
	/// Exit destroys every cached model except the current gun.
	/// </summary>
	Dictionary<int, GunModel> downloadedFullGuns = new Dictionary<int, GunModel>();
	
	/// <summary>
	/// Filled by DownloadManufacturerCalibers and passed to the vendor panel, so only manufacturers
	/// listed for the active caliber are offered.
	/// </summary>
	HashSet<int> ManufacturerIDForCaliber = new HashSet<int>();
		
	public VendorSelectMode() : base(ModeType.VendorSelect)
	{
	}	

	// ###########################################################################
	public override void Enter()
	{
		base.Enter();
		
		Debug.Log("[VendorSelectMode] Enter()");
		
		// Always reset all the buttons when entering a menu that uses buttons.
		// If we don't, buttons decide to keep their held state across modes
		InputManager.ResetAllButtons();
		
		// Setup camera
		SetInitialCamera();
		// The UI is not loaded here. The coroutine calls LoadUI when the download succeeds or
		// fails, so the scene fields stay null until then.
		ModeManager.Coroutine(DownloadManufacturerCalibers());
		// Finally activate the mode
		state = ModeState.Active;

		// Any selection from an earlier visit is dropped, so Resume is the only path that shows a
		// previous vendor again.
		selectedVendor = null;
		selectedFullGun = null;
		
		// turn on touch input
		InputManager.SetupTouch(1f, 1f);
	}

	// ###########################################################################
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[VendorSelectMode] Suspend()");
		
		// If we're about to go into ModelViewerMode, then there's no reason to suspend
		// and pause, just exit the mode.  This happens when a full gun is selected.
		if (_nextModeType == ModeType.ModelViewer)
		{
			// Selecting a full gun leads to the model viewer, so the mode fully exits instead of
			// keeping its UI suspended.
			this.Exit();
		}
		else
		{
			state = ModeState.Suspended;
			
			UnloadUI();
		}
	}

	// ###########################################################################
	public override void Resume(ModeType _previousModeType)
	{	
		Debug.Log("[VendorSelectMode] Resume()");
		
		// Setup camera
		SetInitialCamera();
		 
		// Finally activate the mode
		LoadUI();
		state = ModeState.Active;

		// LoadUI hid the panel and reset displayingFullGuns, so the full-gun list is rebuilt here.
		// This assumes a vendor was selected before the mode was suspended.
		panelScene.AddFullGuns(SELECT_FULL_GUN, selectedVendor.fullGuns);
		ShowSelectedFullGunInformation();
	}

	// ###########################################################################
	public override bool CanExit()
	{
		Debug.Log("[VendorSelectMode] CanExit()");
		
		//if we're looking at full guns, 
		if (displayingFullGuns)
		{
			// Back from the full-gun view returns to the vendor view and hides the previewed gun.
			// Returning false keeps the mode open.
			ShowVendorInformation();
			if (GunModel.currentGun != null)
			{
				GunModel.currentGun.Show(false);
			}
			GunModel.currentGun = null;
			return false;
		}
		
		// If if we're downloading, we cannot exit the state as it will
		// cause problems in donwloading scene.
		if (this.IsDownloading())
		{
			// Leaving during a download would pull the UI out from under the running coroutine, so
			// exit is refused until it finishes.
			return false;
		}
			
		return (state == ModeState.Active);
	}

	// ###########################################################################
	public override void Exit()
	{
		base.Exit();
		
		Debug.Log("[VendorSelectMode] Exit()");

		// Finally deactivate the mode
		state = ModeState.Exitting;
		// The current gun is skipped, so the model chosen here stays alive for the next mode
		// through GunModel.currentGun.
		foreach( GunModel model in downloadedFullGuns.Values )
		{
			if (model != GunModel.currentGun)
			{
				GameObject.Destroy(model.gameObject);
			}
		}
		
		UnloadUI();
		
		//turn touch input back off, so the other modes will work.
		InputManager.SetupTouch(0, 1 );
		
	}

	// ###########################################################################
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(BUNDLESELECT_CAMERA_PREPEND + "_" + SceneManager.GunType + "_" + "FullGun");
		CameraManager.StaticMode();
		// Snaps straight to the camera target instead of moving the camera there gradually.
		CameraManager.SnapToTarget(false);
	}

	// ###########################################################################
	// UI routines.
	// ###########################################################################
	// ###########################################################################
	protected override void LoadUI()
	{
		UIManager.LoadScene(initialSceneName);
		informationScene = UIManager.LoadScene(infoSceneName);
		companyInformationScene = UIManager.LoadScene(companyInfoSceneName);
		gunInfoScene = UIManager.LoadScene(gunInfoSceneName);
		
		
		panelScene = (ImageSelectScene) UIManager.LoadScene(panelSceneName);
		// Images are kept when the scene unloads, so the cached thumbnails survive a suspend and
		// resume.
		panelScene.deleteImagesOnExit = false;
		//remember to reload selected vendor full guns on resume
		
		foreach( SceneElementInformation elmInfo in informationScene.elements )
		{
			if (elmInfo.element.type == UIElementType.Button)
			{
				// The info button is found by name and hidden at first.
				// ShowSelectedFullGunInformation shows it only once a full gun is selected.
				if(elmInfo.element.name.Equals("VendorSelect_Info"))
				{
					infoButton = (UIButton)elmInfo.element;
					break;
				}
			}
		}
		
		if( infoButton != null )
		{
			infoButton.hidden = true;
		}
		
		vendorPanelScene = (ImageSelectScene) UIManager.LoadScene(vendorPanelSceneName);
		vendorPanelScene.deleteImagesOnExit = false;
		// Vendors are filtered by the caliber id set downloaded before this call, so LoadUI must
		// run after DownloadManufacturerCalibers fills it.
		vendorPanelScene.AddVendors(SELECT_VENDOR, ref ManufacturerIDForCaliber , GunModel.activeCaliber.calSize);
		
		// The detail and full-gun scenes start hidden, so only the vendor grid shows until a
		// vendor is chosen.
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;
		
		panelScene.hidden = true;
		
		displayingFullGuns = false;
		
		if( GunModel.heroGun != null)
		{
			GunModel.heroGun.CalculateTotalMSRP();
		}
	}

	// ###########################################################################
	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(infoSceneName);
		UIManager.UnloadScene(companyInfoSceneName);
		UIManager.UnloadScene(gunInfoSceneName);
		UIManager.UnloadScene(vendorPanelSceneName);
		UIManager.UnloadScene(panelSceneName);
		
		// Only these three references are cleared. panelScene and vendorPanelScene keep pointing
		// at the unloaded scenes until LoadUI replaces them.
		informationScene = null;
		companyInformationScene = null;
		gunInfoScene = null;
	}
	
	// ###########################################################################
	// Event processing
	// ###########################################################################
	// ###########################################################################
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{		
		Debug.Log("[VendorSelectMode] ProcessEvent( " + _event + " Data:" + _value + " )");

		switch(_event)
		{		
			// "Buy" and "BuyClose" leave the switch and reach the final return false, while every
			// other handled case returns true.
			case("Buy"):
				if( selectedFullGun != null )
				{
					// A hero flag and an index of -1 are passed along with the bundle's dealers,
					// name, manufacturer, category, MSRP and id.
					UIManager.DisplayBuyScene( ref selectedFullGun.bundle.dealers, selectedFullGun.bundle.displayName, selectedFullGun.bundle.manufacturer.name, selectedFullGun.bundle.category.name, selectedFullGun.bundle.MSRPVal.ToString(), selectedFullGun.bundle.isHeroBundle, -1, selectedFullGun.bundle.id );
				}
			break;
			
			case("BuyClose"):
				UIManager.CloseDealerBuyScene();
			break;
			
			case(SELECT_VENDOR):
				int newVendor = -1;
				// Values that don't parse or are negative are ignored, but the event still counts
				// as handled.
				if (int.TryParse(_value, out newVendor))
				{
					if (newVendor >=0)
					{
						if (selectedVendor != null && selectedVendor.id == newVendor)
						{
							//clicked the same vendor twice
							return true;
						}
						// Selecting a vendor always shows its details first. Its full guns are
						// listed only after a later "Select".
						selectedVendor=Manufacturer.GetManufacturer(newVendor);
						ShowVendorInformation();
					}
				}
			return true;
			
			case(SELECT_FULL_GUN):
				int newFullGun = -1;
				if (int.TryParse(_value, out newFullGun))
				{
					if (newFullGun >=0)
					{

						if( OEMManager.IsOEM() )
						{
							// The OEM product lookup starts before the repeat-click check, so
							// clicking the same gun again still refreshes its OEM data through
							// OnRetrieveOEMProductInfo.
							OEMManager.Instance.RetrieveProduct( newFullGun, false, OnRetrieveOEMProductInfo );
						}
								
						if (selectedFullGun != null && selectedFullGun.id == newFullGun)
						{
							//clicked the same fullgun twice
							return true;
						}

						// delete cached models
						foreach (GunModel m in downloadedFullGuns.Values)
						{
							if (m!=null)
							{
								// Switching to another gun destroys every cached model and empties
								// the cache, so the new gun is downloaded fresh.
								GameObject.Destroy(m.gameObject);
							}
						}
						downloadedFullGuns.Clear();
						
						selectedFullGun=null;
						// The id is looked up only among the current vendor's full guns. If none
						// matches, selectedFullGun stays null and the info display is left
						// unchanged.
						foreach(FullGunBundle gun in selectedVendor.fullGuns)
						{
							if(gun.id==newFullGun)
							{
								selectedFullGun = gun;
								break;
							}
						}
						if(selectedFullGun != null)
						{
							ShowSelectedFullGunInformation();
						}
					}
				}
			return true;
			
			case("InfoMode"):
				if( selectedFullGun != null )
				{
					// Entering this mode suspends the current one, and Resume later shows the same
					// full gun again.
					BundleInfoMode infoMode = ModeManager.CreateMode(ModeType.BundleInfo) as BundleInfoMode;
					infoMode.selectedBundle = selectedFullGun.bundle;
					infoMode.categoryName = selectedFullGun.bundle.category.name;
					ModeManager.EnterMode(infoMode);
				}
				return true;
			
			case("Select"):
				if (displayingFullGuns)
				{
					if (selectedFullGun != null)
					{
						// Analytics records the current gun's type, or "Unknown" when no model
						// exists yet.
						string fullGunType =GunModel.currentGun != null ? GunModel.currentGun.gunType:"Unknown";
						AnalyticsManager.Instance.BundleAttached(fullGunType, selectedFullGun.bundle);
						// Entering the model viewer triggers Suspend with ModelViewer, which calls
						// Exit on this mode.
						ModeManager.EnterMode(ModeManager.CreateMode(ModeType.ModelViewer));
					}
				}
				else
				{
					if (selectedVendor != null)
					{					
						// Vendors whose full-gun data is already present skip the download and go
						// straight to the list.
						if (selectedVendor.DownloadRequired())
						{
							ModeManager.Coroutine(DownloadManufacturerGuns());
						}
						else
						{
							ShowVendorFullGuns();
						}
					}
				}
			return true;

			case("CloseMessageBox"):
				UIManager.CloseMessageScene();
			return true;
			
		case("LaunchVendorURL"):
			if (selectedVendor != null)
			{
				string url = selectedVendor.url;
				if (url != null)
				{
					WebUtils.OpenUrl(url, "VendorLogo", true);
				}
			}
			return true;


		case ("OEM_BuyNow"):
			if( OEMManager.IsOEM() )
			{
			List<int> bundleIDs;
			// The cart holds only the selected full gun's bundle. onCreateCart just logs the
			// result.
			bundleIDs = new List<int>{selectedFullGun.bundle.id};
			OEMManager.Instance.CreateCart(null, bundleIDs,"Buy It Now",this.onCreateCart);
			}			
			
			return true;
		}
		
		return false;
	}
	private void onCreateCart(bool success)
	{
		Debug.Log("<color=cyan>[VendorSelectMode]</color> onCreateCart! success=" + success);
	}
	
	// ###########################################################################
	public IEnumerator DownloadManufacturerCalibers()
	{
		Debug.Log("[VendorSelectMode] DownloadManufacturerCalibers");

		// Setting the state here lets CanExit refuse to exit while the request runs.
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene();
		
		DownloadRequest request = WebUtils.ManufacturerCaliberQuery(GunModel.activeCaliber.calSize.ToString());
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		
		// On failure, the UI is still loaded using whatever ids the set already held, and Update
		// later shows the error message.
		if (!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[VendorSelectMode] Failed to load manufacturer caliber information from the web " + request.error);
			LoadUI();
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		// The set is cleared only after a successful response, so a failed request never empties
		// it.
		ManufacturerIDForCaliber.Clear();
		
		XmlNode rootNode = XML.LoadRootXmlNode(request.Text, "Manufacturers");
		if (rootNode != null)
		{
			foreach (XmlNode mnode in rootNode.ChildNodes)
			{
				if (XML.InvalidXmlNode(mnode, "Manufacturer"))
				{
					continue;
				}
				if (mnode.Attributes["id"] == null)
				{
					continue;
				}
				string id = mnode.Attributes["id"].Value;
				// int.Parse throws on an id that isn't numeric, which stops the coroutine before
				// LoadUI runs.
				ManufacturerIDForCaliber.Add(int.Parse(id));
			}
		}
		UIManager.DisplayDownloadingScene( false );
		downloadingState = DownloadingState.Finished;
		LoadUI();		
	}
	
	public IEnumerator DownloadManufacturerGuns()
	{
		Debug.Log("[VendorSelectMode] DownloadManufacturerGuns");

		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene();
		
		List<int> fullGunIds = new List<int>();
		// Null bundles are skipped, so the query covers only the vendor's non-null full guns.
		foreach (FullGunBundle bundle in selectedVendor.fullGuns)
		{
			if (bundle != null)
			{
				fullGunIds.Add(bundle.id);
			}
		}
		
		DownloadRequest request = WebUtils.ManufacturerFullGunQuery(fullGunIds);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
						
		if (!String.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[VendorSelectMode] Failed to load manufacturer full gun information from the web " + request.error);
			downloadingState = DownloadingState.Failed;
			// The failure paths leave the downloading scene open. Update's Failed case closes it
			// and returns to the vendor view.
			yield break;
		}
		
		
		List<BundleInformation> loadedBundles = BundleInformation.LoadBundlesFromXml(request.Text, false);
		if ((loadedBundles == null) || (loadedBundles.Count <= 0))
		{
			Debug.LogError("[VendorSelectMode] Failed to load bundle information from:\n" + request.Text);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		// Part details and images are loaded in that order after the bundle XML. Both must be
		// present before the full-gun list can show names and thumbnails.
		yield return BundleInformation.DownloadPartInformation(loadedBundles,true);
		
		if( BundleInformation.DownloadFailed() )
		{
			Debug.LogError("[VendorSelectMode] Failed to load associated bundle information");
			downloadingState = DownloadingState.Failed;		
			yield break;
		}
		
		yield return ModeManager.Coroutine( BundleInformation.DownloadImageInformation(loadedBundles ) );
					
		// The loop runs over a copy of the list, so matched bundles can be removed from
		// loadedBundles inside it.
		foreach( BundleInformation binfo in loadedBundles.ToArray() )
		{
			foreach(FullGunBundle fullGunBundle in selectedVendor.fullGuns)
			{
				if (fullGunBundle.id != binfo.id)
				{
					continue;
				}
				// A bundle is attached to every vendor full gun with the same id. Any bundle still
				// in the list afterwards had no matching full gun.
				fullGunBundle.bundle=binfo;
				fullGunBundle.name  = binfo.displayName;
				
				loadedBundles.Remove(binfo);				
			}
		}
		
		if( loadedBundles.Count > 0  )
		{
			string downloadedBundleNames = string.Empty;
			foreach (BundleInformation info in loadedBundles)
			{
				downloadedBundleNames += " " + info.id;
			}

			string fullGunNames = string.Empty;
			foreach(FullGunBundle fullGunBundle in selectedVendor.fullGuns)
			{
				fullGunNames += " " + fullGunBundle.id;
			}
			
			Debug.LogWarning("[BundleInformation] Failed to find full guns for all the downloaded full gun bundles: " + downloadedBundleNames + " -- " + fullGunNames);
		}
		
		// The list is shown before the downloading scene closes and the state becomes Finished.
		ShowVendorFullGuns();
				
		UIManager.DisplayDownloadingScene( false );
		downloadingState = DownloadingState.Finished;
	}

	
	/// <summary>
	/// Call back for a retrieval call and we need to insert the MSRP data into the UI
	/// </summary>
	/// <param name="success">true for success, false for failure</param>	
	private void OnRetrieveOEMProductInfo( bool success )
	{
		Debug.Log("<color=cyan>[VendorSelectMode]</color> onRetrieveOEMProductInfo");

		// abort if we're no longer in this mode
		if (!IsModeActive())
		{
			// The OEM lookup can finish after the player has left the mode, so a late callback is
			// ignored.
			return;
		}
		
		// display the UI appropriately
		if (success)
		{
			if( selectedFullGun != null )
			{
				ShowSelectedFullGunInformation();
			}
		}
		else
		{
			OEMSetMSRPTextNotAvailable();
		}
	}
			
	/// <summary>
	/// Sets the MSRP field in the informationScene to show "MSRP not available"
	/// </summary>
	private void OEMSetMSRPTextNotAvailable()
	{
		if( !OEMManager.IsOEM() )
		{
			return;
		}
		
		foreach( SceneElementInformation elmInfo in informationScene.elements)
		{
			UIElement element = elmInfo.element;
			if ((element.type != UIElementType.Label) || !element.dynamicText)
			{
				continue;
			}
	
			// elements are name with the numbers appended to it - we need to parse off the last 2 characters
			element.hidden = false;
			int len = element.name.Length;
			// Names end in a two-digit code. For example, "VendorSelect_Field03" gives 3, the MSRP
			// row.
			string lastDigits = element.name.Substring(len -2, 2);
			int dispType = -1;
			if( !Int32.TryParse(lastDigits, out dispType) || (dispType < 0) )
			{
				Debug.LogWarning("[VendorSelectMode] Unable parse int in element name " + element.name);
				continue;
			}
			
			string field = string.Empty;;
			string value = string.Empty;
	
			switch (dispType)
			{
				case 3:
				// Only row 3 is changed: its category label reads "MSRP" and its field shows the
				// OEM not-available text.
				field = "MSRP";
				value = OEMManager.Instance.GetProductMSRPNotAvailableText();
				if (element.name.StartsWith("VendorSelect_Category"))
				{
					element.SetDynamicText(field);
				}
				else if (element.name.StartsWith("VendorSelect_Field"))
				{
					element.SetDynamicText(value);
				}
				break;
				default:
				break;
			}			
		}		
	}
	// ###########################################################################
	private void ShowVendorInformation()
	{
		if( infoButton != null )
		{
			infoButton.hidden = true;
		}
		
		// load vendor information into info scene
		if (selectedVendor == null)
		{
			// With no vendor, only the detail scenes are hidden, and the vendor and full-gun
			// panels keep their current visibility.
			informationScene.hidden = true;
			companyInformationScene.hidden = true;
			gunInfoScene.hidden = true;
			return;
		}
		
		informationScene.hidden = false;
		companyInformationScene.hidden = false;
		vendorPanelScene.hidden = false;
		panelScene.hidden = true;
		gunInfoScene.hidden = true;
		// Showing a vendor always drops any full-gun selection and returns to the vendor grid.
		displayingFullGuns = false;
		selectedFullGun = null;
		foreach( SceneElementInformation elmInfo in informationScene.elements)
		{
			UIElement element = elmInfo.element;
			
			// The info button is left hidden, because it belongs only to the full-gun view.
			if (element == infoButton)
			{
				continue;
			}
			element.hidden = false;
			
		switch(element.name)
			{
				case "VendorSelect_Category01":
					element.SetDynamicText(selectedVendor.name);
				break;

				case "VendorSelect_ManufacturerLogo":
					if( selectedVendor.GetLogo() != null )
					{
						element.SetDynamicLabel(selectedVendor.GetLogo(),true, true, true);
					}
					else
					{
					element.hidden = true;
				}
				break;
				
			default:
				//////////////////////////////////////////////////////
				// check the elements name - 
				// look to see if we need additional metadata processing
				//
				if( element.name.StartsWith("VendorSelect_Field") || 
					element.name.StartsWith("VendorSelect_Category"))
				{

					// elements are name with the numbers appended to it - we need to parse off the last 2 characters
					int len = element.name.Length;
					string lastDigits = element.name.Substring(len -2, 2);
					int dispType = -1;
					// Here a name that fails to parse is only logged and still falls through.
					// TryParse leaves 0, which hits the default case, so both texts stay empty and
					// the label is blanked.
					if( !Int32.TryParse(lastDigits, out dispType) || (dispType < 0) )
					{
						Debug.LogWarning("[VendorSelectMode] Unable parse int in element name " + element.name);
					}
					
					// default these 2 to empty
				    string field = string.Empty;;
					string value = string.Empty;

					switch (dispType)
					{
					// Codes 02, 03 and 04 map to Website, Phone and Email. A missing value shows
					// as "-".
					case 2:
						field = "Website";
						if (selectedVendor.url != null)
						{
							value = selectedVendor.url;
						}
						else
						{
							value = "-";
						}
						break;
						
					case 3:
						field = "Phone";
						if (selectedVendor.phone != null)
						{
							value = selectedVendor.phone;
						}
						else
						{
							value = "-";
						}
						break;
						
					case 4:
						field = "Email";
						if (selectedVendor.email != null)
						{
							value = selectedVendor.email;
						}					
						else
						{
							value = "-";
						}
						break;
						
					default:
						break;
					}
					
					// A Category element gets the row title and a Field element gets its value,
					// both chosen by the same numeric suffix.
					if (element.name.StartsWith("VendorSelect_Category"))
					{
						element.SetDynamicText(field);
					}
					else if (element.name.StartsWith("VendorSelect_Field"))
					{
						element.SetDynamicText(value);
					}			
				}
				break;
			}
		}
		
		foreach( SceneElementInformation elmInfo in companyInformationScene.elements)
		{
			UIElement element = elmInfo.element;
			
			element.hidden = false;
			
			switch(element.name)
			{
				case "VendorSelect_BioText":
					// The bio element is hidden when the vendor has no description.
					if (selectedVendor.description != null)
					{
						element.SetDynamicText(selectedVendor.description);
					}
					else
					{
						element.hidden = true;
					}
					break;
				
				default:
				break;
			}
		}
		
		// Highlights the chosen vendor in the grid.
		vendorPanelScene.SetSelectedButton(selectedVendor.id);
	}
	
	private void ShowVendorFullGuns()
	{

		panelScene.AddFullGuns(SELECT_FULL_GUN, selectedVendor.fullGuns);
		
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;
		vendorPanelScene.hidden = true;
		panelScene.hidden = false;
		displayingFullGuns = true;
		// Listing guns clears the previous gun selection, so "Select" does nothing until a gun is
		// picked.
		selectedFullGun = null;
	}

	
	private void ShowSelectedFullGunInformation()
	{
		informationScene.hidden = true;
		companyInformationScene.hidden = true;
		gunInfoScene.hidden = true;
		vendorPanelScene.hidden = true;
		panelScene.hidden = false;
		displayingFullGuns = true;

		// The view switches to the full-gun panel even when there is no bundle to describe.
		if (selectedFullGun == null || selectedFullGun.bundle == null)
		{
			return;
		}

		string fullGunType =GunModel.currentGun != null ? GunModel.currentGun.gunType:"Unknown";
		AnalyticsManager.Instance.BundleSelected(fullGunType, selectedFullGun.bundle);
		
		
		//////////////////////////////////////////////////////////////////////////
		// Additional metadata
		
		Category fullCat = Category.GetCategory("FullGun");
		
		List<string> MetadataNames = new List<string>();
		List<string> MetadataValues = new List<string>();
		
		foreach (CategoryMetadata cm in fullCat.relevantMetadata)
		{
			// Check display order in order to see if we should show it at all
			if (cm.displayOrder < 0)
			{
				// A negative display order hides that metadata entry.
				continue;
			}
			
			// Check if there is an actual metadata
			// for the bundle
			string value = selectedFullGun.bundle.GetMetadataValue(cm.name);
			
			// Only entries the bundle actually has are added, so the lists are packed together.
			// Their indices count shown entries, not the category's full metadata list.
			if (value != null)
			{		
				MetadataNames.Add(cm.displayName);
				MetadataValues.Add(value);
			}
		}
		
		//***********************************************************
		// SelectPrompt
		const string SELECT_PROMPT = "SelectPrompt";
		
		string selectPrompt = selectedFullGun.bundle.GetMetadataValue(SELECT_PROMPT);
		if (selectPrompt != null)
		{		
			// A bundle with "SelectPrompt" metadata shows that text in a message box every time it
			// is selected.
			UIManager.DisplayMessageScene( selectPrompt, "CloseMessageBox");
		}
		
		foreach( SceneElementInformation elmInfo in informationScene.elements)
		{
			UIElement element = elmInfo.element;
			
			if (element.type != UIElementType.Label || !element.dynamicText)
			{
				continue;
			}
			
			element.hidden = false;
			
			switch(element.name)
			{
				case "VendorSelect_Category01":
				element.SetDynamicText(selectedVendor.name);
				break;
				
			default:
				//////////////////////////////////////////////////////
				// check the elements name - 
				// look to see if we need additional metadata processing
				//
			
				// elements are name with the numbers appended to it - we need to parse off the last 2 characters
				int len = element.name.Length;
				// The two-digit suffix picks the row: 02 name, 03 MSRP, 04 weight, 05 and above
				// packed metadata. For example, "VendorSelect_Field07" gives metadata index 2.
				string lastDigits = element.name.Substring(len -2, 2);
				int dispType = -1;
				if( !Int32.TryParse(lastDigits, out dispType) || (dispType < 0) )
				{
					Debug.LogWarning("[VendorSelectMode] Unable parse int in element name " + element.name);
					// This break leaves the outer switch, so an unparsable element is shown but
					// its text is left unchanged.
					break;
				}
				
				// default these 2 to empty
			    string field = string.Empty;;
				string value = string.Empty;

				switch (dispType)
				{
					case 2:
					field = "Name";
					value = selectedFullGun.name;
					break;
					
				case 3:
					field = "MSRP";
					value = selectedFullGun.bundle.MSRPDisplay;
					break;
					
				case 4:
					field = "Weight";
					float weight = 0.0f;
					foreach (BundlePart part in selectedFullGun.bundle.bundleParts )
					{
						PartInformation info = PartInformation.GetPartInformation(part.id);
						if ( info != null )
						{
							// Part weights are summed as ounces. Parts with no stored information
							// add nothing.
							weight += info.weight;	
						}
					}
					
					if (weight > 16.0f)
					{
						// The total is split into pounds and ounces. For example, 37.5 gives
						// floor(37.5/16) = 2 and 37.5 % 16 = 5.5, so "2 lbs 5.50 oz". Exactly 16
						// stays "16.00 oz" because the test is strictly greater.
						float pounds = Mathf.Floor(weight / 16.0f);
						string poundsString = pounds.ToString("0");
						float ounces = weight % 16.0f;
						string ouncesString = ounces.ToString("0.00");
						
						value = poundsString + " lbs " + ouncesString + " oz";
					}
					else 
					{
						string ouncesString = weight.ToString("0.00");
						value = ouncesString + " oz";
					}
					
					break;
					
				default:
						// We just don't want to make it crash, if somehow Metadata is doesn't have a value
					if(dispType>3)
					{
						// Case 4 is handled above, so this runs for suffix 5 and above. Suffix 05
						// maps to metadata index 0, and indices past the packed list leave both
						// texts empty.
						int metadataIndex = dispType - 5;
						
						if(metadataIndex < MetadataNames.Count)
						{
							field = MetadataNames[metadataIndex];
							if(MetadataValues[metadataIndex]!=null)
							{
								value = MetadataValues[metadataIndex];
							}
						}
					}
					break;
				}
				
			if (element.name.StartsWith("VendorSelect_Category"))
				{
					element.SetDynamicText(field);
				}
				else if (element.name.StartsWith("VendorSelect_Field"))
				{
					element.SetDynamicText(value);
				}				
				break;
		}
		}
	
		gunInfoScene.hidden = false;		
		foreach( SceneElementInformation elmInfo in gunInfoScene.elements)
		{
			UIElement element = elmInfo.element;
			
			if (element.type != UIElementType.Label && element.type != UIElementType.Button )
			{
				continue;
			}
			
			switch(element.name)
			{
				case "VendorSelect_OutOfStock_OEM":
					element.hidden = true;
				if( OEMManager.IsOEM() )
				{
					// The OEM header is shown only when the OEM manager returns non-empty text for
					// this bundle.
					string headerText = OEMManager.Instance.GetProductSelectHeaderText(selectedFullGun.bundle.id, false);
					if ( !String.IsNullOrEmpty(headerText) )
					{	
						element.hidden = false;
						element.SetDynamicText(headerText);
					}		
				}
				break;
				
				case "VendorSelect_Buy_OEM":
				element.hidden = true;
				if( OEMManager.IsOEM() )
				{
					UIButton buyButton = element as UIButton;
					if (buyButton != null)
				{
						buyButton.hidden = false;					
						// The OEM buy button is shown but disabled when the product can't be
						// bought right now.
						buyButton.Disabled = ! OEMManager.Instance.CanBuyProductNow(selectedFullGun.bundle.id, false);
					}
				}
				break;
				
				case "VendorSelect_Buy":
					element.hidden = false;
					// The regular Buy button is hidden when the bundle has no dealers.
					if( selectedFullGun.bundle.dealers == null || selectedFullGun.bundle.dealers.Count == 0 )
					{
						// if there's no dealers, then they cannot buy the bundle
						element.hidden = true;
					}
				break;
				
				default:
				break;
			}
		}
		
		// Highlights the chosen gun in the panel.
		panelScene.SetSelectedButton(selectedFullGun.id);
				
		if( infoButton != null )
		{
			infoButton.hidden = false;
		}
		
		//clean up the old gun, and spawn the new one
		if (GunModel.currentGun != null)
		{
			GunModel.currentGun.Show(false);
		}
		if (downloadedFullGuns.ContainsKey(selectedFullGun.id) )
		{
			// A cached model is shown at once, and the state goes straight to Finished without a
			// download.
			GunModel.currentGun = downloadedFullGuns[selectedFullGun.id];
			GunModel.currentGun.Show(true);
			downloadingState=DownloadingState.Finished;
		}
		else
		{
			GunModel newGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
			newGun.name = selectedFullGun.name;		
			UIManager.DisplayDownloadingScene();
			// Update polls ModelData each frame to detect whether the new model loaded or failed.
			downloadingState = DownloadingState.ModelData;
			newGun.StartCoroutine( newGun.DownloadFullGun(selectedFullGun.bundle,null) );
			// The new model becomes the current gun before it has loaded, so Update can watch its
			// progress.
			GunModel.currentGun = newGun;
		}
	}
	
	// ###########################################################################
	public override void Update()
	{
		
		switch (downloadingState)
		{
			///////////////////////////////////////////
			case DownloadingState.Failed:
			{
				Debug.LogError("[MainMenuMode] Failed to load information from server");			
				
				UIManager.DisplayDownloadingScene( false );
				// Returning to Idle makes this message appear only once per failure.
				downloadingState = DownloadingState.Idle;
				// Falls back to the vendor view, which hides the detail scenes when no vendor is
				// selected.
				ShowVendorInformation();
				
				if( WebUtils._CrackedDevice )
				{
					UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox");
				}
				else
				{
					UIManager.DisplayMessageScene(downloadingFailedMessage, "CloseMessageBox");
				}
				
				break;
			}
			///////////////////////////////////////////
			case DownloadingState.ModelData:
			{
				if ((GunModel.currentGun != null) && GunModel.currentGun.DownloadFailed())
				{
					Debug.LogError("[VendorSelectMode] Failed to download full gun");

					UIManager.DisplayDownloadingScene( false );
					downloadingState = DownloadingState.Idle;
					// The name is read before the model is destroyed, so the failure message can
					// include it.
					string gunName = selectedFullGun.bundle.displayName;
					if (GunModel.currentGun != null)
					{
						if (downloadedFullGuns.ContainsKey(selectedFullGun.id))
						{
							downloadedFullGuns.Remove(selectedFullGun.id);
						}
						GameObject.Destroy(GunModel.currentGun.gameObject);
					}
					// Returns to the full-gun list with no gun selected, so the player can pick
					// again.
					ShowVendorFullGuns();
					if( WebUtils._CrackedDevice )
					{
						UIManager.DisplayMessageScene(downloadingCrackedMessage, "CloseMessageBox");
					}
					else
					{
						UIManager.DisplayMessageScene(downloadingFullGunFailedMessage + gunName , "CloseMessageBox");
					}
				}
				else if (GunModel.currentGun == null)
				{
					UIManager.DisplayDownloadingScene( false );
					downloadingState = DownloadingState.Idle;
				}
				else
				{
					if( GunModel.currentGun.IsLoaded() == true )
					{
						if (selectedFullGun != null)
						{
							// A loaded model is cached by gun id, so selecting the same gun after
							// a resume reuses it.
							downloadedFullGuns.Add(selectedFullGun.id, GunModel.currentGun);
						}
						UIManager.DisplayDownloadingScene( false );
						downloadingState = DownloadingState.Finished;
					}
				}			
				break; 
			}
		}
	}

}
