using UnityEngine;

/// <summary>
/// Finds the scene's nodes that hold the gun, the part info model and the accessories, and parents objects to them.
/// </summary>
public static class SceneUtils
{
	public const string GunModelNodeName = "GunModel_Node";
	public const string PartInfoNodeName = "PartInfo_Node";
	public const string AccessoriesFloatAreaNodeName = "AccessoriesFloatArea_Node";
	public const string AccessorySpawnPointPrefix = "AccessorySpawnPoint_";

	/// <summary>
	/// Parents _child to _parent (the scene root when null) and resets its local position, rotation and scale
	/// </summary>
	public static void ParentAndResetTransform(Transform _child, Transform _parent)
	{
		_child.parent = _parent;
		_child.localPosition = Vector3.zero;
		_child.localRotation = Quaternion.identity;
		_child.localScale = Vector3.one;
	}

	public static Transform GetGunModelNodeTransform()
	{
		return FindTransform(GunModelNodeName);
	}

	public static Transform GetPartInfoNodeTransform()
	{
		return FindTransform(PartInfoNodeName);
	}

	public static Transform GetAccessoriesFloatAreaTransform()
	{
		return FindTransform(AccessoriesFloatAreaNodeName);
	}

	/// <summary>
	/// Where a new accessory of that category appears in the float area
	/// </summary>
	public static Transform GetAccesorySpawnPoint(string _category)
	{
		return FindTransform(AccessorySpawnPointPrefix + _category);
	}

	public static void SetLayerRecursively(Transform _transform, int _layer)
	{
		_transform.gameObject.layer = _layer;
		foreach (Transform child in _transform)
		{
			SetLayerRecursively(child, _layer);
		}
	}

	private static Transform FindTransform(string _name)
	{
		GameObject node = GameObject.Find(_name);
		if (node == null)
		{
			Debug.LogWarning("[SceneUtils] Unable to find " + _name + " in the scene");
			return null;
		}
		return node.transform;
	}
}
