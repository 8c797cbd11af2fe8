/*
 * Builds a drop-down list scene whose choices are created at run time from template elements that
 * Load finds by name. Load picks up the down arrow, the background and the hidden item templates.
 * AddSelection then clones a button, and a check-box button when that template exists, for each
 * choice and stacks them downward. The first choice added also creates the label that shows the
 * current value. ProcessEvent changes the Expanded flag on "Expand", "Select" and "Close".
 * UpdateExpanded hides every temporary element except that label while the list is collapsed.
 * Display draws the fixed parts first and, when the list is expanded, draws the rest inside a GUI
 * scroll view sized by CalculateViewBoundingBox.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class UIDropDown : UIScene
{
	/// <summary>
	/// Layout-space rectangle measured from the screen center. CalculateBoundingBox,
	/// UISceneConsumesInput and Display scale it by UIManager.scaleX and scaleY and add half the
	/// screen size.
	/// </summary>
	public Rect boundingBox;
	/// <summary>
	/// Screen-sized box with its origin at 0,0, because the screen position is carried by matrix
	/// instead.
	/// </summary>
	public Rect displayBoundingBox;
	/// <summary>
	/// Content rectangle of the scroll view, reaching the furthest right and bottom edges of the
	/// list rows.
	/// </summary>
	protected Rect viewBoundingBox;
	public UIElement.ScreenAlignment screenAlignment = UIElement.ScreenAlignment.None;
	public float screenAlignmentOffset = 0.0f;

	private List<string> selections = new List<string>();
	/// <summary>
	/// Layout y for the next added row. It is advanced by the item template height and reset to
	/// zero whenever temporary elements are cleared.
	/// </summary>
	float currentYPos = 0.0f;
	protected Vector2 scrollPosition = Vector2.zero;
	protected Matrix4x4 matrix; 
	/// <summary>
	/// Label that shows the chosen value. It is created by the first AddSelection and is the only
	/// temporary element left visible while the list is collapsed.
	/// </summary>
	UILabel currentButton = null;
	
	bool Expanded = false;
	
	UIButton unselectedItemTemplate = null;
	UILabel selectedItemTemplate = null;
	UIButton downArrow = null;
	UITexture background = null;
	UIButton toggleButtonTemplate = null;
	
	/// <summary>
	/// When set, choosing a row also marks that row's check box and reports the change.
	/// </summary>
	public bool SelectingForcesToggleOn = false;
	public bool ForceDisableInput = false;
	/// <summary>
	/// When set, a "Select" event is passed on to the base scene after it is handled, instead of
	/// being consumed.
	/// </summary>
	public bool AllowSelectPassThru = false;
		
	public override void OnStart()
	{
		type = UISceneType.DropDown;
	}

	public override void Initialize()
	{
		base.Initialize();
		
		CalculateBoundingBox();
		scrollPosition = Vector2.zero;
	}
	
	public bool IsExpanded()
	{
		return Expanded;
	}
	
	// default checkbox is usually false
	public void AddSelection(string _text, bool _defaultCheckBox=false)
	{
		// Requires Load or CopyFrom to have set the item templates first. Each button fires
		// "Select" with its text. Adding the same text twice produces two rows with the same
		// names.
		selections.Add(_text);

		UIButton button = (UIButton)UIElement.Create(UIElementType.Button);
		button.name = _text;
		button.boundingBox = unselectedItemTemplate.boundingBox;
		
		button.pressEvents.Add(new UIEvent("Select", _text));
		button.style = unselectedItemTemplate.style;

		button.anchor = UIManager.FindAnchor("Center");
		// Rows stack by template height: with a 40-unit template, the first, second and third
		// choices get y = 0, 40 and 80.
		button.boundingBox.y = currentYPos;
		currentYPos += unselectedItemTemplate.boundingBox.height;
		button.dynamicText = true;
		button.SetDynamicText(_text);
		button.scene = this;
		button.CalculateBoundingBox();
		
		AddTemporaryElement(button);
		
		// The check box shares its row's y and fires "Toggle" with the row text. "X" in its text
		// means checked.
		if (toggleButtonTemplate != null)
		{
			UIButton toggle = (UIButton)UIElement.Create(UIElementType.Button);
			toggle.name = _text + "_toggle";
			toggle.boundingBox = toggleButtonTemplate.boundingBox;
			toggle.pressEvents.Add(new UIEvent("Toggle", _text));
			toggle.style = toggleButtonTemplate.style;
			toggle.anchor = UIManager.FindAnchor("Center");
			toggle.boundingBox.y = button.boundingBox.y;
			toggle.dynamicText = true;
			
			if (_defaultCheckBox)
			{
				toggle.SetDynamicText("X");
			}
			else
			{
				toggle.SetDynamicText(string.Empty);
			}
			
			toggle.CalculateBoundingBox();
			toggle.scene = this;
			
			AddTemporaryElement(toggle);
		}
		
		// Only the first selection creates the label, so it shows that choice until a "Select" or
		// "SetInitialValue" event changes it.
		if (currentButton == null)
		{
			currentButton = (UILabel)UIElement.Create(UIElementType.Label);
			currentButton.name = _text;
			currentButton.boundingBox = selectedItemTemplate.boundingBox;
			currentButton.style = selectedItemTemplate.style;
			currentButton.anchor = UIManager.FindAnchor("Center");
			currentButton.dynamicText = true;
			currentButton.SetDynamicText(_text);
			
			currentButton.CalculateBoundingBox();
			currentButton.scene = this;
			
			AddTemporaryElement(currentButton);
		}
		
		// Hides the new rows at once when the list is collapsed.
		UpdateExpanded();
	}
	
	/// <summary>
	/// Sets the check box of the row named _value to "X" or clears it. Nothing happens when no such
	/// box exists, and every match is updated when a text was added twice.
	/// </summary>
	public void ToggleCheckBox(string _value, bool _toggle)
	{
		string temp = _value + "_toggle";
		foreach(UIElement element in temporaryElements)
		{
			if (element.name == temp)
			{
				if (_toggle)
				{
					element.SetDynamicText("X");
				}
				else
				{
					element.SetDynamicText(string.Empty);
				}
			}
		}
	}
	
	/// <summary>
	/// Converts the layout rect to screen pixels around the center. With x = -100, scaleX = 2 and a
	/// screen 1280 pixels wide, pos.x = -100*2 + 640 = 440. The translation goes into matrix, which
	/// Display installs as GUI.matrix.
	/// </summary>
	public virtual void CalculateBoundingBox()
	{
		Vector3 pos = Vector3.zero;
		pos.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		pos.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		
		float width = boundingBox.width * UIManager.scaleX;
		float height = boundingBox.height * UIManager.scaleY;
		
		displayBoundingBox = new Rect(0,0,width,height);
		
		CalculateViewBoundingBox();
		
		matrix = Matrix4x4.TRS (pos, Quaternion.identity, Vector3.one); 
	}
	
	/// <summary>
	/// Takes the largest right edge and the largest bottom edge among the temporary elements. It
	/// skips the current-value label and the down arrow, which are drawn outside the scroll view.
	/// It runs again on "Expand", "Close" and element additions so the content size follows the
	/// rows.
	/// </summary>
	public virtual void CalculateViewBoundingBox()
	{
		float x = 0.0f;
		float y = 0.0f;
		
		foreach(UIElement element in temporaryElements)
		{
			if (element == null)
			{
				continue;
			}
			
			if (element == currentButton)
			{
				continue;
			}
			
			if (element == downArrow)
			{
				continue;
			}
			
			Rect t = element.displayBoundingBox;
			
			float newX = t.x+t.width;
			
			if (newX > x)
			{
				x = newX;
			}
			
			float newY = t.y+t.height;
			if (newY > y)
			{
				y = newY;
			}
		}
		
		// The width is reduced by a fixed 61 units, so rows reaching x = 300 give a content width
		// of 239.
		float paddedX = x - 61.0f;
		
		viewBoundingBox = new Rect(0,0,paddedX,y);
	}
	
	protected override void OnElementAdded()
	{
		CalculateViewBoundingBox();
	}
	
	/// <summary>
	/// Also drops the selection state, so a later load starts an empty list from y = 0.
	/// </summary>
	public override void Unload ()
	{
		base.Unload ();
		ClearTemporaryElements();
		currentButton = null;
		Expanded = false;
		currentYPos = 0.0f;
	}
	
	/// <summary>
	/// Clearing the rows also forgets the label and the stacking position, so the next AddSelection
	/// creates a new label and starts again at y = 0.
	/// </summary>
	public override void ClearTemporaryElements ()
	{
		base.ClearTemporaryElements ();
		currentButton = null;
		currentYPos = 0.0f;
		Expanded = false;	
	}
	
	/// <summary>
	/// Elements are matched by this scene's name plus a fixed suffix. The item and check-box
	/// templates are hidden so they are never drawn themselves; they only lend size and style to
	/// AddSelection. When no element matches a suffix, the corresponding field keeps its earlier
	/// value.
	/// </summary>
	public override void Load ()
	{
		base.Load ();
		
		scrollPosition = Vector2.zero;
		foreach(SceneElementInformation sei in elements)
		{
			UIElement element = sei.element;
			
			if (element.name == name + "_downArrow")
			{
				downArrow = (UIButton)element;
			}
			else if (element.name == name + "_selectedItem")
			{
				selectedItemTemplate = (UILabel)element;
				selectedItemTemplate.hidden = true;
			}
			else if (element.name == name + "_unselectedItem")
			{
				unselectedItemTemplate = (UIButton)element;
				unselectedItemTemplate.hidden = true;
			}
			else if (element.name == name + "_background")
			{
				background = (UITexture)element;
			}
			else if (element.name == name + "_toggleCheckBox")
			{
				toggleButtonTemplate = (UIButton)element;
				toggleButtonTemplate.hidden = true;
			}
		}
	}
	
	/// <summary>
	/// Gives this drop-down a new down-arrow button whose "Expand" event carries this scene's name.
	/// The other drop-down's templates and background are shared by reference. Only width and
	/// height are taken over, so this scene keeps its own position.
	/// </summary>
	public void CopyFrom(UIDropDown other)
	{
		downArrow = (UIButton)UIElement.Create(UIElementType.Button);
		downArrow.name = name + "DownArrow";
		downArrow.boundingBox = other.downArrow.boundingBox;
		
		downArrow.pressEvents.Add(new UIEvent("Expand", name));
		downArrow.style = other.downArrow.style;

		downArrow.anchor = UIManager.FindAnchor("Center");
		downArrow.CalculateBoundingBox();
		downArrow.scene = this;
		downArrow.hidden = false;
		
		AddElement(downArrow);
		
		// templates and layout
		selectedItemTemplate = other.selectedItemTemplate;
		unselectedItemTemplate = other.unselectedItemTemplate;
		toggleButtonTemplate = other.toggleButtonTemplate;
		background = other.background;
		
		boundingBox.width = other.boundingBox.width;
		boundingBox.height = other.boundingBox.height;
		
		screenAlignment = other.screenAlignment;
		screenAlignmentOffset = other.screenAlignmentOffset;
		
		CalculateBoundingBox();
	}
	
	/// <summary>
	/// When expanded, every temporary row is shown. When collapsed, all rows are hidden except the
	/// current-value label. Scene elements such as the down arrow are not touched.
	/// </summary>
	private void UpdateExpanded()
	{
		if (Expanded)
		{
			foreach(UIElement element in temporaryElements)
			{
				element.hidden = false;
			}
		}
		else
		{
			foreach(UIElement element in temporaryElements)
			{
				if (element != currentButton)
				{
					element.hidden = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns null until the first selection has been added.
	/// </summary>
	public string GetValue()
	{
		if (currentButton != null)
		{
			return currentButton.text;
		}
		
		return null;
	}
	
	public override bool ProcessEvent(string _event, string _value, string _value2 = null)
	{
		Debug.Log ("[UIDropDown] ProcessEvent: " + _event + " Data:" + _value);
		switch(_event)
		{
			// "Close" collapses the list and consumes the event. "Expand" toggles the list and
			// still falls through to base.ProcessEvent.
			case "Close":
				Expanded = false;
				UpdateExpanded();
				CalculateViewBoundingBox();
				return true;
			case "Expand":
				Expanded = !Expanded;
				UpdateExpanded();
				CalculateViewBoundingBox();
				break;
			case "SetInitialValue":
				currentButton.SetDynamicText(_value);
				Expanded = false;
				UpdateExpanded();
				return true;
			// A "Select" changes the value only while the list is open; when the list is closed,
			// the event has no effect. "DropdownSelectionChanged" and "DropdownToggleChanged"
			// match no case here, so they reach base.ProcessEvent. They carry this scene's name,
			// and for toggles "name|value".
			case "Select":
				if (Expanded)
				{
					currentButton.SetDynamicText(_value);
					Expanded = false;
					UpdateExpanded();
					
					ProcessEvent("DropdownSelectionChanged", name, null);
					
					if (SelectingForcesToggleOn)
					{
						string temp = _value + "_toggle";
						foreach(UIElement element in temporaryElements)
						{
							if (element.name == temp)
							{
								element.SetDynamicText("X");
								ProcessEvent("DropdownToggleChanged", name + "|" + _value, "true");
							}
						}
					}
				}
				if (AllowSelectPassThru)
				{
					break;
				}
				return true;
			// Flips the row's check box between "X" and empty and reports "true" or "false". When
			// the list is collapsed, the event goes to the base scene instead.
			case "Toggle":
				if (Expanded)
				{
					string temp = _value + "_toggle";
					foreach(UIElement element in temporaryElements)
					{
						if (element.name == temp)
						{
							string dataValue = "false";
							if (element.text == "X")
							{
								element.SetDynamicText(string.Empty);
							}
							else
							{
								element.SetDynamicText("X");
								dataValue = "true";
							}
							ProcessEvent("DropdownToggleChanged", name + "|" + _value, dataValue);
						}
					}
					
					return true;
				}
				break;
		}
		return base.ProcessEvent (_event, _value, _value2);
	}
	
	/// <summary>
	/// When collapsed, only the label plus the arrow width counts as the hit area. With a label 200
	/// wide, an arrow 40 wide and scaleX 1, the hit area is 240 pixels wide. When expanded, the
	/// whole scaled boundingBox counts.
	/// </summary>
	public override bool UISceneConsumesInput(Vector2 _position)
	{
		Rect boundingbox;
				
		if (Expanded)
		{
			float minX = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
			float minY = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
			
			float height = boundingBox.height * UIManager.scaleY;
			float width = boundingBox.width * UIManager.scaleX;

			boundingbox = new Rect(minX, minY, width, height);
		}
		else
		{
			float minX = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
			float minY = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;

			float height = currentButton.boundingBox.height * UIManager.scaleY;
			float width = currentButton.boundingBox.width * UIManager.scaleX;
			
			boundingbox = new Rect(minX, minY, width, height);
			boundingbox.width += downArrow.boundingBox.width;
		}

		return boundingbox.Contains(_position);
	}

	
	public override void Display(bool _allowInput)
	{
		// ForceDisableInput overrides the caller's input flag before anything is drawn.
		if (ForceDisableInput)
		{
			_allowInput = false;
		}
		
		if (hidden)
		{
			return;
		}
		
		GUI.matrix = matrix;
		
		Vector3 pos = Vector3.zero;
		pos.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		pos.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		
		Rect viewingRect = displayBoundingBox;

		// Left and Right pin the view to a screen edge, shifted by screenAlignmentOffset times the
		// screen height. Subtracting pos.x cancels the translation held in matrix.
		if (screenAlignment == UIElement.ScreenAlignment.Left)
		{
			viewingRect = new Rect(-pos.x + Screen.height*screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == UIElement.ScreenAlignment.Right)
		{
			viewingRect = new Rect(Screen.width-pos.x-displayBoundingBox.width+Screen.height*screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		
		// The background is drawn only while the list is open, and it takes this scene's
		// alignment.
		if (Expanded && background)
		{
			background.screenAlignment = screenAlignment;
			background.screenAlignmentOffset = screenAlignmentOffset;
			
			background.Display(false, _allowInput);
		}
		
		if (currentButton && !currentButton.hidden)
		{
			currentButton.screenAlignment = screenAlignment;
			currentButton.screenAlignmentOffset = screenAlignmentOffset;
			
			currentButton.Display(false, _allowInput);
		}

		if (downArrow && !downArrow.hidden)
		{
			downArrow.screenAlignment = screenAlignment;
			downArrow.screenAlignmentOffset = screenAlignmentOffset;
			downArrow.Display(false, _allowInput);
		}

		if (Expanded)
		{
			// The list starts below the current-value row. With a view 300 high and a selected
			// template 50 high, the scroll area starts at y = 50 and is 250 high.
			Rect offsetRect = viewingRect;
			offsetRect.y += selectedItemTemplate.displayBoundingBox.height;
			offsetRect.height -= selectedItemTemplate.displayBoundingBox.height;
			
			if (_allowInput)
			{
				scrollPosition = GUI.BeginScrollView(offsetRect, scrollPosition, viewBoundingBox);
			}
			else
			{
				GUI.BeginScrollView(viewingRect, scrollPosition, viewBoundingBox);
			}
		}
		
		// Scene elements are drawn next, leaving out the arrow and background already drawn. Then
		// temporary rows are drawn, leaving out the label. When the list is expanded, both sets
		// land inside the scroll view.
		foreach(SceneElementInformation sei in elements)
		{
			if (sei.element.hidden)
			{
				continue;
			}
			
			if (sei.element == downArrow)
			{
				continue;
			}
			
			if (sei.element == background)
			{
				continue;
			}
			
			sei.element.Display(false, _allowInput);
		}

		foreach(UIElement element in temporaryElements)
		{
			if (element.hidden)
			{
				continue;
			}
			
			if (element == currentButton)
			{
				continue;
			}
			
			if (element == downArrow)
			{
				continue;
			}
			
			element.Display(false, _allowInput);
		}
		
		if (Expanded)
		{
			// Pairs with the BeginScrollView above; both are guarded by the same Expanded check.
			GUI.EndScrollView();
		}
	}
	
	public override bool LoadFromXml( XmlNode _node )
	{
		// Reads the base scene first and stops on failure. Enum.Parse throws on an unknown
		// alignment name. The offset is parsed with the invariant culture, so "0.5" reads the same
		// in every locale.
		if (!base.LoadFromXml(_node))
		{
			return false;
		}
		
		// load scene specific attributes
		if (_node.Attributes["screenAlignment"]!=null)
		{
			screenAlignment = (UIElement.ScreenAlignment)Enum.Parse(typeof(UIElement.ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		}
		else
		{
			screenAlignment = UIElement.ScreenAlignment.None;
		}
		
		if (_node.Attributes["screenAlignmentOffset"]!=null)
		{
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value, CultureInfo.InvariantCulture);
		}
		else
		{
			screenAlignmentOffset = 0.0f;
		}
		
		foreach(XmlNode node in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(node, "BoundingBox"))
			{
				continue;
			}
			
			if (!XML.NodeContainsRect(node))
			{
				continue;
			}
			
			// Only the first BoundingBox child holding a rect is used. Without one, boundingBox
			// keeps its previous value.
			boundingBox = XML.GetRectFromNode(node);
			break;
		}
		
		return true;
	}
}
