using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// Per-caliber flags. hiddenIn* is read only for buttons with an optional part, by ExplodeGroup.
/// optionalIn* switches to the optional categories below. A caliber missing from either switch
/// leaves both flags false.
/// </summary>
[Serializable]
public class ExplodeButtonProperties
{
	public bool hiddenIn22 = false;
	public bool hiddenIn223 = false;
	public bool hiddenIn65 = false;
	public bool hiddenIn68 = false;
	public bool hiddenIn300 = false;
	public bool hiddenIn9 = false;
	public bool hiddenIn308 = false;
	public bool hiddenIn65cm = false;
	public bool hiddenIn308GII = false;
	public bool hiddenIn545x39 = false;
	public bool hiddenIn762x39 = false;
	public bool hiddenIn300wm = false;

	public bool optionalIn22 = false;
	public bool optionalIn223 = false;
	public bool optionalIn65 = false;
	public bool optionalIn68 = false;
	public bool optionalIn300 = false;
	public bool optionalIn9 = false;
	public bool optionalIn308 = false;
	public bool optionalIn65cm = false;
	public bool optionalIn308GII = false;
	public bool optionalIn545x39 = false;
	public bool optionalIn762x39 = false;
	public bool optionalIn300wm = false;

	public string optionalPartCategory = null;
	public string parentCategoryOfOptionalPart = null;

	public List<string> requiredSubCategories;

	public List<ExplodeButton> HidesButtons = new List<ExplodeButton>();
}

public class ExplodeButton : MonoBehaviour
{
	public string eventName;
	public string eventValue;

	public string optionalPartCategory;
	public string parentCategoryOfOptionalPart;

	public string clickAnimation = "EXPLODE_SCALE";
	public AudioClip _ButtonClick;
    string ButtonClickSoundName = "Audio/button-10";

	public ExplodeButtonProperties ExtraButtonProperties = new ExplodeButtonProperties();

	private const float clickAnimationTargetWeight = 1.0f;
	private const float clickAnimationFadeLength = 0.0f;

	private bool playingClickAnimation;
	private Vector3 originalPosition;
	private Vector3 originalRotation;
	private Vector3 originalScale;

	private ExplodeGroup explodeGroup;

	/// <summary>
	/// Clicks arrive through a ColliderClicked placed on every child MeshRenderer. Adding a
	/// collider at the root instead would make hits depend on the viewing angle of the transparent
	/// model.
	/// </summary>
	public void Awake()
	{
		playingClickAnimation = false;

		// Button clicking setup

		// Find ALL childen mesh renders, just add a collider down
		// to all of the mesh renderers. The 3d model must have the right
		// preset structure since we can no longer add mesh collider to root
		// since it's transparent details would be very off depending on the
		// vantage we happen to viewing the transparent model at.

		MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in renderers)
		{
			ColliderClicked clickable = renderer.gameObject.AddComponent<ColliderClicked>();
			clickable.targetExplodeButton = this;
		}

		// The starting transform is recorded so it can be restored after the click animation has
		// moved the button.
		originalPosition = transform.localPosition;
		originalRotation = transform.localRotation.eulerAngles;
		originalScale = transform.localScale;

