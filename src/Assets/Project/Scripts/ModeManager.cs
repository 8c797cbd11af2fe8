using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stack-based mode state machine. Static members forward to the last ModeManager that ran Awake,
/// and do nothing, or return null or false, when none exists.
/// </summary>
public class ModeManager : MonoBehaviour
{
	//singleton instance of this ModeManager
	private static ModeManager singleton = null;
	
	//holds the current mode of the gunporn state machine
	public Mode currentMode;	
	//holds all of the previous modes of the state machine
	private Stack<Mode> previousModeStack;
	
	public void Awake()
	{
		if (singleton != null)
		{
			Debug.LogWarning("[ModeManager] ModeManager script already initialized");
		}
		
		// A later instance replaces the earlier one after the warning. The earlier instance's mode
		// and stack are then unreachable through the static API.
		singleton = this;
		Debug.Log("[ModeManager] Awake()");
		
		previousModeStack = new Stack<Mode>();
	}
	
	/// <summary>
	/// Starts the main menu mode once the OEM manager is ready.
	/// </summary>
	public static void Load()
	{
		if (singleton != null)
		{
			Coroutine(singleton._loadImpl());
		}
	}
	
	private IEnumerator _loadImpl()
	{
		// Polls once per frame with no timeout until OEMManager exists and reports initialized.
		while (!_isReadyToLoadMainerMenuMode)
		{
			yield return null;
		}
		// Assigned directly rather than through SingletonEnterMode, which refuses to run while
		// currentMode is null. Nothing is pushed, so this first mode has no previous mode.
		singleton.currentMode = new MainerMenuMode();
		singleton.currentMode.Enter();
		yield return null;
	}
	
	private bool _isReadyToLoadMainerMenuMode
	{
		get
		{
		    // The null check must come first, or reading IsInitialized before the instance exists
		    // would throw.
		    return OEMManager.Instance != null && OEMManager.Instance.IsInitialized;
		}
	}

	/// <summary>
	/// static mirror function to MonoBehaviour's StartCouroutine method.
	/// </summary>
	/// <returns>
	/// The StartCouroutine return.
	/// </returns>
	/// <param name='_routine'>
	/// Routine.
	/// </param>
	public static Coroutine Coroutine(IEnumerator _routine)
	{
		if (singleton != null)
		{
			return singleton.StartCoroutine(_routine);
		}
		return null;
	}
	
	/// <summary>
	/// Returns the current mode
	/// </summary>
	public static Mode CurrentMode()
	{
		if (singleton == null)
		{
			return null;
		}
		return singleton.currentMode;
	}
	
	/// <summary>
	/// Enters the mode, activating it
	/// </summary>
	/// <param name="_mode">Mode to Enter</param>
	public static void EnterMode(Mode _mode)
	{
		if (singleton == null)
		{
			return;
		}
		singleton.SingletonEnterMode(_mode);
	}
	
	/// <summary>
	/// Exits the current mode, also returns to a previous mode if one exists
	/// </summary>
	/// <param name="_forceExit">Forcefully bypasses CanExit</param>
	public static void ExitCurrentMode(bool _forceExit = false)
	{
		if (singleton == null)
		{
			return;
		}
		singleton.SingletonExitCurrentMode(_forceExit);
	}
	
	/// <summary>
	/// Processes the event for the current mode
	/// </summary>
	/// <returns>If the event was successfuly processed</returns>
	/// <param name="_event">_event i.e. ("RotateUp")</param>
	/// <param name="_value">Optional event parameters</param>
	public static bool ProcessEvent(string _event, string _value = null, string _value2 = null)
	{
		if (singleton == null)
		{
			return false;
		}
		return singleton.SingletonProcessEvent(_event, _value, _value2);
	}

	/// <summary>
	/// Enters the mode if the current mode allows it.
	/// </summary>
	/// <param name='_mode'>
	/// _mode.
	/// </param>
	/// <param name='_forceEnter'>
	/// _force enter.
	/// </param>
	void SingletonEnterMode(Mode _mode, bool _forceEnter = false)
	{
		if (_mode == null)
		{
			return;
		}
		
		// A mode can only be entered on top of an existing one, so Load must have set the first
		// mode.
		if (InvalidCurrentMode())
		{
			return;
		}
		
		Debug.Log("[ModeManager] EnterMode - Current Mode: " + currentMode.type + " New Mode: " + _mode.type);
		// CanSuspend is not called when forced. The static EnterMode always passes false here.
		if (_forceEnter || currentMode.CanSuspend())
		{
			currentMode.Suspend(_mode.type);
			// Only a mode that actually reached Suspended is kept for later resumption. Otherwise
			// it is dropped and never resumed.
			if (currentMode.state == ModeState.Suspended)
			{
				previousModeStack.Push(currentMode);
			}
	        currentMode = _mode;
			currentMode.Enter();
		}
	}
	
