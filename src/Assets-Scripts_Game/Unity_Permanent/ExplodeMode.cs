using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Walks a hierarchy of exploded views. "FullGun" is the top category. Each drill-down pushes the
/// category being left, so GoBack can return to it.
/// </summary>
public class ExplodeMode : Mode
{
	public static float EXPLODE_TIME = 0.2f;
	private const string topLevelExplodeCategory = "FullGun";

	private const string initialSceneName = "Explode_Scene";
	public const string explodeCameraAnimation = "ExplodeTransition";

	static private Stack<string> explodeCategoryStack;
	static private string currentExplodeCategory;

	CameraSettings previousCameraSettings;


	public ExplodeMode() : base( ModeType.Explode )
	{
	}
	
	public override void Enter ()
	{
		base.Enter();

		Debug.Log ("[" +GetType ()+ "] " + "Enter()");
		
		// Saved so that Resume can put the camera target back where it was.
		previousCameraSettings = CameraManager.GetCurrentCameraSettings();

		CameraManager.OrbitMode( false );

		LoadUI();

		// A fresh stack on every entry, so GoBack from the top category leaves the mode instead of
		// popping entries from an earlier visit.
		explodeCategoryStack = new Stack<string>();
		SetCurrentExplodeCategory( topLevelExplodeCategory );


		state = ModeState.Active;
	}

	public override void Suspend (ModeType _nextModeType)
	{
		Debug.Log ("[" +GetType ()+ "] " + "Suspend()");
		
		//we are no longer active but we are not ready to be unloaded either
		UnloadUI();

		ExplodeManager.ExitExplodeGroup( currentExplodeCategory );


		// Captured after leaving the group, so that Resume can restore this camera target without
		// a jump.
		previousCameraSettings = CameraManager.GetCurrentCameraSettings();
		
		state = ModeState.Suspended;
	}


	public override void Resume (ModeType _previousModeType)
	{
		Debug.Log ("[" +GetType ()+ "] " + "Resume()");
		
		// go and adjust the camera target so the camera doesn't jump if it was orbiting
		if(previousCameraSettings != null)
		{
			CameraManager.SetTargetFromCameraSettings( previousCameraSettings );
			CameraManager.SnapToTarget(false);
		}

		previousCameraSettings = CameraManager.GetCurrentCameraSettings();
		CameraManager.OrbitMode( false );


		LoadUI();

		// The category is unchanged, so nothing is pushed. This only re-enters the group that
		// Suspend exited.
		SetCurrentExplodeCategory( currentExplodeCategory );

		state = ModeState.Active; // and back again
	}



	public override void Exit ()
	{
		base.Exit();

		Debug.Log ("[" +GetType ()+ "] " + "Exit()");

		// Set before unloading, so CanExit reports false from here on.
		state = ModeState.Exitting;
		
		UnloadUI();

		ExplodeManager.ExitExplodeGroup( currentExplodeCategory );
	}


	public override bool CanExit ()
	{
		Debug.Log ("[" +GetType ()+ "] " + "CanExit()");
	
 		// make sure we're not waiting for a selection or something first
		return ( state == ModeState.Active );
	}

	protected override void LoadUI()
	{
		UIManager.LoadScene( initialSceneName, false, false );
	}
	
	protected override void UnloadUI()
	{
		UIManager.UnloadScene( initialSceneName );
	}


	public override bool ProcessEvent (string _event, string _value, string _value2)
	{
		Debug.Log( "[ExplodeMode] ProcessEvent( " + _event + " Data:" + _value + " )" );

		switch (_event)
		{
			case "GoBack":
			Debug.Log( "[ExplodeMode] GoBack - previous explode category or exit mode" );

				GoToPreviousExplodeCategory();
				break;

			case "SetExplodeCategory":
			Debug.Log( "[ExplodeMode] SetExplodeCategory - drill down to the specified category" );

				SetCurrentExplodeCategory( _value );
				break;
		}

		return false; // MUST RETURN false TO SUCCESSFULLY ALLOW THE EVENT TO BE PROCESSED AT OTHER LEVELS
	}



	
	void SetCurrentExplodeCategory( string _explodeCategory )
	{
		Debug.Log( "[ExplodeMode] Drill down to " + _explodeCategory );

		// Choosing the category already shown pushes nothing, so repeated selections never add
		// duplicate stack entries.
		if( currentExplodeCategory != null && currentExplodeCategory != _explodeCategory )
		{
			explodeCategoryStack.Push( currentExplodeCategory );
			ExplodeManager.ExitExplodeGroup( currentExplodeCategory );
		}

		currentExplodeCategory = _explodeCategory;
		ExplodeManager.EnterExplodeGroup( currentExplodeCategory );
	}


	void GoToPreviousExplodeCategory()
	{
		// if we are in top level category then go back to the weapon screen
		if( currentExplodeCategory == topLevelExplodeCategory )
		{
			Debug.Log( "[ExplodeMode] Going back to previous mode" );

			GunModel.currentGun.MoveToNormalPosition( true );
			ModeManager.ExitCurrentMode( false );
			return;
		}

		// otherwise go back to the previous explode subcategory (which could be the top level one)
		Debug.Log( "[ExplodeMode] Going back from current exploded view " + currentExplodeCategory );

		ExplodeManager.ExitExplodeGroup( currentExplodeCategory );
		
		// Assigning first makes both names equal. SetCurrentExplodeCategory then only enters the
		// popped group and does not push the category just left.
		currentExplodeCategory = explodeCategoryStack.Pop();
		SetCurrentExplodeCategory( currentExplodeCategory );

	}
}
