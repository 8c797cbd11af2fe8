/*
 * Parses a "Swatches" XML document into two static lists, one of color swatches and one of camo
 * swatches, and attaches paint entries to them. LoadSwatchesFromXml reads ColorSwatch and
 * CamoSwatch nodes first and rejects ids already present. It then sorts color swatches by
 * sortOrder and builds a one-pixel texture for each. A second pass over the same children reads
 * Paint nodes, and PaintSwatch.CreateFromXML links each paint to the color or camo swatch whose id
 * it names, so the swatch pass must finish first. Camo textures come from the
 * UIManager.camoSwatches asset bundle, which has to be loaded before parsing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using System.Linq;

[System.Serializable]
public class CamoSwatch
{
    /// <summary>
    /// -1 is kept for swatches built from part information rather than from the swatch list.
    /// </summary>
    public int id = -1;
    public string name;
    /// <summary>
    /// minimum, maximum and defaultValue are read as invariant-culture floats, so "0.5" parses the
    /// same on any locale. Part swatches set both bounds to a single scale.
    /// </summary>
    public float minimum;
    public float maximum;
    public float defaultValue;
    public int sortOrder;
    public Texture2D texture;

    /// <summary>
    /// Created on the first AddPaintSwatch and not serialized, so it is null for a swatch with no
    /// paints.
    /// </summary>
    [System.NonSerialized]
    public List<PaintSwatch> paintSwatches;

    public void AddPaintSwatch(PaintSwatch _paintSwatch)
    {
        // Null input is ignored and the list is created lazily, so callers need to check neither.
        if(_paintSwatch == null)
        {
            return;
        }

        if(paintSwatches == null)
        {
            paintSwatches = new List<PaintSwatch>();
        }
        paintSwatches.Add(_paintSwatch);
    }

    /// <summary>
    /// Returns null on a missing id, name or filename attribute, a negative or unreadable id, a
    /// missing texture or any unreadable number, so a swatch comes back complete or not at all.
    /// </summary>
    public static CamoSwatch CreateFromXML(XmlNode _node)
    {
        if(_node.Attributes["id"] == null || _node.Attributes["name"] == null || _node.Attributes["filename"] == null)
        {
            return null;
        }

        CamoSwatch swatch = new CamoSwatch();

        if(!int.TryParse(_node.Attributes["id"].Value, out swatch.id) || swatch.id < 0)
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch index " + _node.Attributes["id"].Value);
            return null;
        }

        swatch.name = _node.Attributes["name"].Value;

        string textureName = _node.Attributes["filename"].Value;
        // Without the bundle loaded, every camo swatch from the list fails here.
        if(UIManager.camoSwatches == null)
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture " + textureName + " from ImageBundles");
            return null;
        }
        // The filename attribute is the asset name inside the bundle, and the loaded asset is cast
        // to Texture2D.
        swatch.texture = (Texture2D)UIManager.camoSwatches.LoadAsset(textureName);
        if(swatch.texture == null)
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture " + textureName);
            return null;
        }
        if(!float.TryParse(_node.Attributes["minimum"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out swatch.minimum))
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch minimum value " + _node.Attributes["minimum"].Value);
            return null;
        }
        if(!float.TryParse(_node.Attributes["maximum"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out swatch.maximum))
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch minimum value " + _node.Attributes["maximum"].Value);
            return null;
        }
        if(!float.TryParse(_node.Attributes["default"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out swatch.defaultValue))
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch default value " + _node.Attributes["default"].Value);
            return null;
        }
        if(!int.TryParse(_node.Attributes["sortOrder"].Value, out swatch.sortOrder))
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch sort order value " + _node.Attributes["sortOrder"].Value);
            return null;
        }

        return swatch;
    }

    /// <summary>
    /// Builds a swatch for one part from a filename and a scale. It gets id -1 and is not added to
    /// Swatches.camoSwatches. Its minimum and maximum both equal the scale, so scale 2.5 gives the
    /// range 2.5 to 2.5, and defaultValue and sortOrder stay 0.
    /// </summary>
    public static CamoSwatch CreateFromPartInformationXML(XmlNode _node)
    {
        if(_node.Attributes["filename"] == null)
        {
            return null;
        }

        CamoSwatch swatch = new CamoSwatch();
        swatch.id = -1;
        swatch.name = "PartSwatch";

        string textureName = _node.Attributes["filename"].Value;
        swatch.texture = (Texture2D)UIManager.camoSwatches.LoadAsset(textureName);
        if(swatch.texture == null)
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to load camo texture " + textureName);
            return null;
        }
		
        float scale = 0;
        if(!float.TryParse(_node.Attributes["scale"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
        {
            Debug.LogWarning("[CamoSwatch] CreateFromXML() - Unable to parse camo swatch scale value " + _node.Attributes["scale"].Value);
            return null;
        }
        swatch.minimum = scale;
        swatch.maximum = scale;
        return swatch;
    }
}

[System.Serializable]
public class ColorSwatch
{
    public int id = -1;
    public string name;
    public Color color;
    public Texture2D texture;
    public int sortOrder;
    [System.NonSerialized]
    public List<PaintSwatch> paintSwatches;

    /// <summary>
    /// Builds a 1x1 texture that holds only color. Clamp keeps sampling at that one pixel, and
    /// Apply uploads the pixels. Each call allocates a new texture.
    /// </summary>
    public void CreateTexture()
    {
        Color[] pix = new Color[1];
        pix[0] = color;
        texture = new Texture2D(1, 1);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.SetPixels(pix);
        texture.Apply();
    }

    public void AddPaintSwatch(PaintSwatch _paintSwatch)
    {
        if(_paintSwatch == null)
        {
            return;
        }

        if(paintSwatches == null)
        {
            paintSwatches = new List<PaintSwatch>();
        }
        paintSwatches.Add(_paintSwatch);
    }

    /// <summary>
    /// The color is read by XML.GetColorFromNode from the same node. There is no texture until
    /// CreateTexture runs.
    /// </summary>
    public static ColorSwatch CreateFromXML(XmlNode _node)
    {
        if(_node.Attributes["id"] == null || _node.Attributes["name"] == null)
        {
            return null;
        }

        ColorSwatch swatch = new ColorSwatch();

        if(!int.TryParse(_node.Attributes["id"].Value, out swatch.id) || swatch.id < 0)
        {
            Debug.LogWarning("[ColorSwatch] CreateFromXML() - Unable to parse color swatch index " + _node.Attributes["id"].Value);
            return null;
        }

        swatch.name = _node.Attributes["name"].Value;
        swatch.color = XML.GetColorFromNode(_node);
        if(!int.TryParse(_node.Attributes["sortOrder"].Value, out swatch.sortOrder))
        {
            Debug.LogWarning("[ColorSwatch] CreateFromXML() - Unable to parse color swatch sort order value " + _node.Attributes["sortOrder"].Value);
            return null;
        }
        return swatch;
    }

    /// <summary>
    /// The part swatch gets id -1 and the name PartSwatch, has no texture until CreateTexture is
    /// called, and is not added to the shared list.
    /// </summary>
    public static ColorSwatch CreateFromPartInformationXML(XmlNode _node)
    {
        ColorSwatch swatch = new ColorSwatch();
        swatch.id = -1;
        swatch.name = "PartSwatch";
        swatch.color = XML.GetColorFromNode(_node);
        return swatch;
    }
}

[System.Serializable]
public class PaintSwatch
{
    public int id = -1;
    public string name;
    public Manufacturer manufacturer;
    public string description;
    public string paintType;
    public bool selectable = true;
    public bool highTemp = false;

    /// <summary>
    /// Returns only success. The new paint can be reached only through the color or camo swatch it
    /// is attached to. A node needs id, name and at least one of colorId or camoId, and colorId
    /// wins when both are present.
    /// </summary>
    public static bool CreateFromXML(XmlNode _node)
    {
        if(_node.Attributes["id"] == null || _node.Attributes["name"] == null || (_node.Attributes["colorId"] == null && _node.Attributes["camoId"] == null))
        {
            return false;
        }

        PaintSwatch swatch = new PaintSwatch();
        swatch.name = _node.Attributes["name"].Value;
        foreach(XmlNode child in _node.ChildNodes)
        {
            switch(child.Name)
            {
                case "manufacturerId":
                    int manuId = -1;
                    // A failed parse leaves manuId at 0, which is still passed to
                    // Manufacturer.GetManufacturer.
                    if(!int.TryParse(child.InnerText, out manuId))
                    {
                        Debug.LogWarning("[PartInformation] Unable to parse manufacturer id " + child.InnerText + " for paint swatch " + swatch.name);
                    }
                    swatch.manufacturer = Manufacturer.GetManufacturer(manuId);
                    break;
                case "description":
                    swatch.description = child.InnerText;
                    break;
                case "paintType":
                    swatch.paintType = child.InnerText;
                    break;
                case "selectable":
                    // Only the exact text 1 means selectable and any other text clears the flag.
                    // Without the element it stays true.
                    if(child.InnerText == "1")
                    {
                        swatch.selectable = true;
                    }
                    else
                    {
                        swatch.selectable = false;
                    }
                    break;
                case "highTemp":
                    // The element's presence alone sets the flag, and its text is not read.
                    swatch.highTemp = true;
                    break;
            }
        }

        if(_node.Attributes["colorId"] != null)
        {
            int colorId = -1;
            if(!int.TryParse(_node.Attributes["colorId"].Value, out colorId))
            {
                Debug.LogWarning("[PartInformation] Unable to parse color id " + _node.Attributes["colorId"].Value + " for paint swatch " + swatch.name);
            }
            // If no loaded swatch has this id, the paint is dropped without a warning and the
            // method still returns true.
            ColorSwatch colorSwatch = Swatches.GetColorSwatch(colorId);
            if(colorSwatch != null)
            {
                colorSwatch.AddPaintSwatch(swatch);
            }
        }
        else
        {
            int camoId = -1;
            if(!int.TryParse(_node.Attributes["camoId"].Value, out camoId))
            {
                Debug.LogWarning("[PartInformation] Unable to parse camo id " + _node.Attributes["camoId"].Value + " for paint swatch " + swatch.name);
            }
            CamoSwatch camoSwatch = Swatches.GetCamoSwatch(camoId);
            if(camoSwatch != null)
            {
                camoSwatch.AddPaintSwatch(swatch);
            }
        }

        return true;
    }
}

[System.Serializable]
public class Swatches
{
    /// <summary>
    /// Shared static lists filled by LoadSwatchesFromXml. Loading again appends to them, so
    /// ClearSwatches is needed for a fresh load.
    /// </summary>
    public static List<ColorSwatch>	colorSwatches	= new List<ColorSwatch>();
    public static List<CamoSwatch>	camoSwatches	= new List<CamoSwatch>();

    public static bool NeedToLoadSwatches()
    {
        // True only when both lists are empty. One non-empty list is enough to skip loading.
        if(colorSwatches.Count > 0)
        {
            return false;
        }
        if(camoSwatches.Count > 0)
        {
            return false;
        }
        return true;
    }

    public static void ClearSwatches()
    {
        colorSwatches.Clear();
        camoSwatches.Clear();
    }

    public static ColorSwatch GetColorSwatch(int _colorSwatchId)
    {
        // Linear search that returns the first match, or null for an unknown id.
        ColorSwatch swatch = colorSwatches.Find(s => s.id == _colorSwatchId);
        return swatch;
    }

    public static CamoSwatch GetCamoSwatch(int _camoSwatchId)
    {
        CamoSwatch swatch = camoSwatches.Find(s => s.id == _camoSwatchId);
        return swatch;
    }

    public static bool LoadSwatchesFromXml(string _content)
    {
        Debug.Log("[Swatches] Loading swatches from " + _content);
        XmlNode root = XML.LoadRootXmlNode(_content, "Swatches");
        if(root == null)
        {
            return false;
        }

        foreach(XmlNode swatch in root.ChildNodes)
        {
            if(XML.InvalidXmlNode(swatch, null))
            {
                continue;
            }

            switch(swatch.Name)
            {
                case "ColorSwatch":
                    ColorSwatch colorResult = ColorSwatch.CreateFromXML(swatch);
                    if(colorResult != null)
                    {
                        // The first swatch with a given id wins, and later ones are logged and
                        // skipped.
                        ColorSwatch colorSwatch = GetColorSwatch(colorResult.id);
                        if(colorSwatch == null)
                        {
                            colorSwatches.Add(colorResult);
                        }
                        else
                        {
                            Debug.LogWarning("[Swatches] Trying to add duplicate color swatch: " + colorResult.id);
                        }
                    }
                    break;
                case "CamoSwatch":
                    CamoSwatch camoResult = CamoSwatch.CreateFromXML(swatch);
                    if(camoResult != null)
                    {
                        CamoSwatch camoSwatch = GetCamoSwatch(camoResult.id);
                        if(camoSwatch == null)
                        {
                            camoSwatches.Add(camoResult);
                        }
                        else
                        {
                            Debug.LogWarning("[Swatches] Trying to add duplicate camo swatch: " + camoResult.id);
                        }
                    }
                    break;
            }
        }
		
        // orderby is stable, so swatches with equal sortOrder keep their file order. Only color
        // swatches are sorted, and camo swatches stay in file order.
        var orderedSwatches = from s in colorSwatches orderby s.sortOrder select s;
        // Assigns a new list, so code holding the previous list reference does not see the sorted
        // one.
        colorSwatches = new List<ColorSwatch>(orderedSwatches);
		
        // Runs on every color swatch in the list, including any kept from an earlier load, and
        // gives each a fresh texture.
        foreach(ColorSwatch swatch in colorSwatches)
        {
            swatch.CreateTexture();
        }
		
        // A second pass, so every paint can find its swatch wherever its Paint node sits in the
        // file.
        foreach(XmlNode paint in root.ChildNodes)
        {
            if(XML.InvalidXmlNode(paint, "Paint"))
            {
                continue;
            }
            PaintSwatch.CreateFromXML(paint);
        }
        return true;
    }
}
