/*
 * Groups UI elements into a scene that is hidden, drawn, updated and sent events as one unit. A
 * Create factory picks the subclass for a scene type. The scene is filled from XML, where each
 * child names an element looked up through UIManager, or at run time by AddElement and
 * AddTemporaryElement. Load gives each permanent element this scene's hidden state and a
 * back-reference to the scene, which element code such as event sending relies on. Display and
 * Update walk the lists each frame, and ProcessEvent handles visibility and link events itself and
 * passes the rest up to UIManager.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

[System.Serializable]
public class UIScene : ScriptableObject
{
	public UISceneType type;
	public bool hidden;
	/// <summary>
	/// Permanent members, each paired with the hidden state it should take when this scene loads.
	/// </summary>
	public List<SceneElementInformation> elements;
	/// <summary>
	/// Elements added at run time. They get their scene and bounding box when added, are drawn
	/// after the permanent ones, and are removed by ClearTemporaryElements.
	/// </summary>
	public List<UIElement> temporaryElements = new List<UIElement>();

	public UIScene()
	{

	}

	/// <summary>
	/// Makes a bare instance of the subclass for the given type, with no name or bounding box; a
	/// type with no case returns null.
	/// </summary>
	public static UIScene Create(UISceneType _type)
	{
    	UIScene scene = null;

    	switch (_type)
		{
			case UISceneType.Normal:
			scene = ScriptableObject.CreateInstance<UIScene>();
			break;
			case UISceneType.DropDown:
			scene = ScriptableObject.CreateInstance<UIDropDown>();
			break;
			case UISceneType.ScrollView:
			scene = ScriptableObject.CreateInstance<UIScrollViewScene>();
			break;
            case UISceneType.ImageSelect:
            scene = ScriptableObject.CreateInstance<ImageSelectScene>();
            break;
            case UISceneType.PartList:
                scene = ScriptableObject.CreateInstance<PartListScene>();
                break;
            case UISceneType.FilterScene:
                scene = ScriptableObject.CreateInstance<FilterScene>();
                break;
            case UISceneType.LoadScene:
            scene = ScriptableObject.CreateInstance<LoadScene>();
            break;
            case UISceneType.SaveScene:
            scene = ScriptableObject.CreateInstance<SaveScene>();
            break;
		}

		return scene;
	}

	/// <summary>
	/// Like the other Create, but it also names the scene. Only the drop-down, scroll view, image
	/// select and part list types take the bounding box; the rest ignore it, and an unknown type
	/// returns null.
	/// </summary>
	public static UIScene Create(string _name, UISceneType _type, Rect _boundingBox)
	{
		Debug.Log("[UIScene] Create() - Creating scene: " + _name);

		switch (_type)
		{
			case UISceneType.Normal:
            UIScene scene = ScriptableObject.CreateInstance<UIScene>();
            scene.name = _name;
            return scene;

			case UISceneType.FilterScene:
            FilterScene view = ScriptableObject.CreateInstance<FilterScene>();
            view.name = _name;
            return view;

			case UISceneType.DropDown:
            UIDropDown dropDown = ScriptableObject.CreateInstance<UIDropDown>();
            dropDown.name = _name;
            dropDown.boundingBox = _boundingBox;
            return dropDown;
			
			case UISceneType.ScrollView:
            UIScrollViewScene scrollView = ScriptableObject.CreateInstance<UIScrollViewScene>();
            scrollView.name = _name;
            scrollView.boundingBox = _boundingBox;
            return scrollView;
			
			case UISceneType.ImageSelect:
            ImageSelectScene specialView = ScriptableObject.CreateInstance<ImageSelectScene>();
            specialView.name = _name;
            specialView.boundingBox = _boundingBox;
            return specialView;

            case UISceneType.PartList:
            PartListScene partListView = ScriptableObject.CreateInstance<PartListScene>();
            partListView.name = _name;
            partListView.boundingBox = _boundingBox;
            return partListView;

            case UISceneType.LoadScene:
            LoadScene loadView = ScriptableObject.CreateInstance<LoadScene>();
            loadView.name = _name;
            return loadView;

            case UISceneType.SaveScene:
            SaveScene saveView = ScriptableObject.CreateInstance<SaveScene>();
            saveView.name = _name;
            return saveView;
			
			default:
            return null;
		}
	}

	/// <summary>
	/// Unity calls this when CreateInstance builds the object. The type is set to Normal before
	/// OnStart so that a subclass's OnStart can overwrite it, and the element list starts empty.
	/// </summary>
	public void OnEnable()
	{
		type = UISceneType.Normal;
		elements = new List<SceneElementInformation>();
        OnStart();
	}

	public virtual void OnStart()
	{

	}

	public virtual void Initialize()
	{
		// Scenes start hidden, so Display and Update do nothing until something clears this flag.
		hidden = true;
	}

	/// <summary>
	/// Only permanent elements are tested, hidden ones included; temporary elements never count.
	/// </summary>
	public bool MouseHoverInScene()
	{
		foreach (SceneElementInformation info in elements)
		{
			if (info.element.GetScreenBoundingBox().Contains(InputManager.mousePosition))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Null is ignored without calling OnElementAdded. The same element can be added twice, and it
	/// then gets two entries.
	/// </summary>
	public SceneElementInformation AddElement(UIElement _element, bool _hidden = false)
	{
		if (_element == null)
		{
			return null;
		}

		// Create a new scene element
		SceneElementInformation element = new SceneElementInformation(_element, _hidden);
		
		// Add that element to the list
		elements.Add(element);

		// Hook for subclasses; the scroll view scene uses it to recompute its content area.
		OnElementAdded();

		return element;
	}

    protected virtual void OnElementAdded()
    {

    }

	public void AddTemporaryElement(UIElement _element)
	{
		if (_element == null)
		{
			return;
		}
		
		// Unlike AddElement, a temporary element is bound to the scene and measured right away,
		// because Load only walks the permanent list.
		_element.scene = this;
		_element.CalculateBoundingBox();
		temporaryElements.Add(_element);

		OnElementAdded();
	}

	public virtual void ClearTemporaryElements()
	{
		temporaryElements.Clear();
	}

	public virtual void Load()
	{
		Debug.Log("[UIScene] Loading scene: " + name);

		// Copies the hidden state recorded for this scene onto the element, so the element's
		// visibility is reset each time the scene loads.
		foreach (SceneElementInformation elementInfo in elements)
		{
			elementInfo.element.hidden = elementInfo.hidden;
			elementInfo.element.scene = this;
		}
	}

	public virtual void Unload()
	{
		Debug.Log("[UIScene] Unloading scene: " + name);

	}

	public virtual bool UISceneConsumesInput(Vector2 _position)
	{
		return false;
	}

	public virtual void Display(bool _allowInput)
	{
		if (hidden || elements == null)
		{
			return;
		}

		// Permanent elements are drawn first and temporary ones after, so temporary elements
		// appear on top.
		foreach (SceneElementInformation information in elements)
		{
			if (information.element.hidden)
			{
				continue;
			}

			information.element.Display(true, _allowInput);
		}

		foreach (UIElement element in temporaryElements)
		{
			if (element.hidden)
			{
				continue;
			}
			
			element.Display(true, _allowInput);
		}
	}

	public virtual void Update()
	{
		if (hidden || elements == null)
		{
			return;
		}

		// Only permanent elements are updated; temporary elements are drawn but get no Update
		// call.
		foreach (SceneElementInformation information in elements)
		{
			if (information.element.hidden)
			{
				continue;
			}

			information.element.Update();
		}
	}

	public virtual bool ProcessEvent(string _event, string _value, string _value2 = null)
	{
		Debug.Log("[UIScene] Processing Event: " + _event + " Data: " + _value);

        switch (_event)
        {
            case "ToggleHidden":
            case "Hide":
            case "Show":
            // Forwards the event to every element whose name equals _value, and reports it handled
            // even when no element matched.
            foreach (SceneElementInformation info in elements)
            {
                if (info.element.name.Equals(_value))
                {
                    info.element.ProcessEvent(_event, _value, _value2);
                }
            }
            return true;

            case "LaunchDealerLink":
            // _value is a comma-separated list, and its fifth field is the address that is opened.
            string[] args = _value.Split(',');
            WebUtils.OpenUrl(args[4], null, false);
            return true;

            case "LaunchURL":
            WebUtils.OpenUrl(_value, null, true);
            return true;

            case "LaunchAdLinkURL":
            // Here the second comma-separated field is the address.
            string[] arg3 = _value.Split(',');
            WebUtils.OpenUrl(arg3[1], null, false);
            return true;

        }

		// Events the scene does not handle go to UIManager, which decides the return value.
		return UIManager.ProcessEvent(_event, _value, _value2);
	}

	public UIElement GetUIElement(string _value)
	{
		// Returns the first permanent element with this exact name, or null; temporary elements
		// are not searched.
		foreach (SceneElementInformation info in elements)
		{
			if (info.element.name.Equals(_value))
			{
				return info.element;
			}
		}

		return null;
	}

	public virtual bool LoadFromXml(XmlNode _node)
	{
		// A scene without a name attribute is rejected before any elements are added.
		if (_node.Attributes["name"] == null)
		{
			return false;
		}

		name = _node.Attributes["name"].Value;

		foreach (XmlNode child in _node.ChildNodes)
		{
			// Only UIElement children are read, and children without a name are skipped too.
			if (XML.InvalidXmlNode(child, "UIElement"))
			{	
				continue;
			}

			if (child.Attributes["name"] == null)
			{
				continue;
			}

			string elementName = child.Attributes["name"].Value;

			bool elementHidden = false;

			if (child.Attributes["hidden"] != null)
			{
				// The match is case-sensitive: only the exact text True hides the element, so
				// "true" leaves it visible.
				elementHidden = child.Attributes["hidden"].Value.Equals("True");
			}

			UIElement element = UIManager.FindElement(elementName, null);

			if (element != null)
			{
				AddElement(element, elementHidden);
			}
			else
			{
				// A missing element is logged and skipped, so the scene still loads with the
				// elements that were found.
				Debug.LogWarning("[UIScene] Could not find element (" + elementName + ") in list of elements");
			}
		}

		return true;
	}
}
