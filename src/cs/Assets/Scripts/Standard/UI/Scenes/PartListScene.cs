/*
 * Builds and runs a scrollable list of the current gun's parts and bundles, or of a given list of
 * owned parts, with one row per entry. Initialize picks template elements out of the scene by the
 * second '_'-separated piece of their names. AddCurrentGunParts and AddOwnedParts then copy those
 * templates into temporary elements, one set per row, each shifted down by whole row heights. Each
 * row's copies are recorded in selectionMapping under a string key, and the same key rides on the
 * row's button press events, so ProcessEvent can find the row again. The getters at the end read
 * checkbox states and prices back out of selectionMapping; in OEM builds RefreshProductData
 * fetches product data first and rebuilds the rows in its callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartListScene : UIScrollViewScene
{
    /// <summary>
    /// Event names attached to the duplicated buttons by DuplicateElement and matched in
    /// ProcessEvent; the value sent with each one is the row's selectionMapping key.
    /// </summary>
    public const string PART_BUTTON_EVENT = "InfoMode";
    public const string BUNDLE_BUTTON_EVENT = "BundleInfoMode";
    public const string TOGGLE_OWNED_EVENT    = "ToggleOwned";
    public const string TOGGLE_REMOVE_EVENT   = "ToggleRemove";
	public const string TOGGLE_INCLUDE_EVENT  = "ToggleInclude";
    /// <summary>
    /// Also matched as a name suffix in Initialize, so the buy template element must have 'Buy'
    /// after its first underscore.
    /// </summary>
    public const string BUY_BUTTON_EVENT      = "Buy";

    /// <summary>
    /// Template elements found in Initialize; they are never drawn themselves but copied once per
    /// row. Any template that stays null makes DuplicateElement return null for that column.
    /// </summary>
    private UIButton partButton;
    private UIButton ownedButton;
    private UIButton removeButton;
    private UILabel msrpLabel;
    private UITextField priceTextField;
    private UIButton buyButton;
    private UILabel statusLabel;
    private UIButton includeButton;

    /// <summary>
    /// Row background templates. The odd-row label also supplies the row height, and both list
    /// builders return early without it.
    /// </summary>
    private UILabel backgroundOddRowLabel;
    private UILabel backgroundEvenRowLabel;

    private UILabel backgroundBundleOddRowLabel;
    private UILabel backgroundBundleEvenRowLabel;

    /// <summary>
    /// Set true when an owned or remove checkbox is toggled, and reset to false whenever the list
    /// is rebuilt.
    /// </summary>
    public bool changesNotApplied = false;

    /// <summary>
    /// Maps each row key to its row data. Keys are the part's uniqueIndex for current-gun parts,
    /// 'Bundle_' plus the bundle id for bundle header rows, and the part id for the owned list.
    /// </summary>
    private Dictionary<string, PartSelectionData> selectionMapping = new Dictionary<string, PartSelectionData>();

    /// <summary>
    /// Per-row record of the source data and the duplicated controls. Which fields are set depends
    /// on the row kind: a bundle header has bundleInfo but no part data, a bundle member has no
    /// price field or include button, and an owned-list row has only partInfo and ownedButton.
    /// </summary>
    private class PartSelectionData
    {
        public GunModelPart modelPart = null;
        public PartInformation partInfo = null;
        public BundleInformation bundleInfo = null;
        public UIButton ownedButton = null;
        public UIButton removeButton = null;
        public UIButton buyButton = null;
        public UITextField priceTextField = null;
        public UILabel statusLabel = null;
        public UIButton includeButton = null;
    }

    public override void OnStart()
    {
        type = UISceneType.PartList;
    }

    public override void Initialize()
    {
        Debug.Log("[PartListScene] Initialize swatch select scene");
        base.Initialize();

        // Determine each label buttons that will need to be duplicated for the parts list
        foreach(SceneElementInformation sceneInfo in elements)
        {
            string elementName = sceneInfo.element.name;
            // A name with suffix 'Owned' after its first underscore fills ownedButton; names
            // without an underscore are skipped. When several elements share a suffix, the last
            // one in elements wins.
            string[] nameSplit = elementName.Split('_');

            if(nameSplit.Length < 2)
            {
                continue;
            }

            string suffix = nameSplit[1];
            switch(suffix)
            {
                case "Part":
                    partButton = (UIButton)sceneInfo.element;
                    break;

                case "Owned":
                    ownedButton = (UIButton)sceneInfo.element;
                    break;

                case "Remove":
                    removeButton = (UIButton)sceneInfo.element;
                    break;

                case "MSRP":
                    msrpLabel = (UILabel)sceneInfo.element;
                    break;

                case "Paid":
                    priceTextField = (UITextField)sceneInfo.element;
                    break;

				case BUY_BUTTON_EVENT:
                    buyButton = (UIButton)sceneInfo.element;
                    break;

                case "OddRowBackground":
                    backgroundOddRowLabel = (UILabel)sceneInfo.element;
                    break;

                case "EvenRowBackground":
                    backgroundEvenRowLabel = (UILabel)sceneInfo.element;
                    break;

                case "BundleOddRowBackground":
                    backgroundBundleOddRowLabel = (UILabel)sceneInfo.element;
                    break;

                case "BundleEvenRowBackground":
                    backgroundBundleEvenRowLabel = (UILabel)sceneInfo.element;
                    break;

                default:
                    break;
            }

            // OEM
            if(OEMManager.IsOEM())
            {
                // Status and include templates are only taken in OEM builds; otherwise they stay
                // null and the builders never duplicate them.
                switch(suffix)
                {
                    case "Status":
                        statusLabel = (UILabel)sceneInfo.element;
                        break;
                    
                    case "Include":
                        includeButton = (UIButton)sceneInfo.element;
                        break;
                }
            }
        }

        // Resets scrolling and drops rows left from an earlier load, so the list stays empty until
        // a builder fills it.
        scrollPosition = InputManager.ResetScrollPosition(scrollPosition);
        ClearTemporaryElements();
    }

    public override void CalculateBoundingBox()
    {
        base.CalculateBoundingBox();
    }

    public override void CalculateViewBoundingBox()
    {
        // The scroll content size is the furthest right and bottom edge among the row elements,
        // measured from the origin.
        float maxX = 0f;
        float maxY = 0f;
        
        foreach(UIElement element in temporaryElements)
        {
            if(element == null)
            {
                continue;
            }
            
            // Skip row backgrounds
            if(element.type == UIElementType.Label && element.name.StartsWith("Background"))
            {
                // The builders rename every background copy so it starts with 'Background_', which
                // is what this name check matches.
                continue;
            }

            // Worked example: an element at y 60 with height 30 pushes maxY to 90, so three
            // 30-unit rows give a view 90 units tall.
            Rect displayBounds = element.displayBoundingBox;
            float xPos = displayBounds.x + displayBounds.width;
            if(xPos > maxX)
            {
                maxX = xPos;
            }
            float yPos = displayBounds.y + displayBounds.height;
            if(yPos > maxY)
            {
                maxY = yPos;
            }
        }

        viewBoundingBox = new Rect(0f, 0f, maxX, maxY);
    }

    public override void Unload()
    {
        base.Unload();
        Clear();
    }

    public override void Display(bool _allowInput)
    {
        if(hidden) return;

        GUI.matrix = matrix;
        // Touch scrolling is applied even when input is disabled.
        scrollPosition = InputManager.TouchDeviceScroll(scrollPosition);

        if(_allowInput)
        {
            scrollPosition = GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
        }
        else
        {
            // Without input the returned position is discarded, so the view draws at its current
            // offset but GUI scrolling has no effect.
            GUI.BeginScrollView(displayBoundingBox, scrollPosition, viewBoundingBox);
        }

        foreach(UIElement uiElement in temporaryElements)
        {
            if(uiElement.hidden)
            {
                continue;
            }
            uiElement.Display(false, _allowInput);
        }
        
        GUI.EndScrollView();
    }

    public void Clear()
    {
        // A text field that holds keyboard focus is released through UIManager before its element
        // is discarded. Only text fields are compared against the focused control name.
        string focusedName = GUI.GetNameOfFocusedControl();
        foreach(UIElement element in temporaryElements)
        {
            if(element.type != UIElementType.TextField)
            {
                continue;
            }
            
            if(element.name.Equals(focusedName))
            {
                UIManager.DropFocus(element.name);
            }
        }
        
        temporaryElements.Clear();
        // An empty rect leaves the scroll content zero-sized until CalculateBoundingBox runs
        // again.
        viewBoundingBox = new Rect();
    }

    public override bool ProcessEvent(string _event, string _value, string _value2)
    {
        Debug.Log("[PartListScene] ProcessEvent( " + _event + " Data:" + _value + " )");

		switch(_event)
		{
			case BUY_BUTTON_EVENT:
				// Unlike the other cases, this looks the row up directly, so _value must be a key
				// currently in selectionMapping; the indexer throws KeyNotFoundException
				// otherwise.
				PartInformation partInfo = selectionMapping[_value].partInfo;
				BundleInformation bundleInfo = selectionMapping[_value].bundleInfo;

                if(partInfo != null)
                {
                    // Part rows pass their part id and -1 for the bundle id, and bundle headers
                    // pass the reverse. Bundle member rows carry partInfo, so their Buy opens the
                    // part, not its bundle.
                    UIManager.DisplayBuyScene(ref partInfo.dealers, partInfo.displayName, partInfo.manufacturer.name, partInfo.category.name, partInfo.MSRPVal.ToString(), partInfo.isHeroPart, partInfo.id, -1);
                }
                else if(bundleInfo != null)
                {
                    UIManager.DisplayBuyScene(ref bundleInfo.dealers, bundleInfo.displayName, bundleInfo.manufacturer.name, bundleInfo.category.name, bundleInfo.MSRPVal.ToString(), bundleInfo.isHeroBundle, -1, bundleInfo.id);
                }
				return true;

            case TOGGLE_OWNED_EVENT:
                // Unknown keys are treated as handled rather than passed on to the base scene.
                if(!selectionMapping.ContainsKey(_value))
                {
                    return true;
                }
                ToggleButton(selectionMapping[_value].ownedButton);
                return true;

            case TOGGLE_REMOVE_EVENT:
                if(!selectionMapping.ContainsKey(_value))
                {
                    return true;
                }
                ToggleButton(selectionMapping[_value].removeButton);
                return true;

			case TOGGLE_INCLUDE_EVENT:
                if(!selectionMapping.ContainsKey(_value))
                {
                    return true;
                }
                // Including or excluding a row changes the OEM total and whether any row is
                // included, so both are recomputed right after the toggle.
                ToggleInclude(selectionMapping[_value].includeButton);

                UIManager.ProcessEvent("RefreshBackpackMSRPTotal", null, null);
				CheckForCheckOutDisable();
                return true;

			case PART_BUTTON_EVENT:
                if(!selectionMapping.ContainsKey(_value))
                {
                    return true;
                }

                PartInformation partInfoMode = selectionMapping[_value].partInfo;
                // Bundle header rows have no partInfo, so a part event on them does nothing.
                if(partInfoMode != null)
                {
                    PartInfoMode infoMode = (PartInfoMode)ModeManager.CreateMode(ModeType.PartInfo);
                    infoMode.partInfo = partInfoMode;
                    ModeManager.EnterMode(infoMode);
                }
                return true;

            case BUNDLE_BUTTON_EVENT:
                if(!selectionMapping.ContainsKey(_value))
                {
                    return true;
                }

                BundleInformation bundleInfoMode = selectionMapping[_value].bundleInfo;
                if(bundleInfoMode != null)
                {
                    BundleInfoMode infoMode = (BundleInfoMode)ModeManager.CreateMode(ModeType.BundleInfo);
                    infoMode.selectedBundle = bundleInfoMode;
                    infoMode.categoryName = bundleInfoMode.category.name;
                    ModeManager.EnterMode(infoMode);
                }
                return true;
        }

		// Events not handled here fall through to the base scroll-view scene.
		return base.ProcessEvent(_event, _value, _value2);
    }

    private void CheckForCheckOutDisable()
    { 
        // Starts disabled and becomes enabled at the first row whose include checkbox is on. With
        // no rows, or with no include buttons as in non-OEM builds, the checkout button stays
        // disabled.
        bool disableCheckOutButton = true;
        foreach(PartSelectionData partInfo in selectionMapping.Values)
        {
            if(partInfo == null)
            {
                continue;
            }

            if(partInfo.includeButton != null && partInfo.includeButton.CheckBox_ON)
            {
                disableCheckOutButton = false;
                break;
            }
        }

        // The flag is sent as bool.ToString text, 'True' or 'False'.
        UIManager.ProcessEvent("DisableCheckOutButton", disableCheckOutButton.ToString(), null);
    }

    public void RefreshProductData()
    {
        // Request from OEM infomation about product cart availability on this gun category
		if(OEMManager.IsOEM())
		{
			// Only OEM builds send a request here; other builds skip both the request and the
			// rebuild done in the callback.
			List<int> partIds = new List<int>();
            List<int> bundleIds = new List<int>();
			GunModelPart[] gunModelParts = GunModel.currentGun.parts.ToArray();
			foreach(GunModelPart gunModelPart in gunModelParts)
			{
				// Uses the same skip rules as AddCurrentGunParts, so the request covers the parts
				// that will get rows.
				if(gunModelPart == null || gunModelPart.isScratchPart || gunModelPart.BeingDestroyed)
				{
					continue;
				}

                PartInformation partInfo = gunModelPart.partInfo;
                if(partInfo == null)
				{
					continue;
				}

				// Bundle members are requested by bundle id only, and each id is added once even
				// when several parts share it.
				BundleInformation bundleInfo = gunModelPart.partOfBundle;
				if(bundleInfo != null)
				{
					if(!bundleIds.Contains(bundleInfo.id))
					{
						bundleIds.Add(bundleInfo.id);
					}
				}
				else if(!partIds.Contains(partInfo.id))
				{
					partIds.Add(partInfo.id);
				}
			}

			// OnRetrieveOEMProduct is passed as the completion callback and rebuilds the rows from
			// the fetched data.
			OEMManager.Instance.RetrieveProducts(partIds, bundleIds, OnRetrieveOEMProduct);
		}
    }

    public void OnRetrieveOEMProduct(bool success)
    {
		Debug.Log("<color=blue>[PartListScene]</color> OnRetrieveOEMProduct() : success=" + success);

        // On failure the existing rows and totals are left as they were.
        if(success)
        {
            AddCurrentGunParts();
			UIManager.ProcessEvent("RefreshBackpackMSRPTotal", null, null);
            CheckForCheckOutDisable();
        }
    }

    public void AddCurrentGunParts()
    {
        // Needs a current gun and the odd-row background, whose height sets the row spacing.
        if(GunModel.currentGun == null || backgroundOddRowLabel == null)
        {
            return;
        }

        // Rebuilding from scratch discards all previous rows, their checkbox states and any
        // pending changes.
        Clear();
        selectionMapping.Clear();
        changesNotApplied = false;

        // Row background label height and starting Y position
        float slot   = backgroundOddRowLabel.boundingBox.height;
        // relPosM counts the rows placed so far and relPos is that row's vertical offset; with a
        // 30-unit slot the rows sit at 0, 30, 60 and so on.
        int relPosM  = 0;
        float relPos = relPosM * slot;

        GunModelPart[] gunModelParts = GunModel.currentGun.parts.ToArray();
        for(int k = 0; k < gunModelParts.Length; k++)
        {
            GunModelPart gunModelPart = gunModelParts[k];

            // We don't currently display scratch parts
            if(gunModelPart == null || gunModelPart.isScratchPart || gunModelPart.BeingDestroyed)
            {
                continue;
            }

            PartInformation partInfo = gunModelPart.partInfo;
            if(partInfo == null)
            {
                continue;
            }

			string partIndexString = gunModelPart.uniqueIndex.ToString();

            BundleInformation bundleInfo = gunModelPart.partOfBundle;

            // First part in a bundle
			if(bundleInfo != null)
			{
				// The 'Bundle_' prefix keeps header keys apart from the numeric uniqueIndex keys
				// of part rows. Dictionary.Add throws ArgumentException if a key repeats.
				string bundleIndexString = "Bundle_" + bundleInfo.id.ToString();

				PartSelectionData bundleData = new PartSelectionData();
				bundleData.bundleInfo = bundleInfo;
				selectionMapping.Add(bundleIndexString, bundleData);

				string priceValue = string.Empty;
				// A stored bundle price of 0 shows an empty field, while 12.5 shows '$12.50'.
				float userBundlePrice = GunModel.currentGun.GetUserBundlePrice(bundleInfo);
				if(userBundlePrice != 0f)
				{
					priceValue = userBundlePrice.ToString("$0.00");
				}

                // The header background is first named from the first part's index and then
                // renamed, so CalculateViewBoundingBox recognises it by its 'Background_' prefix.
                UIElement bundleBackground = DuplicateElement(GetBackgroundLabel(relPosM, true), relPos, partIndexString);
                bundleBackground.name = "Background_" + bundleIndexString;

				DuplicateElement(partButton, relPos, bundleIndexString, bundleInfo.displayName, BUNDLE_BUTTON_EVENT);
				DuplicateElement(msrpLabel, relPos, bundleIndexString, bundleInfo.MSRPCartDisplay);
				bundleData.priceTextField = (UITextField)DuplicateElement(priceTextField, relPos, bundleIndexString, priceValue);
				if(bundleData.priceTextField != null)
				{
					bundleData.priceTextField.useDefaultFocus = false;
				}
				bundleData.removeButton = (UIButton)DuplicateElement(removeButton, relPos, bundleIndexString, null, TOGGLE_REMOVE_EVENT);
				bundleData.buyButton = (UIButton)DuplicateElement(buyButton, relPos, bundleIndexString, "BUY", BUY_BUTTON_EVENT);
				if(OEMManager.IsOEM())
				{
					bundleData.includeButton = (UIButton)DuplicateElement(includeButton, relPos, bundleIndexString, string.Empty, TOGGLE_INCLUDE_EVENT);
					// The include box is created in every OEM row, then either hidden or, when the
					// product defaults to included, switched on once through ToggleInclude.
					if(OEMManager.Instance.ShowCartIncludeButton(bundleInfo.id, false))
					{
						if(OEMManager.Instance.DefaultCartIncludeButtonOn(bundleInfo.id, false))
						{
							ToggleInclude(bundleData.includeButton);
						}
					}
					else
					{
						bundleData.includeButton.hidden = true;
					}
					bundleData.statusLabel = (UILabel)DuplicateElement(statusLabel, relPos, bundleIndexString, OEMManager.Instance.GetProductCartStatusText(bundleInfo.id, false, false));
                    bundleData.statusLabel.style.normal.textColor = OEMManager.Instance.GetProductCartStatusTextColor(bundleInfo.id, false, false);
				}
                else if(bundleData.bundleInfo.dealers == null || bundleData.bundleInfo.dealers.Count == 0)
                {
                    bundleData.buyButton.hidden = true;
                }

                // Advances one slot so the bundle's parts start on the row below the header.
                relPosM ++;
                relPos = relPosM * slot;

				// Following parts in a bundle
				for(int i = k; i < gunModelParts.Length; i++)
				{
					// The scan starts at k, so the first member is the part that opened the
					// bundle, followed by every later part of the same bundle wherever it sits in
					// the array.
					if(gunModelParts[i] == null || gunModelParts[i].isScratchPart || gunModelParts[i].partOfBundle != bundleInfo)
					{
						continue;
					}

					partInfo = gunModelParts[i].partInfo;
					if(partInfo == null)
					{
						continue;
					}

					partIndexString = gunModelParts[i].uniqueIndex.ToString();

					// Member rows get owned, remove and buy controls but no price field or include
					// button, and their MSRP column shows '-' because the header carries the
					// bundle price.
					PartSelectionData partData = new PartSelectionData();
					partData.modelPart = gunModelParts[i];
					partData.partInfo = partInfo;
					selectionMapping.Add(partIndexString, partData);

					string ownedValue = string.Empty;
					if(UserInformation.backpack.OwnsPart(partInfo))
					{
						ownedValue = "X";
					}

                    bundleBackground = DuplicateElement(GetBackgroundLabel(relPosM, true), relPos, partIndexString);
                    bundleBackground.name = "Background_" + partIndexString;
					UIElement uiElement = DuplicateElement(partButton, relPos, partIndexString, partInfo.displayName, PART_BUTTON_EVENT);
					DuplicateElement(msrpLabel, relPos, partIndexString, "-");
					partData.ownedButton = (UIButton)DuplicateElement(ownedButton, relPos, partIndexString, ownedValue, TOGGLE_OWNED_EVENT);
					partData.removeButton = (UIButton)DuplicateElement(removeButton, relPos, partIndexString, null, TOGGLE_REMOVE_EVENT);
					partData.buyButton = (UIButton)DuplicateElement(buyButton, relPos, partIndexString, "BUY", BUY_BUTTON_EVENT);
					if(OEMManager.IsOEM()) 
					{
						if(uiElement != null)
						{
                            uiElement.style.normal.textColor = OEMManager.Instance.GetProductCartStatusTextColor(bundleInfo.id, false, true);
						}
                        // In OEM builds the member's name colour and status label come from the
                        // bundle's cart status, and the label copy is named with the bundle key
                        // rather than the part's.
                        partData.statusLabel = (UILabel)DuplicateElement(statusLabel, relPos, bundleIndexString, OEMManager.Instance.GetProductCartStatusText(bundleInfo.id, false, true));
                        partData.statusLabel.style.normal.textColor = OEMManager.Instance.GetProductCartStatusTextColor(bundleInfo.id, false, true);
                    }
					else if(partData.partInfo.dealers == null || partData.partInfo.dealers.Count == 0)
					{
						partData.buyButton.hidden = true;
					}

                    // Nulling the consumed entry makes the outer loop skip this part later, so
                    // each bundle part appears only once, under its header.
                    gunModelParts[i] = null;
                    relPosM ++;
                    relPos = relPosM * slot;
				}
			}
			// Not a bundle part
			else
			{
				PartSelectionData partData = new PartSelectionData();
                partData.modelPart = gunModelParts[k];
                partData.partInfo = partInfo;
				selectionMapping.Add(partIndexString, partData);

				string ownedValue = string.Empty;
				if(UserInformation.backpack.OwnsPart(partInfo))
				{
					ownedValue = "X";
				}

				string priceValue = string.Empty;
				if(gunModelParts[k].userPrice != 0f)
				{
					priceValue = gunModelParts[k].userPrice.ToString("$0.00");
				}

                // Loose parts use the plain odd/even backgrounds rather than the bundle ones.
                UIElement partBackground = DuplicateElement(GetBackgroundLabel(relPosM), relPos, partIndexString);
                partBackground.name = "Background_" + partIndexString;

				DuplicateElement(partButton, relPos, partIndexString, partInfo.displayName, PART_BUTTON_EVENT);
				DuplicateElement(msrpLabel, relPos, partIndexString, partInfo.MSRPCartDisplay);
				partData.priceTextField = (UITextField)DuplicateElement(priceTextField, relPos, partIndexString, priceValue);
				if(partData.priceTextField != null)
				{
					partData.priceTextField.useDefaultFocus = false;
				}
				partData.ownedButton = (UIButton)DuplicateElement(ownedButton, relPos, partIndexString, ownedValue, TOGGLE_OWNED_EVENT);
				partData.removeButton = (UIButton)DuplicateElement(removeButton, relPos, partIndexString, null, TOGGLE_REMOVE_EVENT);
				partData.buyButton = (UIButton)DuplicateElement(buyButton, relPos, partIndexString, "BUY", BUY_BUTTON_EVENT);
				if(OEMManager.IsOEM())
				{
					partData.includeButton = (UIButton)DuplicateElement(includeButton, relPos, partIndexString, string.Empty, TOGGLE_INCLUDE_EVENT);
					// Passes true with this part id, where bundle rows pass false with a bundle
					// id.
					if(OEMManager.Instance.ShowCartIncludeButton(partInfo.id, true))
					{
						if(OEMManager.Instance.DefaultCartIncludeButtonOn(partInfo.id, true))
						{
							ToggleInclude(partData.includeButton);
						}
					}
					else
					{
						partData.includeButton.hidden = true;
					}
					partData.statusLabel = (UILabel)DuplicateElement(statusLabel, relPos, partIndexString, OEMManager.Instance.GetProductCartStatusText(partInfo.id, true, false));
                    partData.statusLabel.style.normal.textColor = OEMManager.Instance.GetProductCartStatusTextColor(partInfo.id, true, false);
				}
                else if(partData.partInfo.dealers == null || partData.partInfo.dealers.Count == 0)
                {
                    partData.buyButton.hidden = true;
                }

                relPosM ++;
                relPos = relPosM * slot;
			}
        }

        // Bounds are recomputed after all rows exist to size the scroll view, and the checkout
        // state then reflects any include boxes that defaulted on.
        CalculateBoundingBox();
		CheckForCheckOutDisable();
	}

	public void AddOwnedParts(List<PartInformation> _ownedParts)
	{
		// A null list or a missing odd-row template leaves the current rows untouched.
		if(_ownedParts == null || backgroundOddRowLabel == null)
        {
            return;
        }

		Clear();
		selectionMapping.Clear();
		changesNotApplied = false;

		// Row background label height and starting Y position
        float slot = backgroundOddRowLabel.boundingBox.height;
        int relPosM = 0;

        foreach(PartInformation partInfo in _ownedParts)
		{
            if(partInfo == null)
            {
                continue;
            }

            // Keep track of associated data
			string partIndexString = partInfo.id.ToString();
			PartSelectionData partData = new PartSelectionData();
			partData.partInfo = partInfo;
			// Keys are part ids, so the list must not hold the same part twice, because
			// Dictionary.Add throws ArgumentException on a repeated key.
			selectionMapping.Add(partIndexString, partData);

			float relPos = relPosM * slot;

            UIElement partBackground = DuplicateElement(GetBackgroundLabel(relPosM), relPos, partIndexString);
            partBackground.name = "Background_" + partIndexString;

			DuplicateElement(partButton, relPos, partIndexString, partInfo.displayName, PART_BUTTON_EVENT);
			// Every owned-list row starts ticked, and unticking it is what GetOwnedPartsList(true)
			// later reports. Only the text is set here, not CheckBox_ON.
			partData.ownedButton = (UIButton)DuplicateElement(ownedButton, relPos, partIndexString, "X", TOGGLE_OWNED_EVENT);

			relPosM ++;
		}

		// No checkout update follows because these rows have no include buttons.
		CalculateBoundingBox();
	}

    private UILabel GetBackgroundLabel(int _rowNumber, bool _bundle=false)
    {
        UILabel label = backgroundOddRowLabel;
        // Rows count from 0, so row 0 takes the odd label and row 1 the even one; the first, third
        // and fifth displayed rows share the odd label.
        bool even = _rowNumber % 2 == 1;

        // Bundle backgrounds are used only when both bundle templates exist. Otherwise bundle rows
        // fall back to the plain alternation, and a missing even label keeps every row on the odd
        // label.
        if(_bundle && backgroundBundleOddRowLabel != null && backgroundBundleEvenRowLabel != null)
        {
            label = backgroundBundleOddRowLabel;
            if(even)
            {
                label = backgroundBundleEvenRowLabel;
            }
        }
        else if(even && backgroundEvenRowLabel != null)
        {
            label = backgroundEvenRowLabel;
        }

        return label;
    }

	private UIElement DuplicateElement(UIElement _element, float _rowOffset, string _partIdString, string _dynamicText=null, string _pressEvent=null)
    {
        if(_element == null)
        {
            return null;
        }

        // A copy is named after its template plus '_' plus the row key, and this is the name
        // UpdateCurrentGunModelTextField later matches for price fields.
        UIElement duplicate = UIElement.Create(_element.type, _element.name + "_" + _partIdString);
        duplicate.CopyInformation(_element);
        // Only the y position shifts, so each copy keeps its template's x position and size.
        duplicate.boundingBox.y += _rowOffset;

        // A null text keeps the template's text, while an empty string clears it.
        if(_dynamicText != null)
        {
            duplicate.SetDynamicText(_dynamicText);
        }

        AddTemporaryElement(duplicate);

        // The press event carries the row key as its value, which ProcessEvent receives as _value.
        // Non-button copies ignore any event passed in.
        if(_pressEvent != null && duplicate.type == UIElementType.Button)
        {
            UIButton duplicateButton = (UIButton)duplicate;
            duplicateButton.pressEvents.Add(new UIEvent(_pressEvent, _partIdString));
        }

        return duplicate;
    }

    public void ToggleButton(UIButton _button)
    {
        if(_button == null)
        {
            return;
        }
        
        Debug.Log("[PartListScene] ToggleButton: " + _button.name);
        
        // The checkbox state is read from the visible text, where 'X' means on; any other text,
        // including empty, turns the box on.
        string dynamicText = "X";
        bool newValue = true;
        if(_button.text.Equals("X"))
        {
            dynamicText = string.Empty;
            newValue = false;
        }
        
        _button.SetDynamicText(dynamicText);
        _button.CheckBox_ON = newValue;
        // Records that the owned or remove choices now differ from what was loaded.
        changesNotApplied = true;
    }

	public void ToggleInclude(UIButton _button)
    {
        if(_button == null)
        {
            return;
        }
        
        Debug.Log("[PartListScene] ToggleInclude: " + _button.name);
        
        string dynamicText = "X";
        bool newValue = true;
        if(_button.text.Equals("X"))
        {
            dynamicText = string.Empty;
            newValue = false;
        }
        
        _button.SetDynamicText(dynamicText);
        // Same flip as ToggleButton, but changesNotApplied is left alone, so include choices never
        // mark the list as changed.
        _button.CheckBox_ON = newValue;
    }

    public void UpdateCurrentGunModelTextField(string _textFieldName)
    {
        // Every row whose price field has this name is updated; bundle member rows have no field
        // and are skipped.
        foreach(PartSelectionData partData in selectionMapping.Values)
        {
            if(partData == null || partData.priceTextField == null)
            {
                continue;
            }

            if(!partData.priceTextField.name.Equals(_textFieldName))
            {
                continue;
            }

            string dynamicText = partData.priceTextField.text;
            float value = 0f;
            string output = string.Empty;
            // Parsed text is stored on the model part or, for a bundle header, as the gun's bundle
            // price, then shown in '$0.00' form. Text that fails to parse clears the field and
            // leaves the stored price unchanged.
            if(float.TryParse(dynamicText, out value))
            {
                output = value.ToString("$0.00");
                if(partData.modelPart != null)
                {
                    partData.modelPart.userPrice = value;
                }
                else if(partData.bundleInfo != null)
                {
                    GunModel.currentGun.SetUserBundlePrice(partData.bundleInfo, value);
                }
            }
            partData.priceTextField.SetDynamicText(output);
        }
    }

    public float GetCurrentGunTotalPrice()
    {
        float totalPrice = 0f;
        foreach(PartSelectionData partData in selectionMapping.Values)
        {
            // Only rows with a price field count, which are loose parts and bundle headers, so a
            // bundle is not counted again through its member rows.
            if(partData == null || partData.priceTextField == null)
            {
                continue;
            }

            // Example: a part with userPrice 0 and MSRP 100 adds 100, and a bundle with a stored
            // price of 250 adds 250, giving 350.
            float partPrice = 0f;
            if(partData.modelPart != null)
            {
                partPrice = partData.modelPart.userPrice;
                if(partPrice == 0f)
                {
                    partPrice = partData.partInfo.MSRPVal;
                }
            }
            else if(partData.bundleInfo != null)
            {
                partPrice = GunModel.currentGun.GetUserBundlePrice(partData.bundleInfo);
                if(partPrice == 0f)
                {
                    partPrice = partData.bundleInfo.MSRPVal;
                }
            }
            totalPrice += partPrice;
        }
        return totalPrice;
    }

    public float GetOEMIncludedGunTotalPrice()
    {
        float totalPrice = 0f;
        foreach(PartSelectionData partData in selectionMapping.Values)
        {
            if(partData == null)
            {
                continue;
            }

            float partPrice = 0f;
            // Only included rows add to the sum, always at MSRP; user-entered prices are not used
            // here.
            if(partData.includeButton != null && partData.includeButton.CheckBox_ON)
            {
                if(partData.modelPart != null)
                {
                    partPrice = partData.partInfo.MSRPVal;
                }
                else if(partData.bundleInfo != null)
                {
                    partPrice = partData.bundleInfo.MSRPVal;
                }
            }
            totalPrice += partPrice;
        }
        return totalPrice;
    }

	public bool GetOEMIncludedIds(out List<int> partIds, out List<int> bundleIds)
    {
		partIds = new List<int>();
        bundleIds = new List<int>();

		foreach(PartSelectionData partData in selectionMapping.Values)
        {
            if(partData == null)
            {
                continue;
            }

            if(partData.includeButton != null && partData.includeButton.CheckBox_ON)
            {
				BundleInformation bundleInfo = partData.bundleInfo;
                // Bundle header rows report the bundle id, and other included rows report their
                // part id.
                if(bundleInfo != null)
                {
                    bundleIds.Add(bundleInfo.id);
                }
                else
                {
                    partIds.Add(partData.partInfo.id);
                }
            }
        }

        // Returns whether anything was included at all; both lists are created even when they stay
        // empty.
        return partIds.Count > 0 || bundleIds.Count > 0;
    }

    public PartInformation GetAssociatedPartInformation(string _partInfoId)
    {
        // Returns null for unknown keys and for bundle header keys, which carry no part.
        if(!selectionMapping.ContainsKey(_partInfoId))
        {
            return null;
        }

        return selectionMapping[_partInfoId].partInfo;
    }

    public List<PartInformation> GetOwnedPartsList(bool _toRemove)
    {
        List<PartInformation> partList = new List<PartInformation>();
        foreach(PartSelectionData partData in selectionMapping.Values)
        {
            // Rows without an owned box, such as bundle headers, are skipped.
            if(partData == null || partData.partInfo == null || partData.ownedButton == null)
            {
                continue;
            }

            bool isToggled = partData.ownedButton.text.Equals("X");
            // With _toRemove true the unticked parts are returned, otherwise the ticked ones.
            if((_toRemove && !isToggled) || (!_toRemove && isToggled))
            {
                partList.Add(partData.partInfo);
            }
        }

        return partList;
    }

    public List<GunModelPart> GetPartsToRemove()
    {
        List<GunModelPart> removeList = new List<GunModelPart>();
        foreach(PartSelectionData partData in selectionMapping.Values)
        {
            if(partData == null || partData.removeButton == null)
            {
                continue;
            }

            if(partData.removeButton.text.Equals("X"))
            {
                // A ticked bundle header expands to every member model part of that bundle found
                // in the mapping. The Contains checks keep a part from being listed twice when its
                // own remove box is also ticked.
                BundleInformation bundleInfo = partData.bundleInfo;

                if(bundleInfo != null)
                {
                    foreach (PartSelectionData innerPartData in selectionMapping.Values)
                    {
                        GunModelPart gunModelPart = innerPartData.modelPart;
                        if(gunModelPart == null || gunModelPart.partOfBundle != bundleInfo)
                        {
                            continue;
                        }

                        if(!removeList.Contains(gunModelPart))
                        {
                            removeList.Add(gunModelPart);
                        }
                    }
                }
                else
                {
                    GunModelPart gunModelPart = partData.modelPart;
                    if(gunModelPart != null && !removeList.Contains(partData.modelPart))
                    {
                        removeList.Add(gunModelPart);
                    }
                }
            }
        }

        return removeList;
    }
}
