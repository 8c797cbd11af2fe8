//
//
// The OEM's maps from Gunstruction part and bundle ids to its product ids (oem_<name>_parts.json, _bundles.json).
//
//

public class OEMPartsTemplateData
{
  public int    gsId;
  public string productId;
}

public class OEMBundlesTemplateData
{
  public int    gsId;
  public string productId;
  public string showcase;
}
