/*
 * Keeps a static cache of part bundles keyed by id, fills it from a bundles XML document, links
 * each bundle's parts to part information, attaches images per category, and sorts bundles for
 * display. DownloadInformation waits for the XML request and hands the text to LoadBundlesFromXml,
 * which parses and caches new bundles; DownloadPartInformation then requests every referenced part
 * id and binds each BundlePart to its PartInformation. DownloadImageInformation is a separate pass
 * over a list of bundles. One static downloadingState records progress for all these coroutines,
 * and DownloadFailed reads it. Price, hero and featured values depend on OEM mode and on the
 * current gun at the moment they are read.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using System.Collections;

[System.Serializable]
public class BundleInformation
{
	/// <summary>
	/// Shared cache filled by LoadBundlesFromXml. Later loads of an id already here reuse the
	/// cached object instead of parsing it again.
	/// </summary>
	public static Dictionary<int, BundleInformation> availableBundles = new Dictionary<int, BundleInformation>();
	
	/// <summary>
	/// Progress of the most recent download coroutine, shared by all of them; DownloadFailed
	/// reports only the Failed value.
	/// </summary>
	[System.NonSerialized]
	private static DownloadingState downloadingState = DownloadingState.Idle;

	public int id = -1;
	public int gearLockerID = -1;
	public string type;
	public string displayName = "NO NAME";
	public bool hidePart;
	public Category category;
	public Manufacturer manufacturer;
	public System.Collections.Hashtable metadata = new System.Collections.Hashtable();
	public bool noLongerAvailable;
	public string filename = string.Empty;
	/// <summary>
	/// Caliber flags indexed by caliber size. Index 0 is set by the allcal tag and makes
	/// CreateBundleInformationList accept the bundle for any caliber; any index read there must be
	/// below 18.
	/// </summary>
	public bool[] calibers = new bool[18];
	/// <summary>
	/// Hero rank per gun type string, filled from the hero* tags. A bundle with no entry for the
	/// current gun reads as 0.
	/// </summary>
	private Dictionary<string, int> isHeroByCal = new Dictionary<string, int>();
	/// <summary>
	/// Becomes true for a gun type when its hero tag ends in s; nothing here sets it back to false.
	/// </summary>
	private Dictionary<string, bool> isFeaturedByCal = new Dictionary<string, bool>();
	/// <summary>
	/// Parsed with the invariant culture. It stays 0 when the MSRP tag is missing and is reset to 0
	/// when the tag cannot be parsed.
	/// </summary>
	private float _msrp;
	/// <summary>
	/// Stays null until the first valid dealer is read, so readers must check for null.
	/// </summary>
	public Dictionary<Dealer, string> dealers;
	public List<BundlePart> bundleParts = new List<BundlePart>();

	[System.NonSerialized]
	public Texture2D image;

	/// <summary>
	/// Higher values sort first in BundleInformationComparer. OEM mode and a missing current gun
	/// both give 0.
	/// </summary>
	public int isHeroBundle
	{
		get
		{
			if (OEMManager.IsOEM())
			{
				return 0;
			}

			if (GunModel.currentGun != null && isHeroByCal.ContainsKey(GunModel.currentGun.gunType))
			{
				return isHeroByCal[GunModel.currentGun.gunType];
			}
			return 0;
		}
	}

	public bool isFeaturedPlus
	{
		get
		{
			if (OEMManager.IsOEM())
			{
				return false;
			}

			if (GunModel.currentGun != null && isFeaturedByCal.ContainsKey(GunModel.currentGun.gunType))
			{
				return isFeaturedByCal[GunModel.currentGun.gunType];
			}
			return false;
		}
	}

	/// <summary>
	/// Outside OEM mode this is the raw MSRP. In OEM mode the OEM manager supplies the price, given
	/// the bundle id and the raw value.
	/// </summary>
	public float MSRPVal
	{
		get
		{
			var price = _msrp;
			if (OEMManager.IsOEM())
			{
				price = OEMManager.Instance.GetPriceById(id, false, _msrp);
			}

			return price;
		}
	}

	/// <summary>
	/// The custom format writes a literal dollar sign before two decimals, so 12.5 becomes $12.50
	/// and a zero price becomes N/A. In OEM mode the OEM manager supplies the text, and null is
	/// passed as the last argument.
	/// </summary>
	public string MSRPDisplay
	{
		get
		{
			var strPrice = string.Empty;

			if (OEMManager.IsOEM())
			{
				strPrice = OEMManager.Instance.GetProductSelectPriceText(id, false, _msrp, null);
			}
			else
			{
				strPrice = MSRPVal.ToString("$0.00");
				if (strPrice.Equals("$0.00"))
				{
					strPrice = "N/A";
				}
			}
            
			return strPrice;
		}
	}

    /// <summary>
    /// Same as MSRPDisplay, except that the OEM text request passes N/A as its last argument where
    /// MSRPDisplay passes null.
    /// </summary>
    public string MSRPCartDisplay
    {
        get
        {
            var strPrice = string.Empty;

            if (OEMManager.IsOEM())
            {
                strPrice = OEMManager.Instance.GetProductSelectPriceText(id, false, _msrp, "N/A");
            }
            else
            {
                strPrice = MSRPVal.ToString("$0.00");
                if (strPrice.Equals("$0.00"))
                {
                    strPrice = "N/A";
                }
            }

            return strPrice;
        }
    }

	/// <summary>
	/// A Hashtable lookup of a missing key gives null, so callers such as the comparer get null for
	/// absent fields.
	/// </summary>
	public string GetMetadataValue(string _metadataName)
	{
		return (string) metadata[_metadataName];
	}
	
	/// <summary>
	/// Overwrites any earlier value with the same name. A Metadata child can therefore replace a
	/// Description or URL read from Data, whichever is read later.
	/// </summary>
	public void AddMetadata(string _metadataName, string _metadataValue)
	{
		metadata[_metadataName] = _metadataValue;
	}
	
	/// <summary>
	/// Requires every BundlePart to be linked by SetPartInformation first, since it reads
	/// part.category.
	/// </summary>
	public bool ContainsCategory(Category _category)
	{
		foreach (BundlePart bundlePart in bundleParts)
		{
			if (bundlePart.part.category == _category)
			{
				return true;
			}
		}
		return false;
	}

	public static void ClearBundleInformation()
	{
		availableBundles.Clear();
	}
	
	public static bool ContainsBundleInformation(int _bundleId)
	{
		return availableBundles.ContainsKey(_bundleId);
	}
	
	/// <summary>
	/// Negative ids return null without a message; an unknown non-negative id logs a warning and
	/// then returns null.
	/// </summary>
	public static BundleInformation GetBundleInformation(int _bundleId)
	{
		if (_bundleId < 0)
		{
			return null;
		}

		if (availableBundles.ContainsKey(_bundleId))
		{
			return availableBundles[_bundleId];
		}
		
		Debug.LogWarning("[BundleInformation] Unable to find bundle " + _bundleId + " in list of available bundles");
		return null;
	}

	/// <summary>
	/// Returns null rather than an empty list when nothing passes, so callers must test for null. A
	/// bundle is kept only when it matches the category, has a manufacturer, is not hidden, is not
	/// from the Standard manufacturer (that check is skipped in OEM mode), and, when caliber
	/// checking is on, is flagged for all calibers or for the active caliber size.
	/// </summary>
	public static List<BundleInformation> CreateBundleInformationList(Category _category, bool _checkCaliber = true)
	{
		var bundleInfoList = new List<BundleInformation>();

		foreach (var bundleInfo in availableBundles.Values)
		{
			if (bundleInfo.category != _category)
				continue;

			if (bundleInfo.manufacturer == null)
				continue;

			if (bundleInfo.hidePart)
				continue;

			if (bundleInfo.manufacturer.name.Equals("Standard") && !OEMManager.IsOEM())
				continue;

			if (_checkCaliber)
			{
				// For example, a bundle with only cal9mm set has calibers[6] true, so it passes
				// only when the active calSize casts to 6.
				if (!bundleInfo.calibers[0] && !bundleInfo.calibers[(int)GunModel.activeCaliber.calSize])
					continue;
			}
			bundleInfoList.Add(bundleInfo);
		}

		if (bundleInfoList.Count <= 0)
		{
			return null;
		}
		
		return bundleInfoList;
	}

	public static bool DownloadFailed()
	{
		return downloadingState == DownloadingState.Failed;
	}

	/// <summary>
	/// The caller supplies the request. On a request error or unparsable XML the state becomes
	/// Failed and the coroutine stops before any part download.
	/// </summary>
	public static IEnumerator DownloadInformation(DownloadRequest _request, bool _platformFilter = true, bool _applyOEMFilter = false)
	{
		Debug.Log("[BundleInformation] DownloadInformation");

		downloadingState = DownloadingState.XmlData;
		DownloadRequest request = _request;
		yield return request.WaitForDownloadRequest();

		if (!string.IsNullOrEmpty(request.error))
		{
			Debug.LogError("[BundleInformation] Failed to load information from the web " + request.error);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		// Null here means the Bundles root could not be loaded. An empty list is not treated as a
		// failure and still goes on to the part download.
		List<BundleInformation> loadedBundles = LoadBundlesFromXml(request.Text, _applyOEMFilter);
		if (loadedBundles == null)
		{
			Debug.LogError("[BundleInformation] Failed to load bundle information from:\n" + request.Text);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		// Yielding the nested enumerator runs it before this coroutine ends, so the final state is
		// whatever DownloadPartInformation sets.
		yield return DownloadPartInformation(loadedBundles, _platformFilter, _applyOEMFilter);
	}

	/// <summary>
	/// Collects distinct part ids from the given bundles and downloads their part information in
	/// one query. It then links the parts of every cached bundle, not only the new ones.
	/// </summary>
	public static IEnumerator DownloadPartInformation(List<BundleInformation> _newBundles, bool _platformFilter = true, bool _applyOEMFilter = false)
	{
		List<int> partIds = new List<int>();
		foreach (BundleInformation bundle in _newBundles)
		{
			foreach (BundlePart bundlePart in bundle.bundleParts)
			{
				// Keeps each part id once even when several bundles share it, so the query lists
				// it a single time.
				if (!partIds.Contains(bundlePart.id))
				{
					partIds.Add(bundlePart.id);
				}
			}
		}
		yield return PartInformation.DownloadInformation(WebUtils.PartListQuery(partIds, _platformFilter), null, _applyOEMFilter);
		if (PartInformation.DownloadFailed())
		{
			Debug.LogError("[BundleInformation] Failed to load bundle part information from the web");
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		// Walks the whole cache. Bundles linked in an earlier run return true at once from
		// SetPartInformation because their part is already set.
		foreach (BundleInformation bundle2 in availableBundles.Values)
		{
			bool failed = false;
			foreach (BundlePart bundlePart2 in bundle2.bundleParts)
			{
				// Every part of a bundle is tried and logged before the bundle fails, so one
				// bundle reports all its missing part ids; the loop stops at the first bundle that
				// fails.
				if (!bundlePart2.SetPartInformation())
				{
					Debug.LogError("[BundleInformation] Failed to connect bundle (" + bundle2.filename + ")'s part (id:" + bundlePart2.id + ") to part information");
					failed = true;
				}
			}
			if (failed)
			{
				Debug.LogError("[BundleInformation] Failed to connect bundle parts to part information");
				downloadingState = DownloadingState.Failed;
				yield break;
			}
		}
		downloadingState = DownloadingState.Finished;
	}

	/// <summary>
	/// Relies on the list being grouped by category. A new image bundle request is made each time
	/// the category name differs from the previous entry's, so interleaved categories cause
	/// repeated requests.
	/// </summary>
	public static IEnumerator DownloadImageInformation(List<BundleInformation> _newBundles)
	{
		var startTime = Time.time;
		downloadingState = DownloadingState.ImageData;
		string currentCategory = string.Empty;
		BundleDownloadRequest request = null;

		foreach (var bundleInformation in _newBundles)
		{
			if (currentCategory != bundleInformation.category.name)
			{
				currentCategory = bundleInformation.category.name;
				
				// The image bundle name is the scene gun type joined directly to the category
				// name.
				request = WebUtils.ImageBundleQuery(SceneManager.GunType + currentCategory);
				yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
				
				if (!request.Success)
				{
					Debug.LogError("[PartInformation] DownloadImageInformation failed to load " + currentCategory + " error=" + request.Error);
                    yield break;
				}
			}

			if (request != null)
			{
				// A bundle whose image is missing from the image bundle gets the shared
				// missing-part image instead of staying null.
				var texture = request.LoadTexture2D(bundleInformation.filename);

				if (texture == null)
				{
					Debug.LogWarning("[PartInformation] Failed to load gun model part image (" + bundleInformation.filename + ") from the bundle ");
					bundleInformation.image = UIManager.missingPartImage;
				}
				else
				{
					bundleInformation.image = texture;
				}
			}
		}

		if (request != null)
		{
			request.CleanUp();
		}

		Debug.Log("downloading this bundle info category took " + (Time.time - startTime) + " seconds");

		downloadingState = DownloadingState.Finished;
	}

	public static List<BundleInformation> LoadBundlesFromXml(string _content, bool _applyOEMFilter = false)
	{
		Debug.Log("[BundleInformation] Loading bundles:" + '\n' + _content);
						
		// Returns null only when the Bundles root cannot be loaded. Child nodes that are not
		// Bundle elements, or that lack an id or name, are skipped without a message.
		XmlNode rootNode = XML.LoadRootXmlNode(_content, "Bundles");
		if (rootNode == null)
		{
			return null;
		}

		List<BundleInformation> returnList = new List<BundleInformation>();
		foreach (XmlNode node in rootNode.ChildNodes)
		{
			if (XML.InvalidXmlNode(node, "Bundle"))
			{
				continue;
			}
			if (node.Attributes["id"] == null || node.Attributes["name"] == null)
			{
				continue;
			}

			int id = -1;
			// Rejects ids that are not integers or are negative, with a warning. This check runs
			// before LoadFromXml parses the same attribute with int.Parse.
			if (!int.TryParse(node.Attributes["id"].Value, out id) || id < 0)
			{
				Debug.LogWarning("[BundleInformation] Bad bundle id in bundle xml node");
				continue;
			}

			// A bundle already in the cache is returned as it is, so changed data for the same id
			// in a later document is ignored.
			if (availableBundles.ContainsKey(id))
			{
				returnList.Add(availableBundles[id]);
			}
			else
			{
				BundleInformation bundleInformation = new BundleInformation();
				// Only bundles that LoadFromXml accepts are cached. Rejected ones, such as
				// OEM-filtered bundles or bundles with no parts, are dropped and get parsed again
				// on a later load.
				if (bundleInformation.LoadFromXml(node, _applyOEMFilter))
				{
					returnList.Add(bundleInformation);
					availableBundles.Add(bundleInformation.id, bundleInformation);
				}
			}
		}
		return returnList;
	}

	/// <summary>
	/// Returns false when the id or name attribute is missing, when the OEM filter excludes the id,
	/// or when no part child produced a BundlePart. The id is set before the OEM check because the
	/// filter is asked about this id.
	/// </summary>
	private bool LoadFromXml(XmlNode _node, bool _applyOEMFilter)
	{
		if (_node.Attributes["id"] == null || _node.Attributes["name"] == null)
		{
			return false;
		}
		
		id = int.Parse(_node.Attributes["id"].Value);

		int parseLockerId = -1;
		// A missing or non-integer lockerItemID leaves gearLockerID at -1 and is only logged; it
		// does not reject the bundle.
		if (_node.Attributes["lockerItemID"] == null || !int.TryParse(_node.Attributes["lockerItemID"].Value, out parseLockerId))
		{
			Debug.Log("[BundleInformation] - Failed to parse lockerItemID from " + filename);
		
		}
		gearLockerID = parseLockerId;

		// The filter applies only when OEM mode is on and the caller also asked for it.
		if (OEMManager.IsOEM() && _applyOEMFilter && !OEMManager.Instance.ShouldIncludeInSelectList(id, false))
		{
			Debug.Log("<color=orange>[BundleInformation]</color> FILTER : id=" + id);
			return false;
		}
		
		displayName = _node.Attributes["name"].Value;

		// Children other than Data, Metadata, Dealers and Parts are ignored. Their order decides
		// which value wins when Data and Metadata write the same metadata name.
		foreach (XmlNode childNode in _node.ChildNodes)
		{
			switch (childNode.Name)
			{
				case "Data":
					LoadBundleDataFromXML(childNode);
					break;
				case "Metadata":
					LoadBundleMetadataFromXML(childNode);
					break;
				case "Dealers":
					LoadDealerDataFromXML(childNode);
					break;
				case "Parts":
					foreach (XmlNode partNode in childNode.ChildNodes)
					{
						// Part nodes without an id attribute are skipped. Other malformed integer
						// attributes make CreateFromXML throw.
						BundlePart bundlePart = BundlePart.CreateFromXML(partNode);
						if (bundlePart != null)
						{
							bundleParts.Add(bundlePart);
						}
					}
					break;
			}
		}

		if (bundleParts.Count <= 0)
			return false;
		
		return true;
	}

	/// <summary>
	/// Unknown tags are ignored, and a parse failure logs a warning and leaves a default value.
	/// </summary>
	private void LoadBundleDataFromXML(XmlNode _node)
	{
		foreach (XmlNode dataChild in _node.ChildNodes)
		{
			switch (dataChild.Name)
			{
				case "Gun":
					type = dataChild.InnerText;
					break;
				case "Category":
					// TryParse sets categoryId to 0 on failure, so GetCategory is still called
					// with 0; a null result is only logged.
					int categoryId = -1;
					if (!int.TryParse(dataChild.InnerText, out categoryId))
					{
						Debug.LogWarning("[PartInformation] Unable to parse category id " + dataChild.InnerText + " for part " + displayName);
					}
					category = Category.GetCategory(categoryId);
					if (category == null)
					{
						Debug.LogWarning("[PartInformation] Unable to find category id " + categoryId + " for part " + displayName);
					}
					break;
				case "HidePart":
					if (!string.IsNullOrEmpty(dataChild.InnerText))
					{
						// On a parse failure TryParse leaves hidePart false, so the bundle stays
						// visible.
						if (!bool.TryParse(dataChild.InnerText, out hidePart))
						{
							Debug.LogWarning("[PartInformation] Unable to parse hide part bool " + dataChild.InnerText + " for part " + displayName);
						}
					}
					break;
				case "Manufacturer":
					// A failed parse passes 0 to GetManufacturer. A null manufacturer is not
					// logged here, but CreateBundleInformationList then skips the bundle.
					int manufacturerId = -1;
					if (!int.TryParse(dataChild.InnerText, out manufacturerId))
					{
						Debug.LogWarning("[PartInformation] Unable to parse manufacturer id " + dataChild.InnerText + " for part " + displayName);
					}
					manufacturer = Manufacturer.GetManufacturer(manufacturerId);
					break;
				case "MSRP":
					// The invariant culture keeps a decimal point working under locales that use a
					// comma.
					if (!float.TryParse(dataChild.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out _msrp))
					{
						Debug.LogWarning("[PartInformation] Unable to parse msrp (" + dataChild.InnerText + ") for part " + displayName);
						_msrp = 0.0f;
					}
					break;
				case "Description":
				case "URL":
					AddMetadata(dataChild.Name, dataChild.InnerText);
					break;
				case "HeroBundle": //just in case we get still receive these tags from xml
					break;
				case "NoLongerAvailable":
					// Only the presence of the tag matters; its text is ignored.
					noLongerAvailable = true;
					break;
				case "Filename":
					filename = dataChild.InnerText;
					break;
				case "allcal":
					// Caliber tags count only when their text is exactly True. Any other text,
					// including true in lower case, leaves the flag false.
					if (dataChild.InnerText == "True")
					{
						calibers[0] = true;
					}
					break;
				case "cal22lr":
					if (dataChild.InnerText == "True")
					{
						calibers[1] = true;
					}
					break;
				case "cal223rem":
					if (dataChild.InnerText == "True")
					{
						calibers[2] = true;
					}
					break;
				case "cal65grendel":
					if (dataChild.InnerText == "True")
					{
						calibers[3] = true;
					}
					break;
				case "cal68spc":
					if (dataChild.InnerText == "True")
					{
						calibers[4] = true;
					}
					break;
				case "cal300blk":
					if (dataChild.InnerText == "True")
					{
						calibers[5] = true;
					}
					break;
				case "cal9mm":
					if (dataChild.InnerText == "True")
					{
						calibers[6] = true;
					}
					break;
				case "cal308Win":
					if (dataChild.InnerText == "True")
					{
						calibers[7] = true;
					}
					break;
				// Tag names map to fixed indices that do not follow tag order; for example,
				// cal308GII sets 16 and cal300wm sets 17.
				case "cal308GII":
					if (dataChild.InnerText == "True")
					{
						calibers[16] = true;
					}
					break;
				case "cal65cm":
					if (dataChild.InnerText == "True")
					{
						calibers[8] = true;
					}
					break;
				case "cal545x39":
					if (dataChild.InnerText == "True")
					{
						calibers[10] = true;
					}
					break;
				case "cal762x39":
					if (dataChild.InnerText == "True")
					{
						calibers[11] = true;
					}
					break;
				case "cal300wm":
					if (dataChild.InnerText == "True")
					{
						calibers[17] = true;
					}
					break;
				case "heroAR15":
					// A trailing s marks the bundle as featured for this gun type and is stripped
					// before parsing, so a text of 3s gives featured true and hero rank 3. The
					// strip writes back into the XML node's text.
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AR15"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroAR15 = 0;
					if (!int.TryParse(dataChild.InnerText, out heroAR15))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					else
					{
						// A rank is stored only after a successful parse. An unparsable text
						// leaves no entry, and the getter then returns 0.
						isHeroByCal["AR15"] = heroAR15;
					}
					break;
				case "heroAR308":
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AR308"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroAR308 = 0;
					if (!int.TryParse(dataChild.InnerText, out heroAR308))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					else
					{
						isHeroByCal["AR308"] = heroAR308;
					}
					break;
				case "heroR700":
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["R700"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroR700 = 0;
					if (!int.TryParse(dataChild.InnerText, out heroR700))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					else
					{
						isHeroByCal["R700"] = heroR700;
					}
					break;
				case "heroAK":
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["AK"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroAK = 0;
					if (!int.TryParse(dataChild.InnerText, out heroAK))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					else
					{
						isHeroByCal["AK"] = heroAK;
					}
					break;
				case "heroT22":
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["T22"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroT22 = 0;
					if (!int.TryParse(dataChild.InnerText, out heroT22))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					// Unlike the AR15, AR308, R700 and AK branches, this branch and the GLOCK and
					// HK9X ones store the rank even after a failed parse; TryParse has set it to 0
					// in that case.
					isHeroByCal["T22"] = heroT22;
					break;
                case "heroGLOCK":
                    if (dataChild.InnerText.EndsWith("s"))
                    {
                        isFeaturedByCal["GLOCK"] = true;
                        dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
                    }
                    int heroGLOCK = 0;
                    if (!int.TryParse(dataChild.InnerText, out heroGLOCK))
                    {
                        Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
                    }
                    isHeroByCal["GLOCK"] = heroGLOCK;
                    break;
				case "heroHK9X":
					if (dataChild.InnerText.EndsWith("s"))
					{
						isFeaturedByCal["HK9X"] = true;
						dataChild.InnerText = dataChild.InnerText.Substring(0, dataChild.InnerText.Length - 1);
					}
					int heroHK9X = 0;
					if (!int.TryParse(dataChild.InnerText, out heroHK9X))
					{
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + dataChild.InnerText + ") for part " + displayName);
					}
					isHeroByCal["HK9X"] = heroHK9X;
					break;
			}
		}
	}

	/// <summary>
	/// Every child becomes a metadata entry named after its element and replaces any earlier entry
	/// of that name.
	/// </summary>
	private void LoadBundleMetadataFromXML(XmlNode _node)
	{
		foreach (XmlNode node in _node.ChildNodes)
		{
			AddMetadata(node.Name, node.InnerText);
		}
	}

	/// <summary>
	/// Reads Dealer children that have integer id and url attributes into the dealers map. Invalid
	/// nodes and negative or unknown dealer ids are skipped without a message.
	/// </summary>
	private void LoadDealerDataFromXML(XmlNode _node)
	{
		foreach (XmlNode node in _node.ChildNodes)
		{
			if (XML.InvalidXmlNode(node, "Dealer"))
			{
				continue;
			}
			
			if (node.Attributes["id"] == null || node.Attributes["url"] == null)
			{
				continue;
			}
			int id = -1;
			if (int.TryParse(node.Attributes["id"].Value, out id) && id >= 0)
			{
				Dealer dealer = Dealer.GetDealer(id);
				if (dealer != null)
				{
					if (dealers == null)
					{
						dealers = new Dictionary<Dealer, string>();
					}
					// A repeated dealer keeps its first url and logs an error instead of letting
					// Dictionary.Add throw.
					if (dealers.ContainsKey(dealer))
					{
						Debug.LogError("[BundleInformation] Bundle " + displayName + " has the same dealer " + dealer.name + " more than once");
						continue;
					}
					dealers.Add(dealer, node.Attributes["url"].Value);
				}
			}
		}
	}
}

/// <summary>
/// Orders bundles in three stages: higher hero rank first, then bundles whose manufacturer is
/// valid, then the field picked by SetComparisonField. The first two stages return early, so
/// descendingOrder reverses only the third.
/// </summary>
public class BundleInformationComparer : IComparer<BundleInformation> 
{
	public bool compareHeroParts;
	public bool sortVendorCompleteParts;
	public bool descendingOrder;
	
	private bool manufacturer;
	private bool msrp;
	private bool available;
	private bool releaseDate;
	private string metadataField;
	private string metadataType;
    private bool oemInStock;

	public BundleInformationComparer()
	{
		Reset();
	}

	/// <summary>
	/// Hero and vendor grouping are on by default and no field is chosen, so the third stage
	/// compares equal until SetComparisonField is called.
	/// </summary>
	public void Reset()
	{
		compareHeroParts = true;
		sortVendorCompleteParts = true;
		descendingOrder = false;
		manufacturer = false;
		msrp = false;
		available = false;
		releaseDate = false;
		metadataField = null;
		metadataType = null;
        oemInStock = false;
	}
	
	/// <summary>
	/// Clears every field flag before setting one, so only one field is active at a time. Names
	/// other than the five fixed ones are treated as metadata names and compared by _metadataType.
	/// The default empty type matches no case, so such pairs compare equal when both values are
	/// present.
	/// </summary>
	public void SetComparisonField(string _fieldName, bool _descendingOrder = false, string _metadataType = "")
	{
		descendingOrder = _descendingOrder;
		manufacturer = false;
		msrp = false;
		available = false;
		releaseDate = false;
		metadataField = null;
		metadataType = _metadataType;
        oemInStock = false;

		switch (_fieldName)
		{
			case "Manufacturer":
				manufacturer = true;
				break;
			case "MSRP":
				msrp = true;
				break;
			case "Available":
				available = true;
				break;
			case "Newly Added":
				releaseDate = true;
				break;
            case "In Stock":
                oemInStock = true;
                break;
			default:
				metadataField = _fieldName;
				break;
		}
	}
	
	public int Compare(BundleInformation _bundle1, BundleInformation _bundle2)
	{
		// Null bundles sort before non-null ones, and descendingOrder does not affect them.
		if (_bundle1 == null && _bundle2 == null)
		{
			return 0;
		}

		if (_bundle1 == null)
		{
			return -1;
		}

		if (_bundle2 == null)
		{
			return 1;
		}

		// Hero ranks depend on the current gun when Compare runs, so the same list can sort
		// differently after the gun changes.
		if (compareHeroParts && _bundle1.isHeroBundle != _bundle2.isHeroBundle)
		{
			if (_bundle1.isHeroBundle > _bundle2.isHeroBundle)
			{
				return -1;
			}
			else if (_bundle2.isHeroBundle > _bundle1.isHeroBundle)
			{
				return 1;
			}
		}

		// Applies only when both manufacturers are set. If either is null this stage is skipped
		// instead of placing that bundle first or last.
		if (sortVendorCompleteParts && _bundle1.manufacturer != null && _bundle2.manufacturer != null)
		{
			if (_bundle1.manufacturer.valid != _bundle2.manufacturer.valid)
			{
				if (_bundle1.manufacturer.valid)
				{
					return -1;
				}
				else if (_bundle2.manufacturer.valid)
				{
					return 1;
				}
			}
		}
		
		int compare = 0;
		// If manufacturer sorting is chosen but either manufacturer is null, control falls to the
		// later branches. Their flags are all cleared in that case, so the pair compares equal.
		if (manufacturer && _bundle1.manufacturer != null && _bundle2.manufacturer != null)
		{
			compare = _bundle1.manufacturer.name.CompareTo(_bundle2.manufacturer.name);
		}
		else if (msrp)
		{
			compare = _bundle1.MSRPVal.CompareTo(_bundle2.MSRPVal);
		}
		else if (releaseDate)
		{
			// Ids are compared in reverse, so a higher id comes first in ascending order; for
			// example, id 120 sorts before id 95.
			compare = _bundle2.id.CompareTo(_bundle1.id);
		}
		else if (available)
		{
			// Bundles still available come first; two bundles with the same availability compare
			// equal.
			if (_bundle1.noLongerAvailable != _bundle2.noLongerAvailable)
			{
				if (!_bundle1.noLongerAvailable)
				{
					compare = -1;
				}
				if (!_bundle2.noLongerAvailable)
				{
					compare = 1;
				}
			}
		}
        else if (oemInStock && OEMManager.IsOEM())
        {
            // In-stock sorting applies only in OEM mode. Outside it, control reaches the metadata
            // branch, which is empty for this field and gives 0.
            compare = OEMManager.Instance.GetSortByInStockValue(_bundle1.id, _bundle2.id, true);
        }
		else if (!string.IsNullOrEmpty(metadataField))
		{
			string metadata1 = _bundle1.GetMetadataValue(metadataField);
			string metadata2 = _bundle2.GetMetadataValue(metadataField);
			// A bundle that has the value sorts before one that lacks it; two missing values
			// compare equal.
			if (metadata1 == null || metadata2 == null)
			{
				if (metadata1 != null)
				{
					compare = -1;
				}
				else if (metadata2 != null)
				{
					compare = 1;
				}
			}
			else
			{
				switch (metadataType)
				{
					case "Number":
						// The pattern takes the first signed integer or decimal in each text, so
						// "12.5 in" and "9 in" compare as 12.5 and 9, giving 1. If either text has
						// no number, the full strings are compared.
						System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[-+]?([0-9]*\.)?[0-9]+");
		                string slevel1 = regex.Match(metadata1).Value;
		                string slevel2 = regex.Match(metadata2).Value;

						// only compare if both values are numbers
						if (!string.IsNullOrEmpty(slevel1) && !string.IsNullOrEmpty(slevel2))
						{
							float level1 = float.Parse(slevel1, CultureInfo.InvariantCulture);
							float level2 = float.Parse(slevel2, CultureInfo.InvariantCulture);
							compare = level1.CompareTo(level2);		
						}
						else
						{
							compare = metadata1.CompareTo(metadata2);
						}
						break;
					case "Alpha":
						compare = metadata1.CompareTo(metadata2);
						break;
					case "TwistRate":
						// Compares the part after the colon, so 1:7 sorts before 1:9. Texts
						// without exactly one colon, or with an unparsable rate, compare equal.
						string[] twistRate1 = metadata1.Split(new char[] {':'});
						string[] twistRate2 = metadata2.Split(new char[] {':'});
						if (twistRate1.Length == 2 && twistRate2.Length == 2)
						{
							float rate1 = 0f;
							float rate2 = 0f;
							if (float.TryParse(twistRate1[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rate1) && float.TryParse(twistRate2[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rate2))
							{
								compare = rate1.CompareTo(rate2);
							}
						}
						break;
					case "Mag":
						// A range such as 3-9x uses its upper end, 9x, while a single value such
						// as 4x is used whole. The last character is then dropped before parsing,
						// giving 9 and 4 here.
						string mag1 = metadata1;
						string mag2 = metadata2;
						string[] zooms1 = metadata1.Split(new char[] { '-' });
						string[] zooms2 = metadata2.Split(new char[] { '-' });
						if (zooms1.Length == 2)
						{
							mag1 = zooms1[1];
						}
						if (zooms2.Length == 2)
						{
							mag2 = zooms2[1];
						}
						string zoom1 = mag1.Length > 0 ? mag1.Substring(0, mag1.Length - 1) : mag1;
						string zoom2 = mag2.Length > 0 ? mag2.Substring(0, mag2.Length - 1) : mag2;
						float fZoom1 = 0;
						float fZoom2 = 0;
						if (float.TryParse(zoom1, NumberStyles.Float, CultureInfo.InvariantCulture, out fZoom1) &&
							float.TryParse(zoom2, NumberStyles.Float, CultureInfo.InvariantCulture, out fZoom2))
						{
							compare = fZoom1.CompareTo(fZoom2);
						}
						else
						{
							// Unparsable magnification leaves compare at 0 and logs a warning.
							Debug.LogWarning("[PartInformationComparer] Failed to parse magnifcation value (1:" + zoom1 + ", 2:" + zoom2 + ")");
						}
						break;
				}
			}
		}

		if (descendingOrder)
		{
			return compare * -1;
		}
		
		return compare;
	}
}

/// <summary>
/// One part placement inside a bundle, read from a Parts child node. The part field is filled in
/// later by SetPartInformation, once part information has been downloaded.
/// </summary>
[System.Serializable]
public class BundlePart
{
	public Category parentPartCategory;
	public int id = -1;
	public int index = -1;
	public int parentPartIndex = -1;
	public string mountPoint;
	public string mountPercent;
	public string mountGroupName;

	public bool flipped;
	public bool scratch;
	public ColorSwatch colorSwatch;
	public CamoSwatch camoSwatch;
	public float camoScale;
	public string initialAnimation;
	
	public PartInformation part;

	/// <summary>
	/// Returns true at once when the part is already linked. It returns false for a negative id or
	/// for a part id unknown to PartInformation, and part then stays null.
	/// </summary>
	public bool SetPartInformation()
	{
		if (id < 0)
		{
			return false;
		}

		if (part != null)
		{
			return true;
		}
		
		PartInformation partInformation = PartInformation.GetPartInformation(id);
		if (partInformation == null)
		{
			return false;
		}
		part = partInformation;
		
		return true;
	}

	/// <summary>
	/// Returns null only when the id attribute is missing; int.Parse throws on a non-integer id,
	/// index or parentPartIndex.
	/// </summary>
	public static BundlePart CreateFromXML(XmlNode _node)
	{
		if (_node.Attributes["id"] == null)
		{
			return null;
		}

		BundlePart bundlePart = new BundlePart();
		bundlePart.id = int.Parse(_node.Attributes["id"].Value);
		
		if (_node.Attributes["index"] != null)
		{
			bundlePart.index = int.Parse(_node.Attributes["index"].Value);
		}
		if (_node.Attributes["parentPartIndex"] != null)
		{
			bundlePart.parentPartIndex = int.Parse(_node.Attributes["parentPartIndex"].Value);
		}
		if (_node.Attributes["parentPartCategoryId"] != null)
		{
			int parentCategoryId = -1;
			// After a failure the warning is logged but GetCategory is still called: with 0 when
			// the text is not an integer, or with the negative value otherwise.
			if (!int.TryParse(_node.Attributes["parentPartCategoryId"].Value, out parentCategoryId) || parentCategoryId < 0)
			{
				Debug.LogWarning("[BundlePart] Unable to parse category id: " + _node.Attributes["parentPartCategoryId"].Value);
			}
			bundlePart.parentPartCategory = Category.GetCategory(parentCategoryId);
			if (bundlePart.parentPartCategory == null)
			{
				Debug.LogWarning("[BundlePart] Unable to find category id: " + parentCategoryId);
			}
		}
		if (_node.Attributes["mountPoint"] != null)
		{
			bundlePart.mountPoint = _node.Attributes["mountPoint"].Value;
		}
		if (_node.Attributes["mountPercent"] != null)
		{
			bundlePart.mountPercent = _node.Attributes["mountPercent"].Value;
		}
		if (_node.Attributes["mountGroupName"] != null)
		{
			bundlePart.mountGroupName = _node.Attributes["mountGroupName"].Value;
		}
		// The presence of the attribute alone sets flipped; its value is not read.
		if (_node.Attributes["flipped"] != null)
		{
			bundlePart.flipped = true;
		}
		// Scratch, color and camo exclude each other in this order: a scratch attribute wins over
		// colorId, and colorId wins over the camo attributes.
		if (_node.Attributes["scratch"] != null)
		{
			bundlePart.scratch = true;
		}
		else if (_node.Attributes["colorId"] != null)
		{
			int colorId = -1;
			// Color ids must be above 0, while camo ids may be 0.
			if (int.TryParse(_node.Attributes["colorId"].Value, out colorId) && colorId > 0)
			{
				bundlePart.colorSwatch = Swatches.GetColorSwatch(colorId);
				if (bundlePart.colorSwatch == null)
				{
					Debug.LogWarning("[BundlePart] Unable to find color swatch with id (" + colorId + ")");
				}
			}
			else
			{
				Debug.LogWarning("[BundlePart] Unable to parse color id (" + _node.Attributes["colorId"].Value + ")");
			}
		}
		else if	(_node.Attributes["camoId"] != null && _node.Attributes["camoScale"] != null)
		{
			int camoId = -1;
			if (int.TryParse(_node.Attributes["camoId"].Value, out camoId) && camoId >= 0)
			{
				// The scale parses straight into the field. An unparsable or non-positive scale
				// leaves camoSwatch null, but camoScale keeps the parsed value, or 0 after a
				// failed parse.
				if (float.TryParse(_node.Attributes["camoScale"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out bundlePart.camoScale) && bundlePart.camoScale > 0.0f)
				{
					bundlePart.camoSwatch = Swatches.GetCamoSwatch(camoId);
					if (bundlePart.camoSwatch == null)
					{
						Debug.LogWarning("[BundlePart] Unable to find camo swatch with id (" + camoId + ")");
					}
				}
				else
				{
					Debug.LogWarning("[BundlePart] Unable to parse camo scale (" + _node.Attributes["camoScale"].Value + ")");				
				}
			}
			else
			{
				Debug.LogWarning("[BundlePart] Unable to parse camo id (" + _node.Attributes["camoId"].Value + ")");
			}
		}
		// An empty initialAnimation leaves the field null rather than empty.
		if (_node.Attributes["initialAnimation"] != null && _node.Attributes["initialAnimation"].Value.Length > 0)
		{
			bundlePart.initialAnimation = _node.Attributes["initialAnimation"].Value;
		}

		return bundlePart;
	}
}
