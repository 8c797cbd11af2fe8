using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Serialization;

/// <summary>
/// Offers two alternative bundles of an EitherOrGroup inside an explode view. The bundle that is
/// not on the gun is built as loose scratch parts. Pressing its button commits it to the gun when
/// the group is exited.
/// </summary>
[RequireComponent(typeof(ExplodeGroup))]
public class EitherOrExplodeGroup : MonoBehaviour
{
	public string eitherOrGroupName;
	public string commonRootPartCategoryName;

	[Serializable]
	public class EitherOrButton
	{
		public ExplodeButton button;
		public ExplodeButton bundleButton;
		public string buttonCategory;
	};

	public EitherOrButton eitherOrButton1;
	public EitherOrButton eitherOrButton2;

	private EitherOrGroup eitherOrGroup;

	private EitherOrButton eitherOrButton;
	private bool addGroupToGunOnExit = false;

	private BundleInformation scratchBundle;
	private BundleInformation originalBundle;

	private GunModelPart[] scratchParts;
	private GunModel originalGun;
	
	/// <summary>
	/// Called by ExplodeGroup only when a current gun exists. It returns early without changing
	/// anything if the group name, the ExplodeGroup or the common root part is missing.
	/// </summary>
	public void EnteredExplodeGroup(List<GameObject> _explodeNodes)
	{
		if (eitherOrGroupName == null)
		{
			return;
		}

		ExplodeGroup explodeGroup = gameObject.GetComponent<ExplodeGroup>();
		if (explodeGroup == null)
		{
			return;
		}

		// A press from an earlier visit must not commit anything on this visit, so every entry
		// starts uncommitted.
		addGroupToGunOnExit = false;

		// Find the root node that each part can be attached onto
		GunModelPart commonRootPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));
		if (commonRootPart == null)
		{
			return;
		}

		// If neither bundle has a root part that mounts on the common root, both button pairs are
		// hidden. The main buttons must be assigned; the bundle buttons are optional.
		if (!EitherOrFitsInCurrentGun())
		{
			if (eitherOrButton1.bundleButton != null)
			{
				eitherOrButton1.bundleButton.gameObject.SetActive(false);
			}
			eitherOrButton1.button.gameObject.SetActive(false);

			if (eitherOrButton2.bundleButton != null)
			{
				eitherOrButton2.bundleButton.gameObject.SetActive(false);
			}
			eitherOrButton2.button.gameObject.SetActive(false);
			return;
		}

		// The field stays set only after a committing exit, because a non-committing exit clears
		// it. Reaching this branch means the last visit added the scratch bundle to a copy of the
		// gun.
		if (eitherOrGroup != null) // Returning back into the explode group
		{
			Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - returning into the explode group");

			GunModel gun = GunModel.currentGun;

			// Determine if the current parts in the scene would collide with the incoming bundle if added
			bool gunWouldCollide = false;
			// A non-scratch part in one of the committed bundle's categories means those parts
			// were replaced after the commit.
			foreach (BundlePart bundlePart in scratchBundle.bundleParts)
			{
				GunModelPart partInSceneConflict = gun.GetCategoryPart(bundlePart.part.category);
				if (partInSceneConflict != null && !partInSceneConflict.isScratchPart)
				{
					gunWouldCollide = true;
					break;
				}
			}

			// Remove the old scratch bundle, and swap the original bundle as the scratch bundle
			if (gunWouldCollide)
			{
				Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - Scratch bundle changed");

				// Remove the scratch model and clear out the original gun. We are going to completely discard both
				// this means, we want to start fresh, also wipe out the original gun.
				if (originalGun != null)
				{
					Destroy(originalGun.gameObject);
				}
				originalGun = null;

				// Flip the order of the bundles, so that the second becomes the active bundle
				BundleInformation swapBundle = scratchBundle;
				scratchBundle = originalBundle;
				originalBundle = swapBundle;
			}
			else if (originalGun != null)
			{
				Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - Scratch bundle did not change");

				// Ok, so we are returning back into the explode group, just restore the original gun
				// The original gun is fine, also the incoming scratch group is not conflicting with the original model
				// so we can safely ditch the scratch model itself and restore the original gun model.
				Destroy(GunModel.currentGun.gameObject);
				GunModel.currentGun = originalGun;
				GunModel.currentGun.Show(true);
				GunModel.currentGun.CalculateTotalMSRP();
			}

			// Reset scratch parts to null
			scratchParts = null;
		}
		else // First time init
		{
			InitializeEitherOrGroup();
		}

		// Determin the currently active either or button
		DeterminEitherOrButton();

		CreateScratchGroup(_explodeNodes);		
	}

	/// <summary>
	/// True as soon as one root part (parentPartIndex -1) names a mount point that exists on
	/// parentPart. An empty list gives false. parentPart must not be null.
	/// </summary>
	private bool BundlePartsFitsInCurrentGun(GunModelPart parentPart, List<BundlePart> parts)
	{
		foreach (BundlePart bundlePart in parts)
		{
			if (bundlePart.parentPartIndex == -1 && parentPart.GetMountPointTransform(bundlePart.part.mountPointName) != null)
			{
				return true;
			}
		}
		return false;
	}

	private bool EitherOrFitsInCurrentGun()
	{
		// Find the root node that each part can be attached onto
		GunModelPart commonRootPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));
		// This local shadows the field, so the check leaves the field untouched. The field still
		// marks whether the group was entered.
		EitherOrGroup eitherOrGroup = EitherOrGroup.GetEitherOrGroup(eitherOrGroupName);

		// See if the root parts of either bundle within the either or group can be mounted onto the gun
		if (BundlePartsFitsInCurrentGun(commonRootPart, eitherOrGroup.groupA.bundleParts))
		{
			return true;
		}

		if (BundlePartsFitsInCurrentGun(commonRootPart, eitherOrGroup.groupB.bundleParts))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Picks the bundle that is not on the gun as the scratch bundle. If either group is null, the
	/// method returns with the field set but no bundles chosen.
	/// </summary>
	private void InitializeEitherOrGroup()
	{
		eitherOrGroup = EitherOrGroup.GetEitherOrGroup(eitherOrGroupName);
		if (eitherOrGroup.groupA == null || eitherOrGroup.groupB == null)
		{
			return;
		}

		// Initial state, default to group A as the scratchBundle
		scratchBundle = eitherOrGroup.groupA;
		originalBundle = eitherOrGroup.groupB;

		// If the current gun is missing a group B root part, take this as the sign to switch defaults
		// need to check the root part so that we only check the barrel here and not any upper receiver part since via caseswap
		// you can have a completely different kind of upper attached
		foreach (BundlePart bundlePart in originalBundle.bundleParts)
		{
			if (bundlePart.parentPartIndex == -1 && GunModel.currentGun.GetCategoryPart(bundlePart.part.category) == null)
			{
				scratchBundle = eitherOrGroup.groupB;
				originalBundle = eitherOrGroup.groupA;
				break;
			}
		}
	}

	/// <summary>
	/// Matches a button pair by comparing its buttonCategory with the scratch bundle's category
	/// name. With no match the field stays null, and ButtonPressed then ignores every press.
	/// </summary>
	private void DeterminEitherOrButton()
	{
		eitherOrButton = null;
		
		// Determine current either or button
		if (eitherOrButton1.buttonCategory.Equals(scratchBundle.category.name))
		{
			eitherOrButton = eitherOrButton1;
		}
		else if (eitherOrButton2.buttonCategory.Equals(scratchBundle.category.name))
		{
			eitherOrButton = eitherOrButton2;
		}
		else
		{
			Debug.Log("[EitherOrExplodeGroup] Is not setup for the specified either or group (namely the buttons) " + scratchBundle.category.name);
			return;
		}
	}

	/// <summary>
	/// Builds one GunModelPart per bundle part and attaches the bundle root under the explode node
	/// whose name equals its category name.
	/// </summary>
	private void CreateScratchGroup(List<GameObject> _explodeNodes)
	{
		// Find the root node that each part can be attached onto
		GunModelPart commonRootPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));

		if (BundlePartsFitsInCurrentGun(commonRootPart, scratchBundle.bundleParts.ToList()))
		{
			int totalParts = scratchBundle.bundleParts.Count;
			BundlePart[] partsSorted = new BundlePart[totalParts];

			// Scratch bundle parts need to be sorted to be iterated through correctly
			foreach (BundlePart bundlePart in scratchBundle.bundleParts)
			{
				// Bundle indices are 1-based and must be exactly 1..Count with no repeats.
				// Otherwise this goes out of range, or leaves a null slot that fails at the next
				// loop.
				partsSorted[bundlePart.index - 1] = bundlePart;
			}

			// Shorthand properly indexed array
			scratchParts = new GunModelPart[totalParts];

			// Get ALL of the scratch parts loaded
			foreach (BundlePart bundlePart in partsSorted)
			{
				// Parents are looked up by the 1-based parentPartIndex, so a parent must have a
				// lower index than its child to exist already. For example, index 2 with parent 1
				// attaches scratchParts[1] to scratchParts[0].
				int index = bundlePart.index - 1;

				// Note the bundle might not exist, see buttons hidden if it's null
				scratchParts[index] = GunModelPart.CreateInstance("ScratchBundlePart_" + bundlePart.id);

				// A part that fails to create leaves its slot null. Every later pass over
				// scratchParts skips null slots.
				if (scratchParts[index] == null)
				{
					continue;
				}

				// make this a scratch part so its not destroyed/unloaded when the part next is started to be selected on
				scratchParts[index].isScratchPart = true;

				// Add defaults as if it were a normal bundle
				scratchParts[index].SetPartInfo(bundlePart.part, true);

				scratchParts[index].LoadPrefab();
				if (bundlePart.parentPartIndex > 0)
				{
					scratchParts[index].SetParentPart(scratchParts[bundlePart.parentPartIndex - 1], scratchParts[index].partInfo.mountPointName);
				}
			}

			// Parent the very first part under the correct explode node for the scratch bundle node
			foreach (GameObject obj in _explodeNodes)
			{
				// Only index 1, slot 0, is placed under an explode node; the other parts follow
				// through their parent links.
				if (scratchParts[0] != null && obj.name.Equals(scratchParts[0].partInfo.category.name))
				{
					SceneUtils.ParentAndResetTransform(scratchParts[0].transform, obj.transform);
				}
			}
		}
	}

	/// <summary>
	/// With a pending press, the scratch bundle is committed onto a copy of the gun. Otherwise the
	/// scratch parts are destroyed and the group is reset.
	/// </summary>
	public void ExitedExplodeGroup()
	{
		if (eitherOrGroup == null)
		{
			return; // Was not entered
		}

		// We ONLY destroy the scratch group if we didn't signal for it to be added to the current gun via addGroupToGunOnExit
		if (addGroupToGunOnExit)
		{
			Debug.Log("[EitherOrExplodeGroup] addGroupToGunOnExit");

			addGroupToGunOnExit = false;

			Category rootCategory = Category.GetCategory(commonRootPartCategoryName);

			// Remember the original gun, so we can restore it if the scratch bundle doesn't get changed dynamically during explode
			originalGun = GunModel.currentGun;
			// The gun is returned to its normal layout before copying, so the copy starts from the
			// compacted hierarchy.
			originalGun.MoveToNormalPosition(true); // Try to move the original gun to have clean compacted hierarchy

			// Now copy the gun, and use it as the current scratch area for this explode group
			GunModel.currentGun = originalGun.CreateCopy();

			// Hide the original gun, but don't remove it, it must be left for reversion of original scratch bundle
			originalGun.Show(false);

			GunModel gun = GunModel.currentGun;

			// Remove the OTHER parts now from the scene, (while keeping their refs) so they can be restored when group reverts
			foreach (BundlePart bundlePart in originalBundle.bundleParts)
			{
				// Remove the part from the current gun, must also hide the part so that it is not visible in the scene
				GunModelPart partInSceneConf = gun.GetCategoryPart(bundlePart.part.category);
				if (partInSceneConf != null)
				{
					partInSceneConf.ShowPart(false); // remove the part from the scene
					gun.RemovePart(partInSceneConf);
				}
			}

			// Now add in the scratch parts
			foreach (GunModelPart scratchPart in scratchParts)
			{
				if (scratchPart == null)
				{
					continue; // Skip missing parts which could potentially be null (button will be hidden to indicate this)
				}

				// Add the part as part of the current gun, don't specify the parent since this node is currently INVALID
				// in this temporary state. Not all of the explode nodes have the gun root since the TARGET gun is the initial
				// parenting hierarchy.
				gun.AddGunModelPart(scratchPart);
			}

			// Only if the current bundle group has parts setup, repair the hierarchy
			if (scratchParts[0] != null)
			{
				// Lastly, set the correct parent between the scratch bundle and the current gun
				GunModelPart scratchRoot = gun.GetCategoryPart(rootCategory);
				scratchParts[0].SetParentPart(scratchRoot);
			}

			// The scratch parts now belong to the current gun
			scratchParts = null;
		}
		else
		{
			if (scratchParts == null)
			{
				return; // Was not entered
			}

			for (int i = 0; i < scratchParts.Length; i++)
			{
				if (scratchParts[i] == null)
				{
					continue;
				}

				GunModel.currentGun.RemovePart(scratchParts[i]);

				// This is a deep destroy it will remove and destroy both the game object & the prefab
				scratchParts[i].Destroy();
			}

			scratchParts = null;

			// Clearing this on the discard path makes the next entry initialise again, while the
			// commit path keeps it so the next entry takes the returning branch.
			eitherOrGroup = null;
		}

	}

	/// <summary>
	/// Either button of the active pair counts as a press. Nothing changes until ExitedExplodeGroup
	/// runs.
	/// </summary>
	public void ButtonPressed(ExplodeButton _pressedButton)
	{
		if (eitherOrButton == null || (eitherOrButton.button != _pressedButton && eitherOrButton.bundleButton != _pressedButton))
		{
			return;
		}
		addGroupToGunOnExit = true;
	}
}
