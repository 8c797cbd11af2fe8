using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// GunPorn mode. Main mode for Gunstruction where users can view the gun from all angles and change parts.
/// </summary>
public class ModelViewerMode : Mode
{
	/// <summary>
	/// Counted in frames, not milliseconds. At 60 fps, 9000 frames is about 150 seconds between
	/// checks.
	/// </summary>
	public const int TIME_BETWEEN_INAPPMESSAGECHECKS = 9000;
	
	private const string GUNPORN_CAMERA_PREPEND = "Cam_GunPorn";
	private const string initialSceneName = "GunPorn_Scene";

	//Message when backpressing in GunPorn
    private const string backPromptMessage = "ABANDON CURRENT BUILD?";
	
	/// <summary>
	/// Static, so it is shared by every ModelViewerMode instance. LoadAdFromXML only appends to it.
	/// </summary>
	private static List<AdSpotData> AdData = new List<AdSpotData>();
	
	public class AdSpotData
	{
		public Texture2D ImageData;
		public string Name = string.Empty;
		public string Image = string.Empty;
		public string URL = string.Empty;
	}
	
	private UIButton AdSpot;

	public ModelViewerMode() : base (ModeType.ModelViewer) {}

	/// <summary>
	/// Enter the specified Mode.
	/// </summary>
	public override void Enter ()
	{
		base.Enter();
		Debug.Log("[ModelViewerMode] Enter()");
		SetInitialCamera();
		CameraManager.SetTargetFromCameraSettings(GUNPORN_CAMERA_PREPEND + "_" + SceneManager.GunType);
		LoadUI();
		
		//calculate the starting MSRP of the gun
		GunModel.currentGun.CalculateTotalMSRP();
		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Suspend the specified Mode.
	/// </summary>
	/// <param name="_nextModeType">_next mode type.</param>
	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[ModelViewerMode] Suspend()");
		UnloadUI();
		state = ModeState.Suspended;
	}
	
	/// <summary>
	/// Resume the specified Mode.
	/// </summary>
	/// <param name="_previousModeType">_previous mode type.</param>
	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[ModelViewerMode] Resume()");
		SetInitialCamera();
		LoadUI();
		
		GunModel.currentGun.CalculateTotalMSRP();
		