	/// <summary>
	/// Exits the current mode, also returns to a previous mode if one exists
	/// </summary>
	/// <param name="_forceExit">Forcefully bypasses CanExit</param>
	public void SingletonExitCurrentMode(bool _forceExit = false)
	{
		if (InvalidCurrentMode())
		{
			return;
		}
			
		Debug.Log("[ModeManager] ExitCurrentMode: " + currentMode.type + " Force Exit: " + _forceExit);
		if (_forceExit || currentMode.CanExit())
		{
			// Captured before Exit so the resumed mode learns which mode it is returning from.
			ModeType previousModeType = currentMode.type;
			currentMode.Exit();
			// With an empty stack, currentMode stays the exited instance.
			if (previousModeStack.Count > 0)
			{
				currentMode = previousModeStack.Pop();
				currentMode.Resume(previousModeType);
			}
		}
	}
	
	/// <summary>
	/// Unity's Default Update calls this function
	/// </summary>
	public void Update()
	{
		if (currentMode != null)
		{
			currentMode.Update();
		}
	}
	
	/// <summary>
	/// Processes the event for the current mode
	/// </summary>
	/// <returns>If the event was successfuly processed</returns>
	/// <param name="_event">_event i.e. ("RotateUp")</param>
	/// <param name="_value">Optional event parameters</param>
	public bool SingletonProcessEvent(string _event, string _value = null, string _value2 = null)
	{
		if (InvalidCurrentMode())
		{
			return false;
		}
		
		Debug.Log("[ModeManager] Processing Event: " + _event + " Data: " + _value);
		// ExitMode, ForceExitMode and EnterMode return here without forwarding. The Enter*Select
		// cases break instead, so after a successful entry the same event also reaches the new
		// current mode below.
		switch(_event)
		{
			case "ExitMode":
			{
				Debug.Log("[ModeManager] ExitMode Event");
				ExitCurrentMode();
				return true;
			}
			case"ForceExitMode":
			{
				Debug.Log("[ModeManager] ForceExitMode Event");
				ExitCurrentMode(true);
				return true;
			}
			case "EnterMode":
			{
				Debug.Log("[ModeManager] EnterMode: " + _value);
				// An unknown name gives null, which EnterMode ignores, yet true is still returned.
				Mode mode = CreateMode(_value);
				ModeManager.EnterMode(mode);
				return true;
			}
			case "EnterPartSelect":
			{
				Debug.Log("[ModeManager] EnterPartSelect");
				PartSelectMode partSelectMode = (PartSelectMode)CreateMode(ModeType.PartSelect);
				partSelectMode.categoryName = _value;
				EnterMode(partSelectMode);
					break;
			}
			case "EnterBundleSelect":
			{
				Debug.Log("[ModeManager] EnterBundleSelect");
				BundleSelectMode bundleSelectMode = (BundleSelectMode)CreateMode(ModeType.BundleSelect);
				bundleSelectMode.categoryName = _value;
				EnterMode(bundleSelectMode);
					break;
			}
			case "EnterAccessoryPartSelect":
			{
				Debug.Log("[ModeManager] EnterAccessoryPartSelect");
				AccessoriesPartSelectMode accessoriesPartSelectMode = (AccessoriesPartSelectMode)CreateMode(ModeType.AccessoriesPartSelect);
				accessoriesPartSelectMode.categoryName = _value;
				EnterMode(accessoriesPartSelectMode);
					break;
			}
		}
		
		// May be a different mode from the one current when this method began.
		return currentMode.ProcessEvent( _event, _value, _value2);
	}
    
