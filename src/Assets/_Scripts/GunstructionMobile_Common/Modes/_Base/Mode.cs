[System.Serializable]
public abstract class Mode
{
  #region Public Variables/Functions

  public ModeType type;
  public ModeState state;
  public DownloadingState downloadingState;
  #endregion
  #region Public Functions

  /// <summary>
  /// Puts a running mode into a suspended state where it isn't holding on to heavy resources and can be resumed in the future
  /// </summary>
  /// <param name="_nextModeType">The mode that we are transitioning to</param>
  public abstract void Suspend(ModeType _nextModeType);

  /// <summary>
  /// Brings a suspended mode back to an active mode
  /// </summary>
  /// <param name="_previousModeType">The mode that is being suspended</param>
  public abstract void Resume(ModeType _previousModeType);

  /// <summary>
  /// Handle any events that get passed on from UIElements
  /// </summary>
  /// <param name="_eventHash">The event being passed.  Usually this is a hash identifying a string(ex. "Button_ChangeModeAR15")</param>
  /// <returns>Whether the event was successfully handled</returns>
  public abstract bool ProcessEvent(string _eventHash, string _value, string _value2);

  /// <summary>
  /// Loads all of the ui we are going to use
  /// </summary>
  protected abstract void LoadUI();

  /// <summary>
  /// Unloads all of the ui that was loaded
  /// </summary>
  protected abstract void UnloadUI();

  #endregion
  #region Unity/MonoBehavior Functions

  /// <summary>
  /// Every mode starts Created and Idle. Subclasses set Active themselves.
  /// </summary>
  public Mode(ModeType _modeType)
  {
    type = _modeType;
    state = ModeState.Created;
    downloadingState = DownloadingState.Idle;
  }

  /// <summary>
  /// Called after the mode gets entered the first time
  /// </summary>
  public virtual void Enter() {}
  /// <summary>
  /// Suspending and exiting are allowed only while Active, unless a subclass overrides this.
  /// </summary>
  public virtual bool CanSuspend()
  {
    return (state == ModeState.Active);
  }
  public virtual bool CanExit()
  {
    return (state == ModeState.Active);
  }
  public virtual void Exit() {}
  public virtual void Update() {}

  #endregion
  #region Public Helper Functions

  public virtual bool IsModeActive()
  {
    return (state == ModeState.Active);
  }

  public bool DownloadFailed()
  {
    return (downloadingState == DownloadingState.Failed);
  }

  /// <summary>
  /// Any state other than Idle, Finished or Failed counts as downloading, so a newly added state
  /// defaults to true.
  /// </summary>
  public bool IsDownloading()
  {
    switch (downloadingState)
    {
      case DownloadingState.Idle:
      case DownloadingState.Finished:
      case DownloadingState.Failed:
        return false;
    }
    return true;
  }

  #endregion
}
