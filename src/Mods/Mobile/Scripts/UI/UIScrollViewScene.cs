/*
 * Shows a scene's elements inside an IMGUI scroll view, placed by a bounding box given in scaled
 * units around the screen centre. CalculateBoundingBox turns that box into a translation matrix
 * and a view rectangle at the origin. CalculateViewBoundingBox measures the content from the
 * elements, so the view knows how far it can scroll. Each Display sets the matrix, applies touch
 * scrolling, opens the scroll view, draws every visible element without its own anchor, and then
 * closes the view. LoadFromXml only reads the box, so Initialize has to run afterwards to turn it
 * into screen values.
 */
using UnityEngine;
using System.Globalization;
using System.Xml;

public class UIScrollViewScene : UIScene
{
	/// <summary>
	/// Position and size in layout units, scaled by UIManager and offset from the screen centre.
	/// </summary>
	public Rect boundingBox;
	public Rect displayBoundingBox;
	/// <summary>
	/// Size of the scrolled content, always starting at 0,0.
	/// </summary>
	protected Rect viewBoundingBox;
	public UIElement.ScreenAlignment screenAlignment;
	public float screenAlignmentOffset;
	protected Vector2 scrollPosition;
	protected Matrix4x4 matrix;

	public UIScrollViewScene()
	{

	}

	public override void OnStart()
	{
		type = UISceneType.ScrollView;
	}

	public override void Initialize()
	{
		base.Initialize();
		CalculateBoundingBox();
		scrollPosition = Vector2.zero;
	}

	public virtual void CalculateBoundingBox()
	{
		Vector3 position = Vector3.zero;
		// For example, x of -100 with a scale of 2 and a half screen width of 640 gives a screen x
		// of 440.
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;

		float width = boundingBox.width * UIManager.scaleX;
		float height = boundingBox.height * UIManager.scaleY;

		// The rectangle sits at the origin because the matrix built below carries the translation.
		displayBoundingBox = new Rect(0, 0, width, height);
		CalculateViewBoundingBox();
		matrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
	}

	public virtual void CalculateViewBoundingBox()
	{
		float maxWidth = 0;
		float maxHeight = 0;

		foreach (SceneElementInformation element in elements)
		{
			if (element == null || element.element == null)
			{
				continue;
			}

			Rect boundingBox = element.element.displayBoundingBox;

			// The content extent is the furthest right and bottom edge. Elements at (10,0,100,50)
			// and (0,60,80,40) give a 110 by 100 view, and negative positions never widen it.
			float width = boundingBox.x + boundingBox.width;
			if (width > maxWidth)
			{
				maxWidth = width;
			}

			float height = boundingBox.y + boundingBox.height;
			if (height > maxHeight)
			{
				maxHeight = height;
			}
		}

		foreach (UIElement element in temporaryElements)
		{
			if (element == null)
			{
				continue;
			}

			Rect boundingBox = element.displayBoundingBox;

			float width = boundingBox.x + boundingBox.width;
			if (width > maxWidth)
			{
				maxWidth = width;
			}

			float height = boundingBox.y + boundingBox.height;
			if (height > maxHeight)
			{
				maxHeight = height;
			}
		}

		viewBoundingBox = new Rect(0, 0, maxWidth, maxHeight);
	}

    protected override void OnElementAdded()
    {
        // Recalculating on every add keeps the scrollable area matched to the content as elements
        // arrive.
        CalculateViewBoundingBox();
    }

	public override void Load()
	{
		base.Load();
		// A reloaded scene starts scrolled back to the top left.
		scrollPosition = Vector2.zero;
	}

	public override bool UISceneConsumesInput(Vector2 _position)
	{
		// Rebuilds the same screen-space rectangle as CalculateBoundingBox, since the stored one
		// sits at the origin.
		float boundingBoxX = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		float boundingBoxY = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
		
		float boundingBoxWidth = boundingBox.width * UIManager.scaleX;
		float boundingBoxHeight = boundingBox.height * UIManager.scaleY;
		
		if(screenAlignment == UIElement.ScreenAlignment.Left)
		{
			// Left and Right alignment move only the x edge, to match where Display draws the
			// view.
			boundingBoxX = Screen.height * screenAlignmentOffset;
		}
		else if (screenAlignment == UIElement.ScreenAlignment.Right)
		{
			boundingBoxX = Screen.width - displayBoundingBox.width + Screen.height * screenAlignmentOffset;
		}

		Rect myRect = new Rect(boundingBoxX, boundingBoxY, boundingBoxWidth, boundingBoxHeight);
		return myRect.Contains(_position);
	}

	public override void Display(bool _allowInput)
	{
		if (hidden)
		{
			return;
		}

		Vector3 position = Vector3.zero;
		position.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;

		Rect finalPosition = displayBoundingBox;
		if (screenAlignment == UIElement.ScreenAlignment.Left)
		{
			finalPosition = new Rect(-position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == UIElement.ScreenAlignment.Right)
		{
			finalPosition = new Rect(Screen.width - position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}

		GUI.matrix = matrix;

		// Touch scrolling is applied even without input, so a drag still moves the view.
		scrollPosition = InputManager.TouchDeviceScroll(scrollPosition);

		if (_allowInput)
		{
			// Without input the scroll view is still drawn, but the position it reports is
			// discarded.
			scrollPosition = GUI.BeginScrollView(finalPosition, scrollPosition, viewBoundingBox);
		}
		else
		{
			GUI.BeginScrollView(finalPosition, scrollPosition, viewBoundingBox);
		}

		foreach (SceneElementInformation information in elements)
		{
			if (information.element.hidden)
			{
				continue;
			}

			// Children are drawn with false so they stay in the scroll view's coordinate space
			// instead of setting their own anchor matrix.
			information.element.Display(false, _allowInput);
		}

		foreach (UIElement element in temporaryElements)
		{
			if (element.hidden)
			{
				continue;
			}
			
			element.Display(false, _allowInput);
		}

		// Closes the group opened by BeginScrollView; every path that opens it reaches this call.
		GUI.EndScrollView();
	}

	public override bool LoadFromXml(XmlNode _node)
	{
		if (!base.LoadFromXml(_node))
		{
			return false;
		}

		if (_node.Attributes["screenAlignment"] != null)
		{
			screenAlignment = (UIElement.ScreenAlignment)System.Enum.Parse(typeof(UIElement.ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		}
		else
		{
			screenAlignment = UIElement.ScreenAlignment.None;
		}
		
		if (_node.Attributes["screenAlignmentOffset"] != null)
		{
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value, CultureInfo.InvariantCulture);
		}
		else
		{
			screenAlignmentOffset = 0.0f;
		}

		// Only the first BoundingBox child that holds a rectangle is used; later ones are ignored.
		foreach(XmlNode child in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(child, "BoundingBox"))
			{	
				continue;
			}
			
			if (!XML.NodeContainsRect(child))
			{
				continue;
			}
			
			boundingBox = XML.GetRectFromNode(child);
			break;
		}
		return true;
	}
}
