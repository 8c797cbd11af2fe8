/*
 * Provides a single- or multi-line text box that tracks keyboard focus and reports changes to its
 * scene as events. Display draws the field and calls CheckFocus. CheckFocus compares the focused
 * control's name with this field to notice focus being gained or lost and Return or Escape being
 * pressed. Each event is queued through ModeManager as a coroutine and delivered to the scene's
 * ProcessEvent at the end of the frame. When nonFocusedText is set, it is shown while the field is
 * not focused.
 */
using UnityEngine;
using System.Xml;
using System.Collections;

public class UITextField : UIElement
{
	public const string FOCUSED_EVENT = "TextFieldFocused";
	public const string ENTERED_EVENT = "TextFieldEntered";
	public const string CANCELED_EVENT = "TextFieldCanceled";
	public const string CHANGED_EVENT = "TextFieldChanged";
	/// <summary>
	/// Shared by every text field: the name of the field whose text last changed, which is treated
	/// as the focused one when useDefaultFocus is off.
	/// </summary>
	static string CurrentSelectedTextBox = null;

	public int maxLength = 256;
	public bool multiLine;
	public string nonFocusedText = string.Empty;
	public bool selectTextOnEnter;
	public bool copyTextOnSelect;
	/// <summary>
	/// One-shot request, set by GetFocus and consumed by the next CheckFocus.
	/// </summary>
	private bool getFocus;
	private bool hasFocus;
	public bool useDefaultFocus = true;

	public UITextField()
	{

	}

	public override bool hidden
	{
		set
		{
			// Setting the value either way also drops this field's focus in UIManager.
			isHidden = value;
			UIManager.DropFocus(name);
		}
	}

	public override void OnStart()
	{
		type = UIElementType.TextField;
		text = string.Empty;
		hasText = true;
		dynamicText = true;
	}

	public override void Initialize()
	{
		base.Initialize();
		
		if (nonFocusedText.Length > 0)
		{
			text = nonFocusedText;
		}
	}
	
	public override void CopyInformation(UIElement _element)
	{
		if (_element.type != UIElementType.TextField)
		{
			return;
		}

		base.CopyInformation(_element);
	}

	public void RecalculateHeight()
	{
		displayBoundingBox.height = style.CalcHeight(new GUIContent(text), displayBoundingBox.width);
	}

	public override void Display(bool _useAnchor, bool _allowInput)
	{
		if (_useAnchor)
		{
			GUI.matrix = anchor.matrix;
		}

		// Naming the next control lets focus be compared with this field's name.
		GUI.SetNextControlName(name);

		if (!_allowInput)
		{
			// Without input the text is shown as a plain label, and focus is not checked.
			GUI.Label(displayBoundingBox, text, style);
			return;
		}
		
		string textField;
        if (multiLine)
        {
            textField = GUI.TextArea(displayBoundingBox, text, maxLength, style);
        }
		else
		{
			textField = GUI.TextField(displayBoundingBox, text, maxLength, style);
		}

		if (_allowInput && textField != text)
		{
			text = textField;
            CurrentSelectedTextBox = name;

			ModeManager.Coroutine(SendEvent(CHANGED_EVENT, name));
		}

		// With default focus the shared name is cleared, so CheckFocus asks the GUI which control
		// has focus.
		if (useDefaultFocus)
			CurrentSelectedTextBox = null;

		CheckFocus(CurrentSelectedTextBox);
	}

	void CheckFocus(string focusedControl)
	{
		if (focusedControl == null)
			focusedControl = GUI.GetNameOfFocusedControl();

		bool isFocused = focusedControl.Equals(name);
		if (getFocus)
		{
			Debug.Log("[UITextField] getFocus " + name);

			if (!isFocused)
			{
				GUI.FocusControl(name);
			}

			getFocus = false;
		}

		if (hasFocus)
		{
			if (!isFocused)
			{
				Debug.Log("[UITextField] CheckFocus " + name +" - Lost Focus");
				DropFocus();
				
				ModeManager.Coroutine(SendEvent(CANCELED_EVENT, name));
			}
			else
			{
				switch (UIManager.pressedKey)
				{
					case KeyCode.Return:
						Debug.Log("[UITextField] CheckFocus " + name + " - Enter Pressed");
						ModeManager.Coroutine(SendEvent(ENTERED_EVENT, name));
					break;
					case KeyCode.Escape:
						Debug.Log("[UITextField] CheckFocus " + name + " - Escape Pressed");
						DropFocus();
						ModeManager.Coroutine(SendEvent(CANCELED_EVENT, name));
					break;
				}
			}
		}
		else
		{
			if (isFocused)
			{
				Debug.Log("[UITextField] CheckFocus " + name + " - Gained Focus");
				hasFocus = true;

				// The placeholder is cleared on focus, unless the text is to be selected instead.
				if (nonFocusedText.Length > 0 && !selectTextOnEnter)
				{
					text = string.Empty;
				}

				if (selectTextOnEnter)
				{
					focusedControl = null;

					// Reads the text editor state of the control that has keyboard focus, so that
					// all of its text can be selected.
					var te = GUIUtility.GetStateObject(typeof (TextEditor), GUIUtility.keyboardControl) as TextEditor;

					if (te != null)
                    {
                        te.SelectAll();
                        if (copyTextOnSelect)
                            te.Copy();
                    }
					
				}
			}
		}
	}

	public IEnumerator SendEvent(string _event, string _value)
	{
		// Delivery waits for the end of the frame, after this GUI pass. The field must already
		// have its scene set, which its scene's Load or AddTemporaryElement does.
		yield return new WaitForEndOfFrame();
		scene.ProcessEvent(_event, _value, null);
	}

	public void GetFocus()
	{
		getFocus = true;
	}

	public void DropFocus()
	{
		getFocus = false;
		hasFocus = false;
		if (nonFocusedText.Length > 0)
		{
			// Putting the placeholder back replaces any typed text.
			text = nonFocusedText;
		}
		UIManager.DropFocus(name);
	}

	public override bool LoadFromXml(XmlNode _node)
	{
		if (!base.LoadFromXml(_node))
		{
			return false;
		}

		if (_node.Attributes["maxLength"] != null)
		{
			maxLength = int.Parse(_node.Attributes["maxLength"].Value);
		}

		if (_node.Attributes["multiLine"] != null)
		{
			multiLine = bool.Parse(_node.Attributes["multiLine"].Value);
		}
		
		if (_node.Attributes["selectTextOnEnter"] != null)
		{
			selectTextOnEnter = bool.Parse(_node.Attributes["selectTextOnEnter"].Value);
		}

        if (_node.Attributes["copyTextOnSelect"] != null)
        {
            copyTextOnSelect = bool.Parse(_node.Attributes["copyTextOnSelect"].Value);
        }

		if (_node.Attributes["nonFocusedText"] != null)
		{
			nonFocusedText = _node.Attributes["nonFocusedText"].Value;
		}

		return true;
	}
}
