using System;
using System.Collections;
using System.Collections.Generic;

//
//
// The shop of an OEM partner: its products, prices, stock and carts. OEMManager creates the one its profile names.
//
//

public abstract class OEMService
{
  public abstract void Init(OEMProfile oem);
  public abstract IEnumerator RetrieveAllProducts(Action<bool, List<OEMProduct>> onRetrieval);
  public abstract IEnumerator RetrieveProducts(List<string> productIds, Action<bool, List<OEMProduct>> onRetrieval);
  public abstract IEnumerator RetrieveProductsIndividualCalls(List<string> productIds, Action<bool, List<OEMProduct>> onRetrieval);
  public abstract IEnumerator RetrieveProduct(string productId, Action<bool, OEMProduct> onRetrieval);
  public abstract IEnumerator CreateCart(List<string> productIds, Action<bool, OEMCartResponse> onResponse);
}
