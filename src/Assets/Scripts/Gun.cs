/*
 * Holds the current gun's identity and asset bundle ids in one static instance, singleton.
 * LoadGunInformationFromXml fills that instance from the children of a Gun XML element, and the
 * static getters read it back, returning -1 or null when no instance exists. GetScratchGunBundleId
 * maps a caliber to its per-caliber bundle id and falls back to the generic scratch id for
 * calibers it does not list. ResetGun replaces the instance with a fresh one whose ids are all -1.
 * Loading only overwrites fields whose elements are present, so resetting first keeps values from
 * a previous gun from carrying over.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class Gun {

	/// <summary>
	/// Created eagerly so the loader can write into it directly; every field starts at -1 or null,
	/// which the getters pass on as not set.
	/// </summary>
	public static Gun singleton = new Gun();

	/// <summary>
	/// Sets the same -1 defaults as the field initializers; mobileHeroGunBundleId gets its default
	/// from its initializer alone.
	/// </summary>
	public Gun() {
		id = -1;
		name = null;
		heroGunBundleId = -1;
		scratchGunBundleId = -1;
		scratchGun223BundleId = -1;
		scratchGun22BundleId = -1;
		scratchGun9BundleId = -1;
		scratchGun65BundleId = -1;
		scratchGun68BundleId = -1;
		scratchGun300BundleId = -1;
		scratchGun308BundleId = -1;
		scratchGun65cmBundleId = -1;
		scratchGun308GIIBundleId = -1;
		scratchGun545x39BundleId = -1;
		scratchGun762x39BundleId = -1;
		scratchGun300wmBundleId = -1;
	}

	/// <summary>
	/// Swaps in a new instance; code still holding the old reference keeps seeing the old values.
	/// </summary>
	public static void ResetGun() {
		singleton = null;
		singleton = new Gun ();
	}

	/// <summary>
	/// Any of these ids left at -1 means the XML supplied no element for it.
	/// </summary>
	public int id = -1;
	public string name;
	public int heroGunBundleId = -1;
	public int mobileHeroGunBundleId = -1;
	public int scratchGunBundleId = -1;
	public int scratchGun223BundleId = -1;
	public int scratchGun22BundleId = -1;
	public int scratchGun9BundleId = -1;
	public int scratchGun65BundleId = -1;
	public int scratchGun68BundleId = -1;
	public int scratchGun300BundleId = -1;
	public int scratchGun308BundleId = -1;
    public int scratchGun65cmBundleId = -1;
	public int scratchGun308GIIBundleId = -1;
	public int scratchGun545x39BundleId = -1;
	public int scratchGun762x39BundleId = -1;
	public int scratchGun300wmBundleId = -1;

	// public methods

	public static int GetId() {
		if (singleton != null) {
			return singleton.id;
		}
		return -1;
	}

	public static string GetName() {
		if (singleton != null) {
			return singleton.name;
		}
		return null;
	}

	/// <summary>
	/// Returns the value loaded from the MobileHeroBundleId element, or -1 when there is no
	/// instance or the element was absent.
	/// </summary>
	public static int GetHeroGunBundleId(){
		if (singleton != null) {
			return singleton.mobileHeroGunBundleId;
		}
		return -1;
	}

    /// <summary>
    /// Each listed caliber returns its own field even when that field is still -1; only calibers
    /// not listed fall back to scratchGunBundleId. For example, cal9mm with no ScratchBundleId9
    /// element returns -1, not the generic id.
    /// </summary>
    public static int GetScratchGunBundleId(Caliber.Diameter _activeCaliber)
    {
        if (singleton != null)
        {
            switch (_activeCaliber)
            {
                case Caliber.Diameter.cal223rem:
                    return singleton.scratchGun223BundleId;
                case Caliber.Diameter.cal22lr:
                    return singleton.scratchGun22BundleId;
                case Caliber.Diameter.cal300blk:
                    return singleton.scratchGun300BundleId;
                case Caliber.Diameter.cal65grendel:
                    return singleton.scratchGun65BundleId;
                case Caliber.Diameter.cal68spc:
                    return singleton.scratchGun68BundleId;
                case Caliber.Diameter.cal9mm:
                    return singleton.scratchGun9BundleId;
				case Caliber.Diameter.cal308Win:
					return singleton.scratchGun308BundleId;
		        case Caliber.Diameter.cal65cm:
			        return singleton.scratchGun65cmBundleId;
		        case Caliber.Diameter.cal308GII:
			        return singleton.scratchGun308GIIBundleId;
		        case Caliber.Diameter.cal545x39:
			        return singleton.scratchGun545x39BundleId;
		        case Caliber.Diameter.cal762x39:
			        return singleton.scratchGun762x39BundleId;
		        case Caliber.Diameter.cal300wm:
			        return singleton.scratchGun300wmBundleId;
                default:
                    return singleton.scratchGunBundleId;
            }
        }
        return -1;
    }

	// loaders

	public static bool LoadGunInformationFromXml(string _content) {
		Debug.Log("[Gun] Loading Gun Information from:\n" + _content);

		XmlNode gunNode = XML.LoadRootXmlNode(_content, "Gun");
		// A null root returns false before any field of singleton is changed.
		if (gunNode == null) {
			return false;
		}

		foreach(XmlNode node in gunNode.ChildNodes) {
			if(XML.InvalidXmlNode(node, null)) {
				continue;
			}

			switch(node.Name) {
				case "Id": {
					// TryParse writes straight into the singleton field. On failure it leaves 0
					// there rather than the earlier value, and loading continues after the
					// warning.
					if(!int.TryParse(node.InnerText, out singleton.id)) {
						Debug.LogWarning("[Gun] Failed to parse gun id: (" + node.InnerText + ")");
					}
					break;
				}
				case "Name": {
					// An empty Name element yields an empty string, which still passes the final
					// name check.
					singleton.name = node.InnerText;
					break;
				}
				case "HeroBundleId": {
					if(!int.TryParse(node.InnerText, out singleton.heroGunBundleId)) {
						Debug.LogWarning("[Gun] Failed to parse gun's hero gun bundle id: (" + node.InnerText + ")");
					}
					break;
				}
				case "MobileHeroBundleId":
				{
					if (!int.TryParse(node.InnerText, out singleton.mobileHeroGunBundleId))
					{
						Debug.LogWarning("[Gun] Failed to parse gun's mobile hero gun bundle id: (" + node.InnerText + ")");
					}
					break;
				}
				// The generic scratch id is what GetScratchGunBundleId returns for calibers
				// without a dedicated field.
				case "ScratchBundleId": {
					if(!int.TryParse(node.InnerText, out singleton.scratchGunBundleId)) {
						Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
					}
					break;
				}
                // Each remaining Scratch case fills one caliber-specific field read by
                // GetScratchGunBundleId. They all log the same warning text, so the logged value
                // is the only clue to which element failed.
                case "ScratchBundleId223":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun223BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
                case "ScratchBundleId22":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun22BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
                case "ScratchBundleId9":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun9BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
                case "ScratchBundleId65":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun65BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
                case "ScratchBundleId68":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun68BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
                case "ScratchBundleId300":
                    {
                        if (!int.TryParse(node.InnerText, out singleton.scratchGun300BundleId))
                        {
                            Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
                        }
                        break;
                    }
					case "ScratchBundleId308":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun308BundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
					case "ScratchBundleId65cm":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun65cmBundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
					case "ScratchBundleId308GII":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun308GIIBundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
					case "ScratchBundleId545x39":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun545x39BundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
					case "ScratchBundleId762x39":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun762x39BundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
					case "ScratchBundleId300wm":
					{
						if (!int.TryParse(node.InnerText, out singleton.scratchGun300wmBundleId))
						{
							Debug.LogWarning("[Gun] Failed to parse gun's scratch bundle id: (" + node.InnerText + ")");
						}
						break;
					}
			}
		}

		// perform some minimal verification
		if (singleton.id < 0 || singleton.name == null || singleton.heroGunBundleId < 0 || singleton.heroGunBundleId < 0) {
			return false;
		}

		return true;
	}
}
