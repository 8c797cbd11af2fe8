/*
 * Stores a mount point transform, the gun part it belongs to and an optional rail type, along with
 * a yaw angle snapped to 5-degree steps. The yaw is set from the local rotation at construction
 * and can be recomputed later relative to another rotation.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MountInformation {
	public Transform mountPoint;
	public float rotation;
	public GunModelPart modelPart;
	public string railMountPointType = string.Empty;
	
	public MountInformation(Transform _mountPoint, GunModelPart _modelPart, string _railType = "") {
		mountPoint = _mountPoint;
		if(mountPoint == null) {
			return;
		}
		modelPart = _modelPart;
		railMountPointType = _railType;
		rotation = round(mountPoint.localRotation.eulerAngles.y);
	}
	
	/// <summary>
	/// Snaps to the nearest multiple of 5: 47 / 5 = 9.4, which rounds to 9, so the result is 45.
	/// </summary>
	private float round(float _in) {
		return Mathf.Round(_in/5f)*5f;
	}
	
	public void UpdateRotation(Quaternion _inverse) {
		Quaternion relativeRotation = _inverse*mountPoint.rotation;
		rotation = round(relativeRotation.eulerAngles.y);
		// Keeps the angle in [0, 360). For example, a yaw of 358 snaps to 360 and wraps to 0.
		if(rotation >= 360) {
			rotation-=360;
		}
		if(rotation<0) {
			rotation+=360;
		}
	}
	
	public bool AlwaysOn() {
		switch(modelPart.partInfo.category.name) {
			case "MuzzleDevice":
				return true;
			default:
				return false;
		}
	}
}
