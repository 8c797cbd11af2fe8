/*
 * Keeps one static instance that gathers every ExplodeGroup under its object, inactive ones
 * included, and looks groups up by GameObject name. Entering marks the matched group as current;
 * exiting runs a group's exit only if it is the current one. Every entry point returns false, null
 * or nothing while there is no instance or no current gun.
 */
using UnityEngine;

public class ExplodeManager : MonoBehaviour
{
	public static ExplodeManager singleton;

	private ExplodeGroup[] explodeGroups;

	private ExplodeGroup currentExplodeGroup;

	public void Awake()
	{
		singleton = this;

		// Find our explode groups
		explodeGroups = gameObject.GetComponentsInChildren<ExplodeGroup>(true);
	}

	public static bool InExplodeGroup(string _explodeGroupName)
	{
		if (singleton == null || singleton.currentExplodeGroup == null || GunModel.currentGun == null)
		{
			return false;
		}

		// Compares names with case-sensitive ordinal string equality.
		return (singleton.currentExplodeGroup.name.Equals(_explodeGroupName));
	}

	public static ExplodeGroup GetExplodeGroup(string _explodeGroupName)
	{
		if (singleton == null || GunModel.currentGun == null)
		{
			return null;
		}

		foreach (ExplodeGroup explodeGroup in singleton.explodeGroups)
		{
			if (!explodeGroup.name.Equals(_explodeGroupName))
			{
				continue;
			}
			// When names repeat, the first group found wins.
			return explodeGroup;
		}
		return null;
	}

	public static void EnterExplodeGroup(string _explodeGroupName)
	{
		Debug.Log("[ExplodeManager] Explode group " + _explodeGroupName);
		if (singleton == null || GunModel.currentGun == null)
		{
			return;
		}

		foreach (ExplodeGroup explodeGroup in singleton.explodeGroups)
		{
			if (!explodeGroup.name.Equals(_explodeGroupName))
			{
				continue;
			}
			// The group's entry runs as a coroutine, which may still be running when it is
			// recorded as current.
			explodeGroup.EnterExplodeGroup();
			singleton.currentExplodeGroup = explodeGroup;
			break;
		}
	}

	public static void ExitExplodeGroup(string _explodeGroupName)
	{
		Debug.Log("[ExplodeManager] Exit Explode group " + _explodeGroupName);
		if (singleton == null || GunModel.currentGun == null)
		{
			return;
		}

		foreach (ExplodeGroup explodeGroup in singleton.explodeGroups)
		{
			if (!explodeGroup.name.Equals(_explodeGroupName))
			{
				continue;
			}
			// Naming a group that is not current skips its exit but still clears the current
			// group.
			if (singleton.currentExplodeGroup == explodeGroup)
			{
				explodeGroup.ExitExplodeGroup();
			}
			singleton.currentExplodeGroup = null;
			break;
		}
	}
}
