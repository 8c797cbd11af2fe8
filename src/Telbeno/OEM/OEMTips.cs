using System.Collections.Generic;

//
//
// The OEM's loading tips (oem_<name>_tips.json), by platform.
//
//

public class OEMTips
{
  public Dictionary<string, List<string>> tips;
}
