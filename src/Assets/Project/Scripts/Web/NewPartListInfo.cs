/*
 * Plain data record for one listed part or bundle, with public fields and an image texture.
 */
using UnityEngine;
using Newtonsoft.Json;

public class NewPartListInfo
{
	public string name;
	public int id;
	public string desc;
	public string category;
	public Manufacturer manufacturer;
	public string fileName;
	public bool isBundle;
	public Texture2D image;
}
