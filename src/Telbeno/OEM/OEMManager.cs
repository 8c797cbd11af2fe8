/*
 * Loads one vendor's storefront configuration when the game starts, then answers shop questions
 * for the game's UI. Awake claims a single static instance and runs Initialize. Initialize reads a
 * vendor name from the page URL and downloads, one after another, a profile, part and bundle id
 * maps, a logo, a splash image and tips, then builds a shop service from the profile. The id maps
 * turn game part and bundle ids into vendor product id strings for retrieval and cart calls, which
 * run as service coroutines and report through stored one-shot callbacks into price and stock
 * tables that the display, sort and filter helpers read. A separate group of methods collects menu
 * buttons and then packs the visible ones onto their own sorted y positions.
 */
using UnityEngine;

using Newtonsoft.Json;

using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

//
//
// This manager handles all interaction witht the OEM vendor we are working with.
//
//

public class OEMManager : MonoBehaviour
{
  //
  //
  // Public Constants
  //
  //

  public const string OEM_URL_TOKEN       = "?oem=";
  public const string OEM_UISCENE_POSTFIX = "_OEM";

  /// <summary>
  /// Only the first Awake sets this; a later instance logs an error and never starts Initialize.
  /// </summary>
  public static OEMManager            Instance        = null;

  //
  //
  // Private Constants
  //
  //

  // Debugging
  private const string DEBUG_OEM_URL    = "https://devserver.example/webgl_build/index.html?oem=";
  private const string DEBUG_OEM_PLAYER = "";

  // Invalid ID
  public const int INVALID_ID         = -1;
  /// <summary>
  /// String sentinel. A map entry whose productId equals it marks a special-include id.
  /// GetProductIdFromGsId also returns it when no usable product id exists, so callers compare
  /// against it to drop that id.
  /// </summary>
  private const string INVALID_ID_STR = "-1";

  // Invalid Price
  private const float INVALID_MSRP    = 0.0f;

  // Display Info
  private const string DISPLAY_RETRIEVING_INFO = "<Retrieving>";
  /// <summary>
  /// Shown as the select-list price while an id is mapped but its retrieved info has not arrived
  /// yet.
  /// </summary>
  private const string DISPLAY_PRODUCT_INFO_NA = "N/A";
  private const string DISPLAY_OUT_OF_STOCK    = "OUT OF STOCK";
  private const string DISPLAY_NOT_SOLD_BY_OEM = "NOT SOLD BY VENDOR";

  // Cart Status Info
  private const string DISPLAY_CART_STATUS_IN_STOCK      = "In Stock";
  private const string DISPLAY_CART_STATUS_OUT_OF_STOCK  = "Out of Stock";
  private const string DISPLAY_CART_STATUS_NOT_SOLD_BY_OEM = "Not Sold";
  private const string DISPLAY_CART_STATUS_PART_OF_BUNDLE = "Part of Bundle";
  private Color DISPLAY_CART_STATUS_IN_STOCK_COLOR       = Color.white;
  private Color DISPLAY_CART_STATUS_OUT_OF_STOCK_COLOR   = Color.red;
  private Color DISPLAY_CART_STATUS_NOT_SOLD_BY_OEM_COLOR = Color.red;
  private Color DISPLAY_CART_STATUS_PART_OF_BUNDLE_COLOR = new Color(0.6f, 0.6f, 0.6f);
  
  private const string DISPLAY_BUY_NOW_BUTTON_OUT_OF_STOCK = "Out of Stock";
  private const string DISPLAY_BUY_NOW_BUTTON_NOT_SOLD_BY_OEM = "Not Sold";
  private const string DISPLAY_BUY_NOW_BUTTON_AVAILABLE = "Buy Now";

  // Cart Creation Source
  public const string CART_SOURCE_BUY_IT_NOW      = "Buy It Now";
  public const string CART_SOURCE_SHOPPING_CART   = "Shopping Cart";

  // Cart Parsing
  private const string DEFAULT_INCLUDE_PRODUCT_ID = "-1";

  //
  //
  // Public Fields
  //
  //

  public static OEMProfile            OEMProfile         { get; private set; }
  /// <summary>
  /// Set after every download step has returned, even if some of them failed, so it marks that
  /// startup has finished, not that it succeeded.
  /// </summary>
  public bool                         IsInitialized      { get; private set; }
  /// <summary>
  /// Set just before a service coroutine starts and cleared in its completion handler. The single
  /// and list retrievals share this flag, so whichever finishes first clears it.
  /// </summary>
  public bool                         IsCurrentlyRetrievingProductInfo { get; private set; }
  public bool                         IsCurrentlyCreatingCart { get; private set; }

  //
  //
  // Private Fields
  //
  //

  // Oem Service
  private OEMService                  _service           = null;
  private Texture2D                   _oemLogo           = null;
  private Texture2D                   _oemSplash         = null;
  private OEMTips                     _oemTips           = null;

  // Product Information
  private Dictionary<int, OEMProduct>           _partInfo    = new Dictionary<int, OEMProduct>();
  private Dictionary<int, OEMProduct>           _bundleInfo  = new Dictionary<int, OEMProduct>();

