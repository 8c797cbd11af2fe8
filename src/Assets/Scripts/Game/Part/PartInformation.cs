/*
 * Keeps a static registry of gun parts keyed by id, filled by parsing a "Parts" XML document and
 * queried to build per-category selection lists. DownloadInformation waits on a supplied request
 * and passes its text to LoadGunPartsFromXml, which builds and registers a PartInformation for
 * each new Part node; it then fetches mount-point offsets for the new ids. The image coroutines
 * later fill textures for the parts collected in the downloaded list. One static downloadingState
 * tracks progress across all these coroutines, and DownloadFailed reads it. Prices, hero rank and
 * featured flags come from OEMManager in OEM mode and otherwise from the parsed XML, while
 * PartInformationComparer orders parts by a fixed cascade of tie-breakers followed by one chosen
 * field.
 */
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class PartInformation
{
	/// <summary>
	/// Registry of every part loaded so far, keyed by id. LoadGunPartsFromXml adds only ids not
	/// already present, so the first parse of an id is kept until ClearPartInformation empties the
	/// registry.
	/// </summary>
	public static Dictionary<int, PartInformation> availableGunParts = new Dictionary<int, PartInformation>();
	private static Dictionary<string, int> ek;

	public int id = -1;
	public string displayName = "NO NAME";
	public PrefabInformation prefab;
	public int gearLockerID = -1;
	public string type;
	public Category category;
	public bool hidePart = false;
	public Manufacturer manufacturer;
	public float weight = 0f;
	/// <summary>
	/// One flag per caliber slot. Index 0, set by "allcal", lets CreatePartInformationList accept
	/// the part for any caliber; the other indices are set by the cal* elements in
	/// LoadPartDataFromXML.
	/// </summary>
	public bool[] calibers = new bool[18];
	/// <summary>
	/// Hero rank per gun type key such as "AR15", read from the hero* elements; isHeroPart looks it
	/// up with the current gun's type.
	/// </summary>
	private Dictionary<string, int> isHeroByCal = new Dictionary<string, int>();
	/// <summary>
	/// Featured flag per gun type key, set only when the matching hero value ends with "s".
	/// </summary>
	private Dictionary<string, bool> isFeaturedByCal = new Dictionary<string, bool>();
	public bool isAccessory = false;
	public string reticleImageFilename;
	public Texture2D reticleImage;
	public bool noLongerAvailable = false;
	public string filename;
	public GunModelPart gunModelPart;

	/// <summary>
	/// Price parsed from the MSRP element; it is read through MSRPVal so that OEM pricing can
	/// replace it.
	/// </summary>
	private float _msrp = 0f;
	/// <summary>
	/// Name/value pairs from Metadata children plus Description and URL; the comparer's metadata
	/// sort and the accessory MountPoint lookup in LoadFromXml read from it.
	/// </summary>
	public System.Collections.Hashtable metadata = new System.Collections.Hashtable();
	/// <summary>
	/// Set in LoadFromXml to "MNT_" plus the category name, unless an accessory supplies its own
	/// MountPoint metadata.
	/// </summary>
	public string mountPointName = string.Empty;
	public Dictionary<Dealer, string> dealers;
	public ColorSwatch colorSwatch;
	public CamoSwatch camoSwatch;
	
	[System.NonSerialized]
	public Texture2D image;
	[System.NonSerialized]
	public Texture2D imageOverlay;
	[System.NonSerialized]
	private static DownloadingState downloadingState = DownloadingState.Idle;

	/// <summary>
	/// Higher values sort first in PartInformationComparer. Returns 0 in OEM mode or when no hero
	/// value was parsed for the current gun type, and needs GunModel.currentGun to be set.
	/// </summary>
	public int isHeroPart { 
		get { 
			if( OEMManager.IsOEM() ) {
				return 0;
			}
			
			if( isHeroByCal.ContainsKey( GunModel.currentGun.gunType ) ) {
				return isHeroByCal[GunModel.currentGun.gunType];
			}
			return 0; 
		} 
	}

	/// <summary>
	/// False in OEM mode or when the current gun type had no hero value ending in "s".
	/// </summary>
	public bool isFeaturedPlus { 
		get { 
			if( OEMManager.IsOEM() ) {
				return false;
			}
			
			if( isFeaturedByCal.ContainsKey( GunModel.currentGun.gunType ) ) {
				return isFeaturedByCal[GunModel.currentGun.gunType];
			}
			return false; 
		} 
	}

	/// <summary>
	/// In OEM mode the price comes from OEMManager, which also receives the parsed price; otherwise
	/// the parsed value is returned unchanged.
	/// </summary>
	public float MSRPVal{ get{
			float msrp = _msrp;
			if( OEMManager.IsOEM() ) {
				msrp = OEMManager.Instance.GetPriceById( id, true, _msrp );
			}
			return msrp;
	} }

	/// <summary>
	/// Outside OEM mode, 12.5 formats as "$12.50", while a price that rounds to "$0.00", including
	/// an unparsed or cleared one, is shown as "N/A".
	/// </summary>
	public string MSRPDisplay{ get{
			string msrpString = string.Empty;
			if( OEMManager.IsOEM() ) {
				msrpString = OEMManager.Instance.GetProductSelectPriceText( id, true, _msrp, null );
			} else {
				msrpString = MSRPVal.ToString("$0.00");
				if( msrpString.Equals( "$0.00" ) ) {
					msrpString = "N/A";
				}
			}
			return msrpString;
	} }
	
	/// <summary>
	/// Outside OEM mode this is identical to MSRPDisplay; in OEM mode it differs only by passing
	/// "N/A" as the last argument.
	/// </summary>
	public string MSRPCartDisplay{ get{
			string msrpString = string.Empty;
			if( OEMManager.IsOEM() ) {
				msrpString = OEMManager.Instance.GetProductSelectPriceText( id, true, _msrp, "N/A" );
			} else {
				msrpString = MSRPDisplay;
			}
			return msrpString;
	} }
	
	public void ClearMSRP() {
		_msrp = 0.0f;
	}

	/// <summary>
	/// Returns null when the name is absent, because the Hashtable indexer yields null for a
	/// missing key and the cast is an "as" cast.
	/// </summary>
	public string GetMetadataValue( string _metadataName ) {
		return metadata[_metadataName] as string;
	}

	/// <summary>
	/// Assigning through the indexer overwrites any earlier value, so a later element with the same
	/// name wins.
	/// </summary>
	public void AddMetadata( string _metadataName, string _metadataValue ) {
		metadata[_metadataName] = _metadataValue;
	}

	public static void ClearPartInformation() {
		availableGunParts.Clear();
	}

	public static bool ContainsPartInformation( int _partId ) {
		return availableGunParts.ContainsKey(_partId);
	}

	/// <summary>
	/// Logs a warning and returns null for an unknown id; ContainsPartInformation tests for an id
	/// without logging.
	/// </summary>
	public static PartInformation GetPartInformation( int _partId ) {
		if( availableGunParts.ContainsKey( _partId ) ) {
			return availableGunParts[_partId];
		}

		Debug.LogWarning("[PartInformation] Unable to find part " + _partId + " in list of available gun parts");
		return null;
	}

	/// <summary>
	/// Returns null rather than an empty list when nothing passes the filters, so callers must
	/// check for null. The order follows the registry dictionary's enumeration.
	/// </summary>
	public static List<PartInformation> CreatePartInformationList( Category _category, bool _restrictToActiveCaliber = true ) {
		List<PartInformation> gunPartList = new List<PartInformation>();
		foreach( PartInformation part in availableGunParts.Values ) {
			if( part.category != _category ) {
				continue;
			}

			// A part passes when it is flagged for all calibers or for the active one; for
			// example, if calSize casts to 6, calibers[6], which "cal9mm" sets, is checked.
			if( _restrictToActiveCaliber && !part.calibers[0] && !part.calibers[(int)GunModel.activeCaliber.calSize] ) {
				continue;
			}

			if( part.manufacturer == null ) {
				continue;
			}
			
			if( part.hidePart ) {
				continue;
			}
			
			// Parts whose manufacturer is named "Standard" are listed only in OEM mode.
			if( part.manufacturer.name.Equals("Standard") && !OEMManager.IsOEM() ) {
				continue;
			}
			
			if( OEMManager.IsOEM() && !OEMManager.Instance.ShouldIncludeInSelectList( part.id, true ) ) {
				continue;
			}

			gunPartList.Add(part);
		}

		if( gunPartList.Count > 0 ) {
			return gunPartList;
		}

		return null;
	}

	public static bool DownloadFailed() {
		return downloadingState == DownloadingState.Failed;
	}

	/// <summary>
	/// Coroutine that ends with downloadingState at Failed on any error and Finished on success.
	/// Parts already in the registry are added to _downloadedParts but not to the returned id list,
	/// so mount offsets are requested only for newly created parts.
	/// </summary>
	public static IEnumerator DownloadInformation(DownloadRequest _request, List<PartInformation> _downloadedParts = null, bool _applyOEMFilter = false) {
		float startTime = Time.realtimeSinceStartup;
		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : START : startTime=" + startTime);

		downloadingState = DownloadingState.XmlData;

		float downloadPartsStartTime = Time.realtimeSinceStartup;
		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : DOWNLOAD PARTS START : downloadPartsStartTime=" + downloadPartsStartTime);

		DownloadRequest request = _request;
		yield return request.WaitForDownloadRequest();

		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : DOWNLOAD PARTS FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + (Time.realtimeSinceStartup - downloadPartsStartTime));

		if( !string.IsNullOrEmpty(request.error) ) {
			Debug.LogError("[PartInformation] Failed to load information from the web " + request.error);
			downloadingState = DownloadingState.Failed;
			yield break;
		}
		
		float loadXMLStartTime = Time.realtimeSinceStartup;
		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : LOAD XML START : loadXMLStartTime=" + loadXMLStartTime);

		int size = request.Text.Length;
		List<int> partIds = LoadGunPartsFromXml( request.Text, _downloadedParts, _applyOEMFilter );
		// A null list means the "Parts" root could not be loaded; an empty list is a success with
		// nothing new.
		if ( partIds == null ) {
			Debug.LogError("[PartInformation] Failed to load part information from:\n" + request.Text);
			downloadingState = DownloadingState.Failed;
			yield break;
		}

		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : LOAD XML FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + (Time.realtimeSinceStartup - loadXMLStartTime));

		// When no new parts were created, the mount-point query is skipped and the state still
		// becomes Finished.
		if ( partIds.Count > 0 ){
			float downloadMountStartTime = Time.realtimeSinceStartup;
			Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : DOWNLOAD MOUNT START : downloadMountStartTime=" + downloadMountStartTime);

			request = WebUtils.PartMountPointOffsetListQuery( partIds );
			yield return request.WaitForDownloadRequest();

			Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : DOWNLOAD MOUNT FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + (Time.realtimeSinceStartup - downloadMountStartTime));

			if( !string.IsNullOrEmpty(request.error) ) {
				Debug.LogError("[PartInformation] Failed to load information from the web " + request.error);
				downloadingState = DownloadingState.Failed;
				yield break;
			}

			if ( !PrefabInformation.LoadPrefabMountPointOffsets( request.Text ) ) {
				Debug.LogError("[PartInformation] Failed to load prefab mount point offsets: " + request.Text);
				downloadingState = DownloadingState.Failed;
				yield break;
			}
		}

		downloadingState = DownloadingState.Finished;

		Debug.Log("<color=orange>[PartInformation]</color> DownloadInformation : FINISH : time=" + Time.realtimeSinceStartup + " timeElapsed=" + (Time.realtimeSinceStartup - startTime));
	}
	
	/// <summary>
	/// Loads a single part's reticle from the reticle bundle. If the bundle fails, the coroutine
	/// ends with downloadingState still at ImageData, so DownloadFailed reports false.
	/// </summary>
	public static IEnumerator DownloadReticleImageInformation( PartInformation _part ) {
		float startTime = Time.time;

		downloadingState = DownloadingState.ImageData;

		BundleDownloadRequest request = WebUtils.ImageBundleQuery("ExportedReticles");
		yield return request.WaitForDownloadRequest();
		if( !request.Success ) {
			Debug.LogError("[PartInformation] DownloadReticleImageInformation reticle bundle failed to load! request.Error=" + request.Error);
			yield break;
		}

		// Parts without a reticle filename keep their current reticleImage; a texture missing from
		// the bundle falls back to UIManager.missingPartImage.
		if( !string.IsNullOrEmpty(_part.reticleImageFilename) ) {
			_part.reticleImage = request.LoadTexture2D(_part.reticleImageFilename);
			if( _part.reticleImage == null ) {
				Debug.LogWarning("[PartInformation] Failed to load reticle image (" + _part.filename + ") from the bundle ");
				_part.reticleImage = UIManager.missingPartImage;
			}
		}

		downloadingState = DownloadingState.Finished;

		if( request != null ) {
			request.CleanUp();
		}
	}

	/// <summary>
	/// Loads thumbnails in list order and requests a new bundle, named SceneManager.GunType plus
	/// the category name, each time the category differs from the previous part's. A list ordered
	/// A, A, B needs two category fetches, while A, B, A needs three, so grouping the list by
	/// category saves downloads.
	/// </summary>
	public static IEnumerator DownloadImageInformation( List<PartInformation> _downloadedParts ) {
		float startTime = Time.time;

		downloadingState = DownloadingState.ImageData;

		string currentCategory = string.Empty;

		BundleDownloadRequest reticleRequest = WebUtils.ImageBundleQuery("ExportedReticles");
		yield return reticleRequest.WaitForDownloadRequest();
		if( !reticleRequest.Success ) {
			Debug.LogError("[PartInformation] DownloadImageInformation reticle bundle failed to load! Error=" + reticleRequest.Error);
			yield break;
		}
		
		BundleDownloadRequest request = null;
		foreach( PartInformation part in _downloadedParts ) {
			// part.category is dereferenced here. Parts from LoadGunPartsFromXml always have one,
			// because LoadFromXml rejects parts without a category.
			if( currentCategory != part.category.name ) {
				currentCategory = part.category.name;
				request = WebUtils.ImageBundleQuery(SceneManager.GunType + currentCategory);
				yield return request.WaitForDownloadRequest();
				if( !request.Success ) {
					Debug.LogError("[PartInformation] DownloadImageInformation failed to load " + currentCategory + "! Error=" + request.Error);
					yield break;
				}
			}

			if( request != null ) {
				Texture2D partImage = request.LoadTexture2D(part.filename);
				if( partImage == null) {
					Debug.LogWarning("[PartInformation] Failed to load gun model part image (" + part.filename + ") from the bundle ");
					part.image = UIManager.missingPartImage;
				} else {
					part.image = partImage;
				}
			}

			// The null check skips parts whose reticle was already loaded, for example by
			// DownloadReticleImageInformation.
			if( reticleRequest != null && !string.IsNullOrEmpty(part.reticleImageFilename) && part.reticleImage == null ) {
				part.reticleImage = reticleRequest.LoadTexture2D(part.reticleImageFilename);
				if( part.reticleImage == null ) {
					Debug.LogWarning("[PartInformation] Failed to load reticle image (" + part.filename + ") from the bundle ");
					part.reticleImage = UIManager.missingPartImage;
				}
			}
		}

		downloadingState = DownloadingState.Finished;

		if( request != null ) {
			request.CleanUp();
		}
		if( reticleRequest != null ) {
			reticleRequest.CleanUp();
		}

		Debug.Log("downloading this part info category took " + (Time.time - startTime).ToString() + " seconds");
	}

	/// <summary>
	/// Returns null only when the "Parts" root cannot be loaded, and otherwise the ids of newly
	/// created parts. For nodes with ids 5 (already registered), 7 (new and valid) and -2, it
	/// returns [7], and _downloadedParts receives part 5 then part 7.
	/// </summary>
	public static List<int> LoadGunPartsFromXml(string _content, List<PartInformation> _downloadedParts, bool _applyOEMFilter = false) {
		Debug.Log("[PartInformation] Loading gun parts\n" + _content);
		XmlNode root = XML.LoadRootXmlNode( _content, "Parts" );
		if( root == null ) {
			return null;
		}

		List<int> parts = new List<int>();
		foreach( XmlNode xmlNode in root.ChildNodes ) {
			if( XML.InvalidXmlNode( xmlNode, "Part" ) ) {
				continue;
			}

			if( xmlNode.Attributes["id"] == null ||
			    xmlNode.Attributes["name"] == null ) {
				continue;
			}
			
			int partId = -1;
			// Non-numeric and negative ids are rejected here, before LoadFromXml, whose int.Parse
			// would throw on bad text.
			if( !int.TryParse( xmlNode.Attributes["id"].Value, out partId ) || partId < 0 ) {
				Debug.LogWarning("[PartInformation] Bad part id in part xml node");
				continue;
			}
			
			if( availableGunParts.ContainsKey( partId ) ) {
				if( _downloadedParts != null ) {
					_downloadedParts.Add( availableGunParts[partId] );
				}
			} else {
				PartInformation partInfo = new PartInformation();
				// A part that LoadFromXml rejects (OEM filter, no category or no prefab) is not
				// registered, so a later document can offer it again.
				if( partInfo.LoadFromXml( xmlNode, _applyOEMFilter ) ) {
					parts.Add(partInfo.id);
					availableGunParts.Add( partInfo.id, partInfo );
					if( _downloadedParts != null ) {
						_downloadedParts.Add( partInfo );
					}
				}
			}
		}

		return parts;
	}

	/// <summary>
	/// Returns true only when id and name are present, the id is not yet registered, the OEM filter
	/// passes, and both a category and a prefab were parsed. Child elements are applied in document
	/// order, so a repeated element overwrites the earlier one.
	/// </summary>
	private bool LoadFromXml(XmlNode _node, bool _applyOEMFilter) {
		if( _node.Attributes["id"] == null || _node.Attributes["name"] == null ) {
			return false;
		}
		
		id = int.Parse( _node.Attributes["id"].Value );
		if( _node.Attributes["lockerItemID"] != null ) {
			gearLockerID = int.Parse( _node.Attributes["lockerItemID"].Value );
		}
		
		// Ignore any part that has already been created
		if( availableGunParts.ContainsKey(id) ) {
			return false;
		}	
		
		if( OEMManager.IsOEM() && _applyOEMFilter && !OEMManager.Instance.ShouldIncludeInSelectList( id, true ) ) {
			Debug.Log("<color=orange>[PartInformation]</color> FILTER : id=" + id);
			return false;
		}
		
		displayName = _node.Attributes["name"].Value;
		
		// Element names are matched case-sensitively, and unknown names are ignored.
		foreach( XmlNode node in _node.ChildNodes ) {
			switch( node.Name ) {
				case "Prefab":
					prefab = PrefabInformation.LoadPrefabInformationFromXml( node );
					break;
				case "Data":
					LoadPartDataFromXML( node );
					break;
				case "Dealers":
					LoadDealerDataFromXML( node );
					break;
				case "Metadata":
					LoadPartMetadataFromXML( node );
					break;
			}
		}

		// Runs after all children are read, so a Metadata element may come before or after Data.
		// For example, a category named "Stock" gives "MNT_Stock", unless the part is an accessory
		// whose MountPoint metadata replaces it.
		if( category != null ) {
			mountPointName = "MNT_" + category.name;
			if( isAccessory ) {
				string metadataValue = GetMetadataValue("MountPoint");
				if( metadataValue != null ) {
					mountPointName = metadataValue;
				}
			}
		} else {
			return false;
		}

		if( prefab == null ) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Reads each child of Data by element name, ignoring names it does not list.
	/// </summary>
	private void LoadPartDataFromXML( XmlNode _node ) {
		foreach( XmlNode node in _node.ChildNodes ) {
			switch( node.Name ) {
				case "Gun":
				{
					type = node.InnerText;
					break;
				}
				case "Category":
				{
					int categoryId = -1;
					// When the parse fails, TryParse resets categoryId to 0, and the lookup below
					// still runs with 0.
					if( !int.TryParse( node.InnerText, out categoryId ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse category id " + node.InnerText + " for part " + displayName );
					}
					
					category = Category.GetCategory( categoryId );
					if( category == null ) {
						Debug.LogWarning("[PartInformation] Unable to find category id " + categoryId + " for part " + displayName );
					}
					break;
				}
				case "Color":
				{
					// Color and Camo exclude each other: whichever element last yields a swatch
					// clears the other.
					colorSwatch = ColorSwatch.CreateFromPartInformationXML( node );
					if( colorSwatch != null ) {
						camoSwatch = null;
					}
					break;
				}
				case "Camo":
				{
					camoSwatch = CamoSwatch.CreateFromPartInformationXML( node );
					if( camoSwatch != null ) {
						colorSwatch = null;
					}
					break;
				}
				case "HidePart":
				{
					// We need to use the if statement since we cannot check for blank values thanks to TryParse
					if( !string.IsNullOrEmpty(node.InnerText) && !bool.TryParse( node.InnerText, out hidePart  ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hide part bool " + node.InnerText + " for part " + displayName );
					}
					break;
				}
				case "Manufacturer":
				{
					int manufacturerId = -1;
					// As with Category, a failed parse looks up id 0. A null manufacturer keeps
					// the part out of CreatePartInformationList.
					if( !int.TryParse( node.InnerText, out manufacturerId ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse manufacturer id " + node.InnerText + " for part " + displayName );
					}

					manufacturer = Manufacturer.GetManufacturer( manufacturerId );
					break;
				}
				case "MSRP":
				{
					// The invariant culture makes "12.50" parse the same way under any device
					// locale.
					if( !float.TryParse( node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out _msrp ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse msrp (" + node.InnerText + ") for part " + displayName );
						_msrp = 0.0f;
					}
					break;
				}
				case "Description":
				case "URL":
				{
					AddMetadata(node.Name, node.InnerText);
					break;
				}
				case "Weight":
				{
					if( !float.TryParse( node.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out weight ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse weight (" + node.InnerText + ") for part " + displayName );
						weight = 0f;
					}
					break;
				}
				case "allcal":
				{
					// Only the exact text "True" sets a flag; any other text leaves it unchanged,
					// and no caliber flag is ever cleared here.
					if ( node.InnerText == "True" ) calibers[0] = true;
					break;
				}
				case "cal22lr":
				{
					if ( node.InnerText == "True" ) calibers[1] = true;
					break;
				}
				case "cal223rem":
				{
					if ( node.InnerText == "True" ) calibers[2] = true;
					break;
				}
				case "cal65grendel":
				{
					if ( node.InnerText == "True" ) calibers[3] = true;
					break;
				}
				case "cal68spc":
				{
					if ( node.InnerText == "True" ) calibers[4] = true;
					break;
				}
				case "cal300blk":
				{
					if ( node.InnerText == "True" ) calibers[5] = true;
					break;
				}
				case "cal9mm":
				{
					if ( node.InnerText == "True" ) calibers[6] = true;
					break;
				}
				case "cal308Win":
				{
					if ( node.InnerText == "True" ) calibers[7] = true;
					break;
				}
				case "cal65cm":
				{
					if ( node.InnerText == "True" ) calibers[8] = true;
					break;
				}
				case "cal308GII":
				{
					if ( node.InnerText == "True" ) calibers[16] = true;
					break;
				}
				case "cal545x39":
				{
					if ( node.InnerText == "True" ) calibers[10] = true;
					break;
				}
				case "cal762x39":
				{
					if ( node.InnerText == "True" ) calibers[11] = true;
					break;
				}
				case "cal300wm":
				{
					if ( node.InnerText == "True" ) calibers[17] = true;
					break;
				}
				case "heroAR15":
				{
					// A trailing "s" marks the part as featured and is stripped from the XmlNode
					// itself before parsing, so "3s" gives featured true and hero rank 3.
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["AR15"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
						// In this case and the AR308, R700 and AK cases, a failed parse stores no
						// hero value, so isHeroPart returns 0 for that gun type.
						break;
					}
					
					isHeroByCal["AR15"] = heroVal;
					break;
				}
				case "heroAR308":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["AR308"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
						break;
					}
					
					isHeroByCal["AR308"] = heroVal;
					break;
				}
				case "heroR700":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["R700"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
						break;
					}
					
					isHeroByCal["R700"] = heroVal;
					break;
				}
				case "heroAK":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["AK"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
						break;
					}
					
					isHeroByCal["AK"] = heroVal;
					break;
				}
				case "heroT22":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["T22"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					// Unlike the AR15, AR308, R700 and AK cases, a failed parse here still stores
					// heroVal, which TryParse has reset to 0.
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
					}
					
					isHeroByCal["T22"] = heroVal;
					break;
				}
				case "heroGLOCK":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["GLOCK"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
					}
					
					isHeroByCal["GLOCK"] = heroVal;
					break;
				}
				case "heroHK9X":
				{
					if( node.InnerText.EndsWith("s") ) {
						isFeaturedByCal["HK9X"] = true;
						node.InnerText = node.InnerText.Substring( 0, node.InnerText.Length - 1 );
					}
					
					int heroVal = 0;
					if( !int.TryParse( node.InnerText, out heroVal ) ) {
						Debug.LogWarning("[PartInformation] Unable to parse hero part (" + node.InnerText + ") for part " + displayName );
					}
					
					isHeroByCal["HK9X"] = heroVal;
					break;
				}
				// The element's presence alone sets the flag, and its text is ignored;
				// NoLongerAvailable behaves the same way.
				case "AccessoryPart":
				{
					isAccessory = true;
					break;
				}
				case "ReticleImage":
				{
					if( !string.IsNullOrEmpty(node.InnerText) ) {
						reticleImageFilename = node.InnerText;
					}
					break;
				}
				case "NoLongerAvailable":
				{
					noLongerAvailable = true;
					break;
				}
				case "Filename":
				{
					filename = node.InnerText;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Reads Dealer children that have both id and url attributes, skipping those with bad ids or
	/// unknown dealers. The dictionary is created only on the first accepted dealer, so dealers
	/// stays null when none is valid.
	/// </summary>
	private void LoadDealerDataFromXML( XmlNode _node ) {
		foreach( XmlNode xmlNode in _node.ChildNodes ) {
			if( XML.InvalidXmlNode( xmlNode, "Dealer" ) ) {
				continue;
			}
			
			if( xmlNode.Attributes["id"] == null ||
				xmlNode.Attributes["url"] == null ) {
				continue;
			}
			
			int id = -1;
			if( int.TryParse( xmlNode.Attributes["id"].Value, out id ) && id >= 0 ) {
				Dealer dealer = Dealer.GetDealer( id );
				if( dealer != null ) {
					if(dealers == null) {
						dealers = new Dictionary<Dealer, string>();
					}
					// A dealer listed twice keeps its first url and logs an error.
					if( dealers.ContainsKey(dealer) ) {
						Debug.LogError("[PartInformation] Part: " + displayName + " has the same dealer: " + dealer.name + " more than once");
						continue;
					}
					dealers.Add(dealer, xmlNode.Attributes["url"].Value.Trim());
				}
			}
		}
	}

	/// <summary>
	/// Each child becomes a metadata entry named after its element, so repeated names overwrite
	/// earlier ones.
	/// </summary>
	private void LoadPartMetadataFromXML( XmlNode _node ) {
		foreach( XmlNode node in _node.ChildNodes ) {
			AddMetadata(node.Name, node.InnerText);
		}
	}
}

/// <summary>
/// Orders parts in this sequence: nulls first, then higher hero rank, then parts whose manufacturer
/// is valid, then parts that do not conflict with the current gun, then the one field chosen by
/// SetComparisonField.
/// </summary>
public class PartInformationComparer : IComparer<PartInformation> {
	public bool defaultSort = false;
	public bool compareHeroParts = false;
	public bool sortVendorCompleteParts = false;
	public bool descendingOrder = false;
	public bool sortConflicts = false;
	
	private bool manufacturer = false;
	private bool msrp = false;
	private bool weight = false;
	private bool available = false;
	private bool releaseDate = false;
	private string metadataField = null;
	private string metadataType = null;
	private bool oemInStock = false;

	/// <summary>
	/// Reset puts a new comparer into default sort with the hero, vendor and conflict tie-breakers
	/// on and no field selected.
	/// </summary>
	public PartInformationComparer() {
		Reset();
	}
	
	public void Reset() {
		defaultSort = true;
		compareHeroParts = true;
		sortVendorCompleteParts = true;
		sortConflicts = true;
		descendingOrder = false;
		manufacturer = false;
		msrp = false;
		weight = false;
		available = false;
		releaseDate = false;
		metadataField = null;
		metadataType = null;
		oemInStock = false;
	}

	// _metadataType can be: Alpha, Number, TwistRate, Mag
	public void SetComparisonField(string _fieldName, bool _descendingOrder = false, string _metadataType = "") {
		// Selects exactly one field and leaves the hero, vendor and conflict tie-breakers as they
		// were. Any name not listed below becomes a metadata key, compared according to
		// _metadataType.
		defaultSort = false;
		descendingOrder = _descendingOrder;
		manufacturer = false;
		msrp = false;
		weight = false;
		available = false;
		releaseDate = false;
		metadataField = null;
		metadataType = _metadataType;
		oemInStock = false;

		switch( _fieldName ) {
		case "Manufacturer":
		{
			manufacturer = true;
			break;
		}
		case "MSRP":
		{
			msrp = true;
			break;
		}
		case "Weight":
		{
			weight = true;
			break;
		}
		case "Available":
		{
			available = true;
			break;
		}
		case "Newly Added":
		{
			releaseDate = true;
			break;
		}
		case "In Stock":
		{
			oemInStock = true;
			break;
		}
		default:
		{
			metadataField = _fieldName;
			break;
		}
		}
	}
	
	/// <summary>
	/// Each tie-breaker returns as soon as it decides, so only the final field comparison is
	/// affected by descendingOrder.
	/// </summary>
	public int Compare( PartInformation _partInfo1, PartInformation _partInfo2 ) {
		if( _partInfo1 == null && _partInfo2 == null ) {
			return 0;
		} else if( _partInfo1 == null ) {
			return -1;
		} else if( _partInfo2 == null ) {
			return 1;
		}

		// For example, hero ranks 3 and 1 return -1, which places the rank-3 part first.
		if( compareHeroParts && _partInfo1.isHeroPart != _partInfo2.isHeroPart ) {
			if( _partInfo1.isHeroPart > _partInfo2.isHeroPart ) {
				return -1;
			} else if( _partInfo2.isHeroPart > _partInfo1.isHeroPart ) {
				return 1;
			}
		}
		
		if( sortVendorCompleteParts && _partInfo1.manufacturer != null && _partInfo2.manufacturer != null && _partInfo1.manufacturer.valid != _partInfo2.manufacturer.valid ) {
			if( _partInfo1.manufacturer.valid ) {
				return -1;
			} else if( _partInfo2.manufacturer.valid ) {
				return 1;
			}
		}
		
		if( sortConflicts ) {
			// Queries GunModel.currentGun on every comparison, so the current gun must be set
			// whenever sortConflicts is on.
			bool part1Conflicts = GunModel.currentGun.PartCausesConflict( _partInfo1 );
			bool part2Conflicts = GunModel.currentGun.PartCausesConflict( _partInfo2 );
			if( part1Conflicts && !part2Conflicts ) {
				return 1;
			} else if( part2Conflicts && !part1Conflicts ){
				return -1;
			}
		}

		int comparisonVal = 0;
		// When manufacturer sorting is chosen but either manufacturer is null, the other flags are
		// false, so no branch below applies and the result is 0.
		if( manufacturer && _partInfo1.manufacturer != null && _partInfo2.manufacturer != null ) {
			comparisonVal = _partInfo1.manufacturer.name.CompareTo( _partInfo2.manufacturer.name );
		} else if( msrp ) {
			comparisonVal = _partInfo1.MSRPVal.CompareTo( _partInfo2.MSRPVal );
		} else if ( weight ) {
			comparisonVal = _partInfo1.weight.CompareTo( _partInfo2.weight );
		} else if( releaseDate ) {
			// The operands are swapped so that, in ascending order, larger ids sort first.
			comparisonVal = _partInfo2.id.CompareTo( _partInfo1.id );
		} else if( available ) {
			// Parts still available sort before those marked noLongerAvailable; two parts with the
			// same status compare as 0.
			if( _partInfo1.noLongerAvailable != _partInfo2.noLongerAvailable ) {
				if( !_partInfo1.noLongerAvailable ) {
					comparisonVal = -1;
				} 
				if( !_partInfo2.noLongerAvailable ) {
					comparisonVal = 1;
				}
			}
		} else if( oemInStock && OEMManager.IsOEM() ) {
			comparisonVal = OEMManager.Instance.GetSortByInStockValue( _partInfo1.id, _partInfo2.id, true );
		} else if( !string.IsNullOrEmpty( metadataField ) ) {
			string part1 = _partInfo1.GetMetadataValue(metadataField);
			string part2 = _partInfo2.GetMetadataValue(metadataField);
			// A part that has the metadata value precedes one that lacks it, and two parts that
			// both lack it compare as 0.
			if( part1 == null || part2 == null ) {
				if( part1 != null ) {
					comparisonVal = -1;
				} else if( part2 != null ) {
					comparisonVal = 1;
				}
			} else {
				switch( metadataType ) {
				case "Number":
					// Compares the first signed decimal in each value, so "16.5 in" against "14.5
					// in" compares 16.5 with 14.5 and returns 1. When either value has no number,
					// both are compared as strings.
					System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"[-+]?([0-9]*\.)?[0-9]+");
					string part1ValueString = rg.Match( part1 ).Value;
					string part2ValueString = rg.Match( part2 ).Value;
					if( !string.IsNullOrEmpty(part1ValueString) && !string.IsNullOrEmpty(part2ValueString) ) {
						float part1Value = float.Parse(part1ValueString, CultureInfo.InvariantCulture);
						float part2Value = float.Parse(part2ValueString, CultureInfo.InvariantCulture);
						comparisonVal = part1Value.CompareTo( part2Value );
					} else {
						comparisonVal = part1.CompareTo( part2 );
					}
					break;
				case "Alpha":
					comparisonVal = part1.CompareTo( part2 );
					break;
				case "TwistRate":
					// Compares the number after the colon, so "1:7" against "1:9" compares 7 with
					// 9. A value without exactly one colon, or whose number fails to parse, leaves
					// the result at 0.
					string[] part1Parts = part1.Split(new char[]{':'});
					string[] part2Parts = part2.Split(new char[]{':'});
					if( part1Parts.Length == 2 && part2Parts.Length == 2 ) {
						float part1Value = 0f;
						float part2Value = 0f;
						if( float.TryParse(part1Parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out part1Value) && float.TryParse(part2Parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out part2Value) ) {
							comparisonVal = part1Value.CompareTo(part2Value);
						}
					}
					break;
				case "Mag":
					// Takes the text after a single hyphen, if there is one, and drops its last
					// character before parsing. For example, "3-9x" becomes "9" and "4x" becomes
					// "4"; when parsing fails, a warning is logged and the result stays 0.
					string part1MagString = part1;
					string part2MagString = part2;
					string[] magValues = part1.Split(new char[]{'-'});
					string[] magValues2 = part2.Split(new char[]{'-'});
					if(magValues.Length == 2) {
						part1MagString = magValues[1];
					}
					if(magValues2.Length == 2) {
						part2MagString = magValues2[1];
					}
					string part1MagStringVal = part1MagString.Length > 0 ? part1MagString.Substring(0, part1MagString.Length-1) : part1MagString;
					string part2MagStringVal = part2MagString.Length > 0 ? part2MagString.Substring(0, part2MagString.Length-1) : part2MagString;
					float part1MagFloatVal = 0f;
					float part2MagFloatVal =  0f;
					if(float.TryParse(part1MagStringVal, NumberStyles.Float, CultureInfo.InvariantCulture, out part1MagFloatVal) && float.TryParse(part2MagStringVal, NumberStyles.Float, CultureInfo.InvariantCulture, out part2MagFloatVal))
					{
						comparisonVal = part1MagFloatVal.CompareTo(part2MagFloatVal);				
					}
					else
					{				
						Debug.LogWarning("[PartInformationComparer] Failed to parse magnifcation value (1:" + part1MagStringVal + ", 2:" + part2MagStringVal + ")");
					}
					break;
				}
			}
		}
		
		// Negating the result reverses only the chosen field's order; null, hero, vendor and
		// conflict ordering returned above are unaffected.
		if( descendingOrder ) {
			return comparisonVal*-1;
		}
		
		return comparisonVal;
	}
}
