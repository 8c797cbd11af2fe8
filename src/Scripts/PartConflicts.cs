/*
 * Loads conflict rules from a ConflictData document and publishes them through the static
 * possibleConflicts. There are two loaders, one taking XML text and one a file path. Both read
 * every Searches/Search element first and then every Conflicts/Conflict element, so conflicts can
 * name searches wherever those appear. The new set replaces possibleConflicts only when it has at
 * least one search and one conflict; otherwise the earlier set stays.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class PartConflicts
{
	#region Constants

	#endregion

	#region Variables

	public static PartConflicts		possibleConflicts		= null;

	
	public Dictionary<string, PartConflict_Search> searchList;
	public List<PartConflict>		partConflicts;
	
	
	#endregion
	
	#region Functions
	//* Constructor Deconstructor */////////////////////////////////////////////
	public PartConflicts()
	{
		searchList = new Dictionary<string, PartConflict_Search>(); 
		partConflicts = new List<PartConflict>();
		
	}

	public void AddSearch(PartConflict_Search _searchToAdd)
	{
		// Dictionary.Add throws ArgumentException on a repeated search name, and
		// ArgumentNullException when the search had no Name child. Either exception aborts the
		// whole load.
		searchList.Add(_searchToAdd.name, _searchToAdd);

	}

	public void AddConflict(PartConflict _conflictToAdd)
	{
		partConflicts.Add(_conflictToAdd);
	}

	public PartConflict_Search FindSearch(string _searchName)
	{
		// An unknown name logs an error and returns null, which PartConflict.CreateFromXML then
		// reports and skips.
		if(searchList.ContainsKey(_searchName))
		{
			return searchList[_searchName];
		}

		Debug.LogError("[PartConflicts] Bad name inputted in conflict xml " + _searchName);
		return null;
	}

	public static bool LoadFromXML(string _content)
	{
		XmlNode rootNode = XML.LoadRootXmlNode(_content, "ConflictData");
		if(rootNode == null)
		{
			return false;
		}

		PartConflicts newConflicts = new PartConflicts();


		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Searches"))
			{
				continue;
			}
			
			foreach(XmlNode lowerNode in node.ChildNodes)
			{
				if(XML.InvalidXmlNode(lowerNode, "Search"))
				{
					continue;
				}
				
				PartConflict_Search newSearch = PartConflict_Search.CreateFromXML(lowerNode);
				if(newSearch != null)
				{
					newConflicts.AddSearch(newSearch);
				}
				
			}
		}
		
		
		
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Conflicts"))
			{
				continue;
			}
			foreach(XmlNode lowerNode in node.ChildNodes)
			{
				if(XML.InvalidXmlNode(lowerNode, "Conflict"))
				{
					continue;
				}
				
				PartConflict newConflict = PartConflict.CreateFromXML(lowerNode, newConflicts);
				if(newConflict != null)
				{
					newConflicts.AddConflict(newConflict);
				}
			}
		}
		
		
		// When UIManager.GUNSTRUCTION_SOLSANIA is set, these two warnings are not logged, but the
		// load still fails.
		if(newConflicts.searchList.Count == 0)
		{
			if (!UIManager.GUNSTRUCTION_SOLSANIA)
				Debug.LogWarning("[PartConflicts] Error loading Conflicts Data: No Searches Found");
			return false;
		}
		if(newConflicts.partConflicts.Count == 0)
		{
			if (!UIManager.GUNSTRUCTION_SOLSANIA)
				Debug.LogWarning("[PartConflicts] Error loading Conflicts Data: No Conflicts  Found");
			return false;
		}
		

		possibleConflicts = newConflicts;
		return true;
	}

	/// <summary>
	/// Uses the same two-pass parse as LoadFromXML but reads the document from a file through
	/// XML.LoadRootXmlNodeFromFile. Its warnings are always logged and include the path.
	/// </summary>
	public static bool CreateFromXML(string _filePath)
	{
		XmlNode rootNode = XML.LoadRootXmlNodeFromFile(_filePath, "ConflictData");
		if(rootNode == null)
		{
			return false;
		}

		PartConflicts newConflicts = new PartConflicts();


		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Searches"))
			{
				continue;
			}
			
			foreach(XmlNode lowerNode in node.ChildNodes)
			{
				if(XML.InvalidXmlNode(lowerNode, "Search"))
				{
					continue;
				}
				
				PartConflict_Search newSearch = PartConflict_Search.CreateFromXML(lowerNode);
				if(newSearch != null)
				{
					newConflicts.AddSearch(newSearch);
				}
				
			}
		}
		
		
		
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Conflicts"))
			{
				continue;
			}
			foreach(XmlNode lowerNode in node.ChildNodes)
			{
				if(XML.InvalidXmlNode(lowerNode, "Conflict"))
				{
					continue;
				}
				
				PartConflict newConflict = PartConflict.CreateFromXML(lowerNode, newConflicts);
				if(newConflict != null)
				{
					newConflicts.AddConflict(newConflict);
				}
			}
		}
		
		
		if(newConflicts.searchList.Count == 0)
		{
			Debug.LogWarning("[PartConflicts] Error loading (" + _filePath + ") Conflicts Data: No Searches Found");
			return false;
		}
		if(newConflicts.partConflicts.Count == 0)
		{
			Debug.LogWarning("[PartConflicts] Error loading (" + _filePath + ") Conflicts Data: No Conflicts  Found");
			return false;
		}
		

		possibleConflicts = newConflicts;
		return true;
	}
	#endregion

}
