/*
 * The backpack mode shows one of three panels (saved guns, the current gun's cart, or owned parts)
 * and guards every panel switch, suspend and exit with an "Apply Changes?" prompt while the
 * visible panel has unapplied edits. Enter sets the camera, LoadUI reopens the last panel through
 * ChangeDisplayOption, and a coroutine downloads part data the backpack still lacks. UI buttons
 * arrive as events in ProcessEvent, and a confirmation answer comes back as "ConfirmBoxResult",
 * told apart by the prompt's text. currentDisplayOption, nextDisplayOption, previousDisplayOption,
 * applyChangesForExit and navigationPending carry a pending navigation across one or two prompts,
 * and ContinueAfterApplyChanges finishes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Backpack mode controls all interactions in the backpack.
/// </summary>
public class BackpackMode : Mode
{
	/// <summary>
	/// Camera settings name used on every Enter and Resume; unlike other modes it is not built from
	/// the gun type.
	/// </summary>
	private const string initialCameraName = "Cam_AR15_SharePicture";
	private const string initialSceneName = "Backpack_Scene";
    private const string shareScreenshotSceneName = "SharePicture_Scene";

	/// <summary>
	/// The panel that is loaded now; None while the mode's UI is unloaded.
	/// </summary>
	private BackpackDisplayOption currentDisplayOption = BackpackDisplayOption.None;
	/// <summary>
	/// The panel a request is heading to, kept while a prompt is open so ContinueAfterApplyChanges
	/// can reach it; None there means "stay" or, with applyChangesForExit, "exit".
	/// </summary>
	private BackpackDisplayOption nextDisplayOption = BackpackDisplayOption.None;
	/// <summary>
	/// ChangeDisplayOption stores the panel being left here, so after UnloadUI switches to None it
	/// holds the panel that was open and LoadUI reopens it; it starts at CurrentGun so the first
	/// entry opens the cart.
	/// </summary>
	private BackpackDisplayOption previousDisplayOption = BackpackDisplayOption.CurrentGun;

    private enum BackpackDisplayOption
    {
        None = 0,
        SavedGun,
        CurrentGun,
        OwnedPartList
    }
	

	// Save To Gun Backpack UI
	private const string saveDialogSceneName = "Save_Scene";

    /// <summary>
    /// Set only while the SavedGun panel is loaded; ChangeDisplayOption clears it when that panel
    /// is left.
    /// </summary>
    private SaveScene saveScene;

	/// <summary>
	/// Each of these panels is two scenes, a frame scene and a panel scene; only the panel scene is
	/// kept, as a PartListScene.
	/// </summary>
	private const string currentGunCartSceneName = "BackpackCurrentGun_Scene";
	private const string currentGunCartPanelSceneName = "BackpackCurrentGun_PanelScene";
	private const string ownedPartsSceneName = "BackpackOwnedParts_Scene";
	private const string ownedPartsPanelSceneName = "BackpackOwnedParts_PanelScene";

	/// <summary>
	/// Assigned in LoadUI from the initial scene, so they are null before the first Enter.
	/// </summary>
	public UIButton saveGunButton = null;
	public UIButton currentGunButton = null;
	public UIButton ownedPartsButton = null;

	private UIScene initialScene = null;
    private PartListScene currentGunCartScene = null;
    private PartListScene ownedPartListScene = null;
    /// <summary>
    /// Found in the cart's frame scene by name prefix and cleared when the cart panel is left;
    /// CalculateCurrentGunTotals skips a null label.
    /// </summary>
    private UILabel currentGunTotalMSRP = null;
    private UILabel currentGunTotalPrice = null;
	private UIButton checkOutButton = null;
	/// <summary>
	/// Null means ShareToFacebook is still waiting; the callbacks write "FAILED" on a null result
	/// so the wait still ends.
	/// </summary>
	private string callbackGuid = null;
	private string callbackScreenshotLocation = null;
	//checks whether you wanto exit or switch screens
	private bool applyChangesForExit;
	//set when screen change or exit waits on the attachment removal prompt
	private bool navigationPending;
	/// <summary>
	/// The text is also the key: the "ConfirmBoxResult" handler switches on the prompt's text to
	/// know which question was answered.
	/// </summary>
	private const string applyChangesMessage = "Apply Changes?";

	private const string downloadingPartFailedMessage = "FAILED TO DOWNLOAD\nREQUIRED INFORMATION.";
	/// <summary>
	/// Raised by the download-failed message box and handled in ProcessEvent by exiting the mode.
	/// </summary>
	private const string DOWNLOADING_FAILED_EVENT = "DownloadFailed";
	//fb share buttons
	private UIButton FBLogin = null;
	/// <summary>
	/// Found by exact name in the save scene; Update forces their visibility on every frame.
	/// </summary>
	private UIButton FBShare = null;
	private UIButton FBLogout = null;

	//conf messages
	private const string applyConfirmChangesMessage = "You're removing a part\nthat has attachements.\nAll attachments will be \nremoved. Are you sure?";


	/// <remarks>
	///Constructor - sets base modetype to backpack.
	/// </remarks>
    public BackpackMode()
        : base(ModeType.Backpack)
    {
    }

    /// <remarks>
    /// Start download of owned parts, setup initial camera view, and load all UI.
    /// </remarks>
    public override void Enter()
    {
		// Runs before the mode's own setup; state becomes Active only after the UI is loaded.
		base.Enter();
        Debug.Log("[BackpackMode] Enter()");
        SetInitialCamera();
		// LoadUI assigns the toggle button fields used below, so it has to come first.
		LoadUI();
		// Runs as a coroutine, so Enter returns before any part data arrives.
		ModeManager.Coroutine(DownloadInformation());
        state = ModeState.Active;
        saveGunButton.SetToggleState(false);
        currentGunButton.SetToggleState(true);
        ownedPartsButton.SetToggleState(false);
        
        // Suspend and Exit set this back to zoom off, rotate on.
        InputManager.SetupTouch(1, 0); // Zoom:on, Rotate:off

        // for oem show shopping cart only
		if (OEMManager.IsOEM()) {
			// Routed through ProcessEvent like a press of the cart button; if the cart is already
			// shown the switch there changes nothing.
			ProcessEvent("LoadShoppingCartScene", string.Empty, string.Empty);
		}
    }

	/// <remarks>
	/// Checks to see if the backpack mode can be suspended based on whether the changes have been applied.
	/// </remarks>
    public override bool CanSuspend()
    {
        Debug.Log("[BackpackMode] CanSuspend()");

        // A mode already suspending or exiting cannot be suspended again.
        if (state != ModeState.Active)
            return false;

		// The prompt's answer is handled under "ConfirmBoxResult"; with applyChangesForExit false
		// and no next panel, ContinueAfterApplyChanges reloads the current panel, so the user
		// stays in the backpack instead of suspending.
		if (ChangesNotApplied())
		{
			applyChangesForExit = false ; 
			UIManager.DisplayConfirmationScene(applyChangesMessage);
			nextDisplayOption = BackpackDisplayOption.None;
			return false;
          }
          return true;
    }

    /// <remarks>
    /// Unload all UI components.
    /// </remarks>
    public override void Suspend(ModeType _nextModeType)
    {
        // The panel is recorded in previousDisplayOption by UnloadUI, and Resume reopens it.
        Debug.Log("[BackpackMode] Suspend()");
        UnloadUI();
		state = ModeState.Suspended;
		
		InputManager.SetupTouch(0, 1); // Zoom:off, Rotate:on
    }

    /// <remarks>
    /// Restore the backpack mode from a previously suspended state.
    /// </remarks>
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[BackpackMode] Resume()");
        // Unlike Enter, Resume starts no download and does not set the toggle states or touch
        // setup.
        SetInitialCamera();
        LoadUI();
		state = ModeState.Active;
    }

    /// <remarks>
    /// Checks to see if the mode is allowed to exit based on whether the current changes have been applied.
    /// </remarks>
    public override bool CanExit()
    {
        Debug.Log("[BackpackMode] CanExit()");
		
		// Only an active mode may exit.
		if(state != ModeState.Active)
			return false;

        // With applyChangesForExit true and nextDisplayOption None, the prompt's answer ends in
        // ModeManager.ExitCurrentMode(true).
        if (ChangesNotApplied())
		{
			applyChangesForExit = true;
			UIManager.DisplayConfirmationScene(applyChangesMessage);
			nextDisplayOption = BackpackDisplayOption.None;
			return false;
		}

		return true;
    }

    /// <remarks>
    /// Unload UI components.
    /// </remarks>
    public override void Exit()
    {
		base.Exit();
        Debug.Log("[BackpackMode] Exit()");
		// State is set before UnloadUI, so anything polling state during unloading already sees
		// Exitting.
		state = ModeState.Exitting;
		UnloadUI();
	
		InputManager.SetupTouch(0, 1); // Zoom:off, Rotate:on
    }
    /// <remarks>
    /// Set the static camera view for the backpack.
    /// </remarks>
    public void SetInitialCamera()
    {
        CameraManager.SetTargetFromCameraSettings(initialCameraName);
        CameraManager.StaticMode();
        // Snaps straight to the target with a static camera, without orbiting.
        CameraManager.SnapToTarget(false);
    }
    /// <summary>
    /// Load the UI components.
    /// </summary>
    protected override void LoadUI()
    {
        // The returned scene is kept so ShareToFacebook can hide it for the screenshot.
        initialScene = UIManager.LoadScene(initialSceneName);

        foreach (SceneElementInformation element in initialScene.elements)
        {
            UIElement uiElement = element.element;

            // The second underscore-separated part names the button, e.g. a name "X_OwnedParts"
            // gives "OwnedParts".
            string[] elementNameArray = uiElement.name.Split('_');

            // Names with no underscore have no second part and are skipped.
            if (elementNameArray.Length < 2)
                continue;

            switch (elementNameArray[1])
            {
                case "SavedGuns":
                    // The cast throws if an element with this name part is not a UIButton.
                    saveGunButton = (UIButton)uiElement;
                    saveGunButton.Toggle_Button = true;
                    saveGunButton.Toggle_CanOff = false;
                    break;
                case "CurrentGun":
                    currentGunButton = (UIButton)uiElement;
                    currentGunButton.Toggle_Button = true;
                    currentGunButton.Toggle_CanOff = false;
                    break;
                case "OwnedParts":
                    ownedPartsButton = (UIButton)uiElement;
                    ownedPartsButton.Toggle_Button = true;
                    ownedPartsButton.Toggle_CanOff = false;
                    break;
            }
        }

        // currentDisplayOption is None here (initially or after UnloadUI), so this loads the
        // remembered panel instead of returning early.
        ChangeDisplayOption(previousDisplayOption);
    }
    /// <summary>
    /// Unload the UI components.
    /// </summary>
    protected override void UnloadUI()
    {
        UIManager.UnloadScene(initialSceneName);
        initialScene = null;

        // Switching to None skips the unapplied-changes prompt, unloads the visible panel and
        // records it in previousDisplayOption.
        ChangeDisplayOption(BackpackDisplayOption.None);
    }
	/// <summary>
	/// Start download of owned parts.
	/// </summary>
	public IEnumerator DownloadInformation()
	{
		Debug.Log ("[BackpackMode] DownloadInformation");

		Backpack userBackpack = UserInformation.backpack;
		// Saved-gun part ids followed by owned ids, so an id can appear twice.
		List<int> downloadPartIds = userBackpack.GetSavedGunsPartIds ();
		foreach (int partId in userBackpack.ownedPartIds) {
			downloadPartIds.Add (partId);
		}

		// Iterates a copy because the list is changed inside the loop; an id repeated in the
		// snapshot is removed once per occurrence, so all its copies go.
		foreach (int partId in downloadPartIds.ToArray()) {
			if (PartInformation.availableGunParts.ContainsKey (partId))
				downloadPartIds.Remove (partId);
		}
		// Every part is already known, so the owned list is rebuilt at once without showing the
		// downloading scene.
		if (downloadPartIds.Count == 0) {
			userBackpack.UpdateOwnedPartList ();
			yield break;
		}
		downloadingState = DownloadingState.XmlData;
		UIManager.DisplayDownloadingScene ();
		// Waits for the query over only the missing ids before the downloading scene is hidden.
		yield return PartInformation.DownloadInformation (WebUtils.PartListQuery (downloadPartIds));

		UIManager.DisplayDownloadingScene (false);
		// On failure the owned list is not rebuilt; the message box's button raises
		// DOWNLOADING_FAILED_EVENT, which exits the mode.
		if (PartInformation.DownloadFailed ()) {
			Debug.LogError ("[BackpackMode] Failed to load required information from the web");
			downloadingState = DownloadingState.Failed;
			UIManager.DisplayMessageScene (downloadingPartFailedMessage, DOWNLOADING_FAILED_EVENT, string.Empty);
			yield break;
		}

		userBackpack.UpdateOwnedPartList ();
		downloadingState = DownloadingState.Finished;
	}

	/// <remarks>
	/// After the guns are shared, a guid is received and a screenshot is taken. It then calls uploadscreenshot callback.
	/// </remarks> 
	public bool ShareGunCallback(string _guid)
	{
				// "FAILED" stands in for a null guid so the polling loop in ShareToFacebook ends.
				if (_guid == null) {
						callbackGuid = "FAILED";
			return false;
				}
		callbackGuid = _guid;	
		return true;
	}

	/// <remarks>
	/// Stores the location of the uploaded screenshot.
	/// </remarks> 
	public void UploadedScreenshotCallback(string _screenshotLocation)
	{
		if(_screenshotLocation == null)
		{
			callbackScreenshotLocation = "FAILED";	
			return;
		}
		// Whitespace is trimmed from the returned location before it is stored.
		callbackScreenshotLocation = _screenshotLocation.Trim();
	}

	/// <remarks>
	/// Shares the current gun and uploads a screenshot of it with the UI hidden.
	/// </remarks> 
	public IEnumerator ShareToFacebook()
	{
		Debug.Log ("[BackpackMode] ShareToFacebook");
		// Reset before starting so the loop below waits for this share's result instead of a stale
		// one.
		callbackGuid = null;
		ModeManager.Coroutine(Backpack.ShareCurrentGun(new Backpack.SaveFinishedCallback (ShareGunCallback)));
		// Polls once per frame until ShareGunCallback writes a value, including "FAILED".
		while (callbackGuid == null)
		{
			yield return new WaitForEndOfFrame();
		}

		//Deactivate A UI for screenshot
		if (initialScene != null)
		   initialScene.hidden = true;
		// Each panel that is loaded right now is hidden so only the gun and the share scene are
		// rendered.
		if (saveScene != null)
		   saveScene.hidden = true;
		if (currentGunCartScene != null)
		   currentGunCartScene.hidden = true;
		if (ownedPartListScene != null)
		   ownedPartListScene.hidden = true;

		UIManager.LoadScene(shareScreenshotSceneName);
		// Two end-of-frame waits let the hidden UI and the share scene be rendered before the
		// upload takes its screenshot.
		yield return new WaitForEndOfFrame();

		yield return new WaitForEndOfFrame();// make sure everything is blocked but gun
		
		// Reset so the loop below waits for this upload's callback.
		callbackScreenshotLocation = null;		
		ModeManager.Coroutine(Backpack.UploadScreenshot(new Backpack.UploadScreenshotCallback (UploadedScreenshotCallback),callbackGuid));
		while (callbackScreenshotLocation == null)
		{
			yield return new WaitForEndOfFrame();
		}
		// The share scene is removed only after the upload callback has answered.
		UIManager.UnloadScene(shareScreenshotSceneName);
			

		//activate ui for view again
		if (initialScene != null)
		   initialScene.hidden = false;
		if (saveScene != null)
		   saveScene.hidden = false;
		if (currentGunCartScene != null)
		   currentGunCartScene.hidden = false;
		if (ownedPartListScene != null)
		   ownedPartListScene.hidden = false;
	}

	/// <remarks>
	/// Per frame check to update the fb login button to have the correct state. This was in the backpack save scene.
	/// </remarks> 
	public override void Update() 
	{
		// Each frame the login button is shown and the share and logout buttons hidden, overriding
		// any state the save scene sets.
		if (FBLogin != null)
			FBLogin.hidden = false;
		if (FBShare != null)
			FBShare.hidden = true;
		if (FBLogout != null)
			FBLogout.hidden = true;
	}
    // This is where the real button response code goes //
    /// <summary>
    /// Process events from UI components.
    /// </summary>
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[BackpackMode] ProcessEvent( " + _event + " Data:" + _value + " )");

        // Returns true for each event it handles and false otherwise.
        switch (_event)
        {
			case "BuyClose":{
			UIManager.CloseDealerBuyScene();	
			return true;
			}
            case "LoadSavedGunsScene":
                // On success the other two toggles are cleared; on failure (same panel, or the
                // unapplied-changes prompt was shown) the inner switch turns the toggles back to
                // the panel that is still loaded, e.g. cart open with edits: saved and owned
                // buttons go off, the cart button stays on.
                if (ChangeDisplayOption(BackpackDisplayOption.SavedGun))
                {
                    currentGunButton.SetToggleState(false);
                    ownedPartsButton.SetToggleState(false);
                }
                else
                {
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.CurrentGun:
                            saveGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.OwnedPartList:
                            saveGunButton.SetToggleState(false);
                            currentGunButton.SetToggleState(false);
                            break;
                    }
                }
                return true;
            case "LoadShoppingCartScene":
                // Same pattern as above for the cart panel.
                if (ChangeDisplayOption(BackpackDisplayOption.CurrentGun))
                {
                    saveGunButton.SetToggleState(false);
                    ownedPartsButton.SetToggleState(false);
                }
                else
                {
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.SavedGun:
                            currentGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.OwnedPartList:
                            saveGunButton.SetToggleState(false);
                            currentGunButton.SetToggleState(false);
                            break;
                    }
                }

                return true;
            case "LoadOwnedPartsScene":
                // Same pattern as above for the owned parts panel.
                if (ChangeDisplayOption(BackpackDisplayOption.OwnedPartList))
                {
                    saveGunButton.SetToggleState(false);
                    currentGunButton.SetToggleState(false);
                }
                else
                {
                    switch (currentDisplayOption)
                    {
                        case BackpackDisplayOption.SavedGun:
                            currentGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                        case BackpackDisplayOption.CurrentGun:
                            saveGunButton.SetToggleState(false);
                            ownedPartsButton.SetToggleState(false);
                            break;
                    }
                }

                return true;
            case "ApplyChanges":
                // A direct apply: if the attachments prompt opens, navigationPending stays false,
                // so answering it navigates nowhere.
                ApplyChanges();
                return true;
			case DOWNLOADING_FAILED_EVENT:
				UIManager.CloseMessageScene ();
				// Leaves the backpack because the part data it needs is missing.
				ModeManager.ExitCurrentMode (true);
				return true;
            // Login and logout are consumed without any action.
            case "FaceBookLogin":
				return true;
				
            case "FaceBookLogout":
                return true;
				
            case "FaceBookShare":
				ModeManager.Coroutine(ShareToFacebook());
				return true;
			
			case "ConfirmBoxResult":
				// The text is read before closing, since it is what identifies the question
				// answered.
				string confMessage = UIManager.GetConfirmationSceneText();
				UIManager.CloseConfirmationScene();
				switch(confMessage)
				{
					// Attachments prompt: Yes removes the requested parts and rebuilds the cart
					// next frame; No rebuilds the cart list from the current gun, dropping the
					// removal requests.
					case applyConfirmChangesMessage:
					switch(_value)
					{
						case "Yes":
							ApplyRemovePartRequests(currentGunCartScene);
							ModeManager.Coroutine(RefreshParts());
							break;
						case "No":
							currentGunCartScene.AddCurrentGunParts();
                    		CalculateCurrentGunTotals();
							break;
					}
					// Set when "Apply Changes?" was answered Yes and this second prompt
					// interrupted it; the navigation that first prompt was guarding now resumes.
					if (navigationPending)
					{
						navigationPending = false;
						ContinueAfterApplyChanges();
					}
					 break;	
					 
					//the save menu scene has been instantiated from within this mode.
					//when the balance check scene has been closed, we need to handle results
					case("OVERWRITE SAVED GUN?"):
						// The answer is forwarded to the save scene, which opened this prompt.
						if (saveScene != null)
                    		saveScene.ProcessEvent("OverwriteSave", _value, _value2);
					 break;
					//use this case if you want to exit the backpack
					case applyChangesMessage:
					switch(_value)
					{
						case "Yes":
							// ApplyChanges returning true means the attachments prompt is now
							// open, so navigation waits for its answer.
							if (ApplyChanges())
							{
								navigationPending = true;
								return true;
							}
						break;
						case "No":
							//Reset Flag
							ResetChangesNotAppliedFlag();
						break;
						default:
						// Any answer other than Yes or No leaves the panel and mode as they are.
						return true;
					}
					
					ContinueAfterApplyChanges();
					break;
				}
				return true;
			case "TextFieldEntered"://this is when typing enter like search
			case "TextFieldCanceled":
				// Only the cart panel handles text entry; other panels consume the event and do
				// nothing.
				if (currentDisplayOption != BackpackDisplayOption.CurrentGun || currentGunCartScene == null)
					return true;

				currentGunCartScene.UpdateCurrentGunModelTextField(_value);
				CalculateCurrentGunTotals();
				return true;

			case "CloseMessageBox":
				UIManager.CloseMessageScene();
				return true;

			case "RefreshBackpackMSRPTotal":
				CalculateCurrentGunTotals();
				return true;
			//if in oem mode we need to create a cart from the included parts
			case "OEM_CheckOut":
				//if in OEM and we have a part-list-scene and valid final parts then created a shopping cart
				List<int> final_parts;
				List<int> included_ids;
				// A cart is created only in OEM mode, with a loaded cart panel, and when the panel
				// reports its final and included part ids.
				if (OEMManager.IsOEM() && currentGunCartScene != null && currentGunCartScene.GetOEMIncludedIds(out final_parts,out included_ids)) {
					// The callback only logs the result.
					OEMManager.Instance.CreateCart (final_parts, included_ids, "Shopping Cart", onCreateCart);
				}
				return true;
				
			case "DisableCheckOutButton":
				if (checkOutButton != null) {
					bool disabled;
					// bool.TryParse leaves false on any text it cannot parse, so only "true" (any
					// case) disables the button.
					bool.TryParse (_value, out disabled);
					checkOutButton.Disabled = disabled;
				}

				return true;
			
        }

        // Unknown events fall through so the caller can handle them.
        return false;
    }

    private void onCreateCart(bool success)
    {
        Debug.Log ("[BackpackMode] onCreateCart! success="+success);
    }

    private bool ChangesNotApplied()
    {
        // Only the visible panel's flag counts; the saved guns panel and None never report
        // unapplied changes.
        bool changesNotApplied = false;
        //gets the changes from the opened window - the one being displayed to the user
        switch (currentDisplayOption)
        {
            case (BackpackDisplayOption.CurrentGun):
                if (currentGunCartScene != null)
                    changesNotApplied = currentGunCartScene.changesNotApplied;
                break;
            case (BackpackDisplayOption.OwnedPartList):
                if (ownedPartListScene != null)
                    changesNotApplied = ownedPartListScene.changesNotApplied;
                break;
        }

        return changesNotApplied;
    }

    private void ResetChangesNotAppliedFlag()
    {
        // Clears only the visible panel's flag, matching what ChangesNotApplied reads.
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                if (currentGunCartScene != null)
                    currentGunCartScene.changesNotApplied = false;
                break;
            case BackpackDisplayOption.OwnedPartList:
                if (ownedPartListScene != null)
                    ownedPartListScene.changesNotApplied = false;
                break;
        }
    }



    private void ContinueAfterApplyChanges()
    {
		// Exit path: nextDisplayOption None means the prompt came from CanExit; otherwise a panel
		// switch was requested and now goes ahead.
		if(applyChangesForExit)
		{
		   //exit!
			if(nextDisplayOption == BackpackDisplayOption.None)
			{
				ModeManager.ExitCurrentMode(true);
			}
			else{
				//load new scene
				ChangeDisplayOption(nextDisplayOption);
			}
		}
		else{
		//switch screens
			var oldScene = nextDisplayOption != BackpackDisplayOption.None ? nextDisplayOption : currentDisplayOption;
			// nextDisplayOption is saved first because switching to None overwrites it; going
			// through None forces a reload even when the target equals the current panel, e.g.
			// cart to cart reloads a fresh cart list.
			ChangeDisplayOption(BackpackDisplayOption.None);
			ChangeDisplayOption(oldScene);	
		}
    }

    private bool ApplyChanges()
    {
        // Returns true only when the attachments prompt was opened and the caller has to wait for
        // its answer.
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.OwnedPartList:
                ApplyOwnedPartChanges(ownedPartListScene);
                // The owned list is refilled at once so it shows the saved state.
                ownedPartListScene.AddOwnedParts(UserInformation.backpack.ownedParts);

                break;
            case BackpackDisplayOption.CurrentGun:
                ApplyOwnedPartChanges(currentGunCartScene);
                // Owned-part edits are saved first, then part removals from the gun either run now
                // or wait for the attachments prompt.
                if (PromptApplyRemovePartRequests(currentGunCartScene))
                    return true;
                // Without attachments the removals already ran, so the cart is rebuilt next frame.
                ModeManager.Coroutine(RefreshParts());
                    
                break;
        }
        return false;
    }
    /// <summary>
    /// Apply the owned part removals and additions marked in the scene and save the owned lists.
    /// </summary>
    /// <param name="_scene">Scene.</param>
    private void ApplyOwnedPartChanges (PartListScene _scene)
    {
        // True selects the parts marked for removal and false those marked for addition; removals
        // are applied first.
        var ownedPartsToRemove = _scene.GetOwnedPartsList(true);
        if (ownedPartsToRemove.Count > 0)
        {
            foreach (var part in ownedPartsToRemove)
            {
                UserInformation.backpack.RemoveOwnedPart(part);
            }
        }

        var ownedPartsToAdd = _scene.GetOwnedPartsList(false);
        if (ownedPartsToAdd.Count > 0)
        {
            foreach (var part in ownedPartsToAdd)
            {
                UserInformation.backpack.AddOwnedPart(part);
            }
        }

        // Both owned lists are saved once, after every change has been applied.
        Backpack.SavedOwnedLists();
    }

    private bool PromptApplyRemovePartRequests(PartListScene _scene) {
        bool shouldConfirm = false;//confirm only if there is 2nd level attachments

        if (_scene == null)
            return shouldConfirm;

        // A null scene or empty request list returns false, so the caller refreshes without
        // prompting.
        var removalRequests = _scene.GetPartsToRemove();
        if (removalRequests.Count <= 0)
            return shouldConfirm;

        foreach (var part in removalRequests)
        {
            if (part == null)
                continue;

            // Any removal with an accessory child makes the user confirm; the loop keeps going,
            // but the result is the same.
            foreach (var child in part.GetChildren()) {
                if (child == null ||
                    child.partInfo == null ||
                    child.partInfo.isAccessory == false)
                    continue;
                
                shouldConfirm = true;
            }
        
        }
        
        if (shouldConfirm)
        {
            UIManager.DisplayConfirmationScene(applyConfirmChangesMessage);
        }else{
            // Without accessory children the removals are applied at once.
            ApplyRemovePartRequests(_scene);
        }

        return shouldConfirm;
    }
    
    private IEnumerator RefreshParts(){
        // The cart list and totals are rebuilt one end-of-frame later, after the removals above.
        yield return new WaitForEndOfFrame();
        // The panel may have been unloaded during the wait; the totals still refresh.
        if (currentGunCartScene) {
            currentGunCartScene.AddCurrentGunParts();
        }
        CalculateCurrentGunTotals();
    }

    private void ApplyRemovePartRequests(PartListScene _scene) {
        if (_scene == null)
            return ;

        var removalRequests = _scene.GetPartsToRemove();
        if (removalRequests.Count <= 0)
            return ;

        foreach (var part in removalRequests)
        {
            if (part == null)
                continue;

            // Each non-null request goes to the current gun's ScratchOrRemovePart.
            GunModel.currentGun.ScratchOrRemovePart(part);
        }
    }

    /// <summary>
    /// Change the backpack display option. This allows switching from owned parts to current gun views.
    /// </summary>
    /// <param name="_newDisplayOption">_new display option.</param>
    private bool ChangeDisplayOption(BackpackDisplayOption _newDisplayOption)
    {
        // Asking for the panel already shown does nothing and returns false, which ProcessEvent
        // uses to restore toggles.
        if (_newDisplayOption == currentDisplayOption)
            return false;

        // Stored before the check so the prompt's answer knows where the user was heading.
        nextDisplayOption = _newDisplayOption;

        // Leaving to None (unloading the UI) never prompts; any real panel waits behind the prompt
        // and the current panel stays loaded.
        if (ChangesNotApplied() && nextDisplayOption != BackpackDisplayOption.None)
        {
            //Check Here if any unsaved changes happen:
            UIManager.DisplayConfirmationScene(applyChangesMessage);
            return false;
        }

        // Unloads both scenes of the panel being left and drops references to its UI.
        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                if (currentGunCartScene != null)
                {
                    UIManager.UnloadScene(currentGunCartSceneName);
                    UIManager.UnloadScene(currentGunCartPanelSceneName);

                    currentGunCartScene = null;
                    currentGunTotalMSRP = null;
                    currentGunTotalPrice = null;
                }
            break;
            case BackpackDisplayOption.OwnedPartList:
                if (ownedPartListScene != null)
                {
                    UIManager.UnloadScene(ownedPartsSceneName);
                    UIManager.UnloadScene(ownedPartsPanelSceneName);

                    ownedPartListScene = null;
                }
            break;
                case BackpackDisplayOption.SavedGun:
                    if (saveScene != null) 
                    {
                        UIManager.UnloadScene(saveDialogSceneName);
                    }
                    // Cleared whether or not a save scene was loaded.
                    saveScene = null;
                break;
        }

        // The order matters: previousDisplayOption has to take the old value before
        // currentDisplayOption is overwritten.
        previousDisplayOption = currentDisplayOption;
        currentDisplayOption = _newDisplayOption;

        switch (currentDisplayOption)
        {
            case BackpackDisplayOption.CurrentGun:
                // The frame scene is scanned for the total labels and checkout button by name
                // prefix, ignoring elements that are neither labels nor buttons.
                UIScene shoppingCartScene = UIManager.LoadScene(currentGunCartSceneName);
                foreach (SceneElementInformation element in shoppingCartScene.elements)
                {
                    UIElement uiElement = element.element;

                    if (uiElement == null)
                        continue;

                    if (uiElement.type != UIElementType.Label
                        && uiElement.type != UIElementType.Button)
                        continue;


                    if (uiElement.name.StartsWith("BackpackCurrentGun_MSRPTotal"))
                    {
                        currentGunTotalMSRP = (UILabel)uiElement;
                        // Labels start empty and are filled by CalculateCurrentGunTotals below.
                        currentGunTotalMSRP.SetDynamicText(string.Empty);
                    }
                    else if (uiElement.name.StartsWith("BackpackCurrentGun_PaidTotal"))
                    {
                        currentGunTotalPrice = (UILabel)uiElement;
                        currentGunTotalPrice.SetDynamicText(string.Empty);
                    }
					else if (uiElement.name.StartsWith("BackpackCurrentGun_CheckOut"))
					{
						checkOutButton = (UIButton)uiElement;
					}
                }

                // The panel scene is loaded second and cast to PartListScene, then filled from the
                // current gun before totals are computed.
                currentGunCartScene = (PartListScene)UIManager.LoadScene(currentGunCartPanelSceneName);
                currentGunCartScene.AddCurrentGunParts();

                CalculateCurrentGunTotals();
                break;
            case BackpackDisplayOption.OwnedPartList:
                UIManager.LoadScene(ownedPartsSceneName);
                ownedPartListScene = (PartListScene)UIManager.LoadScene(ownedPartsPanelSceneName);
                // The owned list is filled from the backpack at the time the panel opens.
                ownedPartListScene.AddOwnedParts(UserInformation.backpack.ownedParts);
                break;
                case BackpackDisplayOption.SavedGun:
                    // The FB buttons are found by exact name; Update then forces their visibility
                    // each frame.
                    saveScene = (SaveScene)UIManager.LoadScene(saveDialogSceneName);
                    foreach (SceneElementInformation element in saveScene.elements)
                    {
                        UIElement uiElement = element.element;
                        if (uiElement.name == "Login_FB")
                        {
                            FBLogin = (UIButton)uiElement;
                        }
                        else if (uiElement.name == "Save_FB")
                        {
                            FBShare = (UIButton)uiElement;
                        }
                        else if (uiElement.name == "Logout_FB")
                        {
                            FBLogout = (UIButton)uiElement;
                        }
                    }
                break;
        }

        // True means the old panel was unloaded and the new one loaded.
        return true;
    }

    private void CalculateCurrentGunTotals()
    {
        // Bundles are updated before any total is read.
        GunModel.currentGun.UpdateBundles();

        if (currentGunTotalPrice != null)
        {
            if (currentGunCartScene != null)
            {
                // Formatted with a literal dollar sign and two decimals, e.g. 12.5 shows as
                // "$12.50".
                float total = currentGunCartScene.GetCurrentGunTotalPrice();
                currentGunTotalPrice.SetDynamicText(total.ToString("$0.00"));
            }
        }

        if (currentGunTotalMSRP != null)
        {
            //When in oem mode, we want the 'total retail price' (a.k.a. msrp) to be
            //the cost of all the in the scene parts that are NOT included (they will be included in the new shopping cart)
            if (OEMManager.IsOEM() && currentGunCartScene != null) {
                // In OEM mode the retail label shows the cart panel's included-parts total instead
                // of the whole gun's MSRP.
                float includedGunTotalRetailPrice = currentGunCartScene.GetOEMIncludedGunTotalPrice();
                currentGunTotalMSRP.SetDynamicText(includedGunTotalRetailPrice.ToString("$0.00"));
            } else {//normal, non OEM backpack mode...use the whole gun cost
                // The gun's MSRP is recalculated before its value is shown.
                GunModel.currentGun.CalculateTotalMSRP();
                currentGunTotalMSRP.SetDynamicText(GunModel.currentGun.gunTotalMSRP.ToString("$0.00"));
            }
        }
    }
}
