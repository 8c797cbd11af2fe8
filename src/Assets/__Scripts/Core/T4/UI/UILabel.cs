/*
 * Draws a text label, and optionally an image downloaded at runtime, through Unity's
 * immediate-mode GUI. OnStart sets the element type and creates the GUIContent, which Initialize
 * fills from the base text. OnStart must therefore run before Initialize, SetDynamicText or
 * RecalculateHeight, since each of those uses content. When a download image name is set,
 * Initialize starts a coroutine that unhides the label once the image arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UILabel : UIElement
{
	public GUIContent content = null;

	public UILabel( ) : base( )
	{ }

	public override void OnStart( )
	{
		type = UIElementType.Label;
		content = new GUIContent( );
	}

	public override void Initialize( )
	{
		base.Initialize( );
		content.text = text;

		if( downloadImageName != string.Empty )
		{
			ModeManager.Coroutine( LoadImage( this ));
		}
	}

	public override void CopyInformation( UIElement _element )
	{
		if( _element == null ) return;
		if( _element.type != UIElementType.Label ) return;

		base.CopyInformation( _element );
	}

	public override void SetDynamicText(string _value)
	{
		if( !dynamicText ) return;

		text = _value;
		// Display draws content rather than text, so both have to be updated.
		content.text = text;
	}

	public void RecalculateHeight( )
	{
		// Only the height is recomputed, wrapping the content at the current display width.
		displayBoundingBox.height = style.CalcHeight( content, displayBoundingBox.width );
	}

	public override void Display( bool _useAnchor, bool _allowInput )
	{
		Rect finalBounds = displayBoundingBox;
		if( screenAlignment == UIElement.ScreenAlignment.Left )
		{
			finalBounds = new Rect( -anchor.position.x + Screen.height * screenAlignmentOffset, 
			                       displayBoundingBox.y, 
			                       displayBoundingBox.width, 
			                       displayBoundingBox.height );
		}
		else if( screenAlignment == UIElement.ScreenAlignment.Right )
		{
			finalBounds = new Rect( Screen.width - anchor.position.x - displayBoundingBox.width + Screen.height * screenAlignmentOffset, 
			                       displayBoundingBox.y, 
			                       displayBoundingBox.width, 
			                       displayBoundingBox.height );
		}
		else if( screenAlignment == UIElement.ScreenAlignment.Split && screenAlignmentCount > 0 )
		{
			// Example: width 960, count 3 gives segment 320. Slot 1 with a label 100 wide gives
			// pos 270 minus anchor x, which centres the label on the slot's left boundary.
			float segment = Screen.width / screenAlignmentCount;
			float pos = -anchor.position.x;
			pos     += segment * screenAlignmentSlot;
			pos     -= displayBoundingBox.width / 2;
			finalBounds = new Rect( pos, 
			                       displayBoundingBox.y, 
			                       displayBoundingBox.width, 
			                       displayBoundingBox.height );
		}

		if( _useAnchor ) GUI.matrix = anchor.matrix;
 
		// Ratios are relative to a 960x600 layout, so 1920x1200 doubles the offset. The stored
		// offset stays unscaled, so calling Display again does not compound the scaling.
		float hRatio = Screen.height / 600f;
		float wRatio = Screen.width / 960f;
		style.contentOffset = new Vector2( storedContentOffset.x * wRatio , storedContentOffset.y * hRatio );
		GUI.Label ( finalBounds, content, style );
	}

	public IEnumerator LoadImage(UILabel _label)
	{
		// The texture is sized from boundingBox, not displayBoundingBox.
		Texture2D ImageData = new Texture2D((int)_label.boundingBox.width,(int)_label.boundingBox.height);
		DownloadRequest request = WebUtils.DownloadImageQuery( _label.downloadImageName, ImageData );
		yield return WebUtils.singleton.StartCoroutine( request.WaitForDownloadRequest() );
		_label.hidden = false;
		_label.SetDynamicLabel( ImageData, true, true, true );
	}
}
