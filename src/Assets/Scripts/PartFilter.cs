/*
 * Decides whether a part fails one filter criterion: FilterPartInformation returns true to leave
 * the part out and false to keep it. It follows the same scheme as the bundle filter but holds a
 * list of accepted values, so a text criterion passes when any value matches. It also adds Weight,
 * HasMount and MountsTo tests. Criteria are picked by filterField, and unknown names are read from
 * the part's metadata. The value constructors fill filterValues, while the range constructor sets
 * minimumValue and maximumValue and leaves filterValues null, which makes metadata criteria
 * compare numerically.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class PartFilter {

	public string filterName;
	public string filterField;
	public string filterDisplayField;
	public List<string> filterValues;
	public float minimumValue;
	public float maximumValue;
	
	public PartFilter(string _filterName, string _filterField, string _filterDisplayField, string _filterValue) {
		filterName = _filterName;
		filterField = _filterField;
		filterDisplayField = _filterDisplayField;
		filterValues = new List<string>();
		filterValues.Add(_filterValue);
	}
	
	public PartFilter(string _filterField, string _filterValue) {
		filterField = _filterField;
		filterValues = new List<string>();
		filterValues.Add(_filterValue);
	}

	/// <summary>
	/// Keeps the caller's list itself, so later changes to that list change this filter.
	/// </summary>
	public PartFilter(string _filterField, List<string> _filterValues) {
		filterField = _filterField;
		filterValues = _filterValues;
	}
	
	public PartFilter(string _filterField, float _minimumValue, float _maximumValue) {
		filterField = _filterField;
		filterValues = null;
		minimumValue = _minimumValue;
		maximumValue = _maximumValue;
	}
	
	public bool FilterPartInformation(PartInformation _partInfo) {
		if (_partInfo == null)
			return false;
		
		switch (filterField) {
			case "Manufacturer": {
				if (_partInfo.manufacturer != null) {
					return FilterStringValue(_partInfo.manufacturer.name);
				}
				return true;
			}
			case "MSRP": {
				return FilterFloatValue(_partInfo.MSRPVal);
			}
			case "Weight": {
				return FilterFloatValue(_partInfo.weight);
			}
			// Rejects parts flagged as no longer available; the filter values are not read.
			case "Available": {
				return _partInfo.noLongerAvailable;
			}
			// Keeps the part if any of its prefab mount points has a name equal to any filter
			// value; a part with no prefab or no mount points is rejected.
			case "HasMount": {
				if (_partInfo.prefab != null && _partInfo.prefab.mountPoints != null) {
					foreach (PrefabMountPointOffset point in _partInfo.prefab.mountPoints) {
						foreach (string str in filterValues) {
							if (point.name == str) {
								return false;
							}
						}
					}
				}
				return true;
			}
			// mountPointName may list several names separated by commas, and it is split only when
			// a comma appears after the first character. Pieces are compared exactly, so "Rail,
			// Top" yields " Top" with its leading space. Any match keeps the part.
			case "MountsTo": {
				foreach (string str in filterValues) {
					if(_partInfo.mountPointName.IndexOf(',') > 0) {
						string[] mounts = _partInfo.mountPointName.Split(',');
						foreach(string mnt in mounts) {
							if(mnt == str) {
								return false;
							}
						}
					} else if(_partInfo.mountPointName == str) {
						return false;
					}
				}
				return true;
			}
			// Reads only the first value: filter "100" keeps a part costing 100 or more.
			case "Price Min": {
				float val = 0;
				if(float.TryParse(filterValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					if(_partInfo.MSRPVal >= val) {
						return false;
					}
				}
				return true;
			}
			case "Price Max": {
				float val = 0;
				if(float.TryParse(filterValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					if(_partInfo.MSRPVal <= val) {
						return false;
					}
				}
				return true;
			}
			// Reads Length, falling back to BarrelLength, and takes the first number in it. For
			// example, "10.5 in" against filter "12" gives 10.5 < 12, so the part is rejected.
			case "Length Min": {
				float val = 0;
				if (float.TryParse(filterValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					string metaVal = _partInfo.GetMetadataValue("Length");
					if (string.IsNullOrEmpty(metaVal)) {
						metaVal = _partInfo.GetMetadataValue("BarrelLength");
					}
					if (!string.IsNullOrEmpty(metaVal)) {
						string numVal = Regex.Match(metaVal, @"([-+]?[0-9]*\.)?[0-9]+").Value;
						float testVal = 0;
						if (float.TryParse(numVal, NumberStyles.Float, CultureInfo.InvariantCulture, out testVal) && testVal >= val) {
							return false;
						}
					}
				}
				return true;
			}
			case "Length Max": {
				float val = 0;
				if (float.TryParse(filterValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					string metaVal = _partInfo.GetMetadataValue("Length");
					if (string.IsNullOrEmpty(metaVal)) {
						metaVal = _partInfo.GetMetadataValue("BarrelLength");
					}
					if (!string.IsNullOrEmpty(metaVal)) {
						string numVal = Regex.Match(metaVal, @"([-+]?[0-9]*\.)?[0-9]+").Value;
						float testVal = 0;
						if (float.TryParse(numVal, NumberStyles.Float, CultureInfo.InvariantCulture, out testVal) && testVal <= val) {
							return false;
						}
					}
				}
				return true;
			}

			case "In Stock":
			{
				// Only the first value is read. A null list, a value other than Yes or No, or a
				// non-OEM build returns false and keeps the part.
				if(OEMManager.IsOEM() && filterValues != null)
				{
					if("Yes".Equals(filterValues[0]))
					{
						return OEMManager.Instance.GetFilterByInStockValue(_partInfo.id, true);
					}
					else if("No".Equals(filterValues[0]))
					{
						return !OEMManager.Instance.GetFilterByInStockValue(_partInfo.id, true);
					}
				}
				
				return false;
			}
			
			default: {
				// Parts without this metadata key are rejected.
				string metaVal = _partInfo.GetMetadataValue(filterField);
				if (metaVal == null)
					return true;
				// An empty list is treated like the range mode and compared numerically against
				// the bounds.
				if (filterValues == null || filterValues.Count == 0) {
					// if no filterValue, perform numerical evaluation
					Regex rx = new Regex(@"([-+]?[0-9]*\.)?[0-9]+");
					string numVal = rx.Match(metaVal).Value;
					if (string.IsNullOrEmpty(numVal)) {
						// numerical value not found, assume equal
						return true;
					}
					return FilterFloatValue(float.Parse(numVal, CultureInfo.InvariantCulture));
				}
				return FilterStringValue(metaVal);
			}
		}
	}
	
	/// <summary>
	/// Rejects only when no value matches, ignoring case. Values {"a","B"} against "b" stop at the
	/// second value and return false. An empty list returns true.
	/// </summary>
	private bool FilterStringValue(string _value) {
		if (_value == null) {
			return true;
		}
		bool filterResult = true;
		foreach (string str in filterValues) {
			string filVal = str.ToLowerInvariant();
			string gunVal = _value.ToLowerInvariant();
			filterResult = !filVal.Equals(gunVal);
			Debug.Log("[PartFilter] Filter: " + filterField + " Value: (" + filVal + ") Gun: (" + gunVal + ") Returns: " + filterResult);
			if (!filterResult) break;
		}
		return filterResult;
	}
	
	/// <summary>
	/// Bounds are inclusive: 0.5..2.0 keeps 2.0 and rejects 2.1. Filters built by the value
	/// constructors have both bounds at 0.
	/// </summary>
	private bool FilterFloatValue(float _value) {
		bool filterResult = (_value < minimumValue || _value > maximumValue);
		Debug.Log("[PartFilter] Filter: " + filterField + " Value: (" + minimumValue + ", " + maximumValue + ") Gun: (" + _value + ") Returns: " + filterResult);
		return filterResult;
	}
}
