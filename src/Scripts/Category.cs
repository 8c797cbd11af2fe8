/*
 * Describes part categories loaded from a CategoryData XML document and keeps them in a static
 * registry keyed by name. LoadCategoriesFromXml builds each entry through CreateFromXML, which
 * also reads caliber optionality flags, bundle and default-part settings, the metadata to show and
 * a preview transform. Lookups by name or id read the same registry, and ResetCategories empties
 * it before a reload.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

[Serializable]
public class Category
{
	#region Constants

#endregion

	#region Variables

	public int        		id = -1;
	public string     		name;
	public bool       		isBundle;
	/// <summary>
	/// Indexed by Caliber.Diameter values, so its 18 slots cover allcal (0) through cal300wm (17).
	/// Slot 0 marks a category as optional in every caliber.
	/// </summary>
	public bool       		[] optionalInCalibers = new bool[18];
	public Vector3    		rotation;
	public float      		scale;
	public int        		defaultPartID = -1;
	/// <summary>
	/// CreateFromXML keeps this list sorted by displayOrder.
	/// </summary>
	[NonSerialized]
	public List<CategoryMetadata>	relevantMetadata = new List<CategoryMetadata>();

	[NonSerialized]
	public static Dictionary<string, Category> categories = new Dictionary<string, Category>();
	#endregion
	
	#region Functions

	///* Constructor Deconstructor */////////////////////////////////////////////
	public Category(int _id, string _name)
	{
		id 		= _id;
		name 	= _name;
	}

	///* Public Functions */////////////////////////////////////////////////////
	
	public static void ResetCategories()
	{
		categories.Clear();
	}

	public static Category GetCategory(string _categoryName)
	{
		if(categories.ContainsKey(_categoryName))
		{
			return categories[_categoryName];
		}
		Debug.LogWarning("[Category] Unable to find category " + _categoryName + " in list of current categories");
		return null;
	}

	/// <summary>
	/// A linear scan that returns the first category with a matching id. Ids are not checked for
	/// uniqueness on load, so a repeated id resolves to whichever entry the dictionary enumerates
	/// first.
	/// </summary>
	public static Category GetCategory(int _categoryId)
	{
		foreach(Category cat in categories.Values)
		{
			if(cat.id == _categoryId)
			{
				return cat;
			}
		}
		Debug.LogWarning("[Category] Unable to find category id " + _categoryId + " in list of current categories");
		return null;
	}
	
	
	public static bool LoadCategoriesFromXml(string _content)
	{
		Debug.Log("[Category] Loading gun part categories");
		XmlNode rootNode = XML.LoadRootXmlNode(_content, "CategoryData");
		if(rootNode == null)
		{
			return false;
		}
		

		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Category"))
			{
				continue;
			}

			Category newCategory = CreateFromXML(node); 
			
			if(newCategory != null)
			{
				// Names must be unique: a later category with an existing name is logged and
				// dropped, and the first one is kept.
				if(!categories.ContainsKey(newCategory.name))
				{
					categories.Add(newCategory.name, newCategory);
				}
				else
				{
					Debug.LogWarning("[Category] Duplicate part categories: " + newCategory.name);
				}
			}
		}
		return true;
	}
	
	public bool OptionalInThisCaliber()
	{
		// True when the category is flagged for all calibers or for the active caliber. For
		// example, a category with an Optional308 child is optional when the active calSize is
		// cal308Win (index 7).
		if(optionalInCalibers[0] || optionalInCalibers[(int)GunModel.activeCaliber.calSize])
		{
			return true;
		}
		
		return false;
	}

	public static Category CreateFromXML(XmlNode _node)
	{
		// A missing id or name returns null without a warning; a non-numeric or negative id
		// returns null with one.
		if(_node.Attributes["id"] == null || _node.Attributes["name"] == null)
		{
			return null;
		}
		

		int id = -1;
		if(!int.TryParse(_node.Attributes["id"].Value, out id) || id < 0)
		{
			Debug.LogWarning("[Category] Invalid part id: " + _node.Attributes["id"].Value + " for category " + _node.Attributes["name"].Value);
			return null;
		}

		Category result = new Category(id, _node.Attributes["name"].Value);

		foreach(XmlNode node in _node.ChildNodes)
		{
			switch(node.Name)
			{
				case "Optional":
					result.optionalInCalibers[0] = true;
				break;
				case "Optional22":
					result.optionalInCalibers[1] = true;
				break;
				case "Optional223":
					result.optionalInCalibers[2] = true;
				break;
				case "Optional65":
					result.optionalInCalibers[3] = true;
				break;
				case "Optional68":
					result.optionalInCalibers[4] = true;
				break;
				case "Optional300":
					result.optionalInCalibers[5] = true;
				break;
				case "Optional9":
					result.optionalInCalibers[6] = true;
				break;
				case "Optional308":
					result.optionalInCalibers[7] = true;
				break;
				case "Optional65cm":
					result.optionalInCalibers[8] = true;
				break;
				case "Optional308GII":
					// GetHashCode on an int-backed enum returns its numeric value, so this sets
					// slot 16.
					result.optionalInCalibers[Caliber.Diameter.cal308GII.GetHashCode()] = true;
				break;
				case "Optional545x39":
					result.optionalInCalibers[Caliber.Diameter.cal545x39.GetHashCode()] = true;
				break;
				case "Optional762x39":
					result.optionalInCalibers[Caliber.Diameter.cal762x39.GetHashCode()] = true;
				break;
				case "Optional300wm":
					result.optionalInCalibers[Caliber.Diameter.cal300wm.GetHashCode()] = true;
				break;
				case "Bundle":
				result.isBundle = true;
				break;
				case "defaultPart":
				{
					int partId = -1;
					// Reads an upper-case ID attribute; a non-numeric value leaves defaultPartID
					// at -1.
					if(int.TryParse(node.Attributes["ID"].Value, out partId))
					{
						result.defaultPartID = partId;
					}
					break;
				}
				
				case "RelevantMetadata":
					XmlNodeList list = node.ChildNodes;
					foreach(XmlNode metadataNode in list)
					{
						CategoryMetadata newMetadata = CategoryMetadata.CreateFromXML(metadataNode);
						if(newMetadata != null)
						{
							// Insertion sort by displayOrder: the new entry goes after every entry
							// with an equal or lower order. With orders 1, 3 and 5 present, a new
							// 3 stops at the 5 and lands at index 2, after the existing 3.
							int i = 0;
							foreach (CategoryMetadata visibleMetadata in result.relevantMetadata)
							{
								if(visibleMetadata.displayOrder > newMetadata.displayOrder) break;
								i++;
							}
							result.relevantMetadata.Insert(i, newMetadata);
						}
					}
				break;
				case "PreviewTransform":
				foreach(XmlNode tempNode in node.ChildNodes)
				{
					if(tempNode.Name.Equals("Scale"))
					{
						if(tempNode.Attributes["xyz"] != null)
						{
							// Parsed with the invariant culture, so the decimal separator is
							// always a dot; an unparsable value throws out of the load.
							result.scale = float.Parse(tempNode.Attributes["xyz"].Value, System.Globalization.CultureInfo.InvariantCulture);
						}
						continue;
					}
					if(tempNode.Name.Equals("Rot"))
					{
						result.rotation = XML.GetVector3FromNode(tempNode);
					}
									
				}
				break;
			}
		}
		
		return result;
	}

		#endregion

}
