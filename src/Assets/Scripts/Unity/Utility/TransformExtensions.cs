using System;
using Unity.IO.Compression;
using UnityEngine;

public static class UnityExtensions
{
	/// <summary>
	/// Checks direct children first, then searches each child's subtree in order. A deep match
	/// under an earlier child therefore wins over a shallower one under a later child.
	/// </summary>
	public static Transform BreadthFirstSearch(this Transform parent, string childName)
	{
		Transform c = parent.Find(childName);//.Find(), is not recusive. so if we can find some joy...
		if (c != null)
			return c;
		
		foreach(Transform child in parent) 
		{
			c = BreadthFirstSearch(child, childName);
			if (c != null)
				return c;
		}
		// It's ok not to find given item,
		// in which case return nil
		return null;
	}
	
	public static Transform DepthFirstSearch(this Transform parent, string childName)
	{
		foreach(Transform child in parent) 
		{
			// String.Compare is culture-sensitive and case-sensitive. The first match in pre-order
			// is returned.
			if (String.Compare(child.name, childName) == 0)
				return child;
			
			Transform c = DepthFirstSearch(child, childName);
			if (c != null)
				return c;
		}
		// It's ok not to find given item,
		// in which case return nil
		return null;
	}
}
