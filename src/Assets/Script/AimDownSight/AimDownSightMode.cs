using UnityEngine;
/// <remarks>
/// Mode for viewing the gun down its sights.
/// </remarks>
public class AimDownSightMode : Mode
{
	/// <summary>
	/// This UI scene is loaded on Enter and Resume and unloaded on Suspend and Exit.
	/// </summary>
	private const string initialSceneName = "AimDownSight_Scene";
	private const string ADS_CAMERA_PREPEND = "Cam_ADS";

    public AimDownSightMode()
        : base(ModeType.AimDownSight)
    {
    }

    /// <remarks>
    /// Set initial camera view and load the UI scenes.
    /// </remarks>
    public override void Enter()
    {
		base.Enter();
        Debug.Log("[AimDownSightMode] Enter()");
        // Camera settings are looked up by the prefix, an underscore and SceneManager.GunType, so
        // the view follows the gun type.
        CameraManager.SetTargetFromCameraSettings(ADS_CAMERA_PREPEND + "_" + SceneManager.GunType);
        CameraManager.TransitionToTarget(null, CustomCameraMode.AimDownSight);
		LoadUI ();
		state = ModeState.Active;
    }

    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[AimDownSightMode] Suspend()");
        UnloadUI();
		state = ModeState.Suspended;
    }

    /// <remarks>
    /// Set initial camera view and load the UI scenes.
    /// </remarks>
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[AimDownSightMode] Resume()");
        CameraManager.SetTargetFromCameraSettings(ADS_CAMERA_PREPEND + "_" + SceneManager.GunType);
        CameraManager.TransitionToTarget(null, CustomCameraMode.AimDownSight);
        LoadUI();
		state = ModeState.Active;
    }

    public override void Exit()
    {
		base.Exit();
        Debug.Log("[AimDownSightMode] Exit()");
		state = ModeState.Exitting;
        UnloadUI();
    }

    /// <remarks>
    /// Allow the mode to close while it is active.
    /// </remarks>
    public override bool CanExit()
    {
        Debug.Log("[AimDownSightMode] CanExit()");
        // Exit is refused while suspended or already exiting.
        return state == ModeState.Active;
    }

    public override void Update()
    {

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

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[AimDownSightMode] ProcessEvent( " + _event + " Data:" + _value + " )");
        // Always returns false because this mode handles no events.
        return false;
    }

}