  // OEM product Id to GS part/bundle mappings
  private Dictionary<int, OEMPartsTemplateData>   _gsPartIdToProductIdMap = new Dictionary<int, OEMPartsTemplateData>();
  private Dictionary<int, OEMBundlesTemplateData> _gsBundleIdToProductIdMap = new Dictionary<int, OEMBundlesTemplateData>();
  private Dictionary<string, OEMPartsTemplateData>   _productIdToGsPartIdMap = new Dictionary<string, OEMPartsTemplateData>();
  private Dictionary<string, OEMBundlesTemplateData> _productIdToGsBundleIdMap = new Dictionary<string, OEMBundlesTemplateData>();

  // list of parts/bundles to always be included in select lists
  private HashSet<int>                _gsPartIdSpecialInclude = new HashSet<int>();
  private HashSet<int>                _gsBundleIdSpecialInclude = new HashSet<int>();

  // bundle showcases
  private Dictionary<string, int>     _showcaseGuns   = new Dictionary<string, int>();

  // callbacks
  private Action<bool>                _onRetrieveProductsCb = null;
  private Action<bool>                _onRetrieveProductCb  = null;
  private Action<bool>                _onCreateCartCb       = null;

  // UI List Realignment
  private List<UIButton>              _MAINER_MENU_Buttons     = new List<UIButton>();
  private List<float>                 _MAINER_MENU_ButtonsYPos = new List<float>();
  private Dictionary<int, List<UIButton>> _MAIN_MENU_Buttons     = new Dictionary<int, List<UIButton>>();
  private Dictionary<int, List<float>>    _MAIN_MENU_ButtonsYPos = new Dictionary<int, List<float>>();

  //
  //
  // Public Interface
  //
  //

  //
  // OEM Configuration
  //

  public string GenerateOEMProfileURL(string oemName)
  {
    // All six URL builders share the pattern base + name + "/oem_" + name + suffix; for name "x"
    // this gives base + "x/oem_x.json", and the parts map is base + "x/oem_x_parts.json".
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + ".json";
  }

  protected string GenerateOEMPartsMapURL(string oemName)
  {
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + "_parts.json";
  }

  protected string GenerateOEMBundlesMapURL(string oemName)
  {
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + "_bundles.json";
  }

  protected string GenerateOEMLogoURL(string oemName)
  {
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + "_logo.png";
  }

  protected string GenerateOEMSplashURL(string oemName)
  {
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + "_splash.png";
  }

  protected string GenerateOEMTipsURL(string oemName)
  {
    return WebUtils.OEM_PROFILE_URL + oemName + "/oem_" + oemName + "_tips.json";
  }

  //
  // Unity Objects
  //

  public void Awake()
  {
    // The first instance registers itself and starts the download chain; every later one only
    // logs.
    if (Instance == null)
    {
      Instance = this;
      StartCoroutine(Initialize());
    }
    else
    {
      LogError("Awake() : Attempting to create another OEMManager when one already exists!");
    }
  }

  //
  // Is OEM Environment
  //

  public static bool IsOEM()
  {
    // True only once a profile has been parsed, so it reads false until the first download step of
    // Initialize has finished.
    return (OEMProfile != null);
  }

  //
  //
  // Implementation
  //
  //

  //
  // Initializaiton
  //
  
  protected IEnumerator Initialize()
  {
    // Each step yields until its download returns, so the steps run strictly in order.
    // CreateOEMService must come after DownloadOEMProfile because it reads OEMProfile. With an
    // empty vendor name every step returns at once, OEMProfile stays null, no service is made, and
    // IsInitialized is still set.
    string oemName = GetOEMFromURL(Application.absoluteURL);
    yield return DownloadOEMProfile(oemName);
    yield return DownloadOEMPartsMap(oemName);
    yield return DownloadOEMBundlesMap(oemName);
    yield return DownloadOEMLogo(oemName);
    yield return DownloadOEMSplash(oemName);
    yield return DownloadOEMTips(oemName);
    CreateOEMService(OEMProfile);

    // Done!

    IsInitialized = true;
    yield break;
  }

