/*
 * Pairs two bundles as mutually exclusive alternatives and keeps every pair in a static list.
 * Loading takes two steps. First, LoadFromXml records the bundle ids and adds them to the caller's
 * id list. Then, once those bundles exist, SetBundleInformation resolves the ids to
 * BundleInformation objects and takes each side's root category from its first bundle part. The
 * lookup by category reads groupA and groupB, so SetBundleInformation must have run first.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

[Serializable]
public class EitherOrGroup
{
	#region Constants
	#endregion

	#region Variables

	public static List<EitherOrGroup> eitherOrGroups = new List<EitherOrGroup>();

	public string		name;
	public BundleInformation	groupA;
	public int		groupAId					= -1;
	public BundleInformation	groupB;
	public int		groupBId					= -1;
	public Category		rootCategoryA;
	public Category		rootCategoryB;
	#endregion

	#region Functions
	
	///* Constructor Deconstructor */////////////////////////////////////////////
	public EitherOrGroup()
	{
	}

	///* Public Functions */////////////////////////////////////////////////////
	
	public static void ResetEitherOrGroup()
	{
		eitherOrGroups.Clear();
	}

	//pass in part category to get back the either/or group that has these categories
	public static EitherOrGroup GetEitherOrGroup(Category _category)
	{
		// Scans in load order and returns the first match; categories are compared by reference.
		foreach(EitherOrGroup eitherOrGroup in	eitherOrGroups)
		{
			if(eitherOrGroup.groupA.category == _category || eitherOrGroup.groupB.category == _category)
			{
				return eitherOrGroup;
			}
		}
		return null;
	}

	public static EitherOrGroup GetEitherOrGroup(string _groupName)
	{
		foreach(EitherOrGroup eitherOrGroup in eitherOrGroups)
		{
			// Case-sensitive; returns the first match in load order.
			if(eitherOrGroup.name.Equals(_groupName))
			{
				return eitherOrGroup;	
			}
		}
		return null;
	}

	public static bool SetBundleInformation()
	{
		bool foundErrors = false;
		// Every group is processed even after a failure, so one call logs all unresolved groups.
		// The result is false if any group lacked a bundle or a root category.
		foreach(EitherOrGroup eitherOrGroup in eitherOrGroups)
		{
			eitherOrGroup.groupA = BundleInformation.GetBundleInformation(eitherOrGroup.groupAId);
			eitherOrGroup.groupB = BundleInformation.GetBundleInformation(eitherOrGroup.groupBId);
			if(eitherOrGroup.groupA == null || eitherOrGroup.groupB == null )
			{
				Debug.LogWarning("[EitherOrGroup] Failed to connect groupA or groupB for either or group (" + eitherOrGroup.name + ")");
				foundErrors = true;
			}
			else
			{
				// now set the root categories
				if(eitherOrGroup.groupA.bundleParts.Count > 0)
				{
					// The root category is the category of the first part listed in the bundle. An
					// empty bundle or an unknown part id leaves it unset, which counts as an error
					// below.
					PartInformation part = PartInformation.GetPartInformation(eitherOrGroup.groupA.bundleParts[0].id);
					if(part != null)
					{
						eitherOrGroup.rootCategoryA = part.category;
					}
				}
				if(eitherOrGroup.groupB.bundleParts.Count > 0)
				{
					PartInformation part = PartInformation.GetPartInformation(eitherOrGroup.groupB.bundleParts[0].id);
					if(part != null)
					{
						eitherOrGroup.rootCategoryB = part.category;
					}
				}
				if(eitherOrGroup.rootCategoryA == null || eitherOrGroup.rootCategoryB == null)
				{
					Debug.LogWarning("[EitherOrGroup] Failed to find root category for groupA or groupB for either or group (" + eitherOrGroup.name + ")");
					foundErrors = true;
				}
			}
		}
		return !foundErrors;
	}
	
	
	public static bool LoadFromXml(string _content, List<int> _bundleIds)
	{
		Debug.Log("[EitherOrGroup] Loading either or groups\n" + _content);
		XmlNode rootNode = XML.LoadRootXmlNode(_content, "EitherOrGroups");
		if(rootNode == null)
		{
			return false;
		}
		
		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "EitherOrGroup"))
			{
				continue;
			}
			
			EitherOrGroup newEitherOrGroup = new EitherOrGroup();
			if(node.Attributes["name"] == null || node.Attributes["bundleAId"] == null || node.Attributes["bundleBId"] == null)
			{
				continue;
			}
			newEitherOrGroup.name = node.Attributes["name"].Value;
			// int.TryParse writes 0 on failure, so an unparsable id becomes 0 and still passes the
			// non-negative check below.
			if(!int.TryParse(node.Attributes["bundleAId"].Value, out newEitherOrGroup.groupAId))
			{
				Debug.LogWarning("[PartInformation] Unable to parse group A bundle id " + node.Attributes["bundleAId"].Value + " for part " + newEitherOrGroup.name);
				
			}
			if(!int.TryParse(node.Attributes["bundleBId"].Value, out newEitherOrGroup.groupBId))
			{
				Debug.LogWarning("[PartInformation] Unable to parse group A bundle id " + node.Attributes["bundleBId"].Value + " for part " + newEitherOrGroup.name);
				
			}
			// Only groups with both ids non-negative are kept. Their ids are added to _bundleIds
			// once each, so the caller can load those bundles before SetBundleInformation.
			if(newEitherOrGroup.groupAId >= 0 && newEitherOrGroup.groupBId >=0 )
			{
				if(!_bundleIds.Contains(newEitherOrGroup.groupAId))
				{
					_bundleIds.Add(newEitherOrGroup.groupAId);
				}
				if(!_bundleIds.Contains(newEitherOrGroup.groupBId))
				{
					_bundleIds.Add(newEitherOrGroup.groupBId);
				}
				eitherOrGroups.Add(newEitherOrGroup);
			}
			
			
		}
		return true;
	}
	#endregion

}
