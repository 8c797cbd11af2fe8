/*
 * Draws an XML-configured button with immediate-mode GUI and turns clicks into scene events.
 * LoadFromXml reads an optional click sound path and name/value press events, and Initialize loads
 * a default sound only if none is set. Each Display call places the button by its screen alignment
 * and draws it as a label or a clickable button. A click flips the toggle styling, plays the sound
 * and starts SendEvents, which hands each event to scene.ProcessEvent after the frame ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// UI button.
/// </summary>

public class UIButton : UIElement {
	
	/// <summary>
	/// On/off state of a toggle button; only Display changes it, and SetToggleState applies the
	/// matching style.
	/// </summary>
	bool	_toggleState;
	
	public	List<UIEvent> pressEvents;
	public	AudioClip _ButtonClick;
	
	public	bool	Toggle_Button;
	public	bool	Toggle_CanOff = true;
	public	bool	CheckBox_ON;
	public  GUIContent content;
	
	private string	ButtonClickSoundName = "Audio/button-10";
	
	public bool Disabled {
		get;
		set;
	}
	
	public override void OnStart() {
		type = UIElementType.Button;
		content = new GUIContent();
		pressEvents = new List<UIEvent>();
		
	}
	
	public override void Initialize() {
		base.Initialize();
		// A sound already set from XML or CopyInformation is kept; only a missing one gets the
		// default clip.
		if (_ButtonClick == null)
			_ButtonClick = (AudioClip)Resources.Load(ButtonClickSoundName);
		
		content.text = text;
	}
	
	public override void CopyInformation(UIElement _element) {
		if (_element.type != UIElementType.Button)
			return;
		
		base.CopyInformation(_element);
		
		UIButton selectorButton = (UIButton)_element;
		_ButtonClick			= selectorButton._ButtonClick;
		
		// Copy Events
		pressEvents.Clear();
		// New UIEvent objects are built from the source's name and value, so this button ends up
		// with its own list.
		foreach(UIEvent _event in selectorButton.pressEvents) {
			UIEvent newEvent = new UIEvent(_event.name, _event.value);
			pressEvents.Add(newEvent);
		}
	}
	
	public override void SetDynamicText(string _value) {
		// Text changes only for elements flagged dynamicText, and content.text must follow because
		// Display draws content, not text.
		if (dynamicText) {
			text = _value;
			content.text = text;
		}
	}
	
	public override void Display(bool _useAnchor, bool _allowInput) {
		
		// Update the display boundary if this is sidebar button
		Rect boundingBox = displayBoundingBox;
		bool resetState = true; // Used to reset pressed state to off on toggle buttons ( checkbox )
		
		// The x value cancels the anchor's x, so once the anchor matrix adds position.x back, the
		// left edge sits at screenAlignmentOffset times the screen height.
		if (screenAlignment == ScreenAlignment.Left) {
			boundingBox = new Rect( -anchor.position.x + Screen.height * screenAlignmentOffset, 
									displayBoundingBox.y, 
									displayBoundingBox.width, 
									displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Right) {
			// On a 960-wide screen with a 100-wide box and offset 0, x is 860 - anchor.position.x,
			// which becomes 860 after the anchor translation.
			boundingBox = new Rect( Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, 
									displayBoundingBox.y, 
									displayBoundingBox.width, 
									displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0) {
			// The screen is cut into screenAlignmentCount sections, and the button is centred on
			// sectionWidth * screenAlignmentSlot; for example, width 960, count 3 and slot 1 give
			// a centre of 320.
			float sectionWidth 		= Screen.width / screenAlignmentCount;
			float sectionCenterX 	= -anchor.position.x;
			
			sectionCenterX 			+= sectionWidth * screenAlignmentSlot;
			sectionCenterX 			-= displayBoundingBox.width / 2;
			
			boundingBox 			= new Rect( sectionCenterX, 
												displayBoundingBox.y, 
												displayBoundingBox.width, 
												displayBoundingBox.height);
		}

			
		if (_useAnchor)
			UnityEngine.GUI.matrix = anchor.matrix;

		// Display the button and process events for the button if its pressed
		// We need to adjust the offsets for the type of device
		
		float heightRatio = (float)Screen.height / 600.0f, widthRatio  = (float)Screen.width / 960.0f;
		 
		// The offset is recomputed each frame from storedContentOffset against a 960x600
		// reference, so scaling never compounds.
		style.contentOffset = new Vector2(storedContentOffset.x * widthRatio, storedContentOffset.y * heightRatio);
		
		// Reset to true after drawing so that a disabled button doesn't grey out later GUI calls.
		GUI.enabled = !Disabled;
		
		// Without input the button is drawn as a label with the same content and style, so it
		// looks the same but can't be clicked.
		if (!_allowInput)
			GUI.Label(boundingBox, content, style);
		else if (GUI.Button(boundingBox, content, style)) {
			
			Debug.Log("[UIButton] Pressed button " + name + " Press Events: " + pressEvents.Count);
			
			if (Toggle_Button){
				// resetState is always true, so this simply flips the state; Toggle_CanOff false
				// stops a toggle from switching itself back off.
				_toggleState ^= resetState;
				if (!_toggleState && !Toggle_CanOff)
					_toggleState = true;
				
				SetToggleState(_toggleState);
			}
			
			if (_ButtonClick != null) {
				Camera.main.GetComponent<AudioSource>().PlayOneShot(_ButtonClick);
			}
			
			if (pressEvents.Count > 0) {
				// Running the events in a coroutine lets the scene handle them after the GUI pass
				// instead of partway through it.
				ModeManager.Coroutine(SendEvents());
			}
		}
		
		GUI.enabled = true;
	}
	
	public void SetToggleState(bool _value) {
		// True shows the stored active look in all three states; false restores the stored normal
		// and hover looks.
		if (_value) {
			style.normal	= storedStyle.active;
			style.hover		= storedStyle.active;
			style.active	= storedStyle.active;
		} else {
			style.normal	= storedStyle.normal;
			style.hover		= storedStyle.hover;
			style.active	= storedStyle.active;
		}
	}
	
	public IEnumerator SendEvents() {
		
		yield return new WaitForEndOfFrame();
		
		// Send the button press events 
		foreach(UIEvent _event in pressEvents) {
				
			Debug.Log("[UIButton] Button " + name + " Press Event: " + _event.ToString());
			
			scene.ProcessEvent(_event.name, _event.value, null);
		}
	}
	
	public override bool LoadFromXml(XmlNode _node) {
		if (!base.LoadFromXml(_node))
			return false;
		
		foreach (XmlNode child in _node.ChildNodes) {
			// Several PressEvents blocks all append to the same pressEvents list.
			if (XML.InvalidXmlNode(child, null))
				continue;
			
			// Button sound
			if (child.Name.Equals("ButtonSounds")) {
				LoadButtonSoundInformation(child);
			}
			
			// Button events
			if (child.Name.Equals("PressEvents")) {
				LoadEventInformation(child);
			}
		}
		
		return true;
	}
	
	public void LoadEventInformation(XmlNode _node) {	
		foreach (XmlNode child in _node.ChildNodes) {
			if (XML.InvalidXmlNode(child, "Event"))
				continue;	
			
			// An event missing its name or value attribute is skipped instead of failing the whole
			// load.
			if (child.Attributes["name"] == null || child.Attributes["value"] == null)
				continue;
			
			UIEvent _event = new UIEvent(child.Attributes["name"].Value, child.Attributes["value"].Value);	
			pressEvents.Add(_event);
		}
	}
	
	public void LoadButtonSoundInformation(XmlNode _node) {
		
		// Without a path attribute the current click sound is left unchanged.
		if (_node.Attributes["path"] != null) {
			string path = _node.Attributes["path"].Value;
			_ButtonClick = (AudioClip) Resources.Load(path);
		}
	}
}
