using System.Xml;
using UnityEngine;

/// <summary>
/// Anchor.
/// Calculates position of elements on screen based upon a defined anchor
/// </summary>

public class UIAnchor : ScriptableObject {
	
	/// <summary>
	/// Offsets from the screen centre in layout units, scaled by UIManager.scaleX and scaleY.
	/// </summary>
	public float x, y;
	/// <summary>
	/// Not serialized. Initialize and LoadFromXml recompute it.
	/// </summary>
	[System.NonSerialized]
	public Vector2 position = new Vector2();
	public Matrix4x4 matrix = new Matrix4x4();
	
	public static UIAnchor Create(string _name, float _x, float _y) {
		UIAnchor anchor = UIAnchor.CreateInstance<UIAnchor>();
		if (anchor == null)
			return null;
		
		// Initialize the anchor
		anchor.name			= _name;
		anchor.x			= _x;
		anchor.y			= _y;
		
		anchor.Initialize();
		
		return anchor;
	}
	
	public void Initialize() {
		position = Vector2.zero;
		CalculatePosition();
	}
	
	public void CalculatePosition() {
		// For example, x = -100 with scaleX 2 and halfScreenWidth 480 gives position.x = 280.
		position.x 	= x * UIManager.scaleX + UIManager.halfScreenWidth;
		position.y	= y * UIManager.scaleY + UIManager.halfScreenHeight;
		// Elements draw under this matrix, so their boxes are relative to the anchor.
		matrix 		= Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
	}
	
	public Rect CreateDisplayBoundingBox(Rect _boundingBox) {
		// Bounding box are defined in relative coordinates so that
		// they scale correctly
		
		_boundingBox.x 		*= UIManager.scaleX;
		_boundingBox.y 		*= UIManager.scaleY;
		_boundingBox.width 	*= UIManager.scaleX;
		_boundingBox.height	*= UIManager.scaleY;

		return _boundingBox;
	}
	
	public bool LoadFromXml(XmlNode _node) {
		if (_node.Attributes["name"] == null
			|| _node.Attributes["x"] == null
			|| _node.Attributes["y"] == null
		) {
			// A missing attribute leaves the anchor unchanged.
			return false;	
		}
		
		name	= _node.Attributes["name"].Value;
		// Invariant culture so "1.5" parses the same on every device locale. Malformed values
		// throw.
		x 		= float.Parse(_node.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture);
		y 		= float.Parse(_node.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture);
		
		// Calculate the anchors position on the screen
		position = Vector2.zero;
		CalculatePosition();  
		return true;
	}
}
