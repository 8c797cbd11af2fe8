/*
 * Draws a horizontal or vertical IMGUI slider and keeps its value in sliderValue. LoadFromXml
 * reads the axis and range and starts the value halfway. Display places the slider by its screen
 * alignment, the same way the other elements do, and keeps a new value only when input is allowed.
 */
using UnityEngine;
using System.Globalization;
using System.Xml;

public class UISlider : UIElement
{
	public bool horizontal;
	public float sliderValue;
	public float sliderMinimum;
	public float sliderMaximum;

	public UISlider()
	{

	}

	public override void OnStart()
	{
		type = UIElementType.Slider;
		horizontal = true;
		sliderValue = 0;
		sliderMinimum = 0.0f;
		// Both limits start at 0, so a slider with no range in its XML has no room to move.
		sliderMaximum = 0.0f;
	}

	public override void CopyInformation(UIElement _element)
	{
		if (_element.type != UIElementType.Slider)
		{
			return;
		}

		base.CopyInformation(_element);
	}

	public float GetSliderValue()
	{
		return sliderValue;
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
			finalPosition = new Rect(-anchor.position.x + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Right)
		{
			// Right alignment puts the slider's right edge at the screen's right edge, then shifts
			// it by the offset in screen heights.
			finalPosition = new Rect(Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		else if (screenAlignment == ScreenAlignment.Split && screenAlignmentCount > 0)
		{
			float screenWidth = Screen.width / screenAlignmentCount;
			float anchorPosition = 0 - anchor.position.x;
			anchorPosition += (screenWidth * (float)screenAlignmentSlot);
			anchorPosition -= displayBoundingBox.width / 2;
			finalPosition = new Rect(anchorPosition, displayBoundingBox.y, displayBoundingBox.width, displayBoundingBox.height);
		}
		
		float newSliderValue;
		
		if (horizontal)
		{
			newSliderValue = GUI.HorizontalSlider(finalPosition, sliderValue, sliderMinimum, sliderMaximum);
		}
		else
		{
			newSliderValue = GUI.VerticalSlider(finalPosition, sliderValue, sliderMinimum, sliderMaximum);
		}

		// Without input the slider is drawn but its change is dropped, so the value stays fixed.
		if (_allowInput)
		{
			sliderValue = newSliderValue;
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
		if (_node.Attributes["minimum"] != null)
		{
			sliderMinimum = float.Parse(_node.Attributes["minimum"].Value, CultureInfo.InvariantCulture);
		}
		if (_node.Attributes["maximum"] != null)
		{
			sliderMaximum = float.Parse(_node.Attributes["maximum"].Value, CultureInfo.InvariantCulture);
		}

		// The value starts at the midpoint of the range whether or not the attributes were given;
		// a range of 0 to 10 gives 5.
		sliderValue = (sliderMinimum + sliderMaximum) / 2;

		return true;
	}
}
