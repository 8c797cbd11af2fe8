/*
 * Pairs a UI element with a hidden flag; the constructor sets both and both stay publicly
 * writable.
 */
using UnityEngine;

/// <summary>
/// Interface element information.
/// </summary>
[System.Serializable]
public class SceneElementInformation {
	
	public SceneElementInformation(UIElement _element, bool _hidden) {
		element 	= _element;
		hidden		= _hidden;
	}
	
	public UIElement	element;
	public bool 		hidden;
}
