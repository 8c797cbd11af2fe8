// the part controller's switches
public static class PartController
{
    // true plays without the server: nothing is saved or loaded
    public const bool DEBUG_OFFLINE_MODE = false;
}
