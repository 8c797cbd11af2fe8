/*
 * Keeps a static list of manufacturers loaded from a Manufacturers XML document. Each entry has
 * contact details, logo file names, per-platform validity flags and the full gun entries it
 * offers. LoadManufacturersFromXml hands each Manufacturer child to ProcessManufacturerNode, which
 * builds an instance and appends it to manufacturers; GetManufacturer later finds entries by id.
 * Loading appends rather than replaces, so ResetManufacturers has to run first to avoid
 * duplicates. Logos and thumbnails are loaded lazily from UIManager.vendorLogos and cached on the
 * instance.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

[System.Serializable]
public class Manufacturer {
	
	public int id = -1;
	public string name;
	public string logoFilename;
	public string thumbnailFilename;
	public string url;
	public string address;
	public string phone;
	public string email;
	public string description;
	[System.NonSerialized] 
	public List<FullGunBundle> fullGuns = new List<FullGunBundle>();
	
	/// <summary>
	/// Cached textures. Null means either not loaded yet or the asset was not found, and in both
	/// cases the next call tries to load again.
	/// </summary>
	Texture2D logo;
	Texture2D thumbnail;
	
	/// <summary>
	/// Keys are platform names such as "AR15"; a platform with no Valid_ element is absent and
	/// counts as invalid.
	/// </summary>
	Dictionary<string, bool> validPlatforms = new Dictionary<string, bool>();
	
	
	public Manufacturer(string _name) {
		name = _name;
	}
	
	/// <summary>
	/// True only when a flag for the current SceneManager.GunType exists and is true.
	/// </summary>
	public bool valid {
		get {
			bool isValid;
			return validPlatforms.TryGetValue(SceneManager.GunType, out isValid) && isValid;
		}
	}
	
	public bool HasFullGunOfCaliber(Caliber.Diameter calSize)
	{
		foreach (FullGunBundle fullGun in fullGuns)
		{
			if (fullGun.gunCaliber.calSize == calSize)
			{
				return true;
			}
		}
		return false;
	}
	
	// manufacturer management
	
	public static void ResetManufacturers() {
		manufacturers.Clear();
	}
	
	[System.NonSerialized] 
	public static List<Manufacturer> manufacturers = new List<Manufacturer>();
	
	public Texture2D GetLogo() {
		if (logo != null) {
			return logo;
		}

        if (logoFilename != null)
        {
            logo = UIManager.vendorLogos.LoadAsset(logoFilename, typeof(Texture2D)) as Texture2D;
		}
		return logo;
	}
	
	public Texture2D GetThumbnail() {
		if (thumbnail != null) {
			return thumbnail;
		}
		if (thumbnailFilename != null) {
			thumbnail = UIManager.vendorLogos.LoadAsset(thumbnailFilename, typeof(Texture2D)) as Texture2D;
		}
		return thumbnail;
	}
	
	/// <summary>
	/// True as soon as one full gun lacks its bundle or the bundle's image; a manufacturer with no
	/// full guns needs no download.
	/// </summary>
	public bool DownloadRequired(){
		bool dlRequired = false;
		foreach (FullGunBundle gun in fullGuns)
		{
			if (gun.bundle == null || gun.bundle.image == null)
			{
				dlRequired = true;
				break;
			}
		}
		return dlRequired;
	}
	
	// static functions
	
	public static Manufacturer GetManufacturer(int _manufacturerId) {
		// Linear search that returns the first match, so if the same id was loaded twice, the
		// later entry is never found.
		foreach (Manufacturer mfr in manufacturers) {
			if (mfr.id == _manufacturerId) {
				return mfr;
			}
		}
		Debug.LogWarning("[Manufacturer] Unable to find manufacturer id " + _manufacturerId + " in list of current manufacturers");
		return null;
	}
	
	// loaders
	public static bool LoadManufacturersFromXml(string _content) {
		Debug.Log("[Manufacturer] Loading manufacturers from " + _content);
		
		XmlNode manufacturerListNode = XML.LoadRootXmlNode(_content, "Manufacturers");
		if (manufacturerListNode == null) {
			return false;
		}
		
		foreach(XmlNode node in manufacturerListNode.ChildNodes) {
			if(XML.InvalidXmlNode(node, "Manufacturer")) {
				continue;
			}
			ProcessManufacturerNode(node);
		}
		
		return true;
	}

	private static void ProcessManufacturerNode(XmlNode _node)
	{
		// Nodes without an id or name are dropped silently. A negative or non-integer id is
		// dropped with a warning. In either case nothing is added to the list.
		if(_node.Attributes["id"] == null || _node.Attributes["name"] == null) {
			return;
		}
		Manufacturer manufacturer = new Manufacturer(_node.Attributes["name"].Value);

		if(!int.TryParse(_node.Attributes["id"].Value, out manufacturer.id) || manufacturer.id < 0) {
			Debug.LogWarning("[Manufacturer] ProcessManufacturerNode() - Unable to parse manufacturer index " + _node.Attributes["id"].Value);
			return;
		}
		
		foreach(XmlNode node in _node.ChildNodes) {
			if(XML.InvalidXmlNode(node, null)) {
				continue;
			}
			
			switch(node.Name) {
				case("Valid_AR15"): {
					// bool.Parse accepts only true or false text (any case, surrounding whitespace
					// allowed) and throws on anything else. The exception propagates out of
					// LoadManufacturersFromXml, and manufacturers added before it stay in the
					// list.
					manufacturer.validPlatforms["AR15"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_AR308"): {
					manufacturer.validPlatforms["AR308"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_R700"): {
					manufacturer.validPlatforms["R700"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_AK"): {
					manufacturer.validPlatforms["AK"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_T22"): {
					manufacturer.validPlatforms["T22"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_GLOCK"): {
					manufacturer.validPlatforms["GLOCK"] = bool.Parse(node.InnerText);
					break;
				}
				case("Valid_HK9X"): {
					manufacturer.validPlatforms["HK9X"] = bool.Parse(node.InnerText);
					break;
				}
				case("Logo"): {
					// Either attribute may be missing; the matching file name then stays null and
					// its getter returns null.
					if(node.Attributes["filename"] != null) {
						manufacturer.logoFilename = node.Attributes["filename"].Value;
					}
					if(node.Attributes["thumbnail"] != null) {
						manufacturer.thumbnailFilename = node.Attributes["thumbnail"].Value;
					}
					break;
				}
			       

				case("FullGun"): {
					FullGunBundle fullGun = FullGunBundle.CreateFromXML(node);
					if (fullGun != null)
					{
						// OEM builds keep only guns that the OEM select-list check approves; other
						// builds keep every gun that parsed.
						if (OEMManager.IsOEM())
						{
							if (OEMManager.Instance.ShouldIncludeInSelectList(fullGun.id, false))
							{
								manufacturer.fullGuns.Add (fullGun);
						 	}
						}
						else
						{
							 manufacturer.fullGuns.Add(fullGun);
						}

					}
					break;
				}
				case("URL"): {
					manufacturer.url = node.InnerText;
					break;
				}
				case("Address"): {
					manufacturer.address = node.InnerText;
					break;
				}
				case("Phone"): {
					manufacturer.phone = node.InnerText;
					break;
				}
				case("Email"): {
					manufacturer.email = node.InnerText;
					break;
				}
				case("Description"): {
					manufacturer.description = node.InnerText;
					break;
				}
			}
		}
		// Added only after all children are read, so a thrown parse error leaves this manufacturer
		// out.
		manufacturers.Add(manufacturer);
	}
}
