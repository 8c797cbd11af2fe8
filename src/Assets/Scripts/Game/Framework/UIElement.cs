/*
 * Base class for UI widgets, held as ScriptableObject instances. Create builds the concrete
 * subclass for a UIElementType. LoadFromXml fills the name, layout box, anchor, alignment and text
 * or image style from an XML node. CalculateBoundingBox asks the anchor to turn the layout box
 * into displayBoundingBox. GetScreenBoundingBox then offsets that box by the anchor position and,
 * for edge and split alignment, replaces its x. Subclasses override Display, Update and the hidden
 * property, and ProcessEvent handles show and hide events.
 */
using UnityEngine;
using System;
using System.Xml;

public class UIElement : ScriptableObject
{
	public enum ScreenAlignment
	{
		None,
		Left,
		Right,
		Split
	};
	
	// A special string value for reading the var out of Dynamic Text instead of static text.
	public const string DYNAMIC_TEXT = "Dynamic Text";
	
	public UIScene scene;
	public UIAnchor anchor;
	
	/// <summary>
	/// Layout rectangle as read from XML. displayBoundingBox is derived from it by the anchor and
	/// must be recomputed after it changes.
	/// </summary>
	public Rect boundingBox;
	public Rect displayBoundingBox;
	protected bool isHidden = false;
	/// <summary>
	/// When set, "Show" and "ToggleHidden" still leave the element hidden.
	/// </summary>
	protected bool hasHiddenOverride = false;
	public UIElementType type;
	
	public GUIStyle style;		
	/// <summary>
	/// Copy of style taken by Initialize.
	/// </summary>
	public GUIStyle storedStyle;
	
	public bool hasText = false;

	public ScreenAlignment screenAlignment = ScreenAlignment.None;
	public float screenAlignmentOffset = 0.0f;
	/// <summary>
	/// For Split alignment: the number of equal columns across the screen, and the column boundary
	/// this element centers on.
	/// </summary>
	public int screenAlignmentCount = 0;
	public int screenAlignmentSlot = 0;
	
	public bool dynamicText = false;
	public string text = "";

	public FontManager.FONT_NAMES selectedFont = FontManager.FONT_NAMES.Unknown;
	public FontManager.FONT_SIZES selectedFontSize = FontManager.FONT_SIZES.Unknown;
	
	public bool hasImage = false;
	public bool dynamicImages = false;
	
	public Vector2 storedContentOffset = Vector2.zero;
	
	// normally images on dynamic elements are retrieved from resources (relative path specified in xml), but certain elements would rather
	// retrieve them from the download manager
	public string downloadImageName = string.Empty;
	
	public bool consumesInput = false;

	public virtual bool hidden
	{
		get
		{
			return isHidden;
		}
		set
		{
			isHidden = value;
		}
	}
	
	public virtual bool HasHiddenOverride
	{
		get
		{
			return hasHiddenOverride;
		}
		set
		{
			hasHiddenOverride = value;
		}
	}

	public Rect GetScreenBoundingBox()
	{
		// Starts from displayBoundingBox and adds the anchor position at the end.
		Rect boundingbox = new Rect(displayBoundingBox);
		
		switch (screenAlignment)
		{
			// Left and Right subtract the anchor x first, so the final x depends only on the
			// screen. Left gives Screen.height*offset, for example 720*0.05 = 36. Right gives
			// Screen.width minus the width plus that same offset.
			case ScreenAlignment.Left:
				boundingbox.x = -anchor.position.x + Screen.height*screenAlignmentOffset;
				break;
			case ScreenAlignment.Right:
				boundingbox.x = Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height*screenAlignmentOffset;
				break;
			case ScreenAlignment.Split:
				// Screen.width / count is integer division, so 1280 / 4 = 320. Slot 1 with an
				// element 100 wide gives x = 320 - 50 = 270, and slot 0 gives -50. With a count of
				// zero, the box keeps its own x.
				if (screenAlignmentCount > 0)
				{
					float intervals = Screen.width/screenAlignmentCount;
					
					float pos = 0 - anchor.position.x;
					pos += intervals * screenAlignmentSlot;
						
					pos -= displayBoundingBox.width/2;
						
					boundingbox.x = pos;
				}
				break;
		}
		
		boundingbox.x += anchor.position.x;
		boundingbox.y += anchor.position.y;
		
		return boundingbox;
	}
	