		state = ModeState.Active;
	}
	
	/// <summary>
	/// Determines whether this instance can exit.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance can exit; otherwise, <c>false</c>.
	/// </returns>
	public override bool CanExit()
	{
		Debug.Log("[ModelViewerMode] CanExit()");
		// Always refuses a normal exit and shows a prompt instead. The real exit is the forced one
		// sent when the prompt answers "Yes".
		UIManager.DisplayConfirmationScene( backPromptMessage, null );
		
		return false;
	}
	
	/// <summary>
	/// Exit the ModelViewerMode
	/// </summary>
	public override void Exit()
	{
		base.Exit();
		Debug.Log("[ModelViewerMode] Exit()");
		state = ModeState.Exitting;
		UnloadUI();
	}
	
	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(GUNPORN_CAMERA_PREPEND + "_" + SceneManager.GunType);
		CameraManager.SetOrbitTargetFromTransform( SceneUtils.GetGunModelNodeTransform() );
		CameraManager.SnapToTarget(true);
		CameraManager.OrbitMode(false);
	}
	
	/// <summary>
	/// Loads the ad spot.
	/// </summary>
	/// <returns>The ad spot.</returns>
	/// <param name="_button">AdSpot Button.</param>
	public IEnumerator LoadAdSpot( UIButton _button )
	{
		if(AdData.Count > 0)
		{
			// Textures from earlier displays are destroyed first so repeated entries do not keep
			// adding textures.
			foreach(AdSpotData _dataToClear in AdData)
			{
				if(_dataToClear.ImageData != null)
				{
					UnityEngine.Object.DestroyImmediate(_dataToClear.ImageData);
					_dataToClear.ImageData = null;
				}
			}
			
			int _adIndex = PlayerPrefs.GetInt("AdSpotIndex", 0);
			
			// Wraps a stale stored index, e.g. a stored 3 with only 3 ads becomes 0.
			if( _adIndex >= AdData.Count ) { _adIndex = 0; }
			
			AdSpotData _data = AdData[_adIndex];
			// Sized to the button, truncated to whole pixels.
			_data.ImageData = new Texture2D((int)_button.boundingBox.width, (int)_button.boundingBox.height);
			DownloadRequest _request = WebUtils.AdSpotImageQuery(_data.Image, _data.ImageData);
			
			// The button stays in its previous state until the download coroutine finishes.
			yield return WebUtils.singleton.StartCoroutine(_request.WaitForDownloadRequest());
			
			_button.hidden = false;
			_button.SetDynamicLabel( _data.ImageData );
			_button.pressEvents.Clear();
			_button.pressEvents.Add(new UIEvent("LaunchAdLinkURL", _data.Name + "," + _data.URL));
			
			// Stores the next index so each load shows the following ad, e.g. showing ad 0 stores
			// 1.
			PlayerPrefs.SetInt( "AdSpotIndex", ++_adIndex ) ;
		}
		else
		{
			_button.hidden = true;
		}
	}
	
	/// <summary>
	/// Loads the UI.
	/// </summary>
	protected override void LoadUI()
	{
		UIScene _scene = UIManager.LoadScene(initialSceneName);
		
		foreach(SceneElementInformation _elementInfo in _scene.elements)
		{
			UIElement _element = _elementInfo.element;
			
			if( !UserInformation.canSaveAndLoad && _element.name.Equals("Save") )
			{
				_element.hidden = true;
			}
			
			if( UIManager.GUNSTRUCTION_FREE && _element.name.Equals("AdSpot_L") )
			{
				// Runs asynchronously, so this loop finishes before the ad image arrives.
				ModeManager.Coroutine(LoadAdSpot((UIButton)_element));
			}
			
			if( OEMManager.IsOEM() )
			{
				switch(_element.name.ToString())
				{
					case "Home_OEMLogo_SwapOEM":
						Texture2D _texture = OEMManager.Instance.GetLogo();
						if(_texture != null)
						{
							_element.SetDynamicLabel(_texture);
							_element.hidden = false;
						}
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// Unloads the UI.
	/// </summary>
	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update ()
	{
		if(WebUtils.ShouldDisplayInAppMessages() &&
		   Time.frameCount % TIME_BETWEEN_INAPPMESSAGECHECKS == 0)
		{
			ModeManager.Coroutine( WebUtils.DownloadInAppMessages() );
		}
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
		Debug.Log("[ModelViewerMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		bool _didProcessEvent = true;
		switch(_event)
		{
			case "CloseMessageBox":
			{
				UIManager.CloseMessageScene();
				break;
			}
			case "ConfirmBoxResult":
			{
				string _msg = UIManager.GetConfirmationSceneText();
				UIManager.CloseConfirmationScene();
				
				switch(_msg)
				{
					// Results are matched by the prompt text, so the shown text and this case must
					// stay identical.
					case backPromptMessage:
					{
						switch(_value)
						{
							case "Yes":
							{
								// Forced, because a normal exit would reach CanExit and prompt
								// again.
								ModeManager.ExitCurrentMode(true);
								break;
							}
						}
						break;
					}
				}
				break;
			}
			default:
			{
				_didProcessEvent = false;
				break;
			}
		}
		
		return _didProcessEvent;
	}
	
	/// <summary>
	/// Loads the ads from XML.
	/// </summary>
	/// <returns>The ad from XM.</returns>
	/// <param name="_content">Content.</param>
	public static bool LoadAdFromXML( string _content )
	{
		XmlNode _root = XML.LoadRootXmlNode( _content, "Ads" );
		
		// False only when there is no "Ads" root. A root with no usable Ad nodes still returns
		// true.
		if(_root == null) { return false; }
		
		foreach(XmlNode _node in _root.ChildNodes)
		{
			if( XML.InvalidXmlNode(_node, "Ad") ) { continue; }
			
			// Ad nodes without a name attribute are skipped.
			if(_node.Attributes["name"] != null)
			{
				AdSpotData _data = new AdSpotData();
				_data.Name = _node.Attributes["name"].Value;
				_data.Image = _node.Attributes["image"].Value;
				_data.URL = _node.Attributes["url"].Value;
				
				AdData.Add(_data);
			}
		}
		
		return true;
	}
}
