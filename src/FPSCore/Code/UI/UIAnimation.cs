/*
 * Plays a list of textures as a frame-counted label animation. The textures list is created in
 * OnStart, so it must exist before LoadFromXml fills it from Texture child nodes that load as
 * Texture2D resources. Each Display call then draws the current texture and moves to the next one
 * after framesPerTexture further calls.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
public class UIAnimation : UIElement {
	
	public List<Texture2D>	textures;
	public int currentTexture = -1;
	public int framesPerTexture = 0;
	
	private int framesLeft = 0;
	
	public override void OnStart()	{
		type = UIElementType.Animation;
		
		textures = new List<Texture2D>();
		currentTexture = -1;
		
		framesPerTexture = 0;
	}
	
	public override void CopyInformation(UIElement _element)	{
		if (_element.type != UIElementType.Animation)
			return;
		base.CopyInformation(_element);
	}
	
	public override void Display(bool _useAnchor, bool _allowInput) {

		if (_useAnchor)
			GUI.matrix = anchor.matrix;
		
		if (currentTexture >= 0) {
			
			// Display and change textures if needed
			framesLeft--;
			
			// framesLeft starts at 0, so the first call already moves to texture 1. With
			// framesPerTexture 2, each texture then stays for three calls, and the index wraps
			// back to 0 after the last texture.
			if (framesLeft < 0) {
				
				currentTexture++;
				if (currentTexture >= textures.Count)
					currentTexture = 0;
				
				framesLeft = framesPerTexture;
			}
			
			GUI.Label(displayBoundingBox, textures[currentTexture]);
		}
	}
	
	public override bool LoadFromXml(XmlNode _node) {
		if (!base.LoadFromXml(_node))
			return false;
		
		// Load attributes
		if (_node.Attributes["framesPerTexture"] != null) {
			// No framesPerTexture attribute leaves the value at 0, so the texture advances on
			// every Display call.
			framesPerTexture = int.Parse(_node.Attributes["framesPerTexture"].Value);
		}
		
		// Create animation data
		foreach (XmlNode child in _node.ChildNodes) {
			if (XML.InvalidXmlNode(child, "Texture"))
				continue;
			
			if (child.InnerText == null)
				continue;
			
			Texture2D texture = (Texture2D)Resources.Load(child.InnerText, typeof(Texture2D));
			if (texture != null) {
				textures.Add(texture);
			}
		}
		
		// -1 means no texture loaded, so Display then draws nothing.
		currentTexture = textures.Count > 0 ? 0 : -1;
		
		return true;
	}
}
