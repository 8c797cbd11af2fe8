/*
 * Builds one metadata descriptor (name, display label, display order, sort flag and data type)
 * from an XML element. Category.CreateFromXML calls it for each child of RelevantMetadata.
 */
using System.Xml;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class CategoryMetadata
{
	#region Constants

	#endregion

	#region Variables
		
	public string		name;
	public string		displayName;
	public int		displayOrder;
	public int		inSortList;
	public string		dataType;					

	#endregion
	
	#region Functions
	public CategoryMetadata(){}

	public static CategoryMetadata CreateFromXML(XmlNode _node)
	{
		// All five attributes are required; if any is missing, the element yields null with no
		// warning.
		if(_node.Attributes["name"] == null || _node.Attributes["displayName"] == null || _node.Attributes["displayOrder"] == null || _node.Attributes["dataType"] == null || _node.Attributes["inSortList"] == null)
		{
			return null;
		}
		
		int displayOrder = -1;
		if(!int.TryParse(_node.Attributes["displayOrder"].Value, out displayOrder))
		{
			Debug.LogWarning("[CategoryMetadata] Invalid display order id: " + _node.Attributes["displayOrder"].Value + " for category metadata " + _node.Attributes["displayName"].Value);
			return null;
		}

		CategoryMetadata metadata = new CategoryMetadata();
		metadata.name 			= _node.Attributes["name"].Value;
		metadata.displayName 		= _node.Attributes["displayName"].Value;
		metadata.displayOrder 		= displayOrder;
		metadata.dataType		= _node.Attributes["dataType"].Value;
		// An empty inSortList leaves the field at 0; a non-numeric one makes int.Parse throw.
		if(!string.IsNullOrEmpty(_node.Attributes["inSortList"].Value))
		{
			metadata.inSortList		= int.Parse(_node.Attributes["inSortList"].Value);
		}
		
		

		return metadata;
	}
		#endregion

}
