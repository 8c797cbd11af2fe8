using UnityEngine;

/// <summary>
/// Shows its UI scene and handles no events itself.
/// </summary>
public class ModularPartMode : Mode
{
    private const string initialSceneName = "ModularPart_Scene";
	
    public ModularPartMode() : base(ModeType.ModularPart) { }
	
	/// <summary>
	/// Enter this instance.
	/// </summary>
    public override void Enter()
    {
        base.Enter();
        Debug.Log("[ModularPartMode] Enter()");
		LoadUI();
		state = ModeState.Active;
    }

	/// <summary>
	/// Suspend the specified _nextModeType.
	/// </summary>
	/// <param name='_nextModeType'>
	/// _next mode type.
	/// </param>
    public override void Suspend(ModeType _nextModeType)
    {
        Debug.Log("[ModularPartMode] Suspend()");
        UnloadUI();
        state = ModeState.Suspended;
    }

	/// <summary>
	/// Resume the specified _previousModeType.
	/// </summary>
	/// <param name='_previousModeType'>
	/// _previous mode type.
	/// </param>
    public override void Resume(ModeType _previousModeType)
    {
        Debug.Log("[ModularPartMode] Resume()");
        LoadUI();
        state = ModeState.Active;
    }
	
	/// <summary>
	/// Exit the ModularPart mode.
	/// </summary>
	public override void Exit()
	{
		base.Exit();
		Debug.Log("[ModularPartMode] Exit()");
		// The state becomes Exitting before the UI is unloaded.
		state = ModeState.Exitting;
		UnloadUI();
	}
	
	/// <summary>
	/// Determines whether this instance can exit.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance can exit; otherwise, <c>false</c>.
	/// </returns>
	public override bool CanExit()
	{
		Debug.Log("[ModularPartMode] CanExit()");
		// Only an active instance may leave normally. A suspended one refuses unless forced.
		return (state == ModeState.Active);
	}

	/// <summary>
	/// Loads the UI.
	/// </summary>
	protected override void LoadUI()
	{
		UIManager.LoadScene(initialSceneName);
	}
	
	/// <summary>
	/// Unloads the UI.
	/// </summary>
	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
	}
	
	/// <summary>
	/// Processes the event.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if event was processed, <c>false</c> otherwise.
	/// </returns>
	/// <param name='_event'>
	/// _event.
	/// </param>
	/// <param name='_value'>
	/// _value.
	/// </param>
    public override bool ProcessEvent(string _event, string _value, string _value2 = null)
	{
		Debug.Log("[ModularPartMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		switch(_event)
		{	
			default:
			{
				// Every event is reported as unhandled.
				return false;
			}
		}
	}
}
