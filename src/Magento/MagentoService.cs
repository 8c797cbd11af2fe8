/*
 * Fetches product data from a Magento REST API and posts shopping-cart requests, converting the
 * JSON replies into the OEMProduct and OEMCartResponse types. Init stores the profile and starts
 * an initialization coroutine. Every URL builder reads that stored profile's Host, so Init must
 * run with a non-null profile before any retrieval or cart call. Each public operation is a
 * coroutine that builds a WebRequest, yields until it finishes, and reports the result through a
 * callback. WebRequest supplies the shared headers and returns text sentinels in place of null
 * when no response is available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ballistics;

namespace Magento
{
    /// <summary>
    /// Talks to the Magento REST endpoints for one OEMProfile; every public operation is a
    /// coroutine that the caller must run.
    /// </summary>
    public class MagentoService : OEMService
    {
        /// <summary>
        /// Set to true only after _initImpl has finished Authenticate.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Supplies Host and the cart and options paths to every URL builder; it stays null until
        /// Init receives a non-null profile.
        /// </summary>
        private OEMProfile     _oem;
        /// <summary>
        /// Upper bound on ids in one filtered query; 300 ids are accepted, 301 are refused.
        /// </summary>
        private const int MAX_PRODUCTS = 300;

        public MagentoService()
        {
        }

        /// <summary>
        /// All generated URLs use https and are built from _oem.Host, so they throw if Init has not
        /// stored a profile.
        /// </summary>
        protected string GenerateProductURL() {
            //http[s]://[magento url]/api/rest/products
            return "https://" + this._oem.Host + "/api/rest/products";
        }

        protected string GenerateAllProductsURL() {
            // limit=0 is the query value this service uses to ask for the whole catalogue in one
            // request.
            return this.GenerateProductURL() + "?limit=0";
        }

        protected string GenerateSingleProductURL(string productId) {
            return GenerateProductURL() + "/" + productId;
        }

        /// <summary>
        /// Unlike the product URLs, this appends a path taken from the profile rather than a fixed
        /// API path.
        /// </summary>
        protected string GenerateCartPath() {
            return "https://" + this._oem.Host + this._oem.ShoppingCartPath;
        }

        protected string GenerateOptionsPath() {
            return "https://" + this._oem.Host + this._oem.OptionsPath;
        }

        /// <summary>
        /// Builds one filtered query that matches entity_id against every given id, so a single
        /// request returns all of them.
        /// </summary>
        protected string GenerateGroupProductsURL(List<string> productIds)
        {
            // Over the limit, the method logs a warning and returns an empty string, which callers
            // still pass on to a WebRequest.
            if (productIds.Count > MAX_PRODUCTS)
            {
                LogWarning("GenerateGroupProductsURL() : Attempting to pull product information for too many products at once. Max=" + MAX_PRODUCTS + " Count=" + productIds.Count);
                return string.Empty;
            }
            //http[s]://[magento url]/api/rest/products?limit=0&filter[1][attribute]=entity_id&filter[1][in][1]=41&filter[1][in][2]=357 
            string url = this.GenerateProductURL() + "?limit=" + 0 + "&filter[1][attribute]=entity_id";
            // Filter indices start at 1, so for ids ["7"] the loop appends "&filter[1][in][1]=7".
            for(int i = 0; i < productIds.Count; ++i)
            {
                url += "&filter[1][in][" + (i+1) + "]=" + productIds[i];
            }
            return url;
        }

        /// <summary>
        /// With a null profile the method only logs an error: _oem keeps its old value and no
        /// initialization runs.
        /// </summary>
        public override void Init(OEMProfile oem) 
        {
            Log("Init():\n" + oem);

            if (oem == null)
            {
                LogError("Init : Initialization failed! Invalid OEM=" + oem);
            }
            else
            {

                _oem = oem;
                // The coroutine is started on OEMManager.Instance, so it runs on that object's
                // coroutine scheduler.
                OEMManager.Instance.StartCoroutine(_initImpl());
            }
        }
        /// <summary>
        /// Times the authentication step and marks the service initialized once it finishes.
        /// </summary>
        protected IEnumerator _initImpl()
        {
            float startTime = Time.realtimeSinceStartup;
            Log("_initImpl() : START : Time.realTimeSinceStartup=" + Time.realtimeSinceStartup);

            // The flag below is set only after the nested Authenticate coroutine finishes.
            yield return Authenticate();
            _isInitialized = true;

            Log("_initImpl() : FINISH : Time.realTimeSinceStartup=" + Time.realtimeSinceStartup + " time elapsed=" + (Time.realtimeSinceStartup - startTime));
        }

        /// <summary>
        /// Waits one frame and performs no network request.
        /// </summary>
        protected IEnumerator Authenticate()
        {
            yield return null;
        }

        /// <summary>
        /// Sends one request for the whole catalogue, then parses it like any group response.
        /// </summary>
        public override IEnumerator RetrieveAllProducts(Action<bool, List<OEMProduct>> onRetrieval)
        {
            yield return _groupRetrieveProductsImpl(GenerateAllProductsURL(), onRetrieval);
        }

        /// <summary>
        /// Too many ids make GenerateGroupProductsURL return an empty string, and the request is
        /// still sent with that empty URL.
        /// </summary>
        public override IEnumerator RetrieveProducts(List<string> productIds, Action<bool, List<OEMProduct>> onRetrieval)
        {
            yield return _groupRetrieveProductsImpl(GenerateGroupProductsURL(productIds), onRetrieval);
        }

        /// <summary>
        /// Sends one request per id, in contrast to the single filtered query in RetrieveProducts.
        /// </summary>
        public override IEnumerator RetrieveProductsIndividualCalls(List<string> productIds, Action<bool, List<OEMProduct>> onRetrieval)
        {
            yield return _individualRetrieveProductsImpl(productIds, onRetrieval);
        }

        /// <summary>
        /// Reports success only from the HTTP error state: a reply that fails to deserialize still
        /// yields success=true with an empty list.
        /// </summary>
        private IEnumerator _groupRetrieveProductsImpl(string url, Action<bool, List<OEMProduct>> onRetrieval)
        {
            Log("_groupRetrieveProductsImpl() : hitting Magento API! url=" + url);
            bool success = true;
            WebRequest request = new WebRequest(url);
            // The coroutine stays suspended until the WWW finishes, so HasError below sees the
            // final state.
            yield return request.SubmitRequest();
            if (request.HasError)
            {
                LogError("_groupRetrieveProductsImpl() : Request to pull product info has failed! error=" + request.GetError() + " response=" + request.GetResponse() + " debugInfo=" + request.GetDebugInfo());
                success = false;
            }
            List<OEMProduct> oemProductList = new List<OEMProduct>();
            if (success)
            {
                string responseString = request.GetResponse();
                Dictionary<string, Product> productList = null;
                // The group reply is read as a JSON object keyed by id strings, whose values are
                // the product objects.
                try {
                    productList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Product>>(responseString);
                }
                catch(Exception e)
                {
                    // The exception is swallowed here, so productList stays null and the callback
                    // gets an empty list.
                    LogError("_groupRetrieveProductsImpl() : Failed to deserialize response from Magento! url=" + url + " json=" + responseString + " Message=" + e.Message);
                }

                if (productList != null)
                {
                    foreach(var kvp in productList)
                    {
                        Product product = kvp.Value;
                        // JSON null values in the map are skipped rather than converted.
                        if(product == null)
                        { 
                            continue;
                        }

                        OEMProduct oemProduct = CreateOEMProductFromMagentoProduct(product);
                        oemProductList.Add(oemProduct);
                    }
                }
            }

            // The callback is optional; when it is null, the fetched results are discarded.
            if (onRetrieval != null)
            {
                onRetrieval(success, oemProductList);
            }
        }

        /// <summary>
        /// Fetches the ids one after another and stops at the first failed request. With ids
        /// ["1","","3"] where the request for "3" fails, the empty id is skipped and the callback
        /// gets success=false plus the product for "1".
        /// </summary>
        private IEnumerator _individualRetrieveProductsImpl(List<string> productIds, Action<bool, List<OEMProduct>> onRetrieval)
        {
            bool success = true;
            string productIdStr = string.Empty;
            for (int i = 0; i < productIds.Count; ++i)
            {
                productIdStr += " " + productIds[i];
            }
            Log("_individualRetrieveProductsImpl() : hitting Magento API! ids=" + productIdStr);
            List<OEMProduct> oemProductList = new List<OEMProduct>();
            for (int i = 0; i < productIds.Count; ++i)
            {
                string productId = productIds[i];

                // Null or empty ids are skipped without failing the batch.
                if (string.IsNullOrEmpty(productId))
                {
                    continue;
                }

                string url = GenerateSingleProductURL(productId);


                Log("_individualRetrieveProductsImpl : WebRequest url=" + url);
                WebRequest request = new WebRequest(url);
                yield return request.SubmitRequest();
                if (request.HasError)
                {
                    LogError("_individualRetrieveProductsImpl() : Request to pull product info has failed! error=" + request.GetError() + " response=" + request.GetResponse() + " debugInfo=" + request.GetDebugInfo());
                    success = false;
                    // Products gathered before the failure stay in the list that is passed to the
                    // callback.
                    break;
                }

                string json = request.GetResponse();
                // Unlike the group path, this deserialization has no try/catch around it.
                Product product = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(json);

                OEMProduct oemProduct = CreateOEMProductFromMagentoProduct(product);
                oemProductList.Add(oemProduct);
            }

            if (onRetrieval != null)
            {
                onRetrieval(success, oemProductList);
            }
        }


        /// <summary>
        /// Maps a Magento product to the OEMProduct shape, using OEMManager for the gs id and the
        /// part flag.
        /// </summary>
        private OEMProduct CreateOEMProductFromMagentoProduct(Product product)
        {
            OEMProduct oemProduct     = new OEMProduct();
            oemProduct.gsId           = OEMManager.Instance.GetGsIdFromProductId(product.entity_id);
            oemProduct.productId      = product.entity_id;
            oemProduct.isPart         = OEMManager.Instance.IsProductIdAPart(product.entity_id);
            // The price is taken as the final price without tax.
            oemProduct.price          = product.final_price_without_tax;
            // Stock count rules: "3" becomes 3; a non-numeric string becomes 0 because TryParse
            // writes 0 on failure; null or empty becomes -1.
            if (!string.IsNullOrEmpty(product.is_in_stock))
            {
                int.TryParse(product.is_in_stock, out oemProduct.stockCt);
            }
            else 
            {
                oemProduct.stockCt = -1;
            }
            return oemProduct;
        }

        /// <summary>
        /// Tries the request once more if the first attempt fails, and reports failure only if the
        /// retry also fails.
        /// </summary>
        public override IEnumerator RetrieveProduct(string productId, Action<bool, OEMProduct> onRetrieval) 
        {
            bool success = true;
            string url = GenerateSingleProductURL(productId);
            WebRequest request = new WebRequest(url);

            Log("RetrieveProduct() : productId=" + productId + " url=" + url);
            yield return request.SubmitRequest();
            if (request.HasError)
            {
                LogWarning("RetrieveProduct() FAILED!! RETRY : productId=" + productId + " url=" + url);
                WebRequest retryRequest = new WebRequest(url);
                yield return retryRequest.SubmitRequest();
                // After this swap, the response parsed below comes from the retry rather than the
                // first attempt.
                request = retryRequest;
                if (retryRequest.HasError)
                {
                    LogError("RetrieveProductInfo() : Request to pull product info has failed! error=" + request.GetError() + " response=" + request.GetResponse() + " debugInfo=" + request.GetDebugInfo());
                    success = false;
                }
            }

            OEMProduct oemProduct = null;
            if (success)
            {
                string responseString = request.GetResponse();
                Product product = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(responseString);
                oemProduct = CreateOEMProductFromMagentoProduct(product);
            }

            if (onRetrieval != null)
            {
                onRetrieval(success, oemProduct);
            }
        }

        /// <summary>
        /// Posts the ids as a JSON cart to the profile's cart path, and the callback receives the
        /// mapped response.
        /// </summary>
        public override IEnumerator CreateCart(List<string> productIds, Action<bool, OEMCartResponse> onResponse) 
        {
            string productIdStr = string.Empty;
            for (int i = 0; i < productIds.Count; ++i)
            {
                productIdStr += " " + productIds[i];
            }
            bool success = true;
            string url = GenerateCartPath();
            // Ids that don't parse as integers are left out of the posted cart.
            byte[] postData = GenerateCartPostData(productIds);
            Log("CreateCart() : url=" + url);
            WebRequest request = new WebRequest(url, postData);
            yield return request.SubmitRequest();
            if (request.HasError)
            {
                LogError("CreateCart() : Request create cart has failed! error=" + request.GetError() + " response=" + request.GetResponse() + " debugInfo=" + request.GetDebugInfo());
                success = false;
            }
            OEMCartResponse response = null;
            if (success)
            {
                string responseString = request.GetResponse();
                Log("CreateCart() : response=" + responseString);

                ShoppingCartResponse shoppingCartResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ShoppingCartResponse>(responseString);
                response = CreateOEMCartResponseFromMagentoCartResponse(shoppingCartResponse);
            }
            if (onResponse != null)
            {
                onResponse(success, response);
            }
            // Suspends the coroutine for one more frame after the callback has run.
            yield return null;
        }

        /// <summary>
        /// Builds a UTF-8 JSON body with quantity 1 per id. For ["5","5","x"], the cart holds key
        /// "5" with quantity 2, and "x" is dropped. A null list gives null post data.
        /// </summary>
        private byte[] GenerateCartPostData(List<string> productIds)
        {
            if (productIds == null)
            {
                return null;
            }



            ShoppingCart shoppingCart = new ShoppingCart();
            int productId;
            for (int i = 0; i < productIds.Count; ++i)
            {
                if (int.TryParse(productIds[i], out productId))
                {
                    shoppingCart.AddItem(productId, 1);
                }
            }

            string serializedCart = Newtonsoft.Json.JsonConvert.SerializeObject(shoppingCart);
            Log("GenerateCartPostData() : serializedCart=" + serializedCart);
            byte[] result = null;
            // Returns null if serialization produced an empty string.
            if (!string.IsNullOrEmpty(serializedCart))
            {
                result = System.Text.Encoding.UTF8.GetBytes(serializedCart);
            }
            return result;
        }

        /// <summary>
        /// A null response maps to null, and success comes from IsValid, so it needs both status
        /// "200" and a redirect URL.
        /// </summary>
        private OEMCartResponse CreateOEMCartResponseFromMagentoCartResponse(ShoppingCartResponse response)
        {
            if(response == null)
            {
                return null;
            }

            OEMCartResponse retVal = new OEMCartResponse();
            retVal.success = response.IsValid;
            retVal.cartUrl = response.redirectUrl;
            return retVal;
        }

        private void Log(string s)
        {
            UnityEngine.Debug.Log("<color=magenta>[MagentoService]</color> " + s);
        }

        private void LogWarning(string s)
        {
            UnityEngine.Debug.LogWarning("<color=magenta>[MagentoService]</color> <color=yellow>WARNING</color> " + s);
        }

        private void LogError(string s)
        {
            UnityEngine.Debug.LogError("<color=magenta>[MagentoService]</color> <color=red>ERROR</color> " + s);
        }
    }//end class MagentoService

    /// <summary>
    /// Newtonsoft fills these fields by matching the JSON property names, so renaming a field
    /// changes which JSON key it reads.
    /// </summary>
    public class Product
    {
        public string      entity_id;
        public string      type_id;
        public string      sku;

        public string      manufacturer;
        public string      finish;
        public string      caliber;
        public string      blength;//barrel length
        public string      glength;//gas tube length
        public string      profile;
        public string      size;
        public string      config;
        public string      option;
        public string      elevation;
        public string      height;
        public string      length;
        public string      mount;
        public string      reticle;
        public string      cowitness;

        public string      description;
        public string      short_description;
        public string      meta_keyword;
        public string      name;
        public string      meta_title;
        public string      meta_description;

        public float       regular_price_with_tax;
        public float       regular_price_without_tax;
        public float       final_price_with_tax;
        public float       final_price_without_tax;
        public string      is_saleable;
        public string[]    tier_price;

        /// <summary>
        /// Kept as a string and converted to a number in CreateOEMProductFromMagentoProduct.
        /// </summary>
        public string      is_in_stock;
        public string      image_url;
        public string      url;
        public string      buy_now_url;
        public string      total_reviews_count;
        public bool        has_custom_options;
    }//end class Product

    /// <summary>
    /// Holds a status code and message read from a JSON reply.
    /// </summary>
    public class ProductResponse 
    {
        public int    status;
        public string message;
    }//end class ProductResponse

    public class  ProductInfoResponse
    {
        public string id;
        public string sku;
        public string name;
        public string price;
        public int    qty;
    }//end class ProductInfoResponse

    /// <summary>
    /// Holds a status, a message and one ProductInfoResponse.
    /// </summary>
    public class  SingleProductResponse
    {
        public int status;
        public string message;
        public ProductInfoResponse product;
    }//end class SingleProductResponse

    /// <summary>
    /// Same as SingleProductResponse, but with a list of ProductInfoResponse entries.
    /// </summary>
    public class  MultiProductResponse
    {
        public int status;
        public string message;
        public List<ProductInfoResponse> products;
    }//end class MultiProductResponse

    /// <summary>
    /// Serializes as an object whose Products map is keyed by the product id string.
    /// </summary>
    public class ShoppingCart
    {
        public Dictionary<string, ShoppingCartItem> Products = new Dictionary<string, ShoppingCartItem>();
        /// <summary>
        /// Adding an id already in the cart raises its quantity instead of adding a second entry.
        /// </summary>
        public void AddItem(int _productId, int _quantity)
        {
            string key = _productId.ToString();
            if (Products.ContainsKey(key))
            {
                Products[key].quantity += _quantity;
            }
            else
            {
                ShoppingCartItem item = new ShoppingCartItem();
                item.productId = _productId;
                item.quantity = _quantity;
                Products.Add(key, item);
            }
        }
    }//end class ShoppingCart

    public class ShoppingCartItem
    {
        public int productId;
        public int quantity;
        /// <summary>
        /// Starts empty; AddItem never fills it, so posted items carry an empty attribute map.
        /// </summary>
        public Dictionary<string, ShoppingCartItemAttribute> superAttributes = new Dictionary<string, ShoppingCartItemAttribute>();
    }//end class ShoppingCartItem

    public class ShoppingCartItemAttribute
    {
        public int attributeId;
        public int optionId;
    }//end class ShoppingCartItemAttribute





    /// <summary>
    /// Status is compared as a string, so a numeric 200 in the JSON still has to match the text
    /// "200".
    /// </summary>
    public class ShoppingCartResponse
    {
        public const string STATUS_OK = "200";
        public string status;
        public string message;
        public string redirectUrl;

        public bool IsValid
        {
            get
            {
                // Both conditions are required: a "200" status with an empty redirectUrl is not
                // valid.
                return STATUS_OK.Equals(status) && !string.IsNullOrEmpty(redirectUrl);
            }
        }

        public override string ToString()
        {
            string retVal = string.Empty;
            retVal += " status=" + status;
            retVal += " message=" + message;
            retVal += " redirectUrl=" + redirectUrl;
            return retVal;
        }
    }//end class ShoppingCartResponse

    /// <summary>
    /// Wraps a Unity WWW request with the service's fixed headers and status accessors that return
    /// sentinel text instead of null.
    /// </summary>
    public class WebRequest
    {
        public const string AUTH_HEADER = "Authorization";
        public const string ACCEPT_HEADER = "Accept";
        public const string CONTENT_TYPE_HEADER = "Content-type";

        /// <summary>
        /// Returned in place of text when the request has not finished (NONE_TEXT) or finished with
        /// nothing to show (NONE_TEXT_DONE).
        /// </summary>
        private const string NONE_TEXT = "GS-NONE";
        private const string NONE_TEXT_DONE = "GS-NONE-DONE";

        public WWW www;
        /// <summary>
        /// Post data turns this into a POST request. Every request sends all three headers,
        /// including an Authorization header that may be empty.
        /// </summary>
        public WebRequest(string url, byte[] postData = null)
        {
            Dictionary<string, string> headerDictionary = new Dictionary<string, string>()
            {
                {
                    /*header property*/AUTH_HEADER, /*header value*/BuildAuthorizationHeader()
                },
                {
                    /*header property*/ACCEPT_HEADER, /*header value*/BuildAcceptHeader()
                },
                {
                    /*header property*/CONTENT_TYPE_HEADER, /*header value*/BuildContentTypeHeader()
                }
            };

            www = new WWW(url, postData, headerDictionary);
        }

        private string BuildAuthorizationHeader()
        {
            // BASE64 encoded authentication token
            // 'BASE64("username:password")'
            if (string.Compare(OEMManager.OEMProfile.Name, "pelnetor") == 0)
            {
                // The Basic token is sent only when the static OEMManager profile has this exact
                // name (compared case-sensitively); the service's own _oem is not consulted here.
                return "Basic <BASIC_AUTH_TOKEN>";
            }
        
            return string.Empty;
        }

        private string BuildAcceptHeader()
        {
            return "application/json";
        }

        private string BuildContentTypeHeader()
        {
            return "application/json";
        }

        /// <summary>
        /// Yielding the WWW makes Unity resume the caller only once the download is done.
        /// </summary>
        public IEnumerator SubmitRequest()
        {
            // A null www ends the coroutine at once, and every accessor then returns its not-done
            // value.
            if (www == null)
            {
                yield break;
            }
            yield return www;
        }

        public float GetProgress() 
        {
            if (www != null) 
            {
                return www.progress;
            }
            return 0f;
        }

        /// <summary>
        /// Returns NONE_TEXT before completion and NONE_TEXT_DONE for an empty body, so callers
        /// that parse it get sentinel text, not null.
        /// </summary>
        public string GetResponse() 
        {
            if (www != null && www.isDone)
            {
                return string.IsNullOrEmpty(www.text) ? NONE_TEXT_DONE : www.text;
            }
            return NONE_TEXT;
        }

        /// <summary>
        /// Returns null until the request is done.
        /// </summary>
        public Texture2D GetImage() 
        {
            Texture2D img = null;
            if (www != null && www.isDone)
            {
                // The 2x2 size is only a starting size, because LoadImageIntoTexture resizes the
                // texture to the downloaded image.
                img = new Texture2D(2, 2);
                www.LoadImageIntoTexture(img);
            }
            return img;
        }

        /// <summary>
        /// Reads false while the request is still running, so it is meaningful only after
        /// SubmitRequest has finished.
        /// </summary>
        public bool HasError {
            get {
                if (www != null && www.isDone) {
                    return !string.IsNullOrEmpty(www.error);
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the same sentinels as GetResponse: NONE_TEXT before completion and NONE_TEXT_DONE
        /// when no error is set.
        /// </summary>
        public string GetError() 
        {
            if (www != null && www.isDone)
            {
                return string.IsNullOrEmpty(www.error) ? NONE_TEXT_DONE : www.error;
            }
            return NONE_TEXT;
        }

        /// <summary>
        /// Returns the URL, byte count and progress only after completion; before that it returns
        /// NONE_TEXT.
        /// </summary>
        public string GetDebugInfo()
        {
            if (www != null && www.isDone)
            {
                string retVal = string.Empty;
                retVal += " url=" + www.url;
                retVal += " bytesDownloaded=" + www.bytesDownloaded;
                retVal += " progress=" + www.progress;
                return retVal;
            }
            return NONE_TEXT;
        }
    }//end class WebRequest

}//end namespace Magento

/// <summary>
/// Declared outside the Magento namespace; CreateOEMCartResponseFromMagentoCartResponse fills it
/// from a ShoppingCartResponse.
/// </summary>
public class OEMCartResponse
{
    public bool   success;
    public string cartUrl;

    public override string ToString()
    {
        string retVal = string.Empty;
        retVal += " success=" + success;
        retVal += " cartUrl=" + cartUrl;
        return retVal;
    }
}//end class OEMCartResponse
