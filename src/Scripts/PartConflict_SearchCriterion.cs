/*
 * Tests one part against one condition. HasParent and HasChild compare the category name of the
 * part's parent or children in the assembled gun model with criterionValue. Any other metadata
 * name is read from the part and compared by string equality, list membership or numeric order,
 * depending on type. CreateFromXML fills in the type, the metadata name and either one value or a
 * list.
 */
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class PartConflict_SearchCriterion
{
	#region Constants
	#endregion

	#region Enumerations
	public enum CriterionType
	{
		Invalid,
		Value,							// check for correct reference to criterionValue
		NotValue,						// check for no match of criterionValue
		List,							// set criterionValues then check for match of one of the values in the list
		NotInList,						// set criterionValues then check for no match of values in list
		LessThan,						// compares numbers in criterionValue, metadataValue (do not need to make values in xml into valid comparison strings)
		LessThanOrEqual,
		GreaterThan,
		GreaterThanOrEqual
	}                      
	#endregion

	#region Variables

	public CriterionType	type;
	public string			metadata;
	public string			criterionValue;
	public List<string>		criterionValues;
	
	
	#endregion
	
	#region Functions
	//* Constructor Deconstructor */////////////////////////////////////////////
	public PartConflict_SearchCriterion()
	{
		criterionValues = new List<string>();
	}

	public bool PartSatisfiesCriterion(PartInformation _parkToCheck)
	{
		// These two metadata names bypass type. A part not yet in the gun model, or without a
		// parent that carries part info, passes HasParent. A part not in the model passes
		// HasChild; one in the model passes only if some child's category name equals
		// criterionValue.
		switch(metadata)
		{
			case "HasParent":
				if (_parkToCheck != null && _parkToCheck.gunModelPart != null && _parkToCheck.gunModelPart.parentPart != null && _parkToCheck.gunModelPart.parentPart.partInfo != null)
				{
					if (_parkToCheck.gunModelPart.parentPart.partInfo.category.name == criterionValue) return true;
					else return false;
				}
				else
					return true;
			case "HasChild":
				if (_parkToCheck != null && _parkToCheck.gunModelPart != null)
				{
					List<GunModelPart> parts = _parkToCheck.gunModelPart.GetChildren();
					foreach (GunModelPart part in parts)
					{
						if (part.partInfo != null)
						{
							if (part.partInfo.category.name == criterionValue) return true;
						}
					}
					return false;
				}
				return true;
		}
		
		string metadataValue		= _parkToCheck.GetMetadataValue(metadata);;		// current value of search criterion metadata
		// A part with no value for this metadata fails every type.
		if(metadataValue == null)
		{
			return false;
		}
		switch(type)
		{
			case CriterionType.Value:
				// Ordinal string comparison, with no trimming or case folding.
				return (criterionValue == metadataValue);
			case CriterionType.NotValue:
				return (criterionValue != metadataValue);
			case CriterionType.List:
				foreach(string value in criterionValues)
				{
					if(value == metadataValue)
					{
						return true;
					}
				}
				return false;
			case CriterionType.NotInList:
				bool foundIt = false;
				foreach(string value in criterionValues)
				{
					if(value == metadataValue)
					{
						foundIt = true;
					}
				}
				return !foundIt;
			// Reached by the four comparison types and by Invalid. Invalid parses both values,
			// then matches no inner case and returns false.
			default:
				// comparison
				double value1;
				double value2;
				Regex delimRegex = new Regex(@"([-+]?[0-9]*\.)?[0-9]+");
				// The whole string is tried first with the invariant culture; if that fails, the
				// first number found by the regex is used. For example, metadata "14.5in" gives
				// 14.5.
				if(!double.TryParse(criterionValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value1))
				{
					string startValue = delimRegex.Match(criterionValue ?? string.Empty).Value;
					if(!double.TryParse(startValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value1))
					{
						Debug.LogError("[PartConflicts] Bad Criterion: " + criterionValue);
						return false;
					}
				}
				if(!double.TryParse(metadataValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value2))
				{
					string startValue = delimRegex.Match(metadataValue).Value;
					if(!double.TryParse(startValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value2))
					{
						Debug.LogError("[PartConflicts] Bad Metadata: " + metadataValue);
						return false;
					}
				}
	
				
				// value1 is the criterion and value2 is the part's value, so LessThan means the
				// part's value is below the criterion. Criterion "16" with metadata "14.5in" gives
				// 14.5 < 16, which is true.
				switch(type)
				{
					case CriterionType.LessThan:
						return (value2 < value1);
				
					case CriterionType.LessThanOrEqual:
						return (value2 <= value1);
					
					case CriterionType.GreaterThan:
						return (value2 > value1);
					
					case CriterionType.GreaterThanOrEqual:
						return (value2 >= value1);
					
				}
			break;
		}
		
		return false;
	}
	
	
	public static PartConflict_SearchCriterion CreateFromXML(XmlNode _node)
	{
		if(_node.Attributes["type"] == null || _node.Attributes["metadata"] == null)
		{
			return null;
		}
		
		PartConflict_SearchCriterion newCriterion = new PartConflict_SearchCriterion();
		
		// An unrecognised type leaves Invalid, the enum default.
		switch(_node.Attributes["type"].Value)
		{
			case "Value":
				newCriterion.type = CriterionType.Value;
			break;
			case "NotValue":
				newCriterion.type = CriterionType.NotValue;
			break;
			case "List":
				newCriterion.type = CriterionType.List;
			break;
			case "NotInList":
				newCriterion.type = CriterionType.NotInList;
			break;
			case "LessThan":
				newCriterion.type = CriterionType.LessThan;
			break;
			case "LessThanOrEqual":
				newCriterion.type = CriterionType.LessThanOrEqual;
			break;
			case "GreaterThan":
				newCriterion.type = CriterionType.GreaterThan;
			break;
			case "GreaterThanOrEqual":
				newCriterion.type = CriterionType.GreaterThanOrEqual;
			break;
		}
		
		newCriterion.metadata = _node.Attributes["metadata"].Value;
		// List types take the text of every child node as one entry each; all other types take the
		// element's whole InnerText as the single value.
		if(newCriterion.type == CriterionType.List || newCriterion.type == CriterionType.NotInList)
		{
			foreach(XmlNode node in _node.ChildNodes)
			{
				newCriterion.criterionValues.Add(node.InnerText);
			}
		}
		else
		{
			newCriterion.criterionValue = _node.InnerText;
		}
		
		return newCriterion;
	}
		#endregion

}
