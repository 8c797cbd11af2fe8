//
//
// A part or bundle as the OEM's shop sells it: its price and how many are in stock.
//
//

public class OEMProduct
{
  public int    gsId;
  public string productId;
  public bool   isPart;
  public float  price;
  public int    stockCt;
}
