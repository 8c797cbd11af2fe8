/*
 * A conflict is a set of named searches taken from the PartConflicts being built. CreateFromXML
 * resolves each Search child's text through FindSearch, so searches must be loaded before
 * conflicts. Names that do not resolve are logged and skipped, and the result is never null.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class PartConflict
{
	#region Constants

	#endregion

	#region Variables
	
	public List<PartConflict_Search> searchCriteria;

	#endregion
	
	#region Functions
	//* Constructor Deconstructor */////////////////////////////////////////////
	public PartConflict()
	{
		searchCriteria = new List<PartConflict_Search>();
	}

	public bool ContainsSearch(PartConflict_Search _search)
	{
		// PartConflict_Search defines no Equals, so this matches the same instance by reference.
		return this.searchCriteria.Contains(_search);
	}

	public static PartConflict CreateFromXML(XmlNode _node, PartConflicts _possibleConflicts)
	{
		PartConflict newConflict = new PartConflict();
		
		foreach (XmlNode node in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Search"))
			{
				continue;
			}
			
			PartConflict_Search foundSearch = _possibleConflicts.FindSearch(node.InnerText);
			if(foundSearch != null && foundSearch.name != null)
			{
				newConflict.searchCriteria.Add(foundSearch);
			}
			else
			{
				Debug.LogWarning("[PartConflicts] Could not find search (" + node.InnerText + ") to add to current conflict");
			}


			
		}

		return newConflict;
	}

	#endregion

}
