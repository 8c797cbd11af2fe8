/// <summary>
/// How the CustomCamera moves
/// </summary>
public enum CustomCameraMode
{
    Static,
    Transitioning,
    Orbit,
    LimitedOrbit,
    ZPanAndZoom,
    AimDownSight,
}
