using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// One explode screen. Its buttons are re-filtered against the current gun and caliber on every
/// entry.
/// </summary>
public class ExplodeGroup : MonoBehaviour
{
	private ExplodeButton[] buttons;
	private ExplodeCamera explodeCamera;
	public List<GameObject> explodeNodes = new List<GameObject>();

	private EitherOrExplodeGroup eitherOrExplodeGroup;

	private R700ExplodeGroup r700ExplodeGroup;
	
	public List<string> hiddenPartCategories = new List<string>();

	public void Awake()
	{
		// Find our explode buttons
		buttons = gameObject.GetComponentsInChildren<ExplodeButton>();
		explodeCamera = gameObject.GetComponentInChildren<ExplodeCamera>();

		// Finalize explode setup
		foreach (ExplodeButton button in buttons)
		{
			button.SetExplodeGroup(this);
		}

		eitherOrExplodeGroup = gameObject.GetComponent<EitherOrExplodeGroup>();
		r700ExplodeGroup = gameObject.GetComponent<R700ExplodeGroup>();

		foreach (ExplodeButton button in buttons)
		{
			Debug.Log("[ExplodeGroup] ExplodeButton " + button.name);
		}

		if (explodeCamera == null)
		{
			Debug.Log("[ExplodeGroup] Failed to find explode camera information");
		}

		OnAwake();
	}

	public virtual void OnAwake()
	{

	}

