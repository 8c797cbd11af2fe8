using UnityEngine;
/// <remarks>
/// Mode for displaying the gun with animations. Clicking on a model part will play the next animation
/// in its animation list.
/// </remarks>
public class AnimationMode : Mode
{
    private const string GUNPORN_CAMERA_PREPEND = "Cam_GunPorn";
    private const string initialSceneName = "Animation_Scene";

    public AnimationMode()
        : base(ModeType.Animation)
    {
    }

    /// <remarks>
    /// Set initial camera view and load the UI scenes.
    /// </remarks>
    public override void Enter()
    {
		base.Enter();
        Debug.Log("[AnimationMode] Enter()");
        // Without a current gun the mode leaves at once. UI and colliders are never set up and
        // state is not made Active. EnableMeshColliders and Update both read GunModel.currentGun.
        if (GunModel.currentGun == null)
        {
            Debug.Log("[AnimationMode] Current gun is null - exitting mode");
            ModeManager.ExitCurrentMode(false);
            return;
        }
        SetInitialCamera();
        LoadUI();
        EnableMeshColliders(true);
        state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[AnimationMode] Suspend()");
        UnloadUI();
        EnableMeshColliders(false);
		state = ModeState.Suspended;
    }

    /// <remarks>
    /// Set initial camera view and load the UI scenes.
    /// </remarks>
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[AnimationMode] Resume()");
        SetInitialCamera();
        LoadUI();
        EnableMeshColliders(true);
        state = ModeState.Active;
    }
    /// <remarks>
    /// Allow the animation mode to close while it is active.
    /// </remarks>
    public override bool CanExit()
    {
        Debug.Log("[AnimationMode] CanExit()");
        return state == ModeState.Active;
    }

    public override void Exit()
    {
		base.Exit();
        Debug.Log("[AnimationMode] Exit()");
		state = ModeState.Exitting;
        UnloadUI();
        EnableMeshColliders(false);
    }

    public void SetInitialCamera()
    {
        CameraManager.SetTargetFromCameraSettings(GUNPORN_CAMERA_PREPEND + "_" + SceneManager.GunType);
        CameraManager.SetOrbitTargetFromTransform(SceneUtils.GetGunModelNodeTransform());
        CameraManager.SnapToTarget(true);
        CameraManager.OrbitMode(false);
    }
    /// <remarks>
    /// Load UI via UIManager.
    /// </remarks>
    protected override void LoadUI()
    {
        UIManager.LoadScene(initialSceneName);
    }
    /// <remarks>
    /// Unload UI via UIManager.
    /// </remarks>
    protected override void UnloadUI()
    {
        UIManager.UnloadScene(initialSceneName);
    }

    /// <summary>
    /// Fire raycast from mouse position to allow for clicking on gun model parts.
    /// </summary>
    public override void Update()
    {
        // The raycast only runs on a frame with a left click.
        if (!InputManager.leftMouseButton.clicked)
            return;

        RaycastHit hit = new RaycastHit();
        Ray clickRay = Camera.main.ScreenPointToRay(InputManager.mousePosition);
        if (!Physics.Raycast(clickRay, out hit))
            return;

        Debug.Log("[AnimationMode] Clicked on " + hit.transform.gameObject.name);
        // GetComponent gives null when the hit object has no MeshCollider. The loop still runs,
        // and each part's MeshColliderHit decides.
        MeshCollider meshCollider = hit.transform.gameObject.GetComponent<MeshCollider>();

        foreach (GunModelPart part in GunModel.currentGun.parts)
        {
            if (!part.MeshColliderHit(meshCollider))
                continue;

            part.PlayNextAnimation();
            // Only the first part whose collider matches plays an animation.
            break;
        }
    }

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[AnimationMode] ProcessEvent( " + _event + " Data:" + _value + " )");
        return false;
    }

    private void EnableMeshColliders(bool _enable)
    {
        foreach (GunModelPart part in GunModel.currentGun.parts)
        {
            // Only parts with animation clips and colliders are touched, so Suspend and Exit
            // disable the same set that Enter and Resume enable.
            if (part.animationClips == null || part.animationClips.Count == 0 || part.meshColliders == null)
                continue;

            part.EnableMeshColliders(_enable);
            part.ApplyAnimationIndicatorMaterials(_enable);
        }
    }
}
