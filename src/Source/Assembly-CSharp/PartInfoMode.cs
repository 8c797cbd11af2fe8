/*
 * Shows one part on its own so it can be inspected: the assembled gun is hidden, a fixed camera is
 * set, two UI scenes are filled from `partInfo`, and a copy of the part is loaded under a rotating
 * node. Enter and Resume both run the same setup, and Suspend goes through Exit, so each
 * activation loads the UI and the model fresh and each departure tears them down. LoadUI must run
 * before the LoadModel coroutine, because the coroutine writes the downloaded reticle image into
 * label references that LoadUI captured. While the mode is active, Update turns mouse drags and
 * wheel scrolling into rotation and scale of the part node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PartInfoMode : Mode
{
	public PartInformation partInfo;
	public bool ShowSelectButton = true;
	/// <summary>
	/// Scale factor applied to the part node on every Update. It is kept between `minDistance` and
	/// `maxDistance` and is not reset between visits.
	/// </summary>
	public float ObjectDistance = 1f;
	/// <summary>
	/// Multiplier from scroll-wheel delta to scale change. For example, a delta of 0.001 raises the
	/// scale by 0.1.
	/// </summary>
	public float scaleDistance = 100f;
	public float minDistance = 0.24f;
	public float maxDistance = 1.8f;
	/// <summary>
	/// Multiplier for drag rotation when Shift is not held. Holding Shift applies the raw mouse
	/// delta, which gives finer control.
	/// </summary>
	public float scaleAngle = 5f;

	private const string initialCameraName = "Cam_PART_Info";
	private const string initialSceneName = "PartInfo_Scene";
	private const string partDescriptionScrollName = "PartInfo_Description_PanelScene";
	private const string GearLocker_URL = "https://www.ar15.com/gear-locker/gearLockerItem.html?i=";

	private GunModelPart selectedPart;
	private Transform partInfoNodeTransform;
	private UIScene partInfoScene;
	private UIScene partDescriptionScrollScene;
	private UILabel reticleImage;
	private UIButton reticleButton;

	/// <summary>
	/// Dealer link slots, in the order their elements appear in the scene. It is filled by LoadUI
	/// and emptied by UnloadUI.
	/// </summary>
	private List<UIButton> DealerButtons = new List<UIButton>();

	/// <summary>
	/// Appearance and press event copied from the first `PartInfo_Dealer01` element, so that
	/// UnloadUI can restore every slot to this default.
	/// </summary>
	private Texture2D DealerButton_Default_Nrml;
	private Texture2D DealerButton_Default_Hover;
	private Texture2D DealerButton_Default_Pressed;
	private UIEvent DealerButton_Default_Event;

	public PartInfoMode() : base(ModeType.PartInfo) { }

	public override void Enter()
	{
		base.Enter();
		Debug.Log("[PartInfoMode] Enter()");

		GunModel.currentGun.Show(false);
		GunModel.currentGun.CalculateTotalMSRP();

		SetInitialCamera();
		LoadUI();

		ModeManager.Coroutine(LoadModel());

		state = ModeState.Active;
		InputManager.SetupTouch(1, 0);
	}

	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[PartInfoMode] Suspend()");

		state = ModeState.Suspended;
		Exit();
	}

	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[PartInfoMode] Resume()");

		GunModel.currentGun.Show(false);
		GunModel.currentGun.CalculateTotalMSRP();

		SetInitialCamera();
		LoadUI();

		ModeManager.Coroutine(LoadModel());

		state = ModeState.Active;
	}

	/// <summary>
	/// Leaving is allowed only while the mode is Active, not while it is suspended or already
	/// exiting.
	/// </summary>
	public override bool CanExit()
	{
        Debug.Log("[PartInfoMode] CanExit()");

        return state == ModeState.Active;
    }

	public override void Exit()
	{
		// Calling Destroy on `selectedPart` assumes LoadModel has already run. Enter and Resume
		// start that coroutine synchronously, so it has.
		base.Exit();

		Debug.Log("[PartInfoMode] Exit()");
		state = ModeState.Exitting;

		selectedPart.Destroy();

		GunModel.currentGun.Show(true);

		UnloadUI();
		InputManager.SetupTouch(0, 1);
	}

	public void SetInitialCamera()
	{
		CameraManager.SetTargetFromCameraSettings(initialCameraName);
		CameraManager.SnapToTarget(false);
		CameraManager.StaticMode();
	}

	protected override void LoadUI()
	{
		// Both scenes are loaded before any element is touched, because the loops below read their
		// element lists.
		partInfoScene = UIManager.LoadScene(initialSceneName, false, false);
		partDescriptionScrollScene = UIManager.LoadScene(partDescriptionScrollName, false, false);

		List<string> metadataNames = new List<string>();
		List<string> metadataValues = new List<string>();

		// Collects the extra rows shown beyond the four fixed ones. Entries with a negative
		// `displayOrder`, or with no value for this part, are skipped. The rest keep the
		// `relevantMetadata` order and are not sorted by `displayOrder`.
		foreach (var metadata in partInfo.category.relevantMetadata)
		{
			if (metadata.displayOrder < 0) continue;

			string val = partInfo.GetMetadataValue(metadata.name);
			if (val != null)
			{
				metadataNames.Add(metadata.displayName);
				metadataValues.Add(val);
			}
		}

		foreach (SceneElementInformation sei in partDescriptionScrollScene.elements)
		{
			UIElement el = sei.element;
			if (el.hasText && el.dynamicText && el.name.Equals("Description"))
			{
				el.SetDynamicText(partInfo.GetMetadataValue("Description"));
				UILabel label = (UILabel)el;
				label.RecalculateHeight();
			}
		}
		((UIScrollViewScene)partDescriptionScrollScene).CalculateViewBoundingBox();

		foreach (SceneElementInformation sei in partInfoScene.elements)
		{
			UIElement el = sei.element;

			if (el.name.StartsWith("PartInfo_Dealer01"))
			{
				// Each default is captured only while its field is null, so it is taken from the
				// first Dealer01 seen after a reset.
				if (DealerButton_Default_Nrml == null)
					DealerButton_Default_Nrml = ((UIButton)el).GetDynamicLabel(true, false, false);
				if (DealerButton_Default_Hover == null)
					DealerButton_Default_Hover = ((UIButton)el).GetDynamicLabel(false, true, false);
				if (DealerButton_Default_Pressed == null)
					DealerButton_Default_Pressed = ((UIButton)el).GetDynamicLabel(false, false, true);
				if (DealerButton_Default_Event == null)
					DealerButton_Default_Event = ((UIButton)el).pressEvents[0];

                DealerButtons.Add((UIButton)el);
            }
            else if (el.name.StartsWith("PartInfo_Dealer02")) DealerButtons.Add((UIButton)el);
            else if (el.name.StartsWith("PartInfo_Dealer03")) DealerButtons.Add((UIButton)el);
            else if (el.name.StartsWith("PartInfo_Dealer04")) DealerButtons.Add((UIButton)el);
            else if (el.name.StartsWith("PartInfo_Dealer05")) DealerButtons.Add((UIButton)el);
            else if (el.name.StartsWith("PartInfo_Dealer06")) DealerButtons.Add((UIButton)el);
            else if (el.name.StartsWith("PriceTally") || el.name.StartsWith("PriceTally_TIP") ||
				el.name.StartsWith("BackPack") || el.name.StartsWith("PartInfo_Select"))
			{
				// The same flag controls the price tally, backpack and select elements, so all of
				// them show or hide together.
				if (ShowSelectButton)
				{
					el.hidden = false;
				}
				else
				{
					el.hidden = true;
				}
            }

            bool setDynamicLabel = el.hasText && el.dynamicText;
			switch (el.name)
			{
				case "PartInfo_ReviewNumber":
					break;
				case "PartInfo_ManufacturerLogoFrame":
					if (!partInfo.manufacturer.valid)
						el.hidden = true;
					break;
				case "PartInfo_ManufacturerLogo":
					if (partInfo.manufacturer.valid)
					{
						Texture2D vendorLogoTexture = null;
						if (partInfo.manufacturer != null) vendorLogoTexture = partInfo.manufacturer.GetLogo();

						if (vendorLogoTexture != null)
						{
							el.SetDynamicLabel(vendorLogoTexture, true, true, true);
							el.hidden = false;
						}
						else
						{
							el.hidden = true;
						}
					}
					else
					{
						el.hidden = true;
					}
					break;
				case "PartInfo_Category01":
					if (setDynamicLabel) el.SetDynamicText(partInfo.category.name);
					break;
				case "PartInfo_Field01":
					if (setDynamicLabel) el.SetDynamicText(partInfo.displayName);
					break;
				case "PartInfo_Category02":
					if (setDynamicLabel) el.SetDynamicText("MSRP");
					break;
				case "PartInfo_Field02":
					if (setDynamicLabel) el.SetDynamicText(partInfo.MSRPDisplay);
					break;
				case "PartInfo_Category03":
					if (setDynamicLabel) el.SetDynamicText("Manufacturer");
					break;
				case "PartInfo_Field03":
					if (setDynamicLabel)
					{
						if (partInfo.manufacturer != null)
							el.SetDynamicText(partInfo.manufacturer.name);
					}
					break;
				case "PartInfo_Category04":
					if (setDynamicLabel) el.SetDynamicText("Weight");
					break;
				case "PartInfo_Field04":
					if (setDynamicLabel)
					{
						float weightInOz = partInfo.weight;
						string weightDisplay = null;
						// Weights over 16 oz are split into pounds and ounces. For example, 40 oz
						// gives "2 lbs 8.00 oz". Exactly 16 is not over 16, so it shows as "16.00
						// oz".
						if (weightInOz > 16)
						{
							int wholeLbs = (int)(weightInOz / 16);
							weightDisplay = wholeLbs.ToString("0") + " lbs " + (weightInOz % 16).ToString("0.00") + " oz";
						}
						else
						{
							weightDisplay = weightInOz.ToString("0.00") + " oz";
						}
						el.SetDynamicText(weightDisplay);
					}
					break;
				case "ARF_FORUMS":
					el.hidden = false;
					UIButton gearLockerButton = (UIButton)el;
					// The scene's own press events are replaced with a single LaunchURL event
					// built from the part's `gearLockerID`.
					gearLockerButton.pressEvents.Clear();
					gearLockerButton.pressEvents.Add(new UIEvent("LaunchURL", GearLocker_URL + partInfo.gearLockerID.ToString()));
					break;
				case "PartInfo_ReticleBackdrop":
					reticleButton = (UIButton)el;
					// The backdrop starts hidden unless the reticle image is already loaded.
					// LoadModel shows it later if it downloads the image.
					el.hidden = true;
					if (partInfo.reticleImage != null)
					{
						el.hidden = false;
					}
					break;
				case "PartInfo_Reticle":
					reticleImage = (UILabel)el;
					el.hidden = true;
					if (partInfo.reticleImage != null)
					{
						UILabel label = (UILabel)el;
						label.SetDynamicLabel(partInfo.reticleImage, true, true, true);
						el.hidden = false;
					}
					break;
				case "PartInfo_VendorTitle":
					UILabel title = (UILabel)el;
					if (title != null) title.hidden = partInfo.dealers == null || partInfo.dealers.Count == 0;
					break;
				default:
					// Any other `PartInfo_` text element whose name ends in two digits maps to a
					// metadata row. Rows 01–04 are handled by the cases above, so the suffix is
					// shifted down by 5. For example, `PartInfo_Category07` gets
					// `metadataNames[2]`, and `PartInfo_Field05` gets `metadataValues[0]`. Slots
					// beyond the collected rows are blanked.
					if (setDynamicLabel && el.name.StartsWith("PartInfo_"))
					{
						int len = el.name.Length;
						string suffix = el.name.Substring(len - 2, 2);

						int ord = -1;
						if (int.TryParse(suffix, out ord) == false || ord < 0)
						{
							Debug.LogWarning("[PartInfoMode] Unable to parse int in element name " + el.name);
							break;
						}
						ord -= 5;
						if (el.name.StartsWith("PartInfo_Category"))
						{
							if (ord < metadataNames.Count)
							{
								el.SetDynamicText(metadataNames[ord]);
							}
							else
							{
								el.SetDynamicText(string.Empty);
							}
						}
						else if (el.name.StartsWith("PartInfo_Field"))
						{
							if (ord < metadataValues.Count)
							{
								el.SetDynamicText(metadataValues[ord]);
							}
							else
							{
								el.SetDynamicText(string.Empty);
							}
						}
					}
					break;
			}
		}

		// This runs after the element loop because it indexes the `DealerButtons` list that the
		// loop builds.
		CreateDealerButtons(partInfo);
	}

	protected void CreateDealerButtons(PartInformation partInfo)
	{
		// Slots past the number of dealers are hidden first. Only the slots that the passes below
		// assign receive a logo and link.
		if (partInfo.dealers != null)
		{
			for (int i = 0; i < DealerButtons.Count; ++i)
			{
				DealerButtons[i].hidden = (i >= partInfo.dealers.Count);
			}

			int next = 0;
			// dealer 12 goes first
			foreach (KeyValuePair<Dealer, string> entry in partInfo.dealers)
			{
				if (entry.Key.id == 12)
				{
					SetDealerLinkButton(next, entry);
					next++;
				}
			}

			foreach (KeyValuePair<Dealer, string> entry in partInfo.dealers)
			{
				if (next >= DealerButtons.Count) break; // UI will only support six buttons at a time
				if (entry.Key.id == 12) continue; // already set above

				SetDealerLinkButton(next, entry);
				next++;
			}
		}
		else
		{
			for (int i = 0; i < DealerButtons.Count; ++i)
			{
				DealerButtons[i].hidden = true;
			}
		}
	}

	/// <summary>
	/// Gives slot `index` the dealer's logo and a single LaunchDealerLink event. The event's value
	/// is a comma-joined record of eight fields: part name, category, manufacturer, MSRP, link,
	/// dealer name, part id and -1.
	/// </summary>
	private void SetDealerLinkButton(int index, KeyValuePair<Dealer, string> entry)
	{
		DealerButtons[index].SetDynamicLabel(entry.Key.GetLogo(), true, true, true);
		DealerButtons[index].hidden = false;
		DealerButtons[index].pressEvents.Clear();

		string info = string.Empty;
		// When the dealer has a link prefix, the dealer's stored value is URL-escaped and appended
		// to it. Otherwise the stored value is used as the link unchanged.
		if (!string.IsNullOrEmpty(entry.Key.dealerPreURL))
		{
			info = partInfo.displayName + "," + partInfo.category.name + "," + partInfo.manufacturer.name + "," + partInfo.MSRPVal.ToString()
									+ "," + entry.Key.dealerPreURL + WWW.EscapeURL(entry.Value) + "," + entry.Key.name + "," + partInfo.id.ToString()
									+ ",-1";
		}
		else
		{
			info = partInfo.displayName + "," + partInfo.category.name + "," + partInfo.manufacturer.name + "," + partInfo.MSRPVal.ToString()
									+ "," + entry.Value + "," + entry.Key.name + "," + partInfo.id.ToString()
									+ ",-1";
		}

		DealerButtons[index].pressEvents.Add(new UIEvent("LaunchDealerLink", info));
	}

	protected override void UnloadUI()
	{
		UIManager.UnloadScene(initialSceneName);
		UIManager.UnloadScene(partDescriptionScrollName);

		// Each slot gets its default look and event back and is hidden, so the next LoadUI starts
		// from the scene's defaults.
		foreach (UIButton b in DealerButtons)
		{
			b.SetDynamicLabel(DealerButton_Default_Nrml, true, false, false);
			b.SetDynamicLabel(DealerButton_Default_Hover, false, true, false);
			b.SetDynamicLabel(DealerButton_Default_Pressed, false, false, true);
			b.hidden = true;
			b.pressEvents.Clear();
			b.pressEvents.Add(DealerButton_Default_Event);
        }
		DealerButtons.Clear();

		DealerButton_Default_Hover = null;
		DealerButton_Default_Hover = null;
		DealerButton_Default_Pressed = null;
		DealerButton_Default_Event = null;

		reticleImage = null;
		reticleButton = null;
    }

	/// <summary>
	/// Called once the prefab has loaded. The part was placed at the node's origin, so moving it by
	/// (parent − bounds centre) puts its centre on the node. For example, a centre at (0.1, 0, 0)
	/// with the parent at the origin gives the position (−0.1, 0, 0).
	/// </summary>
	void ModelLoadFinished(GunModelPart part)
	{
		Debug.Log("[PartInfoMode] finished load for " + part.name);

		Bounds bounds = part.GetBoundsNoChildren();
		part.gameObject.transform.position = part.gameObject.transform.parent.position + (part.gameObject.transform.parent.position - bounds.center);
    }

	protected IEnumerator LoadModel()
	{
		string uniqueName = "PartInfoModel";
		selectedPart = GunModelPart.CreateInstance(uniqueName, null);
		selectedPart.SetPartInfo(partInfo, true);
		// The callback is registered before LoadPrefab so the load-finished notification is not
		// missed.
		selectedPart.loadFinishedCb += ModelLoadFinished;
		partInfoNodeTransform = SceneUtils.GetPartInfoNodeTransform();
		partInfoNodeTransform.localScale = Vector3.one;
		// The node's scale and rotation are reset on every load. Update then applies the current
		// `ObjectDistance` as the scale again on the next frame.
		partInfoNodeTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 295f));
		SceneUtils.ParentAndResetTransform(selectedPart.transform, partInfoNodeTransform);

		selectedPart.LoadPrefab();

		// The reticle image is downloaded only when a filename exists and no image is cached yet.
		if (!string.IsNullOrEmpty(selectedPart.partInfo.reticleImageFilename) && selectedPart.partInfo.reticleImage == null)
		{
			yield return ModeManager.Coroutine(PartInformation.DownloadReticleImageInformation(selectedPart.partInfo));

			// These references may be null if the UI was unloaded while the download was running,
			// so the null checks skip the update in that case.
			if (reticleImage != null)
			{
				reticleImage.SetDynamicLabel(selectedPart.partInfo.reticleImage, true, true, true);
				reticleImage.hidden = false;
			}

			if (reticleButton != null) reticleButton.hidden = false;
		}
	}

	public override void Update()
	{
		// Nothing happens until LoadModel has found the node.
		if (partInfoNodeTransform == null) return;

		float rotationX = 0.0f;
		float rotationY = 0.0f;
		bool mouseDown = InputManager.leftMouseButton.down;
		Vector2 mouseDelta = InputManager.mouseDelta;
		float scrollWheelDelta = InputManager.mouseScrollWheelDelta;

		if (mouseDown)
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				rotationY -= mouseDelta.x;
				rotationX -= mouseDelta.y;
			}
			else
			{
				rotationY -= mouseDelta.x * scaleAngle;
				rotationX -= mouseDelta.y * scaleAngle;
			}
		}

		ObjectDistance += scrollWheelDelta * scaleDistance;
		// Clamping keeps the scale within 0.24–1.8 by default. For example, a scale of 1.75
		// followed by a wheel step of +0.1 stops at 1.8.
		ObjectDistance = Mathf.Clamp(ObjectDistance, minDistance, maxDistance);
		partInfoNodeTransform.localScale = Vector3.one * ObjectDistance;
		partInfoNodeTransform.RotateAround(Vector3.up, rotationY);
		partInfoNodeTransform.RotateAround(Vector3.right, rotationX);
	}

	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[PartInfoMode] ProcessEvent( " + _event + " Data:" + _value + " )");
		switch (_event)
		{
			case "ReticlePopUp":
				ModeManager.Coroutine(UIManager.DisplayFullImageScene(partInfo.reticleImageFilename));
				break;

			case "ReticleClose":
				UIManager.CloseFullImageScene();
				break;

			case "LoadPartURL":
				// Only a valid manufacturer's URL is opened. A null URL does nothing.
				if (partInfo.manufacturer.valid)
				{
					string url = null;
					if (partInfo.manufacturer != null) url = partInfo.manufacturer.url;
					if (url != null) WebUtils.OpenUrl(url, "VendorLogo", true);
				}
				break;
			default:
				// Unhandled events return false. Every handled case falls through to return true.
				return false;
		}
		return true;
	}
}
