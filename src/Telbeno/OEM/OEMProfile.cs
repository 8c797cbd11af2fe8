using System.Collections.Generic;

//
//
// An OEM partner's profile (oem_<name>.json): its shop service and host, and the platforms it offers.
//
//

public class OEMProfile
{
  public string Name;
  public string Service;
  public string Host;
  public string ShoppingCartPath;
  public string OptionsPath;
  public Dictionary<string, HashSet<string>> Platforms;

  public override string ToString()
  {
    return "Name=" + Name + " Service=" + Service + " Host=" + Host + " ShoppingCartPath=" + ShoppingCartPath + " OptionsPath=" + OptionsPath;
  }
}