	/// <summary>
	/// Returns null for a type with no case here. The name is set only when one is given.
	/// </summary>
	public static UIElement Create(UIElementType _type, string _name=null)
	{
		UIElement element = null;
		switch(_type)
		{
			case UIElementType.Label:
				element = ScriptableObject.CreateInstance<UILabel>();
				break;
			case UIElementType.Button:
				element = ScriptableObject.CreateInstance<UIButton>();
				break;
			case UIElementType.TextField:
				element = ScriptableObject.CreateInstance<UITextField>();
				break;
			case UIElementType.ScrollBar:
				element = ScriptableObject.CreateInstance<UIScrollBar>();
				break;
			case UIElementType.Animation:
				element = ScriptableObject.CreateInstance<UIAnimation>();
				break;
			case UIElementType.Slider:
				element = ScriptableObject.CreateInstance<UISlider>();
				break;
			case UIElementType.Texture:
				element = ScriptableObject.CreateInstance<UITexture>();
				break;
			
		}
		
		if (element == null)
		{
			return null;
		}
		
		if (_name != null)
		{
			element.name = _name;
		}
	
		return element;
	}
	
	/// <summary>
	/// Also sets the layout rect and anchor. displayBoundingBox is not computed until
	/// CalculateBoundingBox or Initialize runs.
	/// </summary>
	public static UIElement Create(UIElementType _type, string _name, float _x, float _y, float _width, float _height, UIAnchor _anchor)
	{
		UIElement element = null;
		switch(_type)
		{
			case UIElementType.Label:
				element = ScriptableObject.CreateInstance<UILabel>();
				break;
			case UIElementType.Button:
				element = ScriptableObject.CreateInstance<UIButton>();
				break;
			case UIElementType.TextField:
				element = ScriptableObject.CreateInstance<UITextField>();
				break;
			case UIElementType.ScrollBar:
				element = ScriptableObject.CreateInstance<UIScrollBar>();
				break;
			case UIElementType.Animation:
				element = ScriptableObject.CreateInstance<UIAnimation>();
				break;
			case UIElementType.Slider:
				element = ScriptableObject.CreateInstance<UISlider>();
				break;
			case UIElementType.Texture:
				element = ScriptableObject.CreateInstance<UITexture>();
				break;
			
		}
		
		if (element == null)
		{
			return null;
		}
		
		element.name = _name;
		element.boundingBox = new Rect(_x, _y, _width, _height);
		element.anchor = _anchor;
		
		return element;
	}

	/// <summary>
	/// Unity calls OnEnable when CreateInstance builds the object, so every element gets a fresh
	/// style and has run OnStart by the time Create returns.
	/// </summary>
	public void OnEnable()
	{
		style = new GUIStyle();
		OnStart();
	}
	
	public virtual void OnStart()
	{}
	
	/// <summary>
	/// storedStyle is taken after layout, from whatever style was loaded before Initialize.
	/// </summary>
	public virtual void Initialize()
	{
		CalculateBoundingBox();
		storedStyle = new GUIStyle(style);
	}

	/// <summary>
	/// Needs an anchor, since the display box is built entirely by it.
	/// </summary>
	public void CalculateBoundingBox()
	{
		displayBoundingBox = anchor.CreateDisplayBoundingBox(boundingBox);
	}

