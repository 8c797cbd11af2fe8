/*
 * Builds a scrollable panel of filter rows, where each row has a checkbox, a left dropdown that
 * picks the field to filter on and a right dropdown with that field's values. CreateFromParts and
 * CreateFromBundles rebuild everything. They first merge each item's metadata values, plus fixed
 * price, length, manufacturer and in-stock entries, into dropDowns, keyed by display name. They
 * then build at most five rows, recorded in dropDownInfos. ProcessEvent keeps each row's enabled
 * flag, its checkbox "X" and its right dropdown in step with user actions, and locks other
 * dropdowns while one is expanded. getFilters and getBundleFilters read the enabled rows back as
 * filter objects. Load has to run before either create method, because the rows copy the dropdown,
 * checkbox and label templates it sets up.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;

public class FilterScene : UIScene
{
	/// <summary>
	/// Panel rectangle in design units, read from XML; x and y are offsets from screen centre that
	/// get scaled by the UIManager factors.
	/// </summary>
	public Rect boundingBox;
	/// <summary>
	/// Panel size in screen pixels at origin zero, used as the scroll view viewport; the panel's
	/// position comes from matrix instead.
	/// </summary>
	public Rect displayBoundingBox;
	
	/// <summary>
	/// Content extent for the scroll view: the furthest right and bottom edges reached by any
	/// element.
	/// </summary>
	protected Rect viewBoundingBox;
	public UIDropDown dropDownTemplate;
	protected Vector2 scrollPosition;
	/// <summary>
	/// Translation to the panel's screen position, applied as GUI.matrix before the scroll view is
	/// drawn.
	/// </summary>
	protected Matrix4x4 matrix;
	/// <summary>
	/// Caps the rows built per rebuild; entries beyond the cap stay in dropDowns and still appear
	/// as left-dropdown choices, but get no row.
	/// </summary>
	private static int FILTER_DISPLAY_LIMIT = 5;
	/// <summary>
	/// Gap added below each row on top of the checkbox template height.
	/// </summary>
	private static float FILTER_DISPLAY_Y_SPACING = 0.04f;
	
	/// <summary>
	/// One filter field: name is the metadata name that filters are matched on, options holds its
	/// distinct values, and enabled mirrors the checkbox.
	/// </summary>
	private class DropdownInformation
	{
		public string name = string.Empty;
		public string displayName = string.Empty;
		public UIButton checkbox;
		public UIDropDown dropDown_L;
		public UIDropDown dropDown_R; 
		public bool enabled;
		public List<string> options = new List<string >();
	}
	
	/// <summary>
	/// Rows actually built, in display order; only these are read by the filter getters, the event
	/// handlers and Display.
	/// </summary>
	List<DropdownInformation >  dropDownInfos = new List<DropdownInformation> ();
	/// <summary>
	/// Every known field, keyed by display name, which is also the text shown in the left
	/// dropdowns.
	/// </summary>
	Dictionary<string,DropdownInformation> dropDowns = new Dictionary<string, DropdownInformation>();

	
	private UIButton CheckboxTemplate;
	private UILabel FilterLabelTemplate;
	
	/// <summary>
	/// For each enabled row, the category is the name of the dropDowns entry whose key equals the
	/// left selection; it stays null if no key matches. Example: left shows "Price Min" and right
	/// shows "50.00", giving a filter named after the row, with category "Price Min", field "Price
	/// Min" and values "50.00".
	/// </summary>
	public List<PartFilter> getFilters()
	{
		List<PartFilter> filters = new List<PartFilter> ();		
		foreach (DropdownInformation dd in dropDownInfos)
		{
			if (dd.enabled)
			{
				string _filterName = dd.name;
				string _filterDisplayField = dd.dropDown_L.GetValue ();
				string _filterCategory = null;
				foreach (KeyValuePair<string,DropdownInformation> kp in dropDowns)
				{
					if (kp.Key == _filterDisplayField)
					{
						_filterCategory = kp.Value.name;
						break;
					}
				}
				string filterValues = dd.dropDown_R.GetValue ();
				
				filters.Add (new PartFilter (_filterName, _filterCategory, _filterDisplayField, filterValues));
			}
		}
		
		return filters;
	}
	
	/// <summary>
	/// Same lookup as getFilters, producing BundleFilter objects instead.
	/// </summary>
	public List<BundleFilter> getBundleFilters()
	{
		List<BundleFilter> filters = new List<BundleFilter>();
		
		foreach(DropdownInformation dd in dropDownInfos)
		{
			if(dd.enabled)
			{
				string _filterName		 = dd.name;
				string _filterDisplayField	 = dd.dropDown_L.GetValue();
				string _filterCategory		 = null;
				
				foreach(KeyValuePair<string, DropdownInformation> kp in dropDowns)
				{
					if(kp.Key == _filterDisplayField)
					{
						_filterCategory = kp.Value.name;
						break;
					}
				}
				
				string filterValues = dd.dropDown_R.GetValue();
				
				filters.Add(new BundleFilter(_filterName, _filterCategory, _filterDisplayField, filterValues));
			}
		}
		
		return filters;
	}
	
	public override void OnStart()
	{
		type = UISceneType.FilterScene;
	}
	
	/// <summary>
	/// Computes screen geometry from the XML-loaded boundingBox and resets scrolling to the top.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize ();
		
		CalculateBoundingBox ();
	
		scrollPosition = Vector2.zero;
	}
	
	/// <summary>
	/// Example: boundingBox.x of -100 with scaleX 2 and halfScreenWidth 640 gives a screen x of
	/// 440, and width is scaled by the same factor; the view box is recomputed because element
	/// rects may have changed.
	/// </summary>
	public virtual void CalculateBoundingBox()
	{
		Vector3 scenePosition = Vector3.zero;
		scenePosition.x = (boundingBox.x * UIManager.scaleX) + UIManager.halfScreenWidth;
		scenePosition.y = (boundingBox.y * UIManager.scaleY) + UIManager.halfScreenHeight;
		
		float dWidth = boundingBox.width * UIManager.scaleX;
		float dHeight = boundingBox.height * UIManager.scaleY;
		
		displayBoundingBox = new Rect (0, 0, dWidth, dHeight);
		
		CalculateViewBoundingBox ();
		
		matrix = Matrix4x4.TRS (scenePosition, Quaternion.identity, Vector3.one);
	}
	
	/// <summary>
	/// Takes the maximum of x+width and y+height over scene elements and temporary elements,
	/// skipping nulls; with no elements the result is a 0 by 0 rect.
	/// </summary>
	public virtual void CalculateViewBoundingBox()
	{
		float width = 0;
		float height = 0;
		
		foreach (SceneElementInformation info in elements)
		{
			if (info == null || info.element == null)
			{
				continue;
			}
			
			Rect elementBB = info.element.displayBoundingBox;
			
			float elementX = elementBB.x + elementBB.width;
			if (elementX > width)
			{
				width = elementX;
			}
			
			float elementY = elementBB.y + elementBB.height;
			if (elementY > height)
			{
				height = elementY;
			}
		}
		
		foreach (UIElement element in temporaryElements)
		{
			if (element == null)
			{
				continue;
			}
			
			Rect elementBB = element.displayBoundingBox;
			
			float elementX = elementBB.x + elementBB.width;
			if (elementX > width)
			{
				width = elementX;
			}
			
			float elementY = elementBB.y + elementBB.height;
			if (elementY > height)
			{
				height = elementY;
			}
		}
		
		viewBoundingBox = new Rect (0, 0, width, height);
	}	
	
	/// <summary>
	/// Keeps the scrollable content extent current whenever an element is added.
	/// </summary>
	protected override void OnElementAdded ()
	{
		CalculateViewBoundingBox ();
	}	
	
	/// <summary>
	/// Releases the dropdown template and unloads every row's dropdowns, emptying both collections.
	/// </summary>
	public override void Unload ()
	{
		base.Unload ();
		
		if (dropDownTemplate != null)
		{
			dropDownTemplate.Unload();
			
			dropDownTemplate = null;
		}
		
		ClearDropDowns ();
	}
	
	/// <summary>
	/// Loads the dropdown template that every row dropdown copies, and finds the label and checkbox
	/// templates by name prefix. Those templates are hidden so they act only as sources of rect and
	/// style.
	/// </summary>
	public override void Load ()
	{
		base.Load ();
		
		dropDownTemplate = (UIDropDown)UIManager.LoadScene("Filter_DropDown");
		dropDownTemplate.AllowSelectPassThru = true;
		
		scrollPosition = Vector2.zero;
		
		//get our parts filter templates
		foreach (SceneElementInformation info in elements)
		{
			UIElement element = info.element;
			if (element.name.StartsWith ("FilterPanel_FilterCategory01")) 
			{
				FilterLabelTemplate = (UILabel)element;
				FilterLabelTemplate.hidden = true;
				continue;
			}
			
			if (element.name.StartsWith ("FilterPanel_CheckBox")) 
			{
				CheckboxTemplate = (UIButton)element;
				CheckboxTemplate.hidden = true;
				continue;
			}
		}		
	}
	
	//use this to add New Filters for parts (i.e. if we hard code something here that isn't in the metadata)
	void AddHardCodedMetadata(PartInformation partInfo, BundleInformation bundleInfo)
	{
		// Every add is guarded by a key or Contains check, so calling this once per item grows the
		// lists without duplicates. Manufacturer gains each item's manufacturer name. partInfo is
		// used when both arguments are given.
		bool includeLength = false; 
		
		// "Select" is the placeholder left value: the create loops skip it when building rows, but
		// it still appears in each left dropdown, and choosing it disables the row.
		if (!dropDowns.ContainsKey("Select"))
		{
			dropDowns.Add("Select", new DropdownInformation());
		
			dropDowns["Select"].name = "Select";
			dropDowns["Select"].displayName = "Select";
		}
		
		if (!dropDowns["Select"].options.Contains("N / A"))
        	dropDowns["Select"].options.Add("N / A");
	
		if (!dropDowns.ContainsKey("Price Min"))
		{
			dropDowns.Add("Price Min", new DropdownInformation());
			dropDowns["Price Min"].name = "Price Min";
			dropDowns["Price Min"].displayName = "Price Min";
		}
		
		if (!dropDowns["Price Min"].options.Contains("20.00"))
        	dropDowns["Price Min"].options.Add("20.00");

        if (!dropDowns["Price Min"].options.Contains("50.00"))
        	dropDowns["Price Min"].options.Add("50.00");

        if (!dropDowns["Price Min"].options.Contains("100.00"))
        	dropDowns["Price Min"].options.Add("100.00");

        if (!dropDowns["Price Min"].options.Contains("250.00"))
        	dropDowns["Price Min"].options.Add("250.00");

        if (!dropDowns["Price Min"].options.Contains("400.00"))
        	dropDowns["Price Min"].options.Add("400.00");

        if (!dropDowns["Price Min"].options.Contains("700.00"))
        	dropDowns["Price Min"].options.Add("700.00");

        if (!dropDowns["Price Min"].options.Contains("1000.00"))
        	dropDowns["Price Min"].options.Add("1000.00");
		
		if (!dropDowns.ContainsKey("Price Max"))
		{
			dropDowns.Add("Price Max", new DropdownInformation());
			dropDowns["Price Max"].name = "Price Max";
			dropDowns["Price Max"].displayName = "Price Max";
		}
		
		if (!dropDowns["Price Max"].options.Contains("20.00"))
        	dropDowns["Price Max"].options.Add("20.00");

        if (!dropDowns["Price Max"].options.Contains("50.00"))
        	dropDowns["Price Max"].options.Add("50.00");

        if (!dropDowns["Price Max"].options.Contains("100.00"))
        	dropDowns["Price Max"].options.Add("100.00");

        if (!dropDowns["Price Max"].options.Contains("250.00"))
        	dropDowns["Price Max"].options.Add("250.00");

        if (!dropDowns["Price Max"].options.Contains("400.00"))
        	dropDowns["Price Max"].options.Add("400.00");

        if (!dropDowns["Price Max"].options.Contains("700.00"))
        	dropDowns["Price Max"].options.Add("700.00");

        if (!dropDowns["Price Max"].options.Contains("1000.00"))
        	dropDowns["Price Max"].options.Add("1000.00");

        if (!dropDowns.ContainsKey("Manufacturer"))
		{
			dropDowns.Add("Manufacturer", new DropdownInformation());
			dropDowns["Manufacturer"].name = "Manufacturer";
			dropDowns["Manufacturer"].displayName = "Manufacturer";
		}
		
        if (partInfo != null)
        {
            if (!dropDowns["Manufacturer"].options.Contains(partInfo.manufacturer.name))
                dropDowns["Manufacturer"].options.Add(partInfo.manufacturer.name);
			
			// Length entries are added only for these categories; once added during a rebuild they
			// remain for all later items in that rebuild.
			if ((partInfo.category.name == "Barrel") 
				|| (partInfo.category.name == "HandGuard") 
					|| (partInfo.category.name == "HandGuardMono"))
			{
				includeLength = true;
			}
        }
        else if (bundleInfo != null)
        {
            if (!dropDowns["Manufacturer"].options.Contains(bundleInfo.manufacturer.name))
                dropDowns["Manufacturer"].options.Add(bundleInfo.manufacturer.name);
			
			if (bundleInfo.category.name == "Bundle_BarrelNut")
			{
				includeLength = true;
			}
        }

		if (includeLength)
		{
		    if (!dropDowns.ContainsKey("Length Min"))
			{
				dropDowns.Add("Length Min", new DropdownInformation());
				dropDowns["Length Min"].name = "Length Min";
				dropDowns["Length Min"].displayName = "Length Min";
			}
			
	        if (!dropDowns["Length Min"].options.Contains("5"))
	        	dropDowns["Length Min"].options.Add("5");

	        if (!dropDowns["Length Min"].options.Contains("8"))
	        	dropDowns["Length Min"].options.Add("8");

	        if (!dropDowns["Length Min"].options.Contains("10.5"))
	        	dropDowns["Length Min"].options.Add("10.5");

	        if (!dropDowns["Length Min"].options.Contains("12"))
	        	dropDowns["Length Min"].options.Add("12");

	        if (!dropDowns["Length Min"].options.Contains("14.5"))
	        	dropDowns["Length Min"].options.Add("14.5");

	        if (!dropDowns["Length Min"].options.Contains("16"))
	        	dropDowns["Length Min"].options.Add("16");

	        if (!dropDowns["Length Min"].options.Contains("18"))
	        	dropDowns["Length Min"].options.Add("18");

	        if (!dropDowns["Length Min"].options.Contains("20"))
	        	dropDowns["Length Min"].options.Add("20");

	        if (!dropDowns["Length Min"].options.Contains("24"))
	        	dropDowns["Length Min"].options.Add("24");

			if (!dropDowns.ContainsKey("Length Max"))
			{
				dropDowns.Add("Length Max", new DropdownInformation());
				dropDowns["Length Max"].name = "Length Max";
				dropDowns["Length Max"].displayName = "Length Max";
			}
			
	        if (!dropDowns["Length Max"].options.Contains("5"))
	        	dropDowns["Length Max"].options.Add("5");

	        if (!dropDowns["Length Max"].options.Contains("8"))
	        	dropDowns["Length Max"].options.Add("8");

	        if (!dropDowns["Length Max"].options.Contains("10.5"))
	        	dropDowns["Length Max"].options.Add("10.5");

	        if (!dropDowns["Length Max"].options.Contains("12"))
	        	dropDowns["Length Max"].options.Add("12");

	        if (!dropDowns["Length Max"].options.Contains("14.5"))
	        	dropDowns["Length Max"].options.Add("14.5");

	        if (!dropDowns["Length Max"].options.Contains("16"))
	        	dropDowns["Length Max"].options.Add("16");

	        if (!dropDowns["Length Max"].options.Contains("18"))
	        	dropDowns["Length Max"].options.Add("18");

	        if (!dropDowns["Length Max"].options.Contains("20"))
	        	dropDowns["Length Max"].options.Add("20");

	        if (!dropDowns["Length Max"].options.Contains("24"))
	        	dropDowns["Length Max"].options.Add("24");			
  		}
		
		AddOEMFilters ();
	}
	
	/// <summary>
	/// Used as the dictionary key, the entry name and the display name of the in-stock filter.
	/// </summary>
	public const string IN_STOCK_FILTER = @"In Stock";
	private const string IN_STOCK_FILTER_DISPLAY_NAME = "In Stock";
	/// <summary>
	/// Must be set, together with the OEM check, for the in-stock entry to be added.
	/// </summary>
	public bool ShowOEMOptions = false;
	
	/// <summary>
	/// Adds the Yes/No in-stock entry only when ShowOEMOptions is set, OEMManager reports OEM and
	/// product info is not being retrieved; otherwise the entry is skipped for this call.
	/// </summary>
	void AddOEMFilters()
	{
		if (!ShowOEMOptions)
			return;
		
		if (!OEMManager.IsOEM ())
			return;

		if (OEMManager.Instance.IsCurrentlyRetrievingProductInfo)
		{
			return;
		}
		
		if (dropDowns == null)
			return;

		// We only show the option if the user is an OEM
		if (!dropDowns.ContainsKey(IN_STOCK_FILTER))
		{
			dropDowns.Add(IN_STOCK_FILTER, new DropdownInformation());
			dropDowns[IN_STOCK_FILTER].name = IN_STOCK_FILTER;
			dropDowns[IN_STOCK_FILTER].displayName = IN_STOCK_FILTER;

			if(!dropDowns[IN_STOCK_FILTER].options.Contains("Yes"))
				dropDowns[IN_STOCK_FILTER].options.Add("Yes");
			if(!dropDowns[IN_STOCK_FILTER].options.Contains("No"))
				dropDowns[IN_STOCK_FILTER].options.Add("No");
		}
	}
	
	/// <summary>
	/// Unloads both dropdowns of each built row; checkboxes live among the temporary elements and
	/// are cleared separately by ClearTemporaryElements.
	/// </summary>
	private void ClearDropDowns()
	{
		foreach (DropdownInformation dd in dropDownInfos)
		{
			if(dd.dropDown_R != null)
			    dd.dropDown_R.Unload();
			
			if(dd.dropDown_L != null)
			    dd.dropDown_L.Unload();
		}
		
		dropDownInfos.Clear();
		dropDowns.Clear ();
	}
	
	//Create function for rebuilding scene from bundle information - uses Metadata
	public void CreateFromBundles(List<BundleInformation> bundles, List<BundleFilter> currentFilters)
	{
		// Clearing first means the dictionary starts empty, so options from the previous rebuild
		// do not carry over.
		ClearTemporaryElements ();
		ClearDropDowns ();
		
		//for metadata of each bundle element
	    foreach(BundleInformation _info in bundles)
		{			
			AddHardCodedMetadata(null, _info);
			
		    // Merges by display name, with name overwritten by the latest metadata name; null
		    // values add nothing, so a field with no value on any item gets no entry unless it is
		    // hard coded.
		    foreach(CategoryMetadata md in _info.category.relevantMetadata)
		    {
				if (md.displayOrder < 0)
				{
					//Negative display order causes us to skip the element
					continue;
				}
				
		        string metaValue = _info.GetMetadataValue(md.name);
				
		        if( metaValue != null)
		        {
		            if(dropDowns.ContainsKey(md.displayName) == false)
		            {
		                dropDowns.Add(md.displayName, new DropdownInformation());
		            }

		            dropDowns[md.displayName].name              = md.name;
		            dropDowns[md.displayName].displayName       = md.displayName;
		            if(dropDowns[md.displayName].options.Contains(metaValue) == false)
		            {
		                    dropDowns[md.displayName].options.Add(metaValue);
		            }

		        }
		    }
		}
		
		// Row layout: each non-Select entry gets a checkbox at curY, and curY then advances by the
		// template height plus spacing. Example: a height of 0.05 places rows at 0, 0.09, 0.18 and
		// so on, stopping after five rows.
		UIButton tmp;
		float curY = 0f;
		int counter = 0;
		
		foreach (KeyValuePair<string,DropdownInformation> kp in dropDowns)
		{
			if (kp.Value.name != "Select")
			{			
				tmp = (UIButton)UIButton.Create (UIElementType.Button);
				tmp.name = kp.Value.name + "Checkbox";
				// Rect is a struct, so setting y on the copy leaves the template unchanged.
				tmp.boundingBox = CheckboxTemplate.boundingBox;
				tmp.style = CheckboxTemplate.style;
				tmp.anchor = UIManager.FindAnchor ("Center");
				
				tmp.boundingBox.y = curY;
				
				tmp.dynamicText = true;
				tmp.SetDynamicText(string.Empty);
				// Pressing sends Toggle with the checkbox name, which ProcessEvent matches against
				// info.checkbox.name.
				tmp.pressEvents.Add (new UIEvent("Toggle", tmp.name));
				
				tmp.CalculateBoundingBox();
				tmp.scene = this;
				
				
				kp.Value.checkbox = tmp;
				
				AddTemporaryElement (tmp);
	
				// The checkbox must be assigned before this call because restoring a current
				// filter sets its text to "X".
				CreateLeftDropDownBundle (dropDowns, kp.Value, kp.Key, curY, currentFilters);

				dropDownInfos.Add (kp.Value);
				
				curY += CheckboxTemplate.boundingBox.height + FILTER_DISPLAY_Y_SPACING;
				
				counter++;
				
				if (counter >= FILTER_DISPLAY_LIMIT)
				{
					break;
				}
			}
		}
		
		UIManager.UnloadScene ("Filter_DropDown");
		
		// Recomputes the screen box and content extent now that the rows exist.
		CalculateBoundingBox ();
		
	}
	
	//Create function for rebuilding scene - uses metadata
	public void CreateFromParts(List<PartInformation> parts, List<PartFilter> currentFilters)
	{
		ClearTemporaryElements ();
		ClearDropDowns ();
		
		UIDropDown dropDownScene = (UIDropDown)UIManager.LoadScene("Filter_DropDown");
		dropDownScene.AllowSelectPassThru = true;
		
		//for metadata of each category asset
	    foreach(PartInformation _info in parts)
	    {
			// Same merge as in CreateFromBundles, with the part passed as the first argument.
			AddHardCodedMetadata(_info, null);
			
	        foreach(CategoryMetadata md in _info.category.relevantMetadata)
	        {
				if (md.displayOrder < 0)
				{
					//Negative display order causes us to skip the element
					continue;
				}
				
	            string metaValue = _info.GetMetadataValue(md.name);
				
	            if (metaValue != null)
	            {
	                if (dropDowns.ContainsKey(md.displayName) == false)
	                {
	                    dropDowns.Add(md.displayName, new DropdownInformation());
	                }

	                dropDowns[md.displayName].name = md.name;
	                dropDowns[md.displayName].displayName = md.displayName;
	
	                if (dropDowns[md.displayName].options.Contains(metaValue) == false)
	                {
	                    dropDowns[md.displayName].options.Add(metaValue);
	                }
					
	            }
	        }
	    }

		UIButton tmp;
		float curY = 0f;
		int counter = 0;
		
		// Same row layout as in CreateFromBundles, with dropdowns built through the parts
		// variants.
		foreach (KeyValuePair<string,DropdownInformation> kp in dropDowns)
		{
			if (kp.Value.name != "Select")
			{			
				tmp = (UIButton)UIButton.Create (UIElementType.Button);
				tmp.name = kp.Value.name + "Checkbox";
				tmp.boundingBox = CheckboxTemplate.boundingBox;
				tmp.style = CheckboxTemplate.style;
				tmp.anchor = UIManager.FindAnchor ("Center");
				
				tmp.boundingBox.y = curY;
				
				tmp.dynamicText = true;
				tmp.SetDynamicText(string.Empty);
				tmp.pressEvents.Add (new UIEvent("Toggle", tmp.name));
				
				tmp.CalculateBoundingBox();
				tmp.scene = this;
				
				
				kp.Value.checkbox = tmp;
				
				AddTemporaryElement (tmp);
				
				CreateLeftDropDownParts (dropDowns, kp.Value, kp.Key, curY, currentFilters);

				dropDownInfos.Add (kp.Value);
				
				curY += CheckboxTemplate.boundingBox.height + FILTER_DISPLAY_Y_SPACING;
				
				counter++;
				
				if (counter >= FILTER_DISPLAY_LIMIT)
				{
					break;
				}
			}
		}
		
		UIManager.UnloadScene("Filter_DropDown");
		
		CalculateBoundingBox ();
	}
	
	//creates left dropdown menu for parts, holding category options
	private void CreateLeftDropDownParts (Dictionary<string, DropdownInformation> dropDowns, 
	                              DropdownInformation _info, string name, float currentYPos, List<PartFilter> currentFilters)
	{
		// The left dropdown lists every key in dropDowns, including "Select" and the row's own
		// key; it sits at the label template's x and at the row's y plus the panel's y.
		UIDropDown dd = (UIDropDown) UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		dd.CopyFrom (dropDownTemplate);
		dd.AllowSelectPassThru = true;
		
		//add set of metdata options for each asset to use as dropdown content
		foreach (KeyValuePair<string, DropdownInformation> sub in dropDowns)
		{
			//the large dropdown display options
			dd.AddSelection(sub.Key, false);
			Debug.Log("Name " + sub.Key);
		}
		
		dd.boundingBox = dropDownTemplate.boundingBox;
		dd.boundingBox.x = FilterLabelTemplate.boundingBox.x;
		
		dd.boundingBox.y = currentYPos;
			
		dd.boundingBox.y += boundingBox.y;
		
		dd.CalculateBoundingBox ();
		
		_info.dropDown_L = dd;
		
        // A current filter whose filterName equals the row's name presets the left value and
        // enables the row; if several match, the last one's value stays.
        foreach (PartFilter pf in currentFilters)
        {
            if (_info.name == pf.filterName)
            {
                dd.ProcessEvent("SetInitialValue", pf.filterDisplayField);
                _info.enabled = true;
                _info.checkbox.SetDynamicText("X");
            }
        }
		
		// The right dropdown's choices come from the entry named by the left dropdown's current
		// value.
		DropdownInformation options = null;
		
		//figure out the display field selected and its options
		foreach (KeyValuePair<string, DropdownInformation> sub in dropDowns)
		{
			if (sub.Key == dd.GetValue ())
			{
				options = sub.Value;
				break;
			}
		}

		//populate the filter options dropdown
		CreateRightDropDownParts(options, _info, name + "_R", currentYPos, currentFilters);
	}
	
	//creates right dropdown menu for parts, holding filter options for a given category dropdown selection
	private void CreateRightDropDownParts(DropdownInformation _options, DropdownInformation _info, string name, 
	                              float currentYPos, List<PartFilter> currentFilters)
	{
		// Unlike the left dropdown, this keeps the template's x and only takes the row's y.
		UIDropDown dd = (UIDropDown) UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		dd.CopyFrom (dropDownTemplate);
		dd.AllowSelectPassThru = true;
		
		//add set of option values to dropdown scene for this filter selection
		foreach (string s in _options.options)
		{
			dd.AddSelection (s, false);
			Debug.Log("Option " + s);
		}
		
		dd.boundingBox = dropDownTemplate.boundingBox;
		dd.boundingBox.y = currentYPos;
		dd.boundingBox.y += boundingBox.y;
		
		dd.CalculateBoundingBox ();

		// Restores the previously chosen value for a row that matches a current filter.
		foreach (PartFilter pf in currentFilters)
		{
			if (_info.name == pf.filterName)
			{
				dd.ProcessEvent("SetInitialValue", pf.filterValues[0]);
			}
		}
		
		_info.dropDown_R = dd;
		
	}
	
	//upon selecting an option for category, this updates the right dropdown with supporting filter values 
	private void UpdateRightDropDownParts (DropdownInformation _startInfo)
	{
		_startInfo.dropDown_R.ClearTemporaryElements ();
		
		//_startInfo dropdown_L contains selected category, get selected field
		DropdownInformation info = null;
		
		foreach (KeyValuePair<string,DropdownInformation> kp in dropDowns)
		{
			if (kp.Key == _startInfo.dropDown_L.GetValue())
			{
				info = kp.Value;
			}
		}
		
		//info now contains all field options for selected category
		
		string first = null;
		
		//for each option of field selected populate the right dropdown (options to filter by)
		foreach (string s in info.options)
		{
			_startInfo.dropDown_R.AddSelection (s, false);
			
			if (string.IsNullOrEmpty (first))
				first = s;
			
			Debug.Log("Option " + s);
		}
		
		//set right dropdown default to first option
		_startInfo.dropDown_R.ProcessEvent ("SetInitialValue", first);
	}	
	
	//for bundles, create main dropdown for options (left)
	private void CreateLeftDropDownBundle (Dictionary<string, DropdownInformation> dropDowns, 
	                              DropdownInformation _info, string name, float currentYPos, List<BundleFilter> currentFilters)
	{
		// Bundle counterpart of CreateLeftDropDownParts, with identical listing, placement and
		// restore logic.
		UIDropDown dd = (UIDropDown) UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		dd.CopyFrom (dropDownTemplate);
		dd.AllowSelectPassThru = true;
		
		foreach (KeyValuePair<string, DropdownInformation> sub in dropDowns)
		{
			dd.AddSelection(sub.Key, false);
			Debug.Log("Name " + sub.Key);
		}
		
		dd.boundingBox = dropDownTemplate.boundingBox;
		dd.boundingBox.x = FilterLabelTemplate.boundingBox.x;
		
		dd.boundingBox.y = currentYPos;
			
		dd.boundingBox.y += boundingBox.y;
		
		dd.CalculateBoundingBox ();
		
		_info.dropDown_L = dd;

        // Restores the display field and enables the row when a current bundle filter has this
        // row's name.
        foreach (BundleFilter pf in currentFilters)
        {
            if (_info.name == pf.filterName)
            {
                dd.ProcessEvent("SetInitialValue", pf.filterDisplayField);
                _info.enabled = true;
                _info.checkbox.SetDynamicText("X");
            }
        }
		
		DropdownInformation options = null;
		
		foreach (KeyValuePair<string, DropdownInformation> sub in dropDowns)
		{
			if (sub.Key == dd.GetValue ())
			{
				options = sub.Value;
				break;
			}
		}
		
		CreateRightDropDownBundle(options, _info, name + "_R", currentYPos, currentFilters);
	}
	
	//for bundles, populate right dropdown (filter values)
	private void CreateRightDropDownBundle(DropdownInformation _options, DropdownInformation _info, string name, 
	                              float currentYPos, List<BundleFilter> currentFilters)
	{
		// Bundle counterpart of CreateRightDropDownParts.
		UIDropDown dd = (UIDropDown) UIScene.Create(name, UISceneType.DropDown, new Rect(0.2f, 0.2f, 0.5f, 0.5f));
		dd.CopyFrom (dropDownTemplate);
		dd.AllowSelectPassThru = true;
		
		foreach (string s in _options.options)
		{
			dd.AddSelection (s, false);
			Debug.Log("Option " + s);
		}
		
		dd.boundingBox = dropDownTemplate.boundingBox;
		dd.boundingBox.y = currentYPos;
		dd.boundingBox.y += boundingBox.y;
		
		dd.CalculateBoundingBox ();

		// Bundle filters carry a single filterValue, which is used directly as the initial value.
		foreach (BundleFilter pf in currentFilters)
		{
			if (_info.name == pf.filterName)
			{
				dd.ProcessEvent("SetInitialValue", pf.filterValue);
			}
		}
		
		_info.dropDown_R = dd;
		
	}
	
	/// <summary>
	/// Handled events return true; anything else is passed to the base scene.
	/// </summary>
	public override bool ProcessEvent (string _event, string _value, string _value2)
	{
		Debug.Log ("[FilterScene] ProcessEvent: " + _event + " Data:" + _value);
		switch (_event)
		{
		// _value is the name of the dropdown that changed, and only left dropdowns are matched.
		// Choosing "Select" disables the row and anything else enables it; the right side is
		// refilled in both cases.
		case "DropdownSelectionChanged":
		{
			foreach (DropdownInformation info in dropDownInfos)
			{
				if (info.dropDown_L.name != _value)
				{
					continue;
				}
				
				//check if enabled
				if (info.dropDown_L.GetValue () == "Select")
				{
					//disable
					info.enabled = false;
					info.checkbox.SetDynamicText (string.Empty);
                    
				    //update right dropdown
                    UpdateRightDropDownParts(info);

				}
				else
				{
					//enabled
					info.enabled = true;
					info.checkbox.SetDynamicText ("X");
                    
					//update right dropdown
                    UpdateRightDropDownParts(info);
				}
			}
			return true;
		}
		// Unlocks every dropdown except the one named in _value.
		case "Select":
		{
			//make sure other dropdowns are enabled
			foreach (DropdownInformation dd in dropDownInfos)
			{
				if (dd.dropDown_L != null && dd.dropDown_L.name != _value)
				{
					dd.dropDown_L.ForceDisableInput = false;
				}
				
				if (dd.dropDown_R != null && dd.dropDown_R.name != _value)
				{
					dd.dropDown_R.ForceDisableInput = false;
				}
			}
			
			return true;
		}
		// The first loop finds whether the named dropdown is now expanded. The second locks all
		// the others while it is expanded and unlocks them when it collapses, so clicks on the
		// open list do not reach rows underneath.
		case "Expand":
		{
			//disable
			
			bool disable = false;
			
			foreach (DropdownInformation dd in dropDownInfos)
			{
				if (dd.dropDown_L != null && dd.dropDown_L.name == _value)
				{
					disable = dd.dropDown_L.IsExpanded();
				}
				
				if (dd.dropDown_R != null && dd.dropDown_R.name == _value)
				{
					disable = dd.dropDown_R.IsExpanded();
				}
			}
			
			foreach (DropdownInformation dd in dropDownInfos)
			{
				if (dd.dropDown_L != null && dd.dropDown_L.name != _value)
				{
					if (disable)
					{
						dd.dropDown_L.ForceDisableInput = true;
					}
					else
					{
						dd.dropDown_L.ForceDisableInput = false;
					}
				}
				
				if (dd.dropDown_R != null && dd.dropDown_R.name != _value)
				{
					if (disable)
					{
						dd.dropDown_R.ForceDisableInput = true;
					}
					else
					{
						dd.dropDown_R.ForceDisableInput = false;
					}
				}
			}
			
			return true;
		}
		// Unlocks all dropdowns and flips enabled on the row whose checkbox is named in _value;
		// turning a row off also resets its left dropdown to "Select" and refills its right
		// dropdown.
		case "Toggle":
		{

			foreach (DropdownInformation info in dropDownInfos)
			{
				//remove input lock on all those not selected
				if (info.dropDown_L != null)
				{
					info.dropDown_L.ForceDisableInput = false;
				}
				
				if (info.dropDown_R != null)
				{
					info.dropDown_R.ForceDisableInput = false;
				}
				
				
				if (info.checkbox.name != _value)
				{
					continue;
				}
				
				//toggle info
				info.enabled = !info.enabled;
				
				//toggle display
				if (info.enabled)
				{
					info.checkbox.SetDynamicText ("X");
				}
				else
				{
					info.checkbox.SetDynamicText (string.Empty);
                       
                    //set left dropdown to default value
                    info.dropDown_L.ProcessEvent("SetInitialValue", "Select");
                       
                    //update right dropdown
                    UpdateRightDropDownParts(info);
				}
			}
			
			return true;
		}		
		default:
		{
			break;
		}
		}

		return base.ProcessEvent (_event, _value, _value2);
	}	
	
	/// <summary>
	/// Hit test using the same screen transform as CalculateBoundingBox, computed directly from
	/// boundingBox.
	/// </summary>
	public override bool UISceneConsumesInput (Vector2 _position)
	{
		float x = (boundingBox.x * UIManager.scaleX) + UIManager.halfScreenWidth;
		float y = (boundingBox.y * UIManager.scaleY) + UIManager.halfScreenHeight;
		
		float width = boundingBox.width * UIManager.scaleX;
		float height = boundingBox.height * UIManager.scaleY;
		
		Rect screenPosition = new Rect(x, y, width, height);
		
		return screenPosition.Contains (_position);
	}
	
	/// <summary>
	/// Dropdowns are drawn first, outside the scroll view and before GUI.matrix is set. They go in
	/// reverse order so upper rows draw last, over the rows below them. The scroll position is only
	/// updated when input is allowed.
	/// </summary>
	public override void Display (bool _allowInput = true)
	{
		if (hidden == true)
		{
			return;
		}
		
		//display our dropdown options
		//reverse order to display dropdown options last
		for (int i = dropDownInfos.Count - 1; i >= 0; i--)
		{
			if (dropDownInfos[i].dropDown_L != null)
				dropDownInfos[i].dropDown_L.Display (_allowInput);
			
			if (dropDownInfos[i].dropDown_R != null)
				dropDownInfos[i].dropDown_R.Display (_allowInput);
		}
		
		GUI.matrix = matrix;
		
		// Start a scroll view.
		if (_allowInput)
		{
			scrollPosition = GUI.BeginScrollView (displayBoundingBox, scrollPosition, viewBoundingBox);
		}
		else
		{
			GUI.BeginScrollView (displayBoundingBox, scrollPosition, viewBoundingBox);			
		}
		
		foreach (SceneElementInformation info in elements)
		{
			if (info.element.hidden)
			{
				continue;
			}
			
			info.element.Display (false, _allowInput);
		}
		
		foreach (UIElement element in temporaryElements)
		{
			if (element.hidden == true)
			{
				continue;
			}
			
			element.Display (false, _allowInput);
		}
		
		// End the scroll view that we began above.
		GUI.EndScrollView ();
	}

	/// <summary>
	/// Takes the first BoundingBox child that holds a rect; if there is none, boundingBox keeps its
	/// previous value. A base failure returns false.
	/// </summary>
	public override bool LoadFromXml(XmlNode _node)
	{
		if (base.LoadFromXml(_node) == false)
		{
			return false;
		}

		foreach (XmlNode oNode in _node.ChildNodes)
		{
	    	if (XML.InvalidXmlNode(oNode, "BoundingBox"))
			{
				continue;
			}
			
			if (XML.NodeContainsRect(oNode) == false)
			{
				continue;
			}
			
			boundingBox = XML.GetRectFromNode (oNode);
			break;
		}


		return true;
	}
}