	public IEnumerator EnterExplodeCoroutine()
	{
		if (buttons != null)
		{
			if (r700ExplodeGroup != null)
			{
				r700ExplodeGroup.EnteredExplodeGroup(explodeNodes);
			}

			// First - Check the extra properties, see if we can hide the button safely using parts that already exist
			// for a specific caliber. You can specify the button via a required sub part OR via subcategory + the gun
			// caliber.
			// NOTE: this means originally in the given models the button is available on the screen originally ergo you
			// need this to hide the button when it doesn't apply.
			List<ExplodeButton> buttonsToHide = new List<ExplodeButton>();
			// A button with required subcategories stays visible if any one of them can attach.
			// Earlier iterations may attach default parts, which changes this answer for later
			// buttons.
			foreach (ExplodeButton button in buttons)
			{
				// See if the button should show based after we check extra properties for the button
				if (GunModel.currentGun != null && button.ExtraButtonProperties.requiredSubCategories.Count > 0)
				{
					bool bAllowUseButton = false; // Initially false (since it requires sub categories)

					// Have to enumerate every time, it might get updated within this loop itself from most recent changes (earlier in list)
					foreach (string subCategoryName in button.ExtraButtonProperties.requiredSubCategories)
					{
						Category subCategory = Category.GetCategory(subCategoryName);
						if (subCategory != null && GunModel.currentGun.CanAttachCategory(subCategory))
						{
							bAllowUseButton = true;
							break;
						}
					}

					if (!bAllowUseButton)
					{
						button.gameObject.SetActiveRecursively(false);
						continue;
					}
				}

				// The button is optional (has optional part category and parent category) and is marked to be hidden in the current
				// caliber that we are entering, so make the button invisible
				if (GunModel.currentGun != null && button.optionalPartCategory != null && button.optionalPartCategory.Length > 0
					&& button.parentCategoryOfOptionalPart != null && button.parentCategoryOfOptionalPart.Length > 0)
				{
					// Determine the parent part of the category we are trying to attach an optional part to
					Category parentPartCategory = Category.GetCategory(button.parentCategoryOfOptionalPart);

					if (parentPartCategory == null)
					{
						Debug.LogWarning("[ExplodeGroup] Could not find specified parent part category \"" + button.parentCategoryOfOptionalPart + "\"");
						continue;
					}

					bool hide = false;

					switch (GunModel.activeCaliber.calSize)
					{
						case Caliber.Diameter.cal223rem:
							hide = button.ExtraButtonProperties.hiddenIn223;
							break;
						case Caliber.Diameter.cal22lr:
							hide = button.ExtraButtonProperties.hiddenIn22;
							break;
						case Caliber.Diameter.cal300blk:
							hide = button.ExtraButtonProperties.hiddenIn300;
							break;
						case Caliber.Diameter.cal65grendel:
							hide = button.ExtraButtonProperties.hiddenIn65;
							break;
						case Caliber.Diameter.cal68spc:
							hide = button.ExtraButtonProperties.hiddenIn68;
							break;
						case Caliber.Diameter.cal9mm:
							hide = button.ExtraButtonProperties.hiddenIn9;
							break;
						case Caliber.Diameter.cal308Win:
							hide = button.ExtraButtonProperties.hiddenIn308;
							break;
						case Caliber.Diameter.cal65cm:
							hide = button.ExtraButtonProperties.hiddenIn65cm;
							break;
						case Caliber.Diameter.cal308GII:
							hide = button.ExtraButtonProperties.hiddenIn308GII;
							break;
						case Caliber.Diameter.cal545x39:
							hide = button.ExtraButtonProperties.hiddenIn545x39;
							break;
						case Caliber.Diameter.cal762x39:
							hide = button.ExtraButtonProperties.hiddenIn762x39;
							break;
						case Caliber.Diameter.cal300wm:
							hide = button.ExtraButtonProperties.hiddenIn300wm;
							break;
					}

					// Using an optional button - e.g. buffer pack which doesn't really exist in all the explode images
					// but can be attached with barless
					if( hide || !GunModel.currentGun.CanAttachOptionalPart(button.optionalPartCategory, parentPartCategory))
					{
						button.gameObject.SetActiveRecursively(false);
						continue;
					}
					else
					{
						// Kind of hacky, but its simple, any buttons that are hidden when we use our optional part in this scene go onto a list for post processing
						foreach (ExplodeButton hiddenBySceneButton in button.ExtraButtonProperties.HidesButtons)
						{
							buttonsToHide.Add(hiddenBySceneButton);
						}

						// Add the default part for this category if missing and has not been hidden in this caliber
						yield return StartCoroutine(GunModel.currentGun.AttachDefaultPartIfMissing(button.optionalPartCategory, parentPartCategory));
						continue;
					}
				}
			}

			// Finish up buttons to hide that should be hidden after both button properties are evaluated
			foreach (ExplodeButton buttonToHide in buttonsToHide)
			{
				buttonToHide.gameObject.SetActiveRecursively(false);
			}
		}

		if (explodeCamera != null)
		{
			CameraManager.SetOrbitTargetFromTransform(explodeCamera.transform, explodeCamera.initial, explodeCamera.minimum, explodeCamera.maximum);
			CameraManager.TransitionToTarget("ExplodeTransition", CustomCameraMode.LimitedOrbit, true);
		}

		// For usability we allow the explode screens to be used before any gun assembly has been build up
		if (GunModel.currentGun == null)
		{
			yield break;
		}

		// Scratch parts must exist and be placed under their explode node before the gun is moved
		// to the nodes.
		if (eitherOrExplodeGroup != null)
		{
			eitherOrExplodeGroup.EnteredExplodeGroup(explodeNodes);
		}

		// Select the gun into the right positions
		if (explodeNodes != null && explodeNodes.Count > 0)
		{
			GunModel.currentGun.MoveToExplodeNodes(explodeNodes, hiddenPartCategories);
		}
		else
		{
			GunModel.currentGun.MoveToNormalPosition();
		}
	}


	/// <summary>
	/// Everything is reactivated on each entry, so buttons hidden on a previous visit are judged
	/// again.
	/// </summary>
	public virtual void EnterExplodeGroup()
	{
		gameObject.SetActiveRecursively(true);

		StartCoroutine(EnterExplodeCoroutine());
	}

	public virtual void ExitExplodeGroup()
	{
		if (GunModel.currentGun == null)
		{
			gameObject.SetActiveRecursively(false);
			return; // This could happen when the gun has not been built yet
		}

		// The either-or group commits or discards its parts before the gun is moved back, so
		// committed parts take part in that move.
		if (eitherOrExplodeGroup != null)
		{
			eitherOrExplodeGroup.ExitedExplodeGroup();
		}
		if (r700ExplodeGroup != null)
		{
			r700ExplodeGroup.ExitedExplodeGroup();
		}


		GunModel.currentGun.MoveToNormalPosition();

		gameObject.SetActiveRecursively(false);
	}

	public void ButtonPressed(ExplodeButton _pressedButton)
	{
		if (eitherOrExplodeGroup != null)
		{
			eitherOrExplodeGroup.ButtonPressed(_pressedButton);
		}
		if (r700ExplodeGroup != null)
		{
			r700ExplodeGroup.ButtonPressed(_pressedButton);
		}
	}
}