	/// <summary>
	/// Copies the other element's state field by field into this element's existing style object
	/// instead of replacing it. Of the style states, normal, hover and active are copied, and
	/// focused is left as it was.
	/// </summary>
	public virtual void CopyInformation(UIElement _element)
	{
		boundingBox = _element.boundingBox;
		anchor = _element.anchor;
		displayBoundingBox = _element.displayBoundingBox;
		consumesInput = _element.consumesInput;
		
		hidden = _element.hidden;
		hasText = _element.hasText;
		dynamicText = _element.dynamicText;
		
		hasImage = _element.hasImage;
		dynamicImages = _element.dynamicImages;
		
		selectedFont = _element.selectedFont;
		selectedFontSize = _element.selectedFontSize;
		
		text = _element.text;
		
		style.alignment = _element.style.alignment;
		style.border = _element.style.border;
		style.clipping = _element.style.clipping;
		style.contentOffset = _element.style.contentOffset;
		style.font = _element.style.font;
		
		style.fontSize = _element.style.fontSize;
		style.fontStyle = _element.style.fontStyle;
		
		style.normal.background = _element.style.normal.background;
		style.normal.textColor = _element.style.normal.textColor;
		
		style.hover.background = _element.style.hover.background;
		style.hover.textColor = _element.style.hover.textColor;
		
		style.active.background = _element.style.active.background;
		style.active.textColor = _element.style.active.textColor;     
		
		style.wordWrap = _element.style.wordWrap;
		
	}

	/// <summary>
	/// Ignored unless dynamicText is set, so text loaded as static cannot be changed this way.
	/// </summary>
	public virtual void SetDynamicText(string _value)
	{
		if (dynamicText)
		{
			text = _value;
		}
	}
	
	/// <summary>
	/// No effect unless the element was loaded with an image. Each flag picks a style state that
	/// receives the texture.
	/// </summary>
	public virtual void SetDynamicLabel(Texture2D _image, bool _normal = true, bool _hover = true, bool _pressed = true)
	{
		if (!hasImage)
		{
			return;
		}
		
		if (_normal)
		{
			style.normal.background = _image;
		}
		if (_hover)
		{
			style.hover.background = _image;
		}
		if (_pressed)
		{
			style.active.background = _image;
		}
	}
	
	/// <summary>
	/// Returns the first requested state in the order normal, hover, pressed, so asking for all
	/// three returns the normal background.
	/// </summary>
	public virtual Texture2D GetDynamicLabel(bool _normal, bool _hover, bool _pressed)
	{
		if (!hasImage)
		{
			return null;
		}
		
		if (_normal)
		{
			return style.normal.background;
		}
		if (_hover)
		{
			return style.hover.background;
		}
		if (_pressed)
		{
			return style.active.background;
		}
		
		// otherwise, return nothing, as in you didnt ask specific enough questions
		return null;
	}
	
	public virtual void Display(bool _useMatrix, bool _allowInput)
	{}
	
	public virtual void Update()
	{}
	
	public virtual bool LoadFromXml( XmlNode _node )
	{
		// Name and anchor attributes are required, and so is a BoundingBox child holding a rect.
		// On a later failure the method returns false with the name already set.
		if (_node.Attributes["name"]==null || 
			_node.Attributes["anchor"]==null)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement - missing name and/or anchor attribute");
			
			// should never happen, log error
			return false;
		}
		
		name = _node.Attributes["name"].Value;
		
		// Missing alignment attributes fall back to None and zero. Enum.Parse and int.Parse throw
		// on malformed values.
		if (_node.Attributes["screenAlignment"]!=null)
		{
			screenAlignment = (ScreenAlignment)Enum.Parse(typeof(ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		}
		else
		{
			screenAlignment = ScreenAlignment.None;
		}
		
		if (_node.Attributes["screenAlignmentOffset"]!=null)
		{
			screenAlignmentOffset = float.Parse (_node.Attributes["screenAlignmentOffset"].Value, System.Globalization.CultureInfo.InvariantCulture);
		}
		else
		{
			screenAlignmentOffset = 0.0f;
		}
		
		if (_node.Attributes["screenAlignmentCount"]!=null)
		{
			screenAlignmentCount = int.Parse (_node.Attributes["screenAlignmentCount"].Value);
		}
		else
		{
			screenAlignmentCount = 0;
		}
		
		if (_node.Attributes["screenAlignmentSlot"]!=null)
		{
			screenAlignmentSlot = int.Parse (_node.Attributes["screenAlignmentSlot"].Value);
		}
		else
		{
			screenAlignmentSlot = 0;
		}
		
		
		bool hasBoundingBox = false;
		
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
			
			hasBoundingBox = true;
			boundingBox = XML.GetRectFromNode(node);
			break;
		}
		
		if (!hasBoundingBox)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement " + name + " - invalid/missing bounding box");
			
			// should never happen, log error
			return false;
		}
		