  protected IEnumerator DownloadOEMProfile(string oemName)
  {
    // With no vendor name nothing is requested and OEMProfile keeps its previous value.
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMProfileURL(oemName);
    DownloadRequest request = new DownloadRequest(url, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    {
      try 
      { 
        // A parse failure is logged and leaves OEMProfile unchanged instead of halting the later
        // download steps.
        OEMProfile = (OEMProfile)JsonConvert.DeserializeObject<OEMProfile>(request.Text);
      } 
      catch (System.Exception e)
      { 
        LogError("DownloadOEMProfile() : Failed to deserialize OEMProfile\nmsg=" + e.Message + "\nrequest.www.text=" + request.Text);
      }
    }
    else
    {
      LogError("DownloadOEMProfile() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  protected IEnumerator DownloadOEMPartsMap(string oemName)
  {
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMPartsMapURL(oemName);
    DownloadRequest request = new DownloadRequest(url, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    {
      try 
      {  
        // Json.NET turns the JSON object's property names into these int keys. The special-include
        // set uses the key, while both lookup maps use gsId from the value.
        Dictionary<int, OEMPartsTemplateData> map = 
          (Dictionary<int, OEMPartsTemplateData>)JsonConvert.DeserializeObject<Dictionary<int, OEMPartsTemplateData>>(request.Text);
        if (map != null)
        {
          foreach (KeyValuePair<int, OEMPartsTemplateData> kvp in map)
          {
            // Entries carrying the sentinel go only into the special-include set and never into
            // either lookup map. For such an id, GetProductIdFromGsId returns the sentinel and
            // IsGsIdOEMProduct is false.
            if (kvp.Value.productId != INVALID_ID_STR)
            {
              // normal parts -- map both directions
              _gsPartIdToProductIdMap[kvp.Value.gsId] = kvp.Value;
              _productIdToGsPartIdMap[kvp.Value.productId] = kvp.Value;
            }
            else
            {
              // this can be either n/a or normal part, but it has been flagged as a part to always include in the select list options
              _gsPartIdSpecialInclude.Add(kvp.Key);
            }
          }
        }
      } 
      catch (System.Exception e)
      { 
        LogError("DownloadOEMPartsMap() : Failed to deserialize _gsPartIdToProductIdMap\nmsg=" + e.Message + "\nrequest.www.text=" + request.Text);
      }
    }
    else
    {
      LogError("DownloadOEMPartsMap() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  protected IEnumerator DownloadOEMBundlesMap(string oemName)
  {
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMBundlesMapURL(oemName);
    DownloadRequest request = new DownloadRequest(url, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    {
      try 
      {  
        Dictionary<int, OEMBundlesTemplateData> map = 
          (Dictionary<int, OEMBundlesTemplateData>)JsonConvert.DeserializeObject<Dictionary<int, OEMBundlesTemplateData>>(request.Text);
        if (map != null)
        {
          foreach (KeyValuePair<int, OEMBundlesTemplateData> kvp in map)
          {
            if (kvp.Value.productId != INVALID_ID_STR)
            {
              // normal bundles -- map both directions
              _gsBundleIdToProductIdMap[kvp.Value.gsId] = kvp.Value;
              _productIdToGsBundleIdMap[kvp.Value.productId] = kvp.Value;
            }
            else
            {
              // this can be either n/a or normal bundle, but it has been flagged as a bundle to always include in the select list options
              _gsBundleIdSpecialInclude.Add(kvp.Key);
            }

            // The showcase is recorded whatever the productId, so a special-include bundle can
            // still be a platform's showcase.
            if (!string.IsNullOrEmpty(kvp.Value.showcase))
            {
              _showcaseGuns[kvp.Value.showcase] = kvp.Key;
            }
          }
        }
      } 
      catch (System.Exception e)
      { 
        LogError("DownloadOEMBundlesMap() : Failed to deserialize _gsBundleIdToProductIdMap\nmsg=" + e.Message + "\nrequest.www.text=" + request.Text);
      }
    }
    else
    {
      LogError("DownloadOEMBundlesMap() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  protected IEnumerator DownloadOEMLogo(string oemName)
  {
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMLogoURL(oemName);
    // The texture is created and stored in the field before the request is made, so GetLogo
    // returns this 1x1 texture rather than null even when the download fails.
    _oemLogo = new Texture2D(1, 1);
    DownloadRequest request = new DownloadRequest(url, _oemLogo, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    { }
    else
    {
      LogError("DownloadOEMLogo() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  protected IEnumerator DownloadOEMSplash(string oemName)
  {
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMSplashURL(oemName);
    // Same as the logo: the field holds a 1x1 texture from this point, whatever the download
    // result.
    _oemSplash = new Texture2D(1, 1);
    DownloadRequest request = new DownloadRequest(url, _oemSplash, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    { }
    else
    {
      LogError("DownloadOEMSplash() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  protected IEnumerator DownloadOEMTips(string oemName)
  {
    if (string.IsNullOrEmpty(oemName)) { yield break; }

    string url = GenerateOEMTipsURL(oemName);
    DownloadRequest request = new DownloadRequest(url, 120f);
    yield return request.WaitForDownloadRequest();
    if (string.IsNullOrEmpty(request.error))
    {
      try 
      { 
        // If parsing fails or yields null, GetRandomTip returns an empty string for every
        // platform.
        _oemTips = (OEMTips)JsonConvert.DeserializeObject<OEMTips>(request.Text);
        if (_oemTips != null)
        {
        }
      } 
      catch (System.Exception e)
      { 
        LogError("DownloadOEMTips() : Failed to deserialize _tips\nmsg=" + e.Message + "\nrequest.www.text=" + request.Text);
      }
    }
    else
    {
      LogError("DownloadOEMTips() : failed server call to URL=" + url + " error=" + request.error);
    }
  }

  private void CreateOEMService(OEMProfile profile)
  {
    // With no profile no service is created, which turns every later retrieval and cart call into
    // a silent no-op.
    if (profile == null) { return; }

    // string.Compare with no options is case-sensitive, so the profile's Service value must match
    // one of these two names exactly; any other value leaves _service null.
    if (string.Compare(profile.Service, "Magento") == 0)
    {
      _service = new Magento.MagentoService();
      _service.Init(profile);
    }
    else if (string.Compare(profile.Service, "Rainier") == 0)
    {
      _service = new Rainier.RainierService();
      _service.Init(profile);
    }
  }

  private static string GetOEMFromURL(string _url)
  {
    // Returns an empty string, which every download step treats as "no vendor".
    if (string.IsNullOrEmpty(_url)) { return string.Empty; }

    string url = _url.Trim();
    int pos = url.IndexOf(OEM_URL_TOKEN);
    // The check is > 0, not >= 0, so a URL that starts with the token yields no vendor.
    if (pos > 0)
    {
      string oem = url.Substring(pos).Replace(OEM_URL_TOKEN, string.Empty);
      string[] arr = oem.Split(new char[]{'?', '&'});
      // Split always returns at least one element, so the first piece, the text before any further
      // '?' or '&', becomes the name.
      if (arr != null && arr.Length > 0)
      {
        oem = arr[0];
      }
      if (IsValidOEM(oem))
      {
        return oem;
      }
    } 

    return string.Empty;
  }

  private static bool IsValidOEM(string oemName)
  {
    // Non-empty is the only requirement; the name is otherwise used as given when building URLs.
    return (!string.IsNullOrEmpty(oemName));
  }

  //
  // Product Inventory
  //

  public void RetrieveProducts(List<int> gsPartIds, List<int> gsBundleIds, Action<bool> onRetrieval)
  {
    // Only game ids that map to a vendor product id are sent; unmapped ids are dropped without a
    // warning of their own.
    _implRetrieveProducts(gsPartIds, gsBundleIds, onRetrieval);
  }

  private void _implRetrieveProducts(List<int> gsPartIds, List<int> gsBundleIds, Action<bool> onRetrieval)
  {
    // No service means no call, no flag change and no callback.
    if (_service == null) { return; }

    // retrieve valid oem product id list
    List<string> productIdList = GetProductIdListFromGsIds(gsPartIds, gsBundleIds);
    // When nothing maps, the warning is logged but the callback is not invoked, so a caller
    // waiting on it gets no answer.
    if (productIdList.Count == 0) 
    { 
      LogWarning("Attempting to retrieve OEM product data with no valid product ids. No call to OEM will be made.");
      return;
    }

    IsCurrentlyRetrievingProductInfo = true;
    _onRetrieveProductsCb = onRetrieval;
    // The service calls onRetrieveProducts when the request ends, on success or failure.
    StartCoroutine(_service.RetrieveProducts(productIdList, onRetrieveProducts));
  }

  private void onRetrieveProducts(bool success, List<OEMProduct> oemProducts)
  {
    // The flag is cleared before tables are updated, so it is already false while the callback
    // runs.
    IsCurrentlyRetrievingProductInfo = false;

    // unpack and update tables
    if (oemProducts != null)
    {
      for (int i = 0; i < oemProducts.Count; i++)
      {
        OEMProduct product = oemProducts[i];
        // Each response item is routed by its own isPart flag, not by which input list its id came
        // from.
        if (product.isPart)
        {
          OEMProduct oemProduct;
          if (_partInfo.TryGetValue(product.gsId, out oemProduct))
          {
            oemProduct.price = product.price;
            // Existing entries are updated in place. Example: stored stockCt 5, response price
            // 9.99 with stockCt -1, gives price 9.99 and stockCt 5, because INVALID_ID keeps the
            // old count.
            oemProduct.stockCt = (product.stockCt != INVALID_ID) ? product.stockCt : oemProduct.stockCt;
          }
          else
          {
            // A first response for an id stores the response object itself, including any
            // INVALID_ID stock, which then reads as no stock info.
            _partInfo.Add(product.gsId, product);
          }
        }
        else
        {
          OEMProduct oemProduct;
          if (_bundleInfo.TryGetValue(product.gsId, out oemProduct))
          {
            oemProduct.price = product.price;
            oemProduct.stockCt = (product.stockCt != INVALID_ID) ? product.stockCt : oemProduct.stockCt;
          }
          else
          {
            _bundleInfo.Add(product.gsId, product);
          }
        }
      }
    }

    // The callback gets the service's success flag and is cleared after one call, so each request
    // answers once.
    if (_onRetrieveProductsCb != null)
    {
      _onRetrieveProductsCb(success);
      _onRetrieveProductsCb = null;
    }
  }

  /// <summary>
  /// Collects ids from the info lists, skipping null entries, and then follows the same path as the
  /// id-list overload.
  /// </summary>
  public void RetrieveProducts(List<PartInformation> gsPartInfo, List<BundleInformation> gsBundleInfo, Action<bool> onRetrieval)
  {
    List<int> gsPartIds = new List<int>();
    List<int> gsBundleIds = new List<int>();
    if (gsPartInfo != null)
    {
      for (int i = 0; i < gsPartInfo.Count; i++)
      {
        if (gsPartInfo[i] == null) { continue; }
        gsPartIds.Add(gsPartInfo[i].id);
      }
    }
    if (gsBundleInfo != null)
    {
      for (int i = 0; i < gsBundleInfo.Count; i++)
      {
        if (gsBundleInfo[i] == null) { continue; }
        gsBundleIds.Add(gsBundleInfo[i].id);
      }
    }
    RetrieveProducts(gsPartIds, gsBundleIds, onRetrieval);
  }

  public void RetrieveProduct(int gsId, bool isPart, Action<bool> onRetrieval)
  {
    // Unlike the list form, an unmapped id here ends silently, with no warning and no callback.
    if (_service == null) { return; }

    // retrieve valid oem product id
    string productId = GetProductIdFromGsId(gsId, isPart);
    if (!string.Equals(productId, INVALID_ID_STR))
    {
      IsCurrentlyRetrievingProductInfo = true;
      _onRetrieveProductCb = onRetrieval;
      // This has its own callback slot but shares the retrieving flag with the list retrieval.
      StartCoroutine(_service.RetrieveProduct(productId, onRetrieveProduct));
    }
  }

  private void onRetrieveProduct(bool success, OEMProduct oemProduct)
  {
    IsCurrentlyRetrievingProductInfo = false;

    // update tables
    if (oemProduct != null)
    {
      if (oemProduct.isPart)
      {
        // The whole entry is replaced, so a stockCt of INVALID_ID here overwrites a known count,
        // unlike the merge in onRetrieveProducts.
        _partInfo[oemProduct.gsId] = oemProduct;
      }
      else
      {
        _bundleInfo[oemProduct.gsId] = oemProduct;
      }
    }

    if (_onRetrieveProductCb != null)
    {
      _onRetrieveProductCb(success);
      _onRetrieveProductCb = null;
    }
  }

  //
  // Create Cart
  //

  public void CreateCart(List<int> gsPartIds, List<int> gsBundleIds, string cartSource, Action<bool> onResponse)
  {
    // No service or no mapped ids means no cart request, and the callback is not invoked.
    if (_service == null) { return; }

    // retrieve valid oem product id list
    List<string> productIdList = GetProductIdListFromGsIds(gsPartIds, gsBundleIds);
    if (productIdList.Count == 0) 
    { 
      LogWarning("Attempting to create OEM cart with no valid product ids. No call to OEM will be made.");
      return;
    }

    IsCurrentlyCreatingCart = true;
    _onCreateCartCb = onResponse;
    // The service calls onCreateCart when the request ends.
    StartCoroutine(_service.CreateCart(productIdList, onCreateCart));
  }

  private void onCreateCart(bool success, OEMCartResponse response)
  {
    IsCurrentlyCreatingCart = false;

    // The cart URL is opened only when the request succeeded and the vendor's response also
    // reports success.
    if (success && response != null)
    {
      if (response.success)
      {
        Log("Success creating cart : response=" + response);
        WebUtils.OpenUrl(response.cartUrl, null, false);
      }
      else
      {
        // OEM response is not valid!
        LogWarning("Response Not Valid! response=" + response);
      }
    }
    else
    {
      LogWarning("Create Cart Failed! success=" + success + " response=" + response);
    }

    if (_onCreateCartCb != null)
    {
      // The callback receives the request's success flag, not response.success, so it gets true
      // even when the vendor rejected the cart.
      _onCreateCartCb(success);
    }
  }

  //
  // helpers
  //

  private List<string> GetProductIdListFromGsIds(List<int> gsPartIds, List<int> gsBundleIds)
  {
    // Parts come first, then bundles. Duplicates are kept and unmapped ids are dropped. Example:
    // part ids [7, 8] where only 7 maps to "A", and bundle [3] mapping to "B", give ["A", "B"].
    List<string> productIdList = new List<string>();

    if (gsPartIds != null)
    {
      for (int i = 0; i < gsPartIds.Count; i++)
      {
        string productId = GetProductIdFromGsId(gsPartIds[i], true);
        if (!string.Equals(productId, INVALID_ID_STR))
        {
          productIdList.Add(productId);
        }
      }
    }

    if (gsBundleIds != null)
    {
      for (int i = 0; i < gsBundleIds.Count; i++)
      {
        string productId = GetProductIdFromGsId(gsBundleIds[i], false);
        if (!string.Equals(productId, INVALID_ID_STR))
        {
          productIdList.Add(productId);
        }
      }
    }

    return productIdList;
  }

  private int GetInventoryCountById(int gsId, bool isPart)
  {
    // Reads only the retrieved tables, so an id that is mapped but not yet retrieved reports
    // INVALID_ID.
    OEMProduct product;

    if (isPart)
    {
      _partInfo.TryGetValue(gsId, out product);
    }
    else
    {
      _bundleInfo.TryGetValue(gsId, out product);
    }

    if (product != null)
    {
      return product.stockCt;
    }

    return INVALID_ID;
  }

  private bool IsInStockById(int gsId, bool isPart)
  {
    // Both zero stock and INVALID_ID count as not in stock.
    return (GetInventoryCountById(gsId, isPart) > 0);
  }

  public int GetGsIdFromProductId(string productId)
  {
    OEMPartsTemplateData pt;
    // Parts are checked first, so a product id found in both reverse maps resolves to the part's
    // gsId.
    if (_productIdToGsPartIdMap.TryGetValue(productId, out pt))
    {
      return pt.gsId;
    }

    OEMBundlesTemplateData bt;
    if (_productIdToGsBundleIdMap.TryGetValue(productId, out bt))
    {
      return bt.gsId;
    }

    // -1, no mapping
    LogWarning("GetGsIdFromProductId() : No telbeno id found from product id! id=" + productId);
    return INVALID_ID;
  }

  private string GetProductIdFromGsId(int id, bool isPart)
  {
    // retrieve part or bundle product oem product id from lookup tables
    if (isPart)
    {
      OEMPartsTemplateData productId;
      _gsPartIdToProductIdMap.TryGetValue(id, out productId);
      // A missing entry or an empty productId both give the sentinel, which tells every caller to
      // skip the id.
      if (productId == null || string.IsNullOrEmpty(productId.productId)) 
      {
        return INVALID_ID_STR;
      }
      return productId.productId;
    }
    else
    {
      OEMBundlesTemplateData productId;
      _gsBundleIdToProductIdMap.TryGetValue(id, out productId);
      if (productId == null || string.IsNullOrEmpty(productId.productId)) 
      {
        return INVALID_ID_STR;
      }
      return productId.productId;
    }
  }

  public bool IsProductIdAPart(string productId)
  {
    // A product id found in neither map is logged and treated as a part.
    if (_productIdToGsPartIdMap.ContainsKey(productId))
      return true;
    if (_productIdToGsBundleIdMap.ContainsKey(productId))
      return false;

    LogWarning("IsProductIdAPart() : Was not able to locate OEM product Id mapping to GS parts or bundles! productId=" + productId);
    return true;
  }

  private bool IsGsIdOEMProduct(int gsId, bool isPart)
  {
    if (isPart)
    {
      // True only for ids whose map entry had a real product id; it says nothing about whether
      // retrieved info has arrived.
      return (_gsPartIdToProductIdMap.ContainsKey(gsId));
    }
    else
    {
      return (_gsBundleIdToProductIdMap.ContainsKey(gsId));
    }
  }

  private bool IsGsIdSpecialInclude(int gsId, bool isPart)
  {
    if (isPart)
    {
      return (_gsPartIdSpecialInclude.Contains(gsId));
    }
    else
    {
      return (_gsBundleIdSpecialInclude.Contains(gsId));
    }
  }

  private bool HasOEMProductInfo(int gsId, bool isPart)
  {
    // Checks the retrieved tables, unlike IsGsIdOEMProduct, which checks the id maps.
    if (isPart && _partInfo != null)
    {
      return (_partInfo.ContainsKey(gsId));
    }
    else if (_bundleInfo != null)
    {
      return (_bundleInfo.ContainsKey(gsId));
    }

    return false;
  }

  private bool HasOEMStockInfo(int gsId, bool isPart)
  {
    // True only when the id is mapped and a retrieved entry holds a stock count other than
    // INVALID_ID.
    return (IsGsIdOEMProduct(gsId, isPart) && !(GetInventoryCountById(gsId, isPart) == INVALID_ID));
  }

  public float GetPriceById(int gsId, bool isPart, float msrp)
  {
    OEMProduct product;

    if (isPart)
    {
      _partInfo.TryGetValue(gsId, out product);
    }
    else
    {
      _bundleInfo.TryGetValue(gsId, out product);
    }

    if (product != null)
    {
      return product.price;
    }

    // With no retrieved entry, the caller's msrp is returned unchanged.
    return msrp;
  }

  public bool ShouldIncludeInSelectList(int gsId, bool isPart)
  {
    // Special-include ids appear in select lists even though they have no product id.
    return (IsGsIdOEMProduct(gsId, isPart) || IsGsIdSpecialInclude(gsId, isPart));
  }

  public bool ShowCartIncludeButton(int gsId, bool isPart)
  {
    // Only mapped ids get the button; special-include ids do not.
    return (IsGsIdOEMProduct(gsId, isPart));
  }

  public bool DefaultCartIncludeButtonOn(int gsId, bool isPart)
  {
    // -- In Stock, On, Else Off
    if (HasOEMStockInfo(gsId, isPart))
    {
      bool isInStock = IsInStockById(gsId, isPart);
      if (isInStock)
      {
        return true;
      }
    }

    return false;
  }

  public bool CanBuyProductNow(int gsId, bool isPart)
  {
    // is oem product, has stock info & is in stock
    if (HasOEMStockInfo(gsId, isPart))
    {
      bool isInStock = IsInStockById(gsId, isPart);
      if (isInStock)
      {
        return true;
      }
    }

    return false;
  }


  //
  // display text
  //

  public string GetBuyProductNowButtonText(int gsId, bool isPart)
  {    
    // Cases: known stock above zero, or mapped with no stock info yet, gives "Buy Now"; known
    // stock of zero or less gives "Out of Stock"; special include gives "Not Sold"; any other id
    // also keeps "Buy Now".
    string text = DISPLAY_BUY_NOW_BUTTON_AVAILABLE;

    // is oem product, has stock info & is out of stock
    if (HasOEMStockInfo(gsId, isPart))
    {
      // has stock info
      bool isInStock = IsInStockById(gsId, isPart);

      // out of stock display text
      if (!isInStock)
      {
        text = DISPLAY_BUY_NOW_BUTTON_OUT_OF_STOCK;
      }
    }
    else if (IsGsIdSpecialInclude(gsId, isPart))
    {
      // not sold by oem vendor display text
      text = DISPLAY_BUY_NOW_BUTTON_NOT_SOLD_BY_OEM;
    }
    else
    {
      // don't do any alterations to this part/bundle
    }

    return text;
  }

  public string GetProductSelectHeaderText(int gsId, bool isPart)
  {
    // Empty unless stock is known and not above zero, or the id is a special include.
    string text = string.Empty;

    // is oem product, has stock info & is out of stock
    if (HasOEMStockInfo(gsId, isPart))
    {
      // has stock info
      bool isInStock = IsInStockById(gsId, isPart);

      // out of stock display text
      if (!isInStock)
      {
        text = DISPLAY_OUT_OF_STOCK;
      }
    }
    else if (IsGsIdSpecialInclude(gsId, isPart))
    {
      // not sold by oem vendor display text
      text = DISPLAY_NOT_SOLD_BY_OEM;
    }
    else
    {
      // don't do any alterations to this part/bundle
    }

    return text;
  }

  public string GetProductCartStatusText(int gsId, bool isPart, bool isBundlePart)
  {
    // A part shown as belonging to a bundle gets the bundle status before any stock check.
    if (isBundlePart)
    {
      return DISPLAY_CART_STATUS_PART_OF_BUNDLE;
    }

    // Defaults to "In Stock", so an id whose stock is not yet known also reads as in stock.
    string status = DISPLAY_CART_STATUS_IN_STOCK;

    // is oem product, has stock info & is out of stock
    if (HasOEMStockInfo(gsId, isPart))
    {
      // has stock info
      bool isInStock = IsInStockById(gsId, isPart);

      // out of stock display text
      if (!isInStock)
      {
        status = DISPLAY_CART_STATUS_OUT_OF_STOCK;
      }
    }
    else if (IsGsIdSpecialInclude(gsId, isPart))
    {
      // not sold by oem vendor display text
      status = DISPLAY_CART_STATUS_NOT_SOLD_BY_OEM;
    }
    else
    {
      // don't do any alterations to this part/bundle
    }

    return status;
  }

  public Color GetProductCartStatusTextColor(int gsId, bool isPart, bool isBundlePart)
  {
    // Mirrors GetProductCartStatusText branch for branch; every case it leaves unchanged falls
    // through to white.
    if (isBundlePart)
    {
      return DISPLAY_CART_STATUS_PART_OF_BUNDLE_COLOR;
    }

    // is oem product, has stock info & is out of stock
    if (HasOEMStockInfo(gsId, isPart))
    {
      // has stock info
      bool isInStock = IsInStockById(gsId, isPart);

      // out of stock display text
      if (!isInStock)
      {
        return DISPLAY_CART_STATUS_OUT_OF_STOCK_COLOR;
      }

      return DISPLAY_CART_STATUS_IN_STOCK_COLOR;
    }
    else if (IsGsIdSpecialInclude(gsId, isPart))
    {
      // not sold by oem vendor display text
      return DISPLAY_CART_STATUS_NOT_SOLD_BY_OEM_COLOR;
    }
    else
    {
      // don't do any alterations to this part/bundle

    }

    return Color.white;
  }


  public string GetProductSelectPriceText(int gsId, bool isPart, float msrp, string _default)
  {
    // Examples: mapped with retrieved price 12.5 gives "$12.50"; mapped but not yet retrieved
    // gives "<Retrieving>"; otherwise a non-empty _default is returned as given, else msrp 20
    // gives "$20.00".
    string price = string.Empty;

    // -- update item's price displayed in select list

    if (IsGsIdOEMProduct(gsId, isPart))
    {
      if (HasOEMProductInfo(gsId, isPart))
      {
        // In the custom format "$0.00" the dollar sign is a literal and the value is rounded to
        // two decimals.
        price = GetPriceById(gsId, isPart, msrp).ToString("$0.00");
      }
      else
      {
        price = DISPLAY_RETRIEVING_INFO;
      }
    }

    // -- if still not over ridden from oem product info, then just use msrp as is --
    
    if (string.IsNullOrEmpty(price))
    {
      price = (string.IsNullOrEmpty(_default)) ? msrp.ToString("$0.00") : _default;
    }

    return price;
  }

  public string GetProductMSRPNotAvailableText()
  {
    return DISPLAY_PRODUCT_INFO_NA;
  }

  public int GetSortByInStockValue(int id1, int id2, bool isPart)
  {
    // Comparison-style result: -1 puts id1 first, 1 puts id2 first, 0 keeps them equal.
    bool isId1InStock = false;
    bool isId2InStock = false;

    bool isId1OEMProduct = IsGsIdOEMProduct(id1, isPart);
    bool isId2OEMProduct = IsGsIdOEMProduct(id2, isPart);
    // Mapped ids sort before unmapped ids, and two unmapped ids compare equal.
    if (!isId1OEMProduct && !isId2OEMProduct)
    {
      return 0;
    }
    if (isId1OEMProduct != isId2OEMProduct)
    {
      return isId1OEMProduct ? -1 : 1;
    }

    // Both ids are mapped here. An id counts as in stock only with a retrieved count above zero,
    // so example: id1 with stock 3 and id2 with stock 0 return -1.
    if (isId1OEMProduct)
    {
      isId1InStock = IsInStockById(id1, isPart);
    }

    if (isId2OEMProduct)
    {
      isId2InStock = IsInStockById(id2, isPart);
    }

    if (isId1InStock != isId2InStock)
    {
      return (isId1InStock ? -1 : 1);
    }

    return 0;
  }

  public bool GetFilterByInStockValue(int gsId, bool isPart)
  {
    // False only for a mapped id with retrieved stock above zero; unmapped ids and mapped ids
    // without stock above zero return true.
    if (IsGsIdOEMProduct(gsId, isPart))
    {
      return !IsInStockById(gsId, isPart);
    }

    return true;
  }

  public int GetShowcaseGun(string platform)
  {
    // An empty platform, or one no bundle names as its showcase, falls back to the hero gun bundle
    // id.
    if (string.IsNullOrEmpty(platform))
    {
      // return original hero gun
      return Gun.GetHeroGunBundleId();
    }

    int showcaseId;
    if (_showcaseGuns.TryGetValue(platform, out showcaseId))
    {
      return showcaseId;
    }

    // return original hero gun
    return Gun.GetHeroGunBundleId();
  }

  public Texture2D GetLogo()
  {
    return _oemLogo;
  }

  public Texture2D GetSplash()
  {
    return _oemSplash;
  }

  public string GetRandomTip(string platform)
  {
    string tip = string.Empty;
    List<string> platTips;
    if (_oemTips != null && _oemTips.tips != null && _oemTips.tips.TryGetValue(platform, out platTips))
    {
      // Random.Range with int arguments excludes the upper bound, so the index stays within the
      // list.
      int randomIdx = UnityEngine.Random.Range(0, platTips.Count);
      tip = platTips[randomIdx];
    }
    return tip;
  }

  public bool IsSupported(string platform)
  {
    // Outside an OEM environment no platform is supported.
    if (OEMProfile == null || OEMProfile.Platforms == null) { return false; }

    return OEMProfile.Platforms.ContainsKey(platform);
  }

  public bool IsSupported(string platform, string subplatform)
  {
    if (OEMProfile == null || OEMProfile.Platforms == null) { return false; }

    HashSet<string> platforms;
    // The subplatform must appear in the set stored for the platform; a null set counts as
    // unsupported.
    if (OEMProfile.Platforms.TryGetValue(platform, out platforms))
    {
      if (platforms != null)
      {
        return (platforms.Contains(subplatform));
      }
    }

    return false;
  }

  //
  // UI List Realignment
  //

  public void Add_MAINER_MENU_Button(UIButton button)
  {
    if (button == null) 
    { 
      LogError("AddMainerMenuButton() : attempting to add invalid button!"); 
      return;
    }

    _MAINER_MENU_Buttons.Add(button);

    // Y positions are kept as a set of distinct values, two values counting as the same when
    // Mathf.Approximately says so, while every button is still kept in insertion order.
    bool includeButtonYPos = true;
    for (int i = 0; i < _MAINER_MENU_ButtonsYPos.Count; i++)
    {
      if (Mathf.Approximately(_MAINER_MENU_ButtonsYPos[i], button.boundingBox.y))
      {
        includeButtonYPos = false;
      }
    }
    if (includeButtonYPos)
    {
      _MAINER_MENU_ButtonsYPos.Add(button.boundingBox.y);
    }
  }

  public void Realign_MAINER_MENU_Buttons()
  {
    // Sorted slots are handed to the visible buttons in the order they were added. Example: A at
    // 300, B at 100 hidden, C at 200 gives slots [100, 200, 300]; A moves to 100 and C to 200, and
    // the hidden B's slot is not skipped.
    _MAINER_MENU_ButtonsYPos.Sort();
    
    int idx = 0;
    foreach (UIButton b in _MAINER_MENU_Buttons)
    {
      if (b.hidden) { continue; }

      b.boundingBox.y = _MAINER_MENU_ButtonsYPos[idx];
      // Recalculates the button's bounds after its y changed.
      b.CalculateBoundingBox();
      idx++;
    }

    // Clearing lets the next screen build start again from an empty list.
    _MAINER_MENU_Buttons.Clear();
    _MAINER_MENU_ButtonsYPos.Clear();
  }

  public void Add_MAIN_MENU_Button(UIButton button, int group)
  {
    if (button == null)
    {
      LogError("AddMainerMenuButton() : attempting to add invalid button!"); 
      return;
    } 

    List<UIButton> btns;
    // Each group keeps its own buttons and its own set of distinct y values.
    if (!_MAIN_MENU_Buttons.TryGetValue(group, out btns))
    {
      btns = new List<UIButton>();
    }
    btns.Add(button);
    _MAIN_MENU_Buttons[group] = btns;

    List<float> btnPosYs;
    if (!_MAIN_MENU_ButtonsYPos.TryGetValue(group, out btnPosYs))
    {
      btnPosYs = new List<float>();
    }

    bool includeButtonYPos = true;
    // Approximately equal y values within the group are stored once.
    for (int i = 0; i < btnPosYs.Count; i++)
    {
      if (Mathf.Approximately(btnPosYs[i], button.boundingBox.y))
      {
        includeButtonYPos = false;
      }
    }
    if (includeButtonYPos)
    {
      btnPosYs.Add(button.boundingBox.y);
    }

    _MAIN_MENU_ButtonsYPos[group] = btnPosYs;
  }

  public void Realign_MAIN_MENU_Buttons()
  {
    foreach(KeyValuePair<int, List<UIButton>> kvp in _MAIN_MENU_Buttons)
    {
      int group = kvp.Key;
      List<UIButton> btns = kvp.Value;
      List<float> btnPosYs;
      if (_MAIN_MENU_ButtonsYPos.TryGetValue(group, out btnPosYs))
      {
        btnPosYs.Sort();
      
        int idx = 0;
        foreach (UIButton b in btns)
        {
          // Buttons with a hidden override keep their position and take no slot; the remaining
          // ones fill the group's sorted y values in insertion order.
          if (b.HasHiddenOverride) { continue; }

          b.boundingBox.y = btnPosYs[idx];
          b.CalculateBoundingBox();
          idx++;
        }
      }
    }

    // Every group is cleared after realigning, including groups that had no y list.
    _MAIN_MENU_Buttons.Clear();
    _MAIN_MENU_ButtonsYPos.Clear();
  }

  //
  // logging
  //

  private void Log(string s)
  {
    // All three log helpers prefix the message with a colored tag that marks it as coming from
    // this manager.
    Debug.Log("<color=green>[OEMManager]</color> " + s);
  }

  private void LogWarning(string s)
  {
    Debug.LogWarning("<color=green>[OEMManager]</color> <color=yellow>WARNING</color> " + s);
  }

  private void LogError(string s)
  {
    Debug.LogError("<color=green>[OEMManager]</color> <color=red>ERROR</color> " + s);
  }
}