    /// <summary>
    /// Creates the new mode
    /// </summary>
    /// <returns>New Mode of the ModeType</returns>
    /// <param name="_mode">Type of mode to create</param>
    public static Mode CreateMode(string _mode)
    {
		if (singleton == null)
		{
			return null;
		}
		
        // Maps UI event names to ModeType. The names differ from the enum names, e.g.
        // "GunPorn_Mode" gives ModelViewer, so both must be updated together.
        switch (_mode)
        {
            // Top level
            case "MainMenu_Mode":
                return CreateMode(ModeType.MainMenu);
            case "MainerMenu_Mode":
                return CreateMode(ModeType.MainerMenu);
            case "GunPorn_Mode":
                return CreateMode(ModeType.ModelViewer);
            case "Explode_Mode":
                return CreateMode(ModeType.Explode);
            case "PartSelect_Mode":
                return CreateMode(ModeType.PartSelect);
            case "PartInfo_Mode":
                return CreateMode(ModeType.PartInfo);
			case "BundlePartSelect_Mode":
				return CreateMode(ModeType.BundleSelect);
			case "BundlePartInfo_Mode":
				return CreateMode(ModeType.BundleInfo);
			case "AccessoriesManager_Mode":
				return CreateMode(ModeType.AccessoriesManager);
			case "AccessoriesPartSelect_Mode":
				return CreateMode(ModeType.AccessoriesPartSelect);
			case "Paint_Mode":
				return CreateMode(ModeType.Paint);
			case "Statistics_Mode":
				return CreateMode(ModeType.Statistics);
			case "VendorSelect_Mode":
				return CreateMode(ModeType.VendorSelect);
			case "ModularPart_Mode":
				return CreateMode(ModeType.ModularPart);
			case "Animation_Mode":
				return CreateMode(ModeType.Animation);
			case "AimDownSight_Mode":
				return CreateMode(ModeType.AimDownSight);
			case "Backpack_Mode":
				return CreateMode(ModeType.Backpack);
			case "Photo_Mode":
				return CreateMode(ModeType.PhotoMode);
			case "NewPartsMode":
				return CreateMode(ModeType.NewPartsMode);
            default:
                // Unknown names are logged and give null.
                Debug.LogError("[ModeManager] Trying to enter unknown mode " + _mode);
                break;
        }
        return null;
    }
        
    /// <summary>
    /// Creates the new mode
    /// </summary>
    /// <returns>New Mode of the ModeType</returns>
    /// <param name="_mode">Type of mode to create</param>
    public static Mode CreateMode(ModeType _mode)
    {
		if (singleton == null)
		{
			return null;
		}
		
        Mode newMode = null;
        // Every call builds a fresh instance, so no mode object is shared between two entries.
        switch (_mode)
        {
            // Top level
            case ModeType.MainMenu:
                return new MainMenuMode();
            case ModeType.MainerMenu:
                return new MainerMenuMode();
            case ModeType.ModelViewer:
                return new ModelViewerMode();
            case ModeType.Explode:
                return new ExplodeMode();
            case ModeType.PartSelect:
                return new PartSelectMode();
            case ModeType.PartInfo:
                return new PartInfoMode();
			case ModeType.BundleSelect:
				return new BundleSelectMode();
			case ModeType.BundleInfo:
				return new BundleInfoMode();
			case ModeType.AccessoriesManager:
				return new AccessoriesManagerMode();
			case ModeType.AccessoriesPartSelect:
				return new AccessoriesPartSelectMode();
			case ModeType.Paint:
				return new PaintMode();
			case ModeType.Statistics:
				return new StatisticsMode();
			case ModeType.VendorSelect:
				return new VendorSelectMode();
			case ModeType.ModularPart:
				return new ModularPartMode();
			case ModeType.Animation:
				return new AnimationMode();
			case ModeType.AimDownSight:
				return new AimDownSightMode();
			case ModeType.Backpack:
				return new BackpackMode();
			case ModeType.PhotoMode:
				return new PhotoMode();
			case ModeType.NewPartsMode:
				return new NewPartsMode();
            default:
                Debug.LogError("[ModeManager] Trying to enter unknown mode " + _mode);
                break;
        }
        return newMode;
    }
	
	/// <summary>
	/// Logs an error as a side effect, so only call it where a null mode is unexpected.
	/// </summary>
	private bool InvalidCurrentMode()
	{
		if (currentMode == null)
		{
			Debug.LogError("[ModeManager] Current mode is null");
			return true;
		}
		return false;
	}
}
