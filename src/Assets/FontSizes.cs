/*
 * Holds the small, medium and large font sizes for one screen resolution, ordered by resolution.
 */
using System;

[System.Serializable]
public class fontSizes : IComparable
{
	public int resolution;
	
	public int small;
	public int medium;
	public int large;
	
	public fontSizes(int _resolution, int _small, int _medium, int _large)
	{
		resolution = _resolution;
		small = _small;
		medium = _medium;
		large = _large;
	}
	
	/// <summary>
	/// Compares by resolution only, so entries with equal resolutions compare as 0.
	/// </summary>
	int IComparable.CompareTo(object obj) 
    {
		fontSizes nObj = (fontSizes)obj;
		
		if (resolution < nObj.resolution)
		{
			return -1;
		}
		
		if (resolution > nObj.resolution)
		{
			return 1;
		}
		
		return 0;
	}
}
