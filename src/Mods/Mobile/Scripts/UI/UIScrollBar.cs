/*
 * Draws a horizontal or vertical IMGUI scroll bar and keeps its position in scrollValue.
 * SetScrollBarInformation sizes the bar from a visible area and a content area. Each Display first
 * applies touch scrolling through InputManager, then draws the bar where its screen alignment
 * places it, and keeps the bar's new value only when input is allowed. GetScrollPercent turns the
 * position into a fraction of the scrollable range.
 */
using UnityEngine;
using System.Globalization;
using System.Xml;

public class UIScrollBar : UIElement
{
	public bool horizontal;

	public float scrollValue;
	public float scrollMinimum;
	public float scrollMaximum;
	/// <summary>
	/// Scrollable distance: the content length minus the visible length.
	/// </summary>
	public float scrollTotal;
	public float scrollBarSize;

	public UIScrollBar()
	{

	}

	public override void OnStart()
	{
		type = UIElementType.ScrollBar;
		horizontal = true;
	}

	public override void Initialize()
	{
		base.Initialize();
		// Passes the current position through InputManager's scroll reset and keeps the x part as
		// the new value.
		scrollValue = InputManager.ResetScrollPosition(new Vector2(scrollValue, 0)).x;
		InputManager.SetupTouch(0, 1);
	}

	public override void CopyInformation(UIElement _element)
	{
		// Information from an element of another type is ignored.
		if (_element.type != UIElementType.ScrollBar)
		{
			return;
		}

		base.CopyInformation(_element);
	}

	public void SetScrollBarInformation(Rect _displayBoundingBox, Rect _viewBoundingBox)
	{
		// Any earlier scroll position is discarded.
		scrollValue = 0;
		scrollMinimum = 0;
		if (horizontal)
		{
			scrollMaximum = _viewBoundingBox.width;
			scrollBarSize = _displayBoundingBox.width;
		}
		else
		{
			scrollMaximum = _viewBoundingBox.height;
			scrollBarSize = _displayBoundingBox.height;
		}

		// For example, a content width of 1000 and a visible width of 300 give a maximum of 1000,
		// a bar size of 300 and a total of 700.
		scrollTotal = scrollMaximum - scrollMinimum - scrollBarSize;
	}

	public float GetScrollValue()
	{
		return scrollValue;
	}

	public float GetScrollPercent()
	{
		// A content area no larger than the visible one leaves nothing to scroll, and this check
		// also avoids dividing by zero. With a total of 700, a value of 350 gives 0.5.
		if (scrollTotal <= 0)
		{
			return 0.0f;
		}

		return scrollValue / scrollTotal;
	}

	/// <summary>
	/// The bar's value replaces only the axis it controls; the other component of the vector passes
	/// through unchanged.
	/// </summary>
	public Vector2 UpdateScrollVector(Vector2 _scrollPosition)
	{
		if (horizontal)
		{
			_scrollPosition.x = scrollValue;
		}
		else
		{
			_scrollPosition.y = scrollValue;
		}
		return _scrollPosition;
	}

	public void SetScrollValue(Vector2 _scrollPosition)
	{
		if (horizontal)
		{
			scrollValue = _scrollPosition.x;
		}
		else
		{
			scrollValue = _scrollPosition.y;
		}
	}

	public override void Display(bool _useAnchor, bool _allowInput)
	{
		if (_useAnchor)
		{
			GUI.matrix = anchor.matrix;
		}

		Rect finalPosition = displayBoundingBox;
		if (screenAlignment == ScreenAlignment.Left)
		{
			// Subtracting the anchor's x undoes the anchor translation, so the bar sits at the
			// left screen edge plus an offset measured in screen heights.
			finalPosition = new Rect(-anchor.position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Right)
		{
			finalPosition = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0)
		{
			// Split divides the screen width into equal columns and centres the bar on the line
			// screenAlignmentSlot columns in. With width 1200, count 3, slot 1, bar width 100 and
			// anchor x 0, x is 400 - 50 = 350.
			float screenWidth = Screen.width / screenAlignmentCount;
			float anchorPosition = 0 - anchor.position.x;
			anchorPosition += (screenWidth * (float)screenAlignmentSlot);
			anchorPosition -= displayBoundingBox.width / 2;
			finalPosition = new Rect(anchorPosition, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}

		// Touch drag is applied even when input is not allowed, by running the bar's value through
		// a vector on its axis.
		SetScrollValue(InputManager.TouchDeviceScroll(UpdateScrollVector(Vector2.zero)));
		
		float newScrollValue = scrollValue;
		
		if (horizontal)
		{
			newScrollValue = GUI.HorizontalScrollbar(finalPosition, scrollValue, scrollBarSize, scrollMinimum, scrollMaximum);
		}
		else
		{
			newScrollValue = GUI.VerticalScrollbar(finalPosition, scrollValue, scrollBarSize, scrollMinimum, scrollMaximum);
		}

		// Without input the bar is still drawn, but any change the GUI control reports is dropped.
		if (_allowInput)
		{
			scrollValue = newScrollValue;
		}
	}

	public override bool LoadFromXml(XmlNode _node)
	{
		if (!base.LoadFromXml(_node))
		{
			return false;
		}

		if (_node.Attributes["horizontal"] != null)
		{
			horizontal = bool.Parse(_node.Attributes["horizontal"].Value);
		}

		// Absent alignment attributes reset to their defaults rather than keeping earlier values,
		// while horizontal keeps its value when absent.
		if (_node.Attributes["screenAlignment"] != null)
		{
			screenAlignment = (ScreenAlignment)System.Enum.Parse(typeof(ScreenAlignment), _node.Attributes["screenAlignment"].Value);
		}
		else
		{
			screenAlignment = ScreenAlignment.None;
		}
		
		if (_node.Attributes["screenAlignmentOffset"] != null)
		{
			screenAlignmentOffset = float.Parse(_node.Attributes["screenAlignmentOffset"].Value, CultureInfo.InvariantCulture);
		}
		else
		{
			screenAlignmentOffset = 0.0f;
		}

		if (_node.Attributes["screenAlignmentCount"] != null)
		{
			screenAlignmentCount = int.Parse(_node.Attributes["screenAlignmentCount"].Value);
		}
		else
		{
			screenAlignmentCount = 0;
		}

		if (_node.Attributes["screenAlignmentSlot"] != null)
		{
			screenAlignmentSlot = int.Parse(_node.Attributes["screenAlignmentSlot"].Value);
		}
		else
		{
			screenAlignmentSlot = 0;
		}

		return true;
	}
}