		if (_node.Attributes["consumesInput"] != null)
		{
			// consumesInput becomes true only for the exact text "True".
			consumesInput = _node.Attributes["consumesInput"].Value.Equals("True");
		}
		
		// The anchor is resolved by name after the box is read, and a null result aborts loading.
		anchor = UIManager.FindAnchor(_node.Attributes["anchor"].Value);
		
		// anchor is invalid, so abort creation
		if (anchor == null)
		{
			Debug.LogWarning("[UIElement] Unable to load UIElement " + name + " - invalid anchor");
			
			// should never happen, log error
			return false;
		}
		
		// Second pass over the children: Text and Image nodes fill the style, and other names are
		// ignored.
		foreach(XmlNode node in _node.ChildNodes)
		{
			// SKIPPING XML COMMENTS
			if (XML.InvalidXmlNode(node, null))
			{
				continue;
			}
			
			if (node.Name.Equals("Text"))
			{
				LoadTextInformation(node);
			}
			else if (node.Name.Equals("Image"))
			{
				LoadImageInformation(node);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Callback passed to FontManager.GetFont; the font is applied to style whenever the callback
	/// is invoked.
	/// </summary>
	public void FontLoadedCb(UnityEngine.Object o, string identifier)
	{
		this.style.font = (Font)o;
	}
	
	public void LoadTextInformation( XmlNode _node )
	{
		// A dynamic text node puts the DYNAMIC_TEXT placeholder in text and ignores any value
		// attribute.
		hasText = true;
		
		if (_node.Attributes["dynamic"] != null && _node.Attributes["dynamic"].Value.Equals("True"))
		{
			dynamicText = true;
			text = UIElement.DYNAMIC_TEXT;
		}
		else if (_node.Attributes["value"] != null)
		{
			text = _node.Attributes["value"].Value;
		}		
		
		foreach(XmlNode node in _node.ChildNodes)
		{
			// SKIPPING XML COMMENTS
			if (XML.InvalidXmlNode(node, null))
			{
				continue;
			}
			
			if (node.Name.Equals("Color"))
			{
				if (node.Attributes["type"] == null)
				{
					continue;
				}
				
				Color color = XML.GetColorFromNode(node);
				string colorType = node.Attributes["type"].Value;
				
				// "normal" colors apply to every element type, while "hover" and "pressed" apply
				// only to buttons. Color nodes without a type are skipped.
				if (colorType.Equals("normal"))
				{
					style.normal.textColor = color;
				}
				else if (type == UIElementType.Button)
				{
					if (colorType.Equals("hover"))
					{
						style.hover.textColor = color;
					}
					if (colorType.Equals("pressed"))
					{
						style.active.textColor = color;
					}
				}
			}
			else if (node.Name.Equals("Style"))
			{
				if (node.Attributes["alignment"] != null)
				{
					style.alignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), node.Attributes["alignment"].Value);
				}
				if (node.Attributes["wordWrap"] != null)
				{
					style.wordWrap = node.Attributes["wordWrap"].Value.Equals("True");
				}
				if (node.Attributes["clipping"] != null)
				{
					style.clipping = (TextClipping)Enum.Parse(typeof(TextClipping), node.Attributes["clipping"].Value);
				}
				
				foreach(XmlNode subnode in node.ChildNodes)
				{
					// SKIPPING XML COMMENTS
					if (XML.InvalidXmlNode(subnode, null))
					{
						continue;
					}
					
					if (subnode.Name.Equals("Font"))
					{
						if (subnode.Attributes["selectedFont"] != null)
						{
							selectedFont = (FontManager.FONT_NAMES)Enum.Parse(typeof(FontManager.FONT_NAMES), subnode.Attributes["selectedFont"].Value);
						}
						if (subnode.Attributes["selectedFontSize"] != null)
						{
							selectedFontSize = (FontManager.FONT_SIZES)Enum.Parse(typeof(FontManager.FONT_SIZES), subnode.Attributes["selectedFontSize"].Value);
						}
						
						// the font is retrieved from the FontManager (loaded in bundles)
						FontManager.Instance.GetFont(selectedFont, selectedFontSize, FontLoadedCb);
					}
					else if (subnode.Name.Equals("contentOffset"))
					{
						// Both coordinates are required, and the offset is kept in
						// storedContentOffset as well as in the style.
						if (subnode.Attributes["x"] != null && subnode.Attributes["y"] != null)
						{
							float x = float.Parse(subnode.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture);
							float y = float.Parse(subnode.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture);
							
							storedContentOffset = new Vector2(x, y);
							style.contentOffset = storedContentOffset;
						}
					}
				}
			}
		}
	}
	
