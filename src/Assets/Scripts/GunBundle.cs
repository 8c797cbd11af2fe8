/*
 * Describes one complete gun entry from XML: its id, bundle file name and caliber, plus a slot for
 * bundle information attached later. CreateFromXML reads these from the attributes of a single
 * node and returns null when the id or file cannot be taken from it.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class FullGunBundle
{
    // contains a list of filenames and the calibers they're for
    public string filename;
    /// <summary>
    /// Stays -1 until CreateFromXML parses the id attribute.
    /// </summary>
    public int id = -1;
    public string name;
    public Caliber gunCaliber = null;
    /// <summary>
    /// Not set by CreateFromXML; it stays null until other code attaches the loaded bundle
    /// information.
    /// </summary>
    public BundleInformation bundle;
    // places to get other details later

    public FullGunBundle()
    {
    }

    public static FullGunBundle CreateFromXML(XmlNode _node)
    {
        // Both id and file attributes are required; a node missing either yields null with no
        // warning.
        if(_node.Attributes["id"] == null || _node.Attributes["file"] == null)
        {
            return null;
        }

        FullGunBundle fgb = new FullGunBundle();
        // An id that is not an integer logs a warning and discards the entry.
        if(!int.TryParse(_node.Attributes["id"].Value, out fgb.id))
        {
            Debug.LogWarning("[FullGunBundle] failed to parse full gun bundle id (" + _node.Attributes["id"].Value + ") ");
            return null;
        }

        fgb.filename = _node.Attributes["file"].Value;

        // The caliber comes from the first attribute, in this fixed order, whose value is
        // non-empty; only the attribute's presence matters, not its text. A node with cal223rem=""
        // and cal9mm="1" gets cal9mm. With none present, gunCaliber stays null.
        if (_node.Attributes["cal223rem"] != null && !string.IsNullOrEmpty(_node.Attributes["cal223rem"].Value))
        {
            fgb.gunCaliber = new Caliber("cal223rem");
        }
        else if (_node.Attributes["cal22lr"] != null && !string.IsNullOrEmpty(_node.Attributes["cal22lr"].Value))
        {
            fgb.gunCaliber = new Caliber("cal22lr");
        }
        else if (_node.Attributes["cal65grendel"] != null && !string.IsNullOrEmpty(_node.Attributes["cal65grendel"].Value))
        {
            fgb.gunCaliber = new Caliber("cal65grendel");
        }
        else if (_node.Attributes["cal68spc"] != null && !string.IsNullOrEmpty(_node.Attributes["cal68spc"].Value))
        {
            fgb.gunCaliber = new Caliber("cal68spc");
        }
        else if (_node.Attributes["cal300blk"] != null && !string.IsNullOrEmpty(_node.Attributes["cal300blk"].Value))
        {
            fgb.gunCaliber = new Caliber("cal300blk");
        }
        else if (_node.Attributes["cal9mm"] != null && !string.IsNullOrEmpty(_node.Attributes["cal9mm"].Value))
        {
            fgb.gunCaliber = new Caliber("cal9mm");
        }
        else if (_node.Attributes["cal308Win"] != null && !string.IsNullOrEmpty(_node.Attributes["cal308Win"].Value))
        {
            fgb.gunCaliber = new Caliber("cal308Win");
        }
        else if (_node.Attributes["cal65cm"] != null && !string.IsNullOrEmpty(_node.Attributes["cal65cm"].Value))
        {
            fgb.gunCaliber = new Caliber("cal65cm");
        }
        else if (_node.Attributes["cal308GII"] != null && !string.IsNullOrEmpty(_node.Attributes["cal308GII"].Value))
        {
            fgb.gunCaliber = new Caliber("cal308GII");
        }
        else if (_node.Attributes["cal545x39"] != null && !string.IsNullOrEmpty(_node.Attributes["cal545x39"].Value))
        {
            fgb.gunCaliber = new Caliber("cal545x39");
        }
        else if (_node.Attributes["cal762x39"] != null && !string.IsNullOrEmpty(_node.Attributes["cal762x39"].Value))
        {
            fgb.gunCaliber = new Caliber("cal762x39");
        }
        else if (_node.Attributes["cal300wm"] != null && !string.IsNullOrEmpty(_node.Attributes["cal300wm"].Value))
        {
            fgb.gunCaliber = new Caliber("cal300wm");
        }

        return fgb;
    }
}
