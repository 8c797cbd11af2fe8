/*
 * Shows an information screen for a selected bundle. Enter and Resume aim the camera and call
 * LoadUI, and Suspend and Exit call UnloadUI. LoadUI loads three UI scenes and fills them from
 * selectedBundle: a list of part names, a description panel, fixed fields, metadata fields and up
 * to six dealer buttons. The first dealer button's textures and press event are cached while
 * loading so UnloadUI can restore every dealer button before the scenes are reused. selectedBundle
 * and categoryName must be set before Enter or Resume, because both the camera key and all UI
 * content come from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BundleInfoMode : Mode
{
	private const string BUNDLEINFO_CAMERA_PREPEND = "Cam_BundleInfo";

	private const string initialSceneName = "BundlePartInfo_Scene";

	private const string partDescriptionScrollName = "PartInfo_Description_PanelScene";

	private const string partListScrollName = "BundlePartInfo_PartList_PanelScene";

	private UIScene partInfoScene;

	private UIScene partDescriptionScrollScene;

	private UIScene partListScene;

	private Texture2D DealerButton_Default_Nrml;

	private Texture2D DealerButton_Default_Hover;

	private Texture2D DealerButton_Default_Pressed;

	private UIEvent DealerButton_Default_Event;

	public BundleInformation selectedBundle;

	public string categoryName;

	public bool ShowSelectButton = true;

	private List<UIButton> DealerButtons = new List<UIButton>();

	private const string GearLocker_URL = "https://www.gearsite.example/gear-locker/gearLockerItem.html?i=";

	/// <summary>
	/// Registers this mode under ModeType.BundleInfo with the Mode base class.
	/// </summary>
	public BundleInfoMode() : base(ModeType.BundleInfo)
	{
	}

	public override void Enter()
	{
		base.Enter();
		Debug.Log("[BundleInfoMode] Enter()");
		// The camera settings key joins the current gun type and categoryName, so each category of
		// each gun can have its own static view.
		CameraManager.SetTargetFromCameraSettings("Cam_BundleInfo_" + SceneManager.GunType + "_" + this.categoryName);
		CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);
		this.LoadUI();
		// The gun's total MSRP is recalculated each time the mode is entered. Resume does not
		// recalculate it.
		GunModel.currentGun.CalculateTotalMSRP();
		this.state = ModeState.Active;
		this.downloadingState = DownloadingState.ModelData;
		// Exit calls SetupTouch with these two values swapped.
		InputManager.SetupTouch(1f, 0f);
	}

	public override void Suspend(ModeType _nextModeType)
	{
		Debug.Log("[BundleInfoMode] Suspend()");
		this.UnloadUI();
		this.state = ModeState.Suspended;
	}

	public override void Resume(ModeType _previousModeType)
	{
		Debug.Log("[BundleInfoMode] Resume()");
		CameraManager.SetTargetFromCameraSettings("Cam_BundleInfo_" + SceneManager.GunType + "_" + this.categoryName);
		CameraManager.TransitionToTarget(null, CustomCameraMode.Static, false);
		this.LoadUI();
		this.state = ModeState.Active;
	}

	public override void Exit()
	{
		base.Exit();
		Debug.Log("[BundleInfoMode] Exit()");
		// The state is set to Exitting before the UI is unloaded.
		this.state = ModeState.Exitting;
		this.UnloadUI();
		InputManager.SetupTouch(0f, 1f);
	}

	public override bool CanExit()
	{
		Debug.Log("[BundleInfoMode] CanExit()");
		// Exit is refused until the current gun has finished loading and this mode is Active.
		return GunModel.currentGun.IsLoaded() && this.state == ModeState.Active;
	}

	/// <summary>
	/// Must run after selectedBundle is set. Scene names are passed as literals that match the
	/// private constants above.
	/// </summary>
	protected override void LoadUI()
	{
		this.partInfoScene = UIManager.LoadScene("BundlePartInfo_Scene", false, false);
		this.partDescriptionScrollScene = UIManager.LoadScene("PartInfo_Description_PanelScene", false, false);
		this.partListScene = UIManager.LoadScene("BundlePartInfo_PartList_PanelScene", false, false);
		// The "PartName" element is only a template; its x, width and style are copied into each
		// generated label.
		UIElement uIElement = this.partListScene.GetUIElement("PartName");
		// Label height is the line height divided by screen height. For example, a 20 px line on
		// an 800 px screen gives 0.025.
		float num = uIElement.style.lineHeight / UIManager.screenHeight;
		float num2 = 0f;
		for (int i = 0; i < this.selectedBundle.bundleParts.Count; i++)
		{
			// Each label's y is num2. With a height of 0.025, parts are placed at 0, 0.0375, 0.075
			// and so on, because num2 advances by 1.5 heights per part.
			UIElement uIElement2 = UIElement.Create(UIElementType.Label, this.selectedBundle.bundleParts[i].part.category.name + "name", uIElement.boundingBox.x, num2, uIElement.boundingBox.width, num, UIManager.FindAnchor("UpperLeft", null));
			uIElement2.hasText = (uIElement2.dynamicText = true);
			uIElement2.style = uIElement.style;
			uIElement2.SetDynamicText(this.selectedBundle.bundleParts[i].part.displayName);
			num2 += num;
			// Labels are added as temporary elements, and UnloadUI clears them before that scene
			// is unloaded.
			this.partListScene.AddTemporaryElement(uIElement2);
			uIElement2.Initialize();
			num2 += num / 2f;
		}
		((UIScrollViewScene)this.partListScene).CalculateViewBoundingBox();
		List<string> list = new List<string>();
		List<string> list2 = new List<string>();
		// Builds parallel lists of metadata titles and values. A negative displayOrder or a null
		// value leaves an entry out, and the remaining entries keep the category's order.
		foreach (CategoryMetadata current in this.selectedBundle.category.relevantMetadata)
		{
			if (current.displayOrder >= 0)
			{
				string metadataValue = this.selectedBundle.GetMetadataValue(current.name);
				if (metadataValue != null)
				{
					list.Add(current.displayName);
					list2.Add(metadataValue);
				}
			}
		}
		foreach (SceneElementInformation elementInfo in this.partDescriptionScrollScene.elements)
		{
			UIElement element = elementInfo.element;
			if (element.hasText && element.dynamicText && element.name.Equals("Description"))
			{
				element.SetDynamicText(this.selectedBundle.GetMetadataValue("Description"));
				UILabel label = (UILabel)element;
				// The label's height is recalculated after its text is set, so the scroll bounds
				// computed next fit the full description.
				label.RecalculateHeight();
			}
		}
		((UIScrollViewScene)this.partDescriptionScrollScene).CalculateViewBoundingBox();
		foreach (SceneElementInformation elementInfo2 in this.partInfoScene.elements)
		{
			UIElement element2 = elementInfo2.element;
			if (element2.name.StartsWith("PartInfo_Dealer01"))
			{
				// Only the first Dealer01 button seen is used. Each default is cached only while
				// its field is null, so a value already set is not replaced.
				if (this.DealerButton_Default_Nrml == null)
				{
					this.DealerButton_Default_Nrml = ((UIButton)element2).GetDynamicLabel(true, false, false);
				}
				if (this.DealerButton_Default_Hover == null)
				{
					this.DealerButton_Default_Hover = ((UIButton)element2).GetDynamicLabel(false, true, false);
				}
				if (this.DealerButton_Default_Pressed == null)
				{
					this.DealerButton_Default_Pressed = ((UIButton)element2).GetDynamicLabel(false, false, true);
				}
				if (this.DealerButton_Default_Event == null)
				{
					this.DealerButton_Default_Event = ((UIButton)element2).pressEvents[0];
				}
				this.DealerButtons.Add((UIButton)element2);
			}
			else if (element2.name.StartsWith("PartInfo_Dealer02"))
			{
				this.DealerButtons.Add((UIButton)element2);
			}
			else if (element2.name.StartsWith("PartInfo_Dealer03"))
			{
				this.DealerButtons.Add((UIButton)element2);
			}
			else if (element2.name.StartsWith("PartInfo_Dealer04"))
			{
				this.DealerButtons.Add((UIButton)element2);
			}
			else if (element2.name.StartsWith("PartInfo_Dealer05"))
			{
				this.DealerButtons.Add((UIButton)element2);
			}
			else if (element2.name.StartsWith("PartInfo_Dealer06"))
			{
				this.DealerButtons.Add((UIButton)element2);
			}
			// These price and select elements are shown or hidden by ShowSelectButton. This check
			// runs before the switch, so named cases still get it.
			if (element2.name.StartsWith("PriceTally") || element2.name.StartsWith("PriceTally_TIP") || element2.name.StartsWith("BackPack") || element2.name.StartsWith("PartInfo_Select"))
			{
				if (this.ShowSelectButton)
				{
					element2.hidden = false;
				}
				else
				{
					element2.hidden = true;
				}
			}
			bool flag = element2.hasText && element2.dynamicText;
			string name = element2.name;
			// Each case below ends with continue. Named elements therefore skip the generic
			// numbered-metadata fill that follows the switch.
			switch (name)
			{
			case "PartInfo_ReviewNumber":
				continue;
			case "PartInfo_ManufacturerLogoFrame":
				// If the manufacturer is not valid, both the logo frame and the logo are hidden.
				if (!this.selectedBundle.manufacturer.valid)
				{
					element2.hidden = true;
				}
				continue;
			case "BundlePartInfo_ManufacturerLogo":
			{
				if (!this.selectedBundle.manufacturer.valid)
				{
					element2.hidden = true;
					continue;
				}
				Texture2D dynamicLabel = null;
				if (this.selectedBundle.manufacturer != null)
				{
					dynamicLabel = this.selectedBundle.manufacturer.GetLogo();
				}
				if (dynamicLabel != null)
				{
					element2.SetDynamicLabel(dynamicLabel, true, true, true);
					element2.hidden = false;
				}
				else
				{
					element2.hidden = true;
				}
				continue;
			}
			case "PartInfo_Category01":
				if (flag)
				{
					element2.SetDynamicText(this.selectedBundle.category.name);
				}
				continue;
			case "PartInfo_Field01":
				if (flag)
				{
					element2.SetDynamicText(this.selectedBundle.displayName);
				}
				continue;
			case "PartInfo_Category02":
				if (flag)
				{
					element2.SetDynamicText("MSRP");
				}
				continue;
			case "PartInfo_Field02":
				if (flag)
				{
					element2.SetDynamicText(this.selectedBundle.MSRPDisplay);
				}
				continue;
			case "PartInfo_Category03":
				if (flag)
				{
					element2.SetDynamicText("Manufacturer");
				}
				continue;
			case "PartInfo_Field03":
				if (flag && this.selectedBundle.manufacturer != null)
				{
					element2.SetDynamicText(this.selectedBundle.manufacturer.name);
				}
				continue;
			case "PartInfo_Category04":
				if (flag)
				{
					element2.SetDynamicText("Weight");
				}
				continue;
			case "PartInfo_Field04":
			{
				if (flag)
				{
					// Adds up the weight of each part that PartInformation can resolve and
					// silently skips any it cannot.
					float num4 = 0f;
					foreach (BundlePart current2 in this.selectedBundle.bundleParts)
					{
						PartInformation partInformation = PartInformation.GetPartInformation(current2.id);
						if (partInformation != null)
						{
							num4 += partInformation.weight;
						}
					}
					string dynamicText;
					// A total above 16 is split by 16, so 37.5 shows as "2 lbs 5.50 oz". A total
					// of exactly 16 stays "16.00 oz".
					if (num4 > 16f)
					{
						int num5 = (int)(num4 / 16f);
						dynamicText = num5.ToString("0") + " lbs " + (num4 % 16f).ToString("0.00") + " oz";
					}
					else
					{
						dynamicText = num4.ToString("0.00") + " oz";
					}
					element2.SetDynamicText(dynamicText);
				}
				continue;
			}
			case "ARF_FORUMS":
			{
				element2.hidden = false;
				UIButton uIButton = (UIButton)element2;
				// Replaces the button's press events with a single LaunchURL event whose value
				// ends with the bundle's gearLockerID.
				uIButton.pressEvents.Clear();
				uIButton.pressEvents.Add(new UIEvent("LaunchURL", GearLocker_URL + this.selectedBundle.gearLockerID));
				continue;
			}
			case "PartInfo_ReticleBackdrop":
				element2.hidden = true;
				continue;
			case "PartInfo_Reticle":
				element2.hidden = true;
				continue;
			case "PartInfo_VendorTitle":
			{
				UILabel uILabel = (UILabel)element2;
				if (uILabel != null)
				{
					// The vendor title is hidden when the bundle has no dealers.
					uILabel.hidden = (this.selectedBundle.dealers == null || this.selectedBundle.dealers.Count == 0);
				}
				continue;
			}
			}
			// Handles the remaining numbered text elements. Their last two characters give the
			// slot number, and slot 05 maps to index 0 of the metadata lists.
			if (flag && element2.name.StartsWith("PartInfo_"))
			{
				int length = element2.name.Length;
				string text = element2.name.Substring(length - 2, 2);
				int num6 = -1;
				if (!int.TryParse(text, out num6) || num6 < 0)
				{
					Debug.LogWarning("[PartInfoMode] Unable to parse int in element name " + element2.name);
				}
				else
				{
					// For example, PartInfo_Category07 becomes index 2 and receives the third
					// metadata title. PartInfo_Field07 receives the matching value.
					num6 -= 5;
					if (element2.name.StartsWith("PartInfo_Category"))
					{
						if (num6 < list.Count)
						{
							element2.SetDynamicText(list[num6]);
						}
						else
						{
							// Slots past the end of the metadata are blanked, so text from a
							// previous bundle does not stay.
							element2.SetDynamicText(string.Empty);
						}
					}
					else if (element2.name.StartsWith("PartInfo_Field"))
					{
						if (num6 < list2.Count)
						{
							element2.SetDynamicText(list2[num6]);
						}
						else
						{
							element2.SetDynamicText(string.Empty);
						}
					}
				}
			}
		}
		// Dealer buttons are set up after the scene loop, because the loop is what fills
		// DealerButtons.
		this.CreateDealerButtons(this.selectedBundle);
	}

	/// <summary>
	/// Fills dealer buttons in order: dealers with id 12 first, then all others in dictionary
	/// order. Buttons past the dealer count stay hidden.
	/// </summary>
	protected void CreateDealerButtons(BundleInformation selectedBundle)
	{
		if (selectedBundle.dealers != null)
		{
			for (int i = 0; i < this.DealerButtons.Count; i++)
			{
				// Button i is visible only if i is less than the dealer count. For example, with 3
				// dealers and 6 buttons, buttons 3, 4 and 5 are hidden.
				this.DealerButtons[i].hidden = (i >= selectedBundle.dealers.Count);
			}
			int num = 0;
			foreach (KeyValuePair<Dealer, string> current in selectedBundle.dealers)
			{
				if (current.Key.id == 12)
				{
					this.SetDealerLinkButton(num, current);
					num++;
				}
			}
			foreach (KeyValuePair<Dealer, string> current2 in selectedBundle.dealers)
			{
				// The second pass stops once every button has been filled, so extra dealers get no
				// button.
				if (num >= this.DealerButtons.Count)
				{
					break;
				}
				if (current2.Key.id != 12)
				{
					this.SetDealerLinkButton(num, current2);
					num++;
				}
			}
		}
		else
		{
			// With no dealers dictionary, every dealer button is hidden.
			for (int j = 0; j < this.DealerButtons.Count; j++)
			{
				this.DealerButtons[j].hidden = true;
			}
		}
	}

	/// <summary>
	/// Puts the dealer's logo on button index, shows the button and replaces its press events with
	/// a LaunchDealerLink event.
	/// </summary>
	private void SetDealerLinkButton(int index, KeyValuePair<Dealer, string> entry)
	{
		this.DealerButtons[index].SetDynamicLabel(entry.Key.GetLogo(), true, true, true);
		this.DealerButtons[index].hidden = false;
		this.DealerButtons[index].pressEvents.Clear();
		string text = string.Empty;
		if (!string.IsNullOrEmpty(entry.Key.dealerPreURL))
		{
			// The payload is comma separated: bundle name, category, manufacturer, MSRP, link,
			// dealer name, -1 and bundle id. If the dealer has a URL prefix, the link is that
			// prefix followed by the URL-escaped dealer value.
			text = string.Concat(new string[]
			{
				this.selectedBundle.displayName,
				",",
				this.selectedBundle.category.name,
				",",
				this.selectedBundle.manufacturer.name,
				",",
				this.selectedBundle.MSRPVal.ToString(),
				",",
				entry.Key.dealerPreURL,
				WWW.EscapeURL(entry.Value),
				",",
				entry.Key.name,
				",-1,",
				this.selectedBundle.id.ToString()
			});
		}
		else
		{
			// Without a URL prefix, the dealer value is used as the link unchanged.
			text = string.Concat(new string[]
			{
				this.selectedBundle.displayName,
				",",
				this.selectedBundle.category.name,
				",",
				this.selectedBundle.manufacturer.name,
				",",
				this.selectedBundle.MSRPVal.ToString(),
				",",
				entry.Value,
				",",
				entry.Key.name,
				",-1,",
				this.selectedBundle.id.ToString()
			});
		}
		this.DealerButtons[index].pressEvents.Add(new UIEvent("LaunchDealerLink", text));
	}

	protected override void UnloadUI()
	{
		UIManager.UnloadScene("BundlePartInfo_Scene");
		UIManager.UnloadScene("PartInfo_Description_PanelScene");
		// Temporary part labels are cleared before their scene is unloaded, so the next LoadUI
		// starts from the template alone.
		this.partListScene.ClearTemporaryElements();
		UIManager.UnloadScene("BundlePartInfo_PartList_PanelScene");
		// Each dealer button gets back the cached textures and the original press event and is
		// hidden, so the shared scene holds no data from this bundle.
		foreach (UIButton current in this.DealerButtons)
		{
			current.SetDynamicLabel(this.DealerButton_Default_Nrml, true, false, false);
			current.SetDynamicLabel(this.DealerButton_Default_Hover, false, true, false);
			current.SetDynamicLabel(this.DealerButton_Default_Pressed, false, false, true);
			current.hidden = true;
			current.pressEvents.Clear();
			current.pressEvents.Add(this.DealerButton_Default_Event);
		}
		// The list is emptied so the next LoadUI can fill it again without duplicate buttons.
		this.DealerButtons.Clear();
		this.DealerButton_Default_Hover = null;
		this.DealerButton_Default_Hover = null;
		this.DealerButton_Default_Pressed = null;
		this.DealerButton_Default_Event = null;
	}

	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log(string.Concat(new string[]
		{
			"[BundleInfoMode] ProcessEvent( ",
			_event,
			" Data:",
			_value,
			" )"
		}));
		// LoadPartURL opens the manufacturer's url when there is one. It returns true even when
		// there is no url to open.
		if (_event == "LoadPartURL")
		{
			string text = null;
			if (this.selectedBundle.manufacturer != null)
			{
				text = this.selectedBundle.manufacturer.url;
			}
			if (text != null)
			{
				WebUtils.OpenUrl(text, "VendorLogo", true);
			}
			return true;
		}
		// Returns false for any other event.
		return false;
	}
}