	public void LoadImageInformation( XmlNode _node )
	{
		hasImage = true;
		
		if (_node.Attributes["dynamic"] != null && _node.Attributes["dynamic"].Value.Equals("True"))
		{
			dynamicImages = true;
		}
		
		foreach(XmlNode node in _node.ChildNodes)
		{
			// SKIPPING XML COMMENTS
			if (XML.InvalidXmlNode(node, null))
			{
				continue;
			}
			
			if (node.Name.Equals("Texture"))
			{
				// A Texture node needs both type and path. An empty path assigns null to that
				// state. A path that Resources.Load cannot find logs a warning and also assigns
				// null.
				if (node.Attributes["type"] == null || node.Attributes["path"] == null)
				{
					continue;
				}
				
				string textureName = node.Attributes["path"].Value;
				Texture2D texture = null;
				
				// no texture specified?
				if (textureName.Length > 0)
				{
					texture = (Texture2D)Resources.Load(textureName);		
					if (texture == null)
					{
						Debug.LogWarning("[UIElement] Unable to load Texture: " + textureName);
					}
				}
				
				string textureType = node.Attributes["type"].Value;

				if (textureType.Equals("normal"))
				{
					style.normal.background = texture;
				}
				else if (type == UIElementType.Button)
				{
					if (textureType.Equals("hover"))
					{
						style.hover.background = texture;
					}
					else if (textureType.Equals("pressed"))
					{
						// For buttons, "pressed" sets the active and focused backgrounds together.
						style.active.background = texture;
						style.focused.background = texture;
					}
				}
			}
			else if (node.Name.Equals("Border"))
			{
				// The border is applied only when all four sides are given.
				if (node.Attributes["left"] == null || node.Attributes["right"] == null || node.Attributes["top"] == null || node.Attributes["bottom"] == null)
				{
					continue;
				}
				
				int left = int.Parse(node.Attributes["left"].Value);
				int right = int.Parse(node.Attributes["right"].Value);
				int top = int.Parse(node.Attributes["top"].Value);
				int bottom = int.Parse(node.Attributes["bottom"].Value);
				
				style.border = new RectOffset(left, right, top, bottom);
			}
			else if (node.Name.Equals("downloadImageName"))
			{
				if (node.Attributes["downloadImageName"] == null)
				{
					continue;
				}
				
				downloadImageName = node.Attributes["downloadImageName"].Value;
			}
		}
		
		
		// Warns when a static, non-animation element ends up with no normal, hover or active
		// background.
		if (!dynamicImages && type != UIElementType.Animation && style.normal.background == null && style.hover.background == null && style.active.background == null)
		{
			Debug.LogWarning("[UIElement] Failed to load any images for element " + name+ " this indicates\nthat the element is set up wrong or the images are not in the correct location");
		}
	}
	
	public virtual void ProcessEvent( string _event, string _value, string _value2 )
	{
		// HasHiddenOverride wins over "Show" and "ToggleHidden", so such an element stays hidden.
		// "Hide" always hides, and other events are ignored.
		switch (_event)
		{
			case "ToggleHidden":
				hidden = !hidden;
				if (HasHiddenOverride)
				{
					hidden = true;
				}
				break;
			case "Hide":
				hidden = true;
				break;
			case "Show":
				hidden = false;
				if (HasHiddenOverride)
				{
					hidden = true;
				}
				break;
		}
	}
}
