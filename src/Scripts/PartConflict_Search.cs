/*
 * A named search matches parts of one category whose metadata meets every criterion. CreateFromXML
 * reads Name, Category and Criterion children and resolves the category through
 * Category.GetCategory, so categories must be loaded first.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class PartConflict_Search
{
	#region Constants
	
	#endregion

	#region Variables
	
	public string						name				= null;
	public Category						category;
	public List<PartConflict_SearchCriterion> criteria;
		
		
	#endregion
	
	#region Functions
	//* Constructor Deconstructor */////////////////////////////////////////////
	public PartConflict_Search()
	{
		criteria = new List<PartConflict_SearchCriterion>();

	}

	public bool PartSatisfiesSearchCriteria(PartInformation _parkToCheck)
	{
	
		// The category is compared by reference. With no criteria, any part in the category
		// matches; otherwise the first failing criterion ends the check.
		if(_parkToCheck.category != category)
		{
			return false;
		}
		
		foreach(PartConflict_SearchCriterion crit in criteria)
		{
			if(!crit.PartSatisfiesCriterion(_parkToCheck))
			{
				return false;
			}
		}
		
		return true;
	}

	public static PartConflict_Search CreateFromXML(XmlNode _node)
	{
		PartConflict_Search newSearch = new PartConflict_Search();
		
		foreach (XmlNode node in _node.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, null))
			{
				continue;
			}
			
			// Children with any other element name are ignored.
			switch(node.Name)
			{
				case "Name":
					// If Category comes before Name in the XML, its warning is logged with a null
					// name.
					newSearch.name = node.InnerText;
				break;
				case "Category":
					newSearch.category = Category.GetCategory(node.InnerText);
					if(newSearch.category == null)
					{
						Debug.LogWarning("[PartConflicts] Unable to find category " + node.InnerText + " used in part conflict " + newSearch.name);
					}
				break;
				case "Criterion":
					PartConflict_SearchCriterion newCriterion = PartConflict_SearchCriterion.CreateFromXML(node);
					if(newCriterion != null)
					{
						newSearch.criteria.Add(newCriterion);
					}
				break;
			}
		}
		
		

		return newSearch;
	}

	#endregion

}
