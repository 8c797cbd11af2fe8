/*
 * Loads rail types, each with a spacing and a mount point name, from XML into a shared static
 * list. It then turns a begin/end transform pair into a row of evenly spaced mount point
 * transforms along a rail. LoadFromXML must fill RailInfo before CreateRailInformation or
 * GetMountPointName can find any type. The begin and end transforms are renamed and reused as the
 * first and last points, and every point in between is a clone of begin.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using System;
using System.Xml;

/// <summary>
/// One rail type's XML entry. A spacing of 0 means the rail gets no intermediate points.
/// </summary>
public class RailInfo_Data {
	public string RailType;
	public float RailSpacing;
	public string MountPtName;
	public RailInfo_Data() {
		RailType = string.Empty;
		RailSpacing = 0f;
		MountPtName = string.Empty;
	}
}

[System.Serializable]
public class RailInformation {
	public string name;
	public string mountType;
	public string type;
	public List<Transform> mountPoints;
	public float rotation;
	
	private const float railTolerance = 0.01f;
	
	public GunModelPart part;
	
	/// <summary>
	/// Shared by every rail and only ever appended to. If the same type appears twice,
	/// GetMountPointName returns the first match while CreateMountPoints uses the last.
	/// </summary>
	public static List<RailInfo_Data> RailInfo = new List<RailInfo_Data>();
	
	public RailInformation() {
		name = null;
		type = "PIC";
		mountPoints = null;
		rotation = 0f;
	}

	public void DetachMountPoints() {
		if(mountPoints == null) {
			return;
		}
		foreach(Transform mountPt in mountPoints) {
			SceneUtils.ParentAndResetTransform(mountPt, null);
		}
	}
	
	public static string GetMountPointName(string _type) {
		foreach(RailInfo_Data d in RailInfo) {
			if(d.RailType == _type) {
				return d.MountPtName;
			}
		}
		Debug.LogWarning("[RailInformation] Unsupported rail type "+_type);
		return "RAIL_INVALID";
	}
	
	public static RailInformation CreateRailInformation(GunModelPart _part, string _name, string _type, Transform _begin, Transform _end) {
		if(_part == null || _begin == null || _end == null) {
			return null;
		}
	
		// Forces both ends to unit scale, with a warning, so they match the clones, which are also
		// given unit scale.
		if(_begin.localScale!=Vector3.one || _end.localScale!=Vector3.one) {
			Debug.LogWarning("[RailInformation] "+_part.name+" "+_name+" has an invalid scale on Begin: "+_begin.name+" or End: "+_end.name);
			_begin.localScale = Vector3.one;
			_end.localScale = Vector3.one;
		}
		
		List<Transform> mtPts = CreateMountPoints(_name, _type, _begin, _end, _part.name);
		if(mtPts == null) {
			Debug.LogWarning("[RailInformation] Unable to create list of mount points "+_name);
			return null;
		}
		// The rotation is begin's local yaw rounded to a whole degree, not snapped to 5 degrees as
		// in MountInformation.
		return new RailInformation{	
			name = _type+"_"+_name, 
			mountType = "RAIL_"+_type, 
			part = _part, 
			type = _type,
			rotation = Mathf.Round(_begin.localRotation.eulerAngles.y), 
			mountPoints = mtPts
		};
	}
	
	public static List<Transform> CreateMountPoints(string _name, string _type, Transform _begin, Transform _end, string _objectName) {	
		float railSpacing = 0f;
		foreach(RailInfo_Data d in RailInfo) {
			if(d.RailType == _type) {
				railSpacing = d.RailSpacing;
			}
		}
	
		List<Transform> ret = new List<Transform>();
		
		Vector3 p0 = _begin.localPosition;
		Vector3 p1 = _end.localPosition;
		Vector3 delta = p1-p0;
		float distance = delta.magnitude;
		
		string prefix = "RAIL_"+_type+"_"+_name+"_";
		
		_begin.name = prefix+"001";
		ret.Add(_begin);
		
		// An unknown type, a zero spacing or a rail shorter than one step destroys the end
		// transform and leaves a single point.
		if(distance < railSpacing || railSpacing <= 0f) {
			GameObject.Destroy(_end.gameObject);
			return ret;
		}
		
		Transform parent = _begin.parent;
		Vector3 increment = delta.normalized*railSpacing;
		
		Vector3 cur = p0 + increment;
		int count = 2;
		// Clones are added while more than one spacing, less a 0.01 tolerance, remains before the
		// end. With spacing 1 and distance 3.5, clones go at 1 and 2; at 3 only 0.5 remains, so
		// the end becomes 004 and the last gap is 1.5. The tolerance lets a distance of exactly 3
		// place a clone at 2.
		while(Vector3.Distance(cur, p1) > railSpacing-railTolerance) {
			GameObject mountPoint = (GameObject)GameObject.Instantiate(_begin.gameObject);
			mountPoint.transform.parent = parent;
			mountPoint.transform.localScale = Vector3.one;
			mountPoint.transform.localRotation = _begin.localRotation;
			mountPoint.transform.localPosition = cur;
			mountPoint.name = prefix+count.ToString("D3");
			ret.Add(mountPoint.transform);
			count++;
			cur+=increment;
		}	
		_end.name = prefix+count.ToString("D3");
		ret.Add(_end);
		
		return ret;
	}
	
	public static bool LoadFromXML(string _content) {
		XmlNode doc = XML.LoadRootXmlNode(_content, "RailInfo");
		if(doc == null) {
			return false;
		}
		
		foreach(XmlNode oNode in doc.ChildNodes) {
			if(XML.InvalidXmlNode(oNode, "Rail")) {
				continue;
			}
			
			// A Rail element without a type aborts the load with false, but rails read before it
			// stay in RailInfo.
			if(oNode.Attributes["type"]==null) {
				return false;
			}
			RailInfo_Data newData = new RailInfo_Data();
			newData.RailType = oNode.Attributes["type"].Value;
			if(oNode.Attributes["spacing"]!=null) {
				// An unparsable spacing is only logged. TryParse leaves it at 0, so that rail gets
				// no intermediate points.
				if(!float.TryParse(oNode.Attributes["spacing"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out newData.RailSpacing)) {
					Debug.LogWarning("[RailInformation] Unable to parse rail spacing for rail "+newData.RailType);
				}
			}
			if(oNode.Attributes["mountPtName"]!=null) {
				newData.MountPtName = oNode.Attributes["mountPtName"].Value;
			}
			RailInfo.Add(newData);
		}	
		return true;
	}
}
