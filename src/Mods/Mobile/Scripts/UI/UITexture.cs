/*
 * Draws a texture, or part of one, at the element's position after applying its screen alignment.
 * LoadFromXml loads the texture from Resources by path and reads optional texture coordinates, and
 * CopyInformation carries both over from another texture element.
 */
using UnityEngine;
using System.Xml;

public class UITexture : UIElement
{
		public Texture2D texture;
		/// <summary>
		/// Normalized region of the texture to draw; the default covers all of it.
		/// </summary>
		public Rect textureCoordinates = new Rect(0, 0, 1, 1);

		public UITexture()
		{

		}

		public override void OnStart()
		{
				type = UIElementType.Texture;
				hasText = false;
				hasImage = false;
		}

		public override void CopyInformation(UIElement _element)
		{
				if (_element.type != UIElementType.Texture)
				{
						return;
				}

				base.CopyInformation(_element);
				UITexture texture = (UITexture)_element;
				// The texture object is shared with the source element, not duplicated.
				this.texture = texture.texture;
				this.textureCoordinates = texture.textureCoordinates;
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

				// With no texture loaded, nothing is drawn.
				if (texture != null)
				{
						GUI.DrawTextureWithTexCoords(finalPosition, texture, textureCoordinates);
				}
		}

		public override bool LoadFromXml(XmlNode _node)
		{
				if (!base.LoadFromXml(_node))
				{
						return false;
				}

				foreach (XmlNode child in _node.ChildNodes)
				{
						if (XML.InvalidXmlNode(child, null))
						{
							continue;
						}

						switch(child.Name)
						{
								case "Texture":
								if (child.Attributes["path"] != null)
								{
										string texturePath = child.Attributes["path"].Value;
										// Resources.Load gives null when no asset is at the path,
										// which leaves nothing to draw. A later Texture child
										// replaces an earlier one.
										texture = (Texture2D)Resources.Load(texturePath);
								}
								break;
								case "TextureCoordinates":
								// Coordinates are fractions of the texture, so 0,0,0.5,1 draws its
								// left half.
								textureCoordinates = XML.GetRectFromNode(child);
								break;
						}
				}

				return true;
		}
}
