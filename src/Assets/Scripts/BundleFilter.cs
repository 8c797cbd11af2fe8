/*
 * Decides whether one bundle fails a single filter criterion: FilterBundle returns true when the
 * bundle should be left out and false when it matches. The criterion is chosen by filterField. A
 * few fixed names get custom tests, and any other name is looked up in the bundle's metadata. Text
 * criteria compare with filterValue, ignoring case, through FilterStringValue, while numeric ones
 * test against the inclusive minimumValue..maximumValue range through FilterFloatValue. The
 * constructor used matters, since only the range constructor sets the bounds and leaves
 * filterValue null, which makes metadata criteria compare numerically.
 */
using UnityEngine;
using System.Globalization;
using System.Text.RegularExpressions;

[System.Serializable]
public class BundleFilter {

	public string filterName;
	public string filterField;
	public string filterDisplayField;
	public string filterValue;
	public float minimumValue;
	public float maximumValue;

	public BundleFilter(string _filterName, string _filterField, string _filterDisplayField, string _filterValue) {
		filterName = _filterName;
		filterField = _filterField;
		filterDisplayField = _filterDisplayField;
		filterValue = _filterValue;
	}

	public BundleFilter(string _filterField, string _filterValue) {
		filterField = _filterField;
		filterValue = _filterValue;
	}

	public BundleFilter(string _filterField, float _minimumValue, float _maximumValue) {
		filterField = _filterField;
		filterValue = null;
		minimumValue = _minimumValue;
		maximumValue = _maximumValue;
	}

	/// <summary>
	/// A null bundle returns false, so it is kept rather than excluded.
	/// </summary>
	public bool FilterBundle(BundleInformation _bundle) {
		if (_bundle == null)
			return false;

		switch (filterField) {
			case "Manufacturer": {
				if (_bundle.manufacturer != null) {
					return FilterStringValue(_bundle.manufacturer.name);
				}
				return true;
			}
			case "MSRP": {
				return FilterFloatValue(_bundle.MSRPVal);
			}
			// Rejects bundles flagged as no longer available; the filter value is not read.
			case "Available": {
				return _bundle.noLongerAvailable;
			}
			// Keeps bundles whose MSRP is at or above the parsed value, e.g. filter "500" with
			// MSRP 499.99 returns true. A filter value that does not parse rejects every bundle.
			case "Price Min": {
				float val = 0;
				if (float.TryParse(filterValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					if (_bundle.MSRPVal >= val) {
						return false;
					}
				}
				return true;
			}
			case "Price Max": {
				float val = 0;
				if (float.TryParse(filterValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					if (_bundle.MSRPVal <= val) {
						return false;
					}
				}
				return true;
			}
			// Reads Length, falling back to BarrelLength, and takes the first number in it: filter
			// "16" with Length "18.5 in" gives 18.5 >= 16, so the bundle is kept. A bundle with no
			// length, or a filter value that does not parse, is rejected.
			case "Length Min": {
				float val = 0;
				if (float.TryParse(filterValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					string metaVal = _bundle.GetMetadataValue("Length");
					if (string.IsNullOrEmpty(metaVal)) {
						metaVal = _bundle.GetMetadataValue("BarrelLength");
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
				if (float.TryParse(filterValue, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
					string metaVal = _bundle.GetMetadataValue("Length");
					if (string.IsNullOrEmpty(metaVal)) {
						metaVal = _bundle.GetMetadataValue("BarrelLength");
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
			// if we are an OEM, we filter by this, otherwise it is ignored
			case "In Stock":
			{
				// Yes returns the in-stock lookup result and No returns its inverse; any other
				// value returns false, so the bundle is kept.
				if(OEMManager.IsOEM())
				{
					if("Yes".Equals(filterValue))
					{
						return OEMManager.Instance.GetFilterByInStockValue(_bundle.id, true);
					}
					else if("No".Equals(filterValue))
					{
						return !OEMManager.Instance.GetFilterByInStockValue(_bundle.id, true);
					}
				}
				
				return false;
			}
			default: {
				// Bundles without this metadata key are rejected.
				string metaVal = _bundle.GetMetadataValue(filterField);
				if (metaVal == null)
					return true;
				if (filterValue == null) {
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

	private bool FilterStringValue(string _value) {
		if (_value == null) {
			return true;
		}
		// filterValue is expected to be set here. The comparison ignores case, so "abc" against
		// "ABC" returns false and the bundle is kept.
		string filVal = filterValue.ToLowerInvariant();
		string gunVal = _value.ToLowerInvariant();
		bool filterRes = !filVal.Equals(gunVal);
		Debug.Log("[BundleFilter] Filter: " + filterField + " Value: (" + filVal + ") Gun: (" + gunVal + ") Returns: " + filterRes);
		return filterRes;
	}

	private bool FilterFloatValue(float _value) {
		// Bounds are inclusive: with 10..20, a value of 20 is kept and 20.5 rejected. Filters not
		// built by the range constructor have both bounds at 0.
		bool filterResult = (_value < minimumValue || _value > maximumValue);
		Debug.Log("[BundleFilter] Filter: " + filterField + " Value: (" + minimumValue + ", " + maximumValue + ") Gun: (" + _value + ") Returns: " + filterResult);
		return filterResult;
	}
}