        if (_ButtonClick == null) 
            _ButtonClick = ( AudioClip ) Resources.Load(ButtonClickSoundName);
	}

	public void SetExplodeGroup(ExplodeGroup _explodeGroup)
	{
		explodeGroup = _explodeGroup;
	}

	public void Clicked()
	{
		Debug.Log("[ExplodeButton] Clicked");
        if (_ButtonClick != null)
            Camera.main.GetComponent<AudioSource>().PlayOneShot(_ButtonClick);

		// With a fade length of 0, the click animation takes full weight at once. A Camera.main
		// with an AudioSource and an Animation on this object are both required.
		GetComponent<Animation>().Blend(clickAnimation, clickAnimationTargetWeight, clickAnimationFadeLength);
		playingClickAnimation = true;
	}

	public void Update()
	{
		// The click acts only once its animation has finished playing, not on the click itself.
		if (this.playingClickAnimation && !this.GetComponent<Animation>().IsPlaying(clickAnimation))
		{
			playingClickAnimation = false;

			transform.localPosition = originalPosition;
			transform.localRotation = Quaternion.Euler(originalRotation);
			transform.localScale = originalScale;

			Debug.Log("[ExplodeButton] ClickedAnimationEnded: " + this.name + " Sending event: " + eventName + " Value:" + eventValue);

			// The explode group is told first, so an either-or press is recorded before any mode
			// change that follows.
			if (explodeGroup != null)
			{
				explodeGroup.ButtonPressed(this);
			}

			if (HandleSpecialEvents())
			{
				return;
			}

			if (eventName != null && eventValue != null)
			{
				ModeManager.ProcessEvent(eventName, eventValue);
			}
		}
	}

	/// <summary>
	/// Returns true when it has entered a select mode itself, so the plain event is not sent as
	/// well.
	/// </summary>
	private bool HandleSpecialEvents()
	{
		// Extra per gun custom actually (controlled via parent explode group)
		bool isGunCustomEvent = false;

		string overrideOptionalCategory = optionalPartCategory;
		string overrideOptionalParentCategory = parentCategoryOfOptionalPart;

		switch (GunModel.activeCaliber.calSize)
		{
			case Caliber.Diameter.cal223rem:
				isGunCustomEvent = ExtraButtonProperties.optionalIn223;
				break;
			case Caliber.Diameter.cal22lr:
				isGunCustomEvent = ExtraButtonProperties.optionalIn22;
				break;
			case Caliber.Diameter.cal300blk:
				isGunCustomEvent = ExtraButtonProperties.optionalIn300;
				break;
			case Caliber.Diameter.cal65grendel:
				isGunCustomEvent = ExtraButtonProperties.optionalIn65;
				break;
			case Caliber.Diameter.cal68spc:
				isGunCustomEvent = ExtraButtonProperties.optionalIn68;
				break;
			case Caliber.Diameter.cal9mm:
				isGunCustomEvent = ExtraButtonProperties.optionalIn9;
				break;
			case Caliber.Diameter.cal308Win:
				isGunCustomEvent = ExtraButtonProperties.optionalIn308;
				break;
			case Caliber.Diameter.cal65cm:
				isGunCustomEvent = ExtraButtonProperties.optionalIn65cm;
				break;
			case Caliber.Diameter.cal308GII:
				isGunCustomEvent = ExtraButtonProperties.optionalIn308GII;
				break;
			case Caliber.Diameter.cal545x39:
				isGunCustomEvent = ExtraButtonProperties.optionalIn545x39;
				break;
			case Caliber.Diameter.cal762x39:
				isGunCustomEvent = ExtraButtonProperties.optionalIn762x39;
				break;
			case Caliber.Diameter.cal300wm:
				isGunCustomEvent = ExtraButtonProperties.optionalIn300wm;
				break;
		}

		// The per-caliber optional categories replace the button's own only when this caliber's
		// optionalIn flag is set.
		if (isGunCustomEvent)
		{
			overrideOptionalCategory = ExtraButtonProperties.optionalPartCategory;
			overrideOptionalParentCategory = ExtraButtonProperties.parentCategoryOfOptionalPart;
		}

		// Special case event, handle it here
		if (overrideOptionalCategory != null && overrideOptionalCategory.Length > 0 && overrideOptionalParentCategory != null && overrideOptionalParentCategory.Length > 0)
		{
			// Determine the parent part of the category we are trying to attach an optional part to
			Category targetParentCategory = Category.GetCategory(overrideOptionalParentCategory);

			if (targetParentCategory != null)
			{
				// This is normally handled via an EnterPartSelect event, but for an optional part by the time the explode
				// screen is revealed, we have already selected the part when entering the explode screen. So the button cannot signal
				// to enter part select screen or bundle select screen, by the time it is pressed, that would be redundant. And thus the
				// part select screen and bundle select screen are to be entered directly instead.
				if (eventName.Equals("EnterPartSelect") && GunModel.currentGun != null)
				{
					GunModelPart earlyParentPart = GunModel.currentGun.GetCategoryPart(targetParentCategory);
					PartSelectMode partSelect = (PartSelectMode)ModeManager.CreateMode(ModeType.PartSelect);
					partSelect.categoryName = eventValue;
					partSelect.SetParentPart(earlyParentPart);
					ModeManager.EnterMode(partSelect);
					return true;
				}
				else if (eventName.Equals("EnterBundleSelect"))
				{
					BundleSelectMode bundleSelect = (BundleSelectMode)ModeManager.CreateMode(ModeType.BundleSelect);
					bundleSelect.categoryName = eventValue;
					ModeManager.EnterMode(bundleSelect);
					return true;
				}
			}
			else
			{
				Debug.LogWarning("[ExplodeButton] HandleSpecialEvents() Could not find specified parent part category \"" + overrideOptionalParentCategory + "\"");
			}
		}

		return false;
	}
}
