/*
 * Lets the user arrange accessory parts on the current gun model. It turns the gun between a
 * sorted set of viewing angles built from its mount points, and keeps colliders on only for parts
 * under mounts that face the current angle. The user drags parts between the gun and a loose float
 * area; on release a part is snapped to the nearest compatible mount, thrown away in the trash, or
 * left loose. Enter and Resume set the camera, load the UI and build the mount lists, Update runs
 * the turn animation and the click-drag-release cycle, and ProcessEvent handles button events.
 * Every structural change ends in RecreateAllMounts, which rebuilds the shared mount lists that
 * FindBestMountPoint searches.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mode for ModeType.AccessoriesManager; besides the lifecycle overrides it keeps the selected
/// part, the dragged part and the mount lists across frames.
/// </summary>
public class AccessoriesManagerMode : Mode
{
    public AccessoriesManagerMode() : base(ModeType.AccessoriesManager)  {}

    //-----------------------------------------------
    // constants
    //-----------------------------------------------
    private const string ACCESSORY_CAMERA_PREPEND = "Cam_ACC";

    /// <summary>
    /// The first two scenes are loaded by LoadUI and unloaded by UnloadUI; the add scene is loaded
    /// only through the ToggleAddScene event.
    /// </summary>
    private const string	initialSceneName	= "AccessoriesManager_Scene";
    private const string	infoSceneName		= "AccessoriesManagerInfo_Scene";
    private const string	addSceneName		= "AccessoriesManagerAdd_Scene";

    /// <summary>
    /// Element names that InitRotateUI hides together when there is nothing to rotate between.
    /// </summary>
    private const string rotateUpButtonName   = "AccessoriesManager_But_Up";
    private const string rotateDownButtonName = "AccessoriesManager_But_Down";
    private const string rotateBackgroundName = "AccessoriesManager_Circle";

    /// <summary>
    /// Used both as the prompt text in CanExit and as the case label in ConfirmBoxResult, so the
    /// reply is recognised by comparing the confirmation scene's text with this same constant.
    /// </summary>
    private const string backPromptMessage = "RETURN HOME AND\nDELETE UNATTACHED PARTS?";
    
    private const string addScopeMountToScopeMessage = "Add a scope mount?";

    //-----------------------------------------------
    // members
    //-----------------------------------------------

    private UIScene AccessoriesScene;
    private UIScene InfoScene;
    private UIScene addScene;

    /// <summary>
    /// Distinct viewing angles in degrees, sorted ascending, built by GetRotations; RotateGun steps
    /// through them by index.
    /// </summary>
    private List<float> rotations = new List<float>();

    /// <summary>
    /// Local rotation that Update lerps the gun toward; its y angle is 360 minus the current
    /// rotation value.
    /// </summary>
    private Quaternion targetRotation = Quaternion.identity;
    /// <summary>
    /// World offset between the grab point under the cursor and the held part's origin, so the part
    /// does not jump to the cursor when dragging starts.
    /// </summary>
    private Vector3    heldOffset     = Vector3.zero;
    /// <summary>
    /// Screen-space position of the held part at grab time; its z (depth) is reused every drag
    /// frame.
    /// </summary>
    private Vector3    screenPoint    = Vector3.zero;

    //Contains *ALL* possible mount points, attached and not attached, whether in a valid position or not.
    private List<MountInformation> allMountPoints = new List<MountInformation>();

    /// <summary>
    /// Subset of allMountPoints that are always on or face the current rotation (or its opposite);
    /// rebuilt by SetActiveMountPoints.
    /// </summary>
    private List<MountInformation> activeMountPoints        = new List<MountInformation>();
    /// <summary>
    /// Every mount point on every part under the float area, whatever its facing; rebuilt by
    /// SetFloatAreaMountPoints.
    /// </summary>
    private List<MountInformation> floatAreaActiveMountPoints = new List<MountInformation>();

    /// <summary>
    /// Group value from the last ToggleAddSceneAccessoryGroup event, or null when no group is
    /// shown; cleared by UnloadUI.
    /// </summary>
    private string showingAddSceneGroup = null;

    //-----------------------------------------------
    // UI data used to position things
    //-----------------------------------------------
    UIElement selectedPartNameUI;
    /// <summary>
    /// Selection buttons found by name in the info scene by LoadUI; each field is assigned only if
    /// a matching element exists there.
    /// </summary>
    UIElement detachButtonUI;
    UIElement mountButtonUI;
    UIElement copyButtonUI;
    UIElement rotateButtonUI;

    /// <summary>
    /// Current viewing angle in degrees; it starts at 0 and RotateGun sets it to an entry of
    /// rotations.
    /// </summary>
    float rotation = 0.0f;
    /// <summary>
    /// True while Update is still lerping the gun toward targetRotation.
    /// </summary>
    bool rotatingGun = false;

    /// <summary>
    /// Parent for loose parts that are not on the gun; CanExit treats any part under it as
    /// unattached.
    /// </summary>
    private Transform accessoriesFloatAreaTransform;

    /// <summary>
    /// Screen rectangles of the drop targets, taken from the UI in LoadUI; release points are
    /// tested against them after the mouse y is flipped against the screen height.
    /// </summary>
    private Rect trashBoundingBox;
    private Rect backPackBoundingBox;
    private Rect floatAreaTopBoundingBox;
    private Rect floatAreaBottomBoundingBox;

    /// <summary>
    /// Transform being dragged; set on grab in Update and cleared on release, rotation and suspend.
    /// </summary>
    private Transform heldTransform;
    /// <summary>
    /// Part component of heldTransform; static, so it is shared across all instances and visible to
    /// other code.
    /// </summary>
    public static GunModelPart heldPart;


    //-----------------------------------------------
    // Mode methods
    //-----------------------------------------------
    public override void Enter()
    {
        base.Enter();
        Debug.Log("[AccessoriesManagerMode] Enter()");
        
        // The camera is set before the UI is loaded.
        SetInitialCamera();
        LoadUI();

        // The float area is required by Resume, CanExit, the release handling and CopyPart; if it
        // is missing, the mode asks ModeManager to exit.
        accessoriesFloatAreaTransform = SceneUtils.GetAccessoriesFloatAreaTransform();
        if(accessoriesFloatAreaTransform == null)
        {
            Debug.LogError("[AccessoriesManagerMode] - Failed to get accessories float area transform");
            ModeManager.ExitCurrentMode();
        }

        // Must run before SetActiveMountPoints below, which is called without repopulating and so
        // depends on the allMountPoints list that GetRotations fills.
        GetRotations();

        // Gun colliders are switched off as a whole; SetActiveMountPoints then switches them back
        // on only for parts under mounts that face the camera.
        GunModel.currentGun.EnableMeshColliders(false);

        // The y angle is 360 minus rotation, so for example rotation 90 gives a target y of 270;
        // Update then lerps toward it.
        targetRotation = Quaternion.Euler(new Vector3(0.0f,360.0f-rotation, 0.0f));
        rotatingGun    = true;

        SetActiveMountPoints();

        InitRotateUI();

        // CanExit accepts exit only in this state.
        state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[AccessoriesManagerMode] Suspend()");

        // Selection and drag are dropped; both partInfoPart and heldPart are static, so other
        // modes see them cleared.
        partInfoPart = null;
        heldPart = null;
        heldTransform = null;

        // When the next mode is AccessoriesPartSelect, the gun keeps its turned pose and the float
        // area stays active; for any other mode the gun is reset and the float area hidden.
        if(_nextModeType != ModeType.AccessoriesPartSelect)
        {
            GunModel.currentGun.transform.localRotation = Quaternion.identity;
            accessoriesFloatAreaTransform.gameObject.SetActiveRecursively(false);
        }
        
        // Gun colliders and rigidbodies are off while this mode is suspended.
        GunModel.currentGun.EnableMeshColliders(false);
        GunModel.currentGun.AddRigidBodies(false);

        UnloadUI();

        state = ModeState.Suspended;
    }

    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[AccessoriesManagerMode] Resume()");

        SetInitialCamera();

        // Brings the float area back and gives its parts colliders and rigidbodies so they can be
        // hit by the click raycast again; parts flagged BeingDestroyed are skipped.
        accessoriesFloatAreaTransform.gameObject.SetActiveRecursively(true);

        GunModelPart[] floatAreaParts = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();

        foreach(GunModelPart part in floatAreaParts)
        {
            if(part.BeingDestroyed)
                continue;

            part.EnableMeshColliders(true);
            part.AddRigidBody(true);
        }

        // The float-area mount list is rebuilt from the area's current children.
        SetFloatAreaMountPoints();

        GunModel.currentGun.EnableMeshColliders(false);

        // Unlike Enter, Resume snaps the gun straight to the target pose, yet still sets
        // rotatingGun so Update runs its end check.
        targetRotation = Quaternion.Euler(new Vector3(0.0f,360.0f-rotation, 0.0f));
        GunModel.currentGun.transform.localRotation = targetRotation;
        rotatingGun    = true;

        // Uses allMountPoints as it stood before suspension, because the list is not repopulated
        // here.
        SetActiveMountPoints();

        LoadUI();
        InitRotateUI();

        state = ModeState.Active;
    }

    public override bool CanExit()
    {
        Debug.Log("[AccessoriesManagerMode] CanExit()");

        // Exit is refused outside the Active state.
        if(state != ModeState.Active)
            return false;

        GunModelPart[] floatAreaParts = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();

        // With no loose parts the mode may exit at once; otherwise the prompt is shown and the
        // real exit happens when ConfirmBoxResult gets a "Yes".
        if(floatAreaParts.Length == 0)
            return true;

        UIManager.DisplayConfirmationScene(backPromptMessage);

        return false;
    }

    public override void Exit()
    {
        base.Exit();
        Debug.Log("[AccessoriesManagerMode] Exit()");

        // State changes only after base.Exit has run.
        state = ModeState.Exitting;

        // Puts the gun back to its unturned pose and physics-off state for whatever runs next.
        GunModel.currentGun.transform.localRotation = Quaternion.identity;

        GunModel.currentGun.EnableMeshColliders(false);
        GunModel.currentGun.AddRigidBodies(false);

        UnloadUI();
        accessoriesFloatAreaTransform = null;
    }

    //-----------------------------------------------
    // Mode methods
    //-----------------------------------------------

    private void RecreateAllMounts()
    {
        // Rebuilds all mount data in this order: gun mounts with facing filter, float-area mounts,
        // then the full gun list and the rotation list. The rotation list can change, so the
        // current rotation value may no longer be one of its entries; RotateGun copes with that
        // case.
        SetActiveMountPoints(true);
        SetFloatAreaMountPoints();
        GetRotations();
    }

	//-----------------------------------------------
	// misc methods
	//-----------------------------------------------

    public void SetInitialCamera()
    {
		// Looks up a camera setting such as the prefix + "_" + gun type, pulls back to z -5,
		// orbits the gun model node and snaps there without easing.
		CameraManager.SetTargetFromCameraSettings( ACCESSORY_CAMERA_PREPEND + "_" + SceneManager.GunType );
		CameraManager.ZPanAndZoom( new Vector3( 0.0f, 0.0f, -5.0f ) );
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
        CameraManager.SnapToTarget(true);
    }
	
	//-----------------------------------------------
	// Setup / Teardown
	//-----------------------------------------------
	protected override void LoadUI()
	{
		AccessoriesScene  = UIManager.LoadScene( initialSceneName );
		InfoScene = UIManager.LoadScene( infoSceneName );
        
        // Counts how many of the four required drop-target elements were found; the warning below
        // fires unless the count is exactly four, so a duplicated name also triggers it.
        int targetCount   = 0;

		// walk the scene and stash ui elements based on element names
        foreach (SceneElementInformation info in AccessoriesScene.elements)
        {
			UIElement element = info.element;
			
			// Matched by full element name; if a name appears twice, the last match sets the
			// rectangle.
			switch (info.element.name)
			{
				case "AccessoriesPartSelect_Trash" :
                    trashBoundingBox = element.GetScreenBoundingBox();
                    ++targetCount;
                    Debug.Log("[AccessoriesManagerMode] trashBoundingBox:" + trashBoundingBox);
					break;
				
                case "BackPack":
                    backPackBoundingBox = info.element.GetScreenBoundingBox();
                    ++targetCount;                    
                    Debug.Log("[AccessoriesManagerMode] backPackBoundingBox:" + backPackBoundingBox);     
                    break;
                
                case "AccessoriesManager_FloatAreaTop":
                    floatAreaTopBoundingBox = info.element.GetScreenBoundingBox();
                    ++targetCount;
                    Debug.Log("[AccessoriesManagerMode] floatAreaTopBoundingBox:" + floatAreaTopBoundingBox);
                    break;

                case "AccessoriesManager_FloatAreaBottom":
                    floatAreaBottomBoundingBox = info.element.GetScreenBoundingBox();
                    ++targetCount;
                    Debug.Log("[AccessoriesManagerMode] floatAreaBottomBoundingBox:" + floatAreaBottomBoundingBox);
                    break;
			}
		}

        foreach (SceneElementInformation info in InfoScene.elements)
        {
            UIElement element = info.element;
			// Info-scene elements are matched by their second '_' token, for example
			// "X_TweakSelectedDetach" yields "TweakSelectedDetach"; names without an underscore
			// are skipped.
			string[] parts = info.element.name.Split( '_' );

            if( parts.Length <= 1)
                continue;
			
			switch( parts[1] )
			{
				case "TweakSelectedBox" :
					// Only an element with dynamic text is accepted as the name label; it is
					// filled straight away with the current selection's display name, or emptied.
					if( element.hasText && element.dynamicText )
					{
						selectedPartNameUI = element;
                        if(partInfoPart != null)
                            selectedPartNameUI.SetDynamicText(partInfoPart.partInfo.displayName);
                        else
                            selectedPartNameUI.SetDynamicText(string.Empty);
					}
					break;
					
				case "TweakSelectedDetach" :
					detachButtonUI = element;
					break;

                case "TweakSelectedMount" :
					mountButtonUI = element;
					break;

                case "TweakSelectedCopyPart" :
					copyButtonUI = element;
					break;

                case "TweakSelectedRotate" :
					rotateButtonUI = element;
					break;
			}
		}

        // A missing element only logs a warning; its rectangle stays at its previous or default
        // value.
        if(targetCount != 4)
        {
            Debug.LogWarning("[AccessoriesManagerMode] Failed to find required ui scene elements in " + AccessoriesScene.name);
        }
	}
	
	protected override void UnloadUI()
	{
		UIManager.UnloadScene( initialSceneName );
		UIManager.UnloadScene( infoSceneName );
        // The add scene is unloaded only if it was loaded; both its field and the shown group are
        // reset either way.
        if( addScene != null )
        {
            UIManager.UnloadScene( addSceneName );
        }
        addScene = null;
        showingAddSceneGroup = null;
	}

    /// <summary>
    /// Only the add scene blocks click raycasts; clicks over the other loaded scenes still go into
    /// the 3D scene.
    /// </summary>
    private bool MouseInUI()
    {
        if(addScene != null)
        {
            if(addScene.MouseHoverInScene())
                return true;
        }

        return false;
    }

    //-----------------------------------------------
    // Utility Methods
    //-----------------------------------------------
    private void GetRotations()
    {
        // Both lists are rebuilt from scratch from the gun's current parts.
        allMountPoints.Clear();
        rotations.Clear();

        // Null parts are skipped. Plain accessory mounts get an empty rail type and rail mounts
        // get rail.type; FindBestMountPoint and EnterModularParts later tell the two kinds apart
        // by that field.
        foreach (GunModelPart part in GunModel.currentGun.parts)
        {
            if(part == null)
                continue;

			if (part.accessoryMountPoints != null)
			{
                foreach(Transform mountPoint in part.accessoryMountPoints)
                {
                    allMountPoints.Add(new MountInformation(mountPoint, part, string.Empty));
                }
			}
			
			if (part.rails != null)
			{
                foreach (RailInformation rail in part.rails)
                {
                    if(rail == null || rail.mountPoints == null)
                        continue;
                    
                    foreach(Transform mountPoint in rail.mountPoints)
                    {
                        allMountPoints.Add(new MountInformation(mountPoint, part, rail.type));
                    }
                }
			}
		}

		// look for unique rotations. Points rotated +/- 180 are considered the same
		foreach (MountInformation mountInfo in allMountPoints)
		{
			// Each mount adds its angle folded below 180 plus that value + 180. For example 270
			// gives 90 and 270, and 45 gives 45 and 225. Contains compares floats exactly, so
			// 89.999 and 90 would stay separate entries.
			float rotationToAdd1 = mountInfo.rotation;

			if( rotationToAdd1 >= 180.0f)
				rotationToAdd1 -= 180.0f;

            float rotationToAdd2 = rotationToAdd1 + 180.0f;

            if(rotations.Contains(rotationToAdd1) == false)
            {
                rotations.Add( rotationToAdd1 );
            }

            if(rotations.Contains(rotationToAdd2) == false)
            {
                rotations.Add(rotationToAdd2);
            }
        }

        // Ascending order, so RotateGun's index steps move through the angles in order.
        rotations.Sort();
    }

    //-----------------------------------------------
    private void InitRotateUI()
    {
        // Each first mount point adds two different angles, so the count is 0 or at least 2; in
        // practice the controls are hidden only when the gun has no mount points at all.
        bool hideUI = rotations.Count <= 1;

        foreach( SceneElementInformation info in AccessoriesScene.elements )
        {	
			switch(info.element.name)
			{
				case rotateBackgroundName :
				case rotateUpButtonName :
				case rotateDownButtonName :
                    info.element.hidden = hideUI;
					break;
			}
		}
    }

    //-----------------------------------------------
    public void SetActiveMountPoints(bool _repopulateAllMountPointsList = false)
    {
        // When the flag is set, this repeats GetRotations' collection loop but leaves rotations
        // untouched.
        if(   _repopulateAllMountPointsList)
        {
            allMountPoints.Clear();

            foreach (GunModelPart part in GunModel.currentGun.parts)
            {
                if(part == null)
                    continue;

			    if (part.accessoryMountPoints != null)
			    {
                    foreach(Transform mountPoint in part.accessoryMountPoints)
                    {
                        allMountPoints.Add(new MountInformation(mountPoint, part, string.Empty));
                    }
			    }
			
			    if (part.rails != null)
			    {
                    foreach (RailInformation rail in part.rails)
                    {
                        if(rail == null || rail.mountPoints == null)
                            continue;

                        foreach(Transform mountPoint in rail.mountPoints)
                        {
                            allMountPoints.Add(new MountInformation(mountPoint, part, rail.type));
                        }
                    }
			    }
		    }
        }
        
        activeMountPoints.Clear();
        // Wraps the opposite angle into [0, 360): rotation 270 gives 450, then 90.
        float oppositeRotation = rotation + 180.0f;
        if(oppositeRotation >= 360.0f)
            oppositeRotation -= 360.0f;


        // This check comes after the Clear, so a missing gun or root part leaves activeMountPoints
        // empty.
        if(GunModel.currentGun == null || GunModel.currentGun.rootPart == null)
            return;

        // The inverse of the root part's world rotation is handed to each MountInformation before
        // its rotation is compared.
        Quaternion rotationInverse = Quaternion.Inverse(GunModel.currentGun.rootPart.transform.rotation);

        // set animateable models based on current rotation
        foreach (MountInformation mountInfo in allMountPoints)
        {
            if(mountInfo == null || mountInfo.mountPoint == null)
                continue;

            // Parts under this mount point get colliders and rigidbodies only when the mount is
            // active, so the click raycast in Update can hit only parts on facing or always-on
            // mounts.
            GunModelPart[] animeables = mountInfo.mountPoint.GetComponentsInChildren<GunModelPart>();
            bool enabled = false;

            mountInfo.UpdateRotation(rotationInverse);
            // Exact float equality: with rotation 90, only mounts whose rotation is exactly 90 or
            // 270, or that are always on, become active.
            if(mountInfo.AlwaysOn() || mountInfo.rotation == rotation || mountInfo.rotation == oppositeRotation)
            {
                enabled = true;
                activeMountPoints.Add(mountInfo);
            }                

            foreach (GunModelPart animeable in animeables)
            {
                animeable.EnableMeshColliders(enabled);
                animeable.AddRigidBody(enabled);
            }
        }
    }

    public void SetFloatAreaMountPoints()
    {
        // Collects every mount on every part at any depth under the float area, with the same
        // plain-versus-rail split as GetRotations; facing is not considered here.
        floatAreaActiveMountPoints.Clear();        
        GunModelPart[] animeables = accessoriesFloatAreaTransform.GetComponentsInChildren<GunModelPart>();

        foreach (GunModelPart animeable in animeables)
        {
            if(animeable == null)
                continue;

			if (animeable.accessoryMountPoints != null)
			{
                foreach(Transform mountPoint in animeable.accessoryMountPoints)
                {
                    floatAreaActiveMountPoints.Add(new MountInformation(mountPoint, animeable, string.Empty));
                }
			}
			
			if (animeable.rails != null)
			{
                foreach (RailInformation rail in animeable.rails)
                {
                    if(rail == null || rail.mountPoints == null)
                        continue;
                    
                    foreach(Transform mountPoint in rail.mountPoints)
                    {
                        floatAreaActiveMountPoints.Add(new MountInformation(mountPoint, animeable, rail.type));
                    }
                }
			}
        }
    }

    private void RotateGun(bool _up)
    {
        // IndexOf is exact. If rotation is not in the list (it starts at 0, or the list was
        // rebuilt), IndexOf returns -1, so "down" lands on index 0 and "up" wraps to the last
        // entry. With angles [0, 90, 180, 270] and rotation 270, "down" gives index 4, which wraps
        // to 0.
        int rotationIndex = rotations.IndexOf(rotation);

        if(!_up)
        {
            ++rotationIndex;
            if(rotationIndex >= rotations.Count)
                rotationIndex = 0;
        }
        else
        {
            --rotationIndex;
            if(rotationIndex < 0) 
                rotationIndex = rotations.Count - 1;
        }

        rotation = rotations[rotationIndex];

		// Same y mapping as in Enter; Update then animates toward it.
		targetRotation = Quaternion.Euler(new Vector3(0.0f,360.0f-rotation, 0.0f));

        rotatingGun = true;

        // Recomputes which mounts face the camera for the new angle, and with it which parts can
        // be clicked.
        SetActiveMountPoints();
        
		// The selection and drag are dropped and every selection button hidden, because the set of
		// clickable parts has just changed.
		partInfoPart = null;
        heldPart = null;
        heldTransform = null;

		detachButtonUI.hidden = true;
		mountButtonUI.hidden = true;
		copyButtonUI.hidden = true;
		rotateButtonUI.hidden = true;
	}

    //-----------------------------------------------
    // Unity methods
    //-----------------------------------------------
    public override void Update()
    {
		if (rotatingGun)
        {
            // Moves a fixed fraction of the remaining turn each frame, about 0.167 at 60 fps
            // (deltaTime * 10).
            GunModel.currentGun.transform.localRotation = Quaternion.Lerp( GunModel.currentGun.transform.localRotation, targetRotation, Time.deltaTime * 10.0f );

            // The lerp stops only when the gun's euler y comes within 0.01 of rotation; the gun is
            // then snapped exactly onto targetRotation.
            if(Mathf.Abs(GunModel.currentGun.transform.localRotation.eulerAngles.y - rotation) < 0.01f)
            {
                rotatingGun = false;
                GunModel.currentGun.transform.localRotation = targetRotation;
            }
        }

		// The info scene is visible exactly while a part is selected.
		if( partInfoPart == null )
        {
			InfoScene.hidden = true;
        }
		else
        {
			InfoScene.hidden = false;
        }

        // Drag branch: runs every frame that a part is held and the button reports down.
        if(heldTransform != null && InputManager.leftMouseButton.down)
        {
            // handling holding a part around
            Vector3 newScreenPosition = new Vector3(InputManager.mousePosition.x, InputManager.mousePosition.y,screenPoint.z);
            // Reusing the grab-time depth keeps the part in a plane parallel to the screen at its
            // original distance, offset so the grab point stays under the cursor.
            Vector3 newPosition = Camera.main.ScreenToWorldPoint(newScreenPosition) + heldOffset;
            heldTransform.position = newPosition;
            Transform bestMountPoint = null;
            GunModelPart bestPart    = null;

            // Snap preview: the nearest mount matching the part's mountPointName is searched for.
            // Within a squared distance of 5 (about 2.24 units) the part takes that mount's
            // rotation while its position still follows the cursor. Actual attachment on release
            // needs less than 1.
            float sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestPart,null,heldPart.partInfo.mountPointName);

            if (sqDistance < 5.0f)
            {
                heldTransform.rotation = bestMountPoint.rotation;

                // Flipped parts keep their 180 degree z roll while previewing, matching
                // RotatePart.
                if(heldPart.isFlipped )
                {
                    heldTransform.localRotation = Quaternion.Euler(heldTransform.localRotation.eulerAngles.x, heldTransform.localRotation.eulerAngles.y, 180.0f);
                }
            }

            ScopeGroup group = heldPart.scopeGroup;

            if(group)
            {            
                // A part in a scope group hands each drag frame to its group.
                group.UpdateMove(heldTransform);
            }
                    
        }
        else if (InputManager.leftMouseButton.justDown && !MouseInUI())
        {
			RaycastHit hit = new RaycastHit();
			
			Ray ray = Camera.main.ScreenPointToRay( InputManager.mousePosition );
			
			if (Physics.Raycast( ray, out hit ))
			{
                Debug.Log("[AccessoriesManagerMode] Clicked on " + hit.transform.gameObject.name);

                Transform currentTransform = hit.transform;
				GunModelPart part = hit.transform.gameObject.GetComponent<GunModelPart>();
				
				// The selection is cleared, then the walk climbs from the hit transform through
				// its parents looking for accessory parts.
				partInfoPart = null;

                while(currentTransform != null)
                {
                    part = currentTransform.gameObject.GetComponent<GunModelPart>();
                    if(part && part.partInfo.isAccessory)
				    {
                        // if it's locked, unlock it
                        if(part.LockedToParent && part.parentPart != null && part.parentPart.partInfo.mountPointName.StartsWith("MNT_"))
                        {
                            UnlockFromParent(part);
                        }

                        // Only the first accessory found sets the selection and its buttons; the
                        // walk goes on past locked accessories to reach an unlocked ancestor to
                        // drag. So clicking a part locked to another accessory selects the child
                        // but drags the parent.
                        if(partInfoPart == null)
                        {
						    partInfoPart = part;
                            selectedPartNameUI.SetDynamicText(partInfoPart.partInfo.displayName);

                            if(CanBeDetached(partInfoPart))
                            {
                                detachButtonUI.hidden = false;
                            }
                            else
                            {
                                detachButtonUI.hidden = true;
                            }

                            if(partInfoPart)
							{
                                copyButtonUI.hidden = false;
								rotateButtonUI.hidden = false;
							}

                            if(CanBeMounted(partInfoPart))
                            {
                                mountButtonUI.hidden = false;
                            }
                            else
                            {
                                mountButtonUI.hidden = true;
                            }
                        }
                        
                        if(!part.LockedToParent)
                        {
                            heldTransform = currentTransform;
						    heldPart      = heldTransform.GetComponent<GunModelPart>();
                            if( heldTransform != null )
                            {
                                // Grab depth and offset are stored so the drag branch can keep the
                                // part fixed relative to the cursor.
                                screenPoint = Camera.main.WorldToScreenPoint(heldTransform.position);
                                heldOffset  = heldTransform.position - Camera.main.ScreenToWorldPoint(new Vector3(InputManager.mousePosition.x,InputManager.mousePosition.y,screenPoint.z));
                            }
                            // Leaving here keeps currentTransform non-null, so the error below is
                            // skipped.
                            break;
                        }
                    }

                    currentTransform = currentTransform.parent;
                }

				// Reached only when the walk ran past the root without finding an unlocked
				// accessory, even if a locked one was selected on the way.
				if( currentTransform == null )
				{
					Debug.LogError("[AccessoriesManagerMode] Could not find gun model part in " + hit.transform.gameObject.name);
				}

			}
        }
        else if(heldPart != null)
        {
            ScopeGroup group = heldPart.scopeGroup;

            if(group)
            {
                // UI rectangles use a top-left origin, so the mouse y is flipped: with a screen
                // height of 1080, a mouse y of 100 becomes 980.
                Vector2 mousePosition = new Vector2(InputManager.mousePosition.x, UIManager.screenHeight - InputManager.mousePosition.y);

                if(trashBoundingBox.Contains(mousePosition))
                {
                    // A grouped part dropped on the trash deletes the whole group.
                    group.DeleteGroup();
                    RecreateAllMounts();
                }
                else
                {
                    // Otherwise the group handles the release itself; if it returns false, only
                    // the float-area check runs, and that check just logs.
                    if(!group.MouseReleased(this, heldTransform) )
                    {
                        CheckFloatAreas(mousePosition, heldPart, group);
                    }
                }
            }
            else
            {
                bool collidesWithOptic = false;

                // A mount-optic or mount-light selection touching any part of a scope group joins
                // the first such group as its mount, and the mounts are rebuilt.
                if(partInfoPart.partInfo.category == Category.GetCategory("MountOptic") ||
                   partInfoPart.partInfo.category == Category.GetCategory("MountLight"))
                {
                    foreach(GameObject colliding in partInfoPart.collidingObjects)
                    {
                        GunModelPart colliderPart = colliding.GetComponent<GunModelPart>();
                        if(colliderPart)
                        {
                            ScopeGroup collidingWithGroup = colliderPart.scopeGroup;
                            if(collidingWithGroup)
                            {
                                collidesWithOptic = true;
                                collidingWithGroup.AddScopeMount(partInfoPart);
                                detachButtonUI.hidden = false;
                                GunModel.currentGun.CalculateTotalMSRP();
                                RecreateAllMounts();
                                break;
                            }
                        }
                        else
                        {
                            // A colliding object without a part component is only logged; the
                            // search continues.
                            Debug.LogError("Error: null part in the colliding objects list for part "+partInfoPart);
                        }
                    }
                    
                }

                // No group was joined, so the drop is decided by where the part was released.
                if(!collidesWithOptic)
                {
                    Vector2 mousePosition = new Vector2(InputManager.mousePosition.x, UIManager.screenHeight - InputManager.mousePosition.y);
                    
                    Debug.Log("[AccessoriesManagerMode] released held object at " + mousePosition.x + ", " + mousePosition.y);
                    // did we let it go over the trash
                    if(trashBoundingBox.Contains(mousePosition))
                    {
                        Debug.Log("[AccessoriesManagerMode] Dropped held object in trash");
                        // remove the part
                        GunModel.currentGun.RemovePartRecursive( heldPart );
                        GunModel.currentGun.CalculateTotalMSRP();
                        heldPart.Destroy();
                        RecreateAllMounts();

                    }
                    // put the part in the backpack
                    else if(backPackBoundingBox.Contains(mousePosition))
                    {
                        Debug.Log("[AccessoriesManagerMode] Dropped held object in backpack");
                    }
                    else if(heldPart.partInfo.GetMetadataValue("MountPoint") != null)
                    {
                        string mountPointName = heldPart.partInfo.mountPointName;

                        // A mountPointName such as "RAIL_A,MNT_B" lists alternatives tried in
                        // order, stopping at the first that attaches. A comma at index 0 is not
                        // treated as a list and falls through to the single-name branch.
                        if(mountPointName.IndexOf(',') > 0)
                        {
                            string[] separatedMounts = mountPointName.Split(',');
                            
                            foreach(string mountPointLoopString in separatedMounts)
                            {
                                mountPointName = mountPointLoopString;

                                // Rail names attach through AddChild on the best mount's owner. In
                                // FindBestMountPoint a rail mount matches when its name starts
                                // with this name, and attachment needs a squared distance below 1.
                                if(mountPointName.StartsWith("RAIL_"))
                                {
                                    bool foundBestMountPoint = false;
                                    Transform bestMountPoint = null; 
                                    GunModelPart bestMountPointPart = null;

                                    var sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestMountPointPart,null,mountPointName);
                                    
                                    if(bestMountPoint != null)
                                    {
                                        Debug.Log("[AccessoriesManagerMode] best mount point is " + bestMountPoint.name+" sqDistance "+sqDistance);
                                    }

                                    // mount up to an active mount point
                                    if(bestMountPoint && sqDistance < 1.0f)
                                    {
                                        bestMountPointPart.RemoveChild(heldPart);
                                        bestMountPointPart.AddChild(heldPart, bestMountPoint.name);
                                        GunModel.currentGun.CalculateTotalMSRP();
                                        foundBestMountPoint = true;
                
                                    }
                                    else // if there is no good mount point there is no need to leave it on the gun
                                    {
                                        // A failed rail attempt detaches the part from any parent
                                        // and reparents it to the float area before the next
                                        // alternative is tried.
                                        CheckFloatAreas(mousePosition, heldPart);
                                        if(heldPart.parentPart)
                                        {
                                            heldPart.parentPart.RemoveChild( heldPart );
                                        }
                                        GunModel.currentGun.CalculateTotalMSRP();
                                        heldPart.transform.parent = accessoriesFloatAreaTransform;

                                    }

                                    // Mounts are rebuilt after every rail attempt, so the next
                                    // alternative searches the updated lists.
                                    RecreateAllMounts();
                                    if(foundBestMountPoint)
                                        break;
                                }
                                else
                                {
                                    bool foundBestMountPoint = false;

                                    Transform bestMountPoint = null;
                                    GunModelPart bestMountPointPart = null;

                                    // Non-rail names need an exact mount-point name match and lock
                                    // to the owner through LockToParent, which rebuilds the mounts
                                    // itself.
                                    var sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestMountPointPart,null,mountPointName);

                                    if(sqDistance < 1.0f)
                                    {
                                        Debug.Log("Found Mount Object " +bestMountPointPart.name);
                                        LockToParent(heldPart, bestMountPointPart);
                                        detachButtonUI.hidden = false;
                                        mountButtonUI.hidden = true;
                                        foundBestMountPoint = true;
                                    }
                                    else
                                    {
                                        // On a miss the part stays where it was dropped;
                                        // CheckFloatAreas only logs.
                                        CheckFloatAreas(mousePosition, heldPart);
                                    }

                                    if(foundBestMountPoint)
                                        break;
                                }
                            }
                        }
                        else
                        {
                        
                            Debug.Log("[AccessoriesManagerMode] Dropped held object - looking for " + mountPointName);
                            
                            if(mountPointName.StartsWith("RAIL_"))
                            {
                                Transform bestMountPoint = null; 
                                GunModelPart bestMountPointPart = null;

                                var sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestMountPointPart,null,mountPointName);
                                
                                if(bestMountPoint != null)
                                {
                                    Debug.Log("[AccessoriesManagerMode] best mount point is " + bestMountPoint.name+" sqDistance "+sqDistance);
                                }

                                // mount up to an active mount point
                                if(bestMountPoint && sqDistance < 1.0f)
                                {
                                    bestMountPointPart.RemoveChild(heldPart);
                                    bestMountPointPart.AddChild(heldPart, bestMountPoint.name);
                                    GunModel.currentGun.CalculateTotalMSRP();
            
                                }
                                else // if there is no good mount point there is no need to leave it on the gun
                                {
                                    CheckFloatAreas(mousePosition, heldPart);
                                    if(heldPart.parentPart)
                                    {
                                        heldPart.parentPart.RemoveChild( heldPart );
                                    }
                                    GunModel.currentGun.CalculateTotalMSRP();
                                    heldPart.transform.parent = accessoriesFloatAreaTransform;
                                }

                                RecreateAllMounts();
                            }
                            else
                            {
                                Transform bestMountPoint = null;
                                GunModelPart bestMountPointPart = null;

                                var sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestMountPointPart,null,mountPointName);

                                if(sqDistance < 1.0f)
                                {
                                    Debug.Log("Found Mount Object " +bestMountPointPart.name);
                                    LockToParent(heldPart, bestMountPointPart);
                                    detachButtonUI.hidden = false;
                                    mountButtonUI.hidden = true;
                                }
                                else
                                {
                                    CheckFloatAreas(mousePosition, heldPart);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The held part has no MountPoint metadata, so it acts as a host. Direct
                        // children of the float area whose MountPoint metadata names one of the
                        // held part's empty mount points, and that lie within squared distance 1
                        // of it, are parented to the held part and locked.
                        for(int childIndex = 0; childIndex < accessoriesFloatAreaTransform.childCount; ++childIndex)
                        {
                            Transform floatAreaChild = accessoriesFloatAreaTransform.GetChild(childIndex);
                            GunModelPart floatAreaPart = floatAreaChild.GetComponent<GunModelPart>();

                            if(floatAreaPart)
                            {
                                string floatAreaMountPointName = floatAreaPart.partInfo.GetMetadataValue("MountPoint");

                                if(floatAreaMountPointName != null && heldPart.accessoryMountPoints != null)
                                {
                                    foreach(Transform mountPoint in heldPart.accessoryMountPoints)
                                    {
                                        // A mount point that already has children is treated as
                                        // occupied.
                                        if(mountPoint.childCount != 0)
                                            continue;
                                        
                                        if(mountPoint.name == floatAreaMountPointName)
                                        {
                                            Vector3 delta = mountPoint.position - floatAreaPart.transform.position;
                                            float floatAreaSqDistance = delta.sqrMagnitude;
                                            if(floatAreaSqDistance < 1.0f)
                                            {
                                                Debug.Log("Found Object looking to mount to held object " +floatAreaPart.name);
                                                floatAreaPart.SetParentPart(heldPart, floatAreaPart.partInfo.mountPointName);
                                                floatAreaPart.LockedToParent = true;
                                                detachButtonUI.hidden = false;
                                                mountButtonUI.hidden = true;
                                            }
                                        }
                                    }    
                                }                            
                            }
                        }

                        string mountPointName = heldPart.partInfo.mountPointName;
                        
                        Debug.Log("[AccessoriesManagerMode] Dropped held object - looking for " + mountPointName);

        				Transform bestMountPoint = null;
        				GunModelPart bestMountPointPart = null;
        				// A null name filter lets the held part snap to the nearest active mount
        				// of any name.
        				var sqDistance = FindBestMountPoint(heldPart, out bestMountPoint, out bestMountPointPart,null,null);
        				if (bestMountPoint != null)
        				{
        					Debug.Log("[AccessoriesManagerMode] best mount point is " + bestMountPoint.name+" sqDistance "+sqDistance);
        				}
        				
        				// mount up to an active mount point
        				if (bestMountPoint && sqDistance < 1.0f )
        				{
        					bestMountPointPart.RemoveChild(heldPart);
        					bestMountPointPart.AddChild(heldPart, bestMountPoint.name);
                            GunModel.currentGun.CalculateTotalMSRP();
        				}
        				else
        				{
                            // No mount within reach, so the part leaves its parent and becomes
                            // loose in the float area.
                            CheckFloatAreas(mousePosition, heldPart);
                            if(heldPart.parentPart)
                            {
                                heldPart.parentPart.RemoveChild( heldPart );
                            }
                            GunModel.currentGun.CalculateTotalMSRP();
                            heldPart.transform.parent = accessoriesFloatAreaTransform;
        				}
                        
                        RecreateAllMounts();
                    }
                }
            }
            
            // The drag ends whatever the outcome.
            heldPart = null;
            heldTransform = null;
        }
    }

    //-----------------------------------------------
    private void CheckFloatAreas(Vector2 _uiPosition, GunModelPart _modelPart, ScopeGroup _group = null)
    {
        // Only logs whether the release point lies in either float-area rectangle; it changes no
        // state.
        if(floatAreaTopBoundingBox.Contains(_uiPosition) || floatAreaBottomBoundingBox.Contains(_uiPosition))
        {
            Debug.Log("[AccessoriesManagerMode] Dropped in draggable area");
            return;
        }
        else
        {
            Debug.Log("[AccessoriesManagerMode] Not dropped in draggable area");
        }
    }

    //-----------------------------------------------
    private void UnlockFromParent(GunModelPart _unlock)
    {
        // Clears the lock, moves the part under the float area, and unlinks it from its parent on
        // both sides.
        _unlock.LockedToParent = false;

        _unlock.transform.parent = accessoriesFloatAreaTransform;
        _unlock.parentPart.RemoveChild( _unlock );
        _unlock.RemoveParentPart(_unlock.parentPart);

        // The part and its subtree leave the gun's part list, and the price is updated, only if
        // the gun currently lists it.
        if(GunModel.currentGun.parts.Contains(_unlock))
        {
            GunModel.currentGun.RemovePartRecursive(_unlock);
            GunModel.currentGun.CalculateTotalMSRP();
        }

        RecreateAllMounts();
    }

    //-----------------------------------------------
    private void LockToParent(GunModelPart _part, GunModelPart _parent)
    {
        // Links the part to its parent by its own mountPointName, registers it as a child and
        // locks it.
        _part.SetParentPart(_parent, _part.partInfo.mountPointName);
        _part.parentPart.AddChild( _part );
        _part.LockedToParent = true;

        // The part and its subtree join the gun, and the price changes, only when the parent is
        // itself on the gun; parts assembled inside the float area stay off the gun list.
        if(GunModel.currentGun.parts.Contains(_parent))
        {
            GunModel.currentGun.AddPartRecursive(_part, _part.parentPart.uniqueIndex, _part.transform.parent.name);
            GunModel.currentGun.CalculateTotalMSRP();
        }

        // The new part's mounts become searchable after this rebuild.
        RecreateAllMounts();
    }

    //-----------------------------------------------
    private void CopyLoadFinished(GunModelPart part)
    {
        // Called when a copied part's prefab finishes loading, so the copy can be hit by the click
        // raycast and dragged.
        part.EnableMeshColliders(true);
        part.AddRigidBody(true);
    }

    //-----------------------------------------------
    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        // Returns true for every event name handled below and false for any other.
        Debug.Log("[AccessoriesManagerMode] ProcessEvent( "+_event+" Data:"+_value+" )");
        
        switch(_event)
        {
            case "RotateUp":
            {
                RotateGun(true);

                return true;
            }

            case "RotateDown":
            {
                RotateGun(false);

                return true;
            }

            case "ToggleAddScene":
            {
                // Each ToggleAddScene event alternately loads and unloads the add scene.
                if( addScene != null )
                {
                    UIManager.UnloadScene( addSceneName );
                    addScene = null;
                }
                else
                {
                    addScene = UIManager.LoadScene( addSceneName );
                }

                return true;
            }

            case "UnloadAddScene" :
            {
                if( addScene != null )
                {
                    UIManager.UnloadScene( addSceneName );
                }
                addScene = null;

                return true;
            }

            case "ToggleAddSceneAccessoryGroup" :
            {
                // Sending the same group value twice hides it; a different value switches to it
                // and reloads the add scene if it is open.
                if( showingAddSceneGroup == null || !showingAddSceneGroup.Equals( _value ) )
                {
                    if( addScene != null )
                    {
                        addScene.Load();
                    }

                    showingAddSceneGroup = _value;
                }
                else
                {
                    showingAddSceneGroup = null;
                }

                return true;
            }

            case "InfoMode":
            {
                if( partInfoPart )
                {	
                    // Opens the info mode for the selected part's data; nothing happens without a
                    // selection.
                    PartInfoMode partInfoMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
                    partInfoMode.partInfo     = partInfoPart.partInfo;
                    ModeManager.EnterMode(partInfoMode);
                }

                return true;
            }

            case "Detach":
            {
                if(partInfoPart)
				{
                    // The detach button hides, and the mount button shows again when the part
                    // qualifies.
                    detachButtonUI.hidden = true;
					if(CanBeMounted(partInfoPart))
						mountButtonUI.hidden = false;

                    //New Scope Mount detach method
                    if(partInfoPart)
                    {
                        ScopeGroup scopeGroup = partInfoPart.scopeGroup;
                        if(scopeGroup)
                        {
                            // A grouped part detaches through its group and returns early,
                            // skipping the rebuild that the legacy path below does.
                            scopeGroup.Detach(this);
                            return true;
                        }
                    }

                    //Legacy accessory detach method
                    DetachPartsFromParent(partInfoPart);
                    RecreateAllMounts();
				}
                return true;
            }

            case "Trash":
            {
                if( partInfoPart != null )
                {
                    ScopeGroup scopeGroup = partInfoPart.scopeGroup;
    
                    if(scopeGroup)
                    {
                        // A grouped selection is deleted only while the mouse is inside the trash
                        // rectangle; the selection and buttons are cleared below either way.
                        Vector2 mousePosition = new Vector2(InputManager.mousePosition.x, UIManager.screenHeight - InputManager.mousePosition.y);
                        if(trashBoundingBox.Contains(mousePosition))
                        {
                            scopeGroup.DeleteGroup();
                        }
                    }
                    else
                    {
                        // An ungrouped selection is removed from the gun with its subtree, the
                        // price is updated and the part destroyed.
                        GunModel.currentGun.RemovePartRecursive( partInfoPart );
                        GunModel.currentGun.CalculateTotalMSRP();
                        partInfoPart.Destroy();
                    }

                    partInfoPart = null;
                    selectedPartNameUI.SetDynamicText(string.Empty);
                    detachButtonUI.hidden = true;
                    mountButtonUI.hidden = true;
                    copyButtonUI.hidden = true;
                    rotateButtonUI.hidden = true;

                    RecreateAllMounts();
                }

                return true;
            }
            
            case "RotatePart":
            {
                if( partInfoPart )
                {
                    if(partInfoPart.scopeGroup)
                    {
                        // A grouped part rotates through its group; otherwise the flip flag
                        // toggles and the z roll is set to 180 or 0, keeping x and y.
                        partInfoPart.scopeGroup.Rotate(this, partInfoPart);
                    }
                    else
                    {
                        partInfoPart.isFlipped = !partInfoPart.isFlipped;
                        
                        if(partInfoPart.isFlipped )
                        {
                            partInfoPart.transform.localRotation = Quaternion.Euler(partInfoPart.transform.localRotation.eulerAngles.x, partInfoPart.transform.localRotation.eulerAngles.y, 180.0f);
                        }
                        else
                        {
                            partInfoPart.transform.localRotation = Quaternion.Euler(partInfoPart.transform.localRotation.eulerAngles.x,partInfoPart.transform.localRotation.eulerAngles.y, 0.0f);
                        }
                    }
                    
                }

                return true;
            }

			case "CopyPart" :
			{
                if( partInfoPart)
				{
                    GunModelPart part = null;
                    // The copy gets a new part built from the same part info and display name.
                    part = GunModelPart.CreateInstance(partInfoPart.partInfo.displayName);
                    part.SetPartInfo(partInfoPart.partInfo,true);
          			// The callback is registered before LoadPrefab, so a load that finishes during
          			// the call is not missed.
          			part.loadFinishedCb += CopyLoadFinished;
          			part.LoadPrefab();

                    // The copy becomes a loose part in the float area, and the float-area mount
                    // list is rebuilt to include it.
                    SceneUtils.ParentAndResetTransform( part.transform, accessoriesFloatAreaTransform );
          			SetFloatAreaMountPoints();

					// The copy is placed at the spawn point for its category.
					Transform spawnPoint = SceneUtils.GetAccesorySpawnPoint(part.partInfo.category.name);
					part.transform.position = spawnPoint.position;
					part.transform.rotation = spawnPoint.rotation;

                    // Parts with MountGroup metadata of "Yes" are wrapped in a new "MountGroup"
                    // object under the float area, carrying a ScopeGroup whose scope is the copy;
                    // the copy links back to that group.
                    if(part.partInfo.GetMetadataValue("MountGroup") == "Yes")
                    {
                        GameObject mountGroup = new GameObject("MountGroup");
                        SceneUtils.ParentAndResetTransform(mountGroup.transform, part.transform.parent);
                        part.transform.parent = mountGroup.transform;

                        ScopeGroup newGroup = mountGroup.AddComponent<ScopeGroup>();
                        newGroup.scope = part;
                        part.scopeGroup = newGroup;
                    }
                }
			}
			return true;

			case "EnterQDSuppressor":
			{
				Debug.Log( "[ModeManager] EnterAccessoryPartSelect" );
				// Opens part selection for the QDSuppressor category, filtered by MountsTo to the
				// distinct mount-point names on the gun. All mounts count here, not just the ones
				// facing the camera.
				AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
				newMode.categoryName = "QDSuppressor";
				
				// Set filters here
				newMode.ResetFilters();
                List<string> mountPointNames = new List<string>();
				foreach (MountInformation mountInfo in allMountPoints)
				{
                    if(!mountPointNames.Contains(mountInfo.mountPoint.name))
                       mountPointNames.Add(mountInfo.mountPoint.name);
                }
                newMode.AddFilter( new PartFilter( "MountsTo", mountPointNames));
				ModeManager.EnterMode( newMode );
			}
			return true;

			case "EnterModularParts": // Used for all the modular parts that use mounting rails
			{
				AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
				newMode.categoryName = "Modular";
				
				// Set filters here
				newMode.ResetFilters();

                List<string> mountPointNames      = new List<string>();
                List<string> mountPointNames2     = new List<string>();

                foreach (MountInformation mountInfo in allMountPoints)
                {
                    // Only rail mounts add a type here, reduced by
                    // RailInformation.GetMountPointName.
                    if(string.IsNullOrEmpty(mountInfo.railMountPointType))
                        continue;

                    // using a rail id but stripping off the number will tell us what kind of mounting the part has
                    string railMountPointID = RailInformation.GetMountPointName(mountInfo.railMountPointType);
                        
                    if(!mountPointNames.Contains(railMountPointID))
                    {
                       mountPointNames.Add(railMountPointID);
                    }
                }
                
                // Every mount-point name on the gun is added as well; the two lists are joined
                // without removing duplicates between them.
                foreach (MountInformation mountInfo2 in allMountPoints)
                {
                    if(!mountPointNames2.Contains(mountInfo2.mountPoint.name))
                       mountPointNames2.Add(mountInfo2.mountPoint.name);
                }

                List<string> mountPointCombinedNames = new List<string>();
                mountPointCombinedNames.AddRange(mountPointNames);
                mountPointCombinedNames.AddRange(mountPointNames2);
                
                newMode.AddFilter( new PartFilter( "MountsTo", mountPointCombinedNames));
				ModeManager.EnterMode( newMode );
			}
			return true;

            case "Mount":
            {
                // With no selection the event is still reported as handled.
                if(partInfoPart == null)
                    return true; 

                // Picks which mount category to browse from the selection's category. Optics and
                // lights filter by HasMount when the part has MountPoint metadata, otherwise by
                // TubeSize; mounts, risers and bipods get a HasMount filter only. Any other
                // category does nothing.
                switch ( partInfoPart.partInfo.category.name )
                {
                    case "RedDot":
                    case "Scope":
                    case "NightVision":
                    case "Magnifier":
                    {
                        AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
                        newMode.categoryName = "MountOptic";
                        
                        // Set filters here
                        newMode.ResetFilters();
                        if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
                        {
                            newMode.AddFilter( new PartFilter( "HasMount", partInfoPart.partInfo.mountPointName ) );
                        }
                        else
                        {
                            newMode.AddFilter( new PartFilter( "TubeSize", partInfoPart.partInfo.GetMetadataValue("TubeSize") ) );
                        }
                        
                        ModeManager.EnterMode( newMode );
                    }
                    break;

                    case "Laser":
                    case "FlashLight":
                    {
                        AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
                        newMode.categoryName = "MountLight";
                        
                        // Set filters here
                        newMode.ResetFilters();
                        if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
                        {
                            newMode.AddFilter( new PartFilter( "HasMount", partInfoPart.partInfo.mountPointName ) );
                        }
                        else
                        {
                            newMode.AddFilter( new PartFilter( "TubeSize", partInfoPart.partInfo.GetMetadataValue("TubeSize") ) );
                        }
                        
                        ModeManager.EnterMode( newMode );
                    }
					break;
					
					case "MountOptic":
					case "MountRiser":
					{
                        AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
                        newMode.categoryName = "MountOptic";
                        
                        // Set filters here
                        newMode.ResetFilters();
                        if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
                        {
                          newMode.AddFilter( new PartFilter( "HasMount", partInfoPart.partInfo.mountPointName ) );
                        }
                        
                        ModeManager.EnterMode( newMode );
					}
					break;
					
					case "Bipod":
					{
						AccessoriesPartSelectMode newMode = (AccessoriesPartSelectMode)ModeManager.CreateMode(ModeType.AccessoriesPartSelect);
						newMode.categoryName = "MountBipod";
						
						// Set filters here
						newMode.ResetFilters();
						if (partInfoPart.partInfo.GetMetadataValue("MountPoint") != null)
						{
							newMode.AddFilter( new PartFilter( "HasMount", partInfoPart.partInfo.mountPointName ) );
						}
						
						ModeManager.EnterMode( newMode );
					}
					break;
            	}
				return true;
			}

			case "ConfirmBoxResult":
			{
				// get the message
				string callingMessage = UIManager.GetConfirmationSceneText();
				
				UIManager.CloseConfirmationScene();
				
				switch( callingMessage )
				{
					case backPromptMessage:
					{
						switch( _value )
						{
							case "Yes" :
							{
								// destroy all the held attachments
								foreach (Transform child in accessoriesFloatAreaTransform)
								{
                                    if(child.name == "AccessoriesGroups")
                                        continue;

									GameObject.Destroy(child.gameObject);
								}

								// Exits with the forced flag once the loose parts are gone.
								ModeManager.ExitCurrentMode(true);
							}
							break;
						}
					}
					break;
				}
				return true;
			}
		}
        
        return false;
    }

    //-----------------------------------------------
    private bool CanBeDetached(GunModelPart _part)
    {
        // The group check uses the current selection rather than _part; the shown caller passes
        // partInfoPart, so the two are the same.
        if(partInfoPart)
        {
            ScopeGroup group = partInfoPart.scopeGroup;
            
            if(group)
            {
                return group.CanDetach();
            }
        }
        
        // A locked accessory can always be detached. Otherwise the part qualifies if anything in
        // its subtree is locked, and GetComponentsInChildren includes the part itself.
        if(_part.partInfo.isAccessory && _part.LockedToParent)
        {
            return true;
        }
        else
        {
            GunModelPart[] animeables = _part.GetComponentsInChildren<GunModelPart>();

            foreach(GunModelPart part in animeables)
            {
                if(part && part.LockedToParent)
                {
                    return true;
                }
            }
        }

        return false;
    }

    //-----------------------------------------------
    private bool CanBeMounted(GunModelPart _part)
    {
        // A grouped scope, red dot, flashlight or magnifier qualifies at once; the wider category
        // list and one specific display name are checked next.
        if(partInfoPart)
        {
            ScopeGroup group = partInfoPart.scopeGroup;
            
            if(group)
            {
                switch ( partInfoPart.partInfo.category.name)
                {
                    case "Scope":
                    case "RedDot":
                    case "FlashLight":
                    case "Magnifier":
                        return true;
                }
            }
        }

        if(partInfoPart)
        {
            switch ( partInfoPart.partInfo.category.name)
            {
                case "RedDot":
                case "Scope":
                case "NightVision":
                case "Magnifier":
                case "Laser":
                case "FlashLight":
                case "MountRiser":
                case "Bipod":
                    return true;
            }
            if(partInfoPart.partInfo.displayName.Equals("TM14 Ring Mount"))
            {
                return true;
            }
        }

        return false;
    }

    //-----------------------------------------------
    private void DetachPartsFromParent(GunModelPart _part)
    {
        // The walk up keeps the highest locked accessory above the part, or the part itself if
        // none is locked.
        GunModelPart root = _part;
        Transform    current = _part.gameObject.transform;

        // accessories can be mounted to mounts, which are in turn mounted to accessories, etc
        // to find the top most one, keep walking up until we find an accessory that's not mounted
        while(current != null)
        {
            GunModelPart part = current.gameObject.GetComponent<GunModelPart>();
            if(part && part.partInfo.isAccessory)
            {
                if(part.LockedToParent)
                {
                    root = part;
                }
            }

            current = current.parent;
        }

        // detach all the parts that are mounted to us
        GunModelPart[] animeables = root.GetComponentsInChildren<GunModelPart>();

        foreach(GunModelPart part in animeables)
        {
            if(part && part.LockedToParent)
            {
                UnlockFromParent(part);
                // After unlocking, the part sits under the float area; its local x is zeroed and
                // it is lifted one world unit in y so detached parts separate visibly.
                part.transform.localPosition = new Vector3(0.0f, part.transform.localPosition.y, part.transform.localPosition.z);
                part.transform.position += new Vector3(0.0f, 1.0f, 0.0f);
            }
        }
    }

    //-----------------------------------------------
    public float FindBestMountPoint(GunModelPart _modelPart, out Transform bestMountPoint, out GunModelPart bestPart, List<Transform> blackList = null, string _expectedMountPointName = null)
    {
        // 999 is a sentinel, returned when nothing matches, so callers' thresholds (1 or 5) fail.
        // A null part returns it with both outputs null.
        float bestSqDistance    = 999.0f;
        bestMountPoint = null;
        bestPart    = null;
        
        if(_modelPart == null)
            return bestSqDistance;

        Vector3 position = _modelPart.transform.position;

        // Float-area mounts are searched first. Gun mounts below replace a float-area result only
        // when strictly closer, so a tie goes to the float area.
        foreach(MountInformation mountInfo in floatAreaActiveMountPoints)
        {
            // Skips the part's own mounts, blacklisted mounts, and mounts on parts for which
            // IsAncestor(_modelPart) is true.
            if(mountInfo == null || mountInfo.mountPoint == null || mountInfo.modelPart == _modelPart)
                continue;

            if(blackList != null && blackList.Contains(mountInfo.mountPoint))
                continue;

            if(mountInfo.modelPart != null && mountInfo.modelPart.IsAncestor(_modelPart))
                continue;
                                    
            // Plain mounts need an exact name match, while rail mounts match by prefix; for
            // example a filter "RAIL_A" accepts a rail mount named "RAIL_A2".
            if(_expectedMountPointName != null)
            {
                if(string.IsNullOrEmpty(mountInfo.railMountPointType))
                {
                    if(!mountInfo.mountPoint.name.Equals(_expectedMountPointName))
                        continue;
                }
                else
                {
                    if(!mountInfo.mountPoint.name.StartsWith(_expectedMountPointName))
                        continue;
                }
                
            }

            Vector3 delta = mountInfo.mountPoint.position - position;
            // X is ignored, so only y and z count. A mount at (5,1,0) and a part at (0,1.5,0.5)
            // give 0.25 + 0.25 = 0.5, close enough to attach.
            delta.x = 0.0f;

            float tempDistance = delta.sqrMagnitude;
            if(tempDistance < bestSqDistance)
            {
                bestSqDistance = tempDistance;
                bestMountPoint   = mountInfo.mountPoint;
                bestPart = mountInfo.modelPart;
            }
        }

        // Same rules applied to the gun's mounts that face the current view or are always on.
        foreach(MountInformation mountInfo in activeMountPoints)
        {
            if(mountInfo == null || mountInfo.mountPoint == null || mountInfo.modelPart == _modelPart)
                continue;

            if(blackList != null && blackList.Contains(mountInfo.mountPoint))
                continue;

            if(mountInfo.modelPart != null && mountInfo.modelPart.IsAncestor(_modelPart))
                continue;
                                    
            if(_expectedMountPointName != null)
            {
                if(string.IsNullOrEmpty(mountInfo.railMountPointType))
                {
                    if(!mountInfo.mountPoint.name.Equals(_expectedMountPointName))
                        continue;
                }
                else
                {
                    if(!mountInfo.mountPoint.name.StartsWith(_expectedMountPointName))
                        continue;
                }
                
            }

            Vector3 delta = mountInfo.mountPoint.position - position;
            delta.x = 0.0f;

            float tempDistance = delta.sqrMagnitude;
            if(tempDistance < bestSqDistance)
            {
                bestSqDistance = tempDistance;
                bestMountPoint   = mountInfo.mountPoint;
                bestPart = mountInfo.modelPart;
            }
        }
        
        // Returns the squared distance; callers compare it against squared thresholds.
        return bestSqDistance;
    }
    
    /// <summary>
    /// The currently selected part, or null. It is static, so it is shared across all instances and
    /// visible to other code; Update shows the info scene from it, and the selection events act on
    /// it.
    /// </summary>
    public static GunModelPart partInfoPart = null;
}
