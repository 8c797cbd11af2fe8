/*
 * Builds the app's server addresses and turns them into web request objects. Awake registers the
 * instance and calls SetURLs, which fills the static endpoint fields from the selected
 * WebLocation. The static query methods then combine those fields with the current gun id and gun
 * type into DownloadRequest or CachedDownloadRequest objects, so a query made before Awake has run
 * gets null addresses. Asset bundle loads share one request per name through a static dictionary
 * of in-flight downloads, and later callers' callbacks are chained onto the first request. The
 * class also extracts shared-gun GUIDs from links, switches the scene to low-resolution rendering,
 * and shows an in-app message once per message id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

public class WebUtils : MonoBehaviour
{
	/// <summary>
	/// Each value selects a base server in SetURLs; values with no case of their own there use the
	/// production base through the default label.
	/// </summary>
	public enum WebLocation { Production, Staging, Testing, Development, Solsania_Production, Intranet_Testing, Intranet_Development, ASUS_PC };
	public const string SERVERLOCATION_BUILD_VERSION = "/8_0/";

	/// <summary>
	/// SetURLs reads this and is called only from Awake, so changing the value later does not
	/// rebuild any URL.
	/// </summary>
	public WebLocation target = WebLocation.Development;
	

	/// <summary>
	/// Awake sets this to the most recent instance. Several static helpers return early or fall
	/// back when it is null, but DownloadInAppMessages uses it without a check.
	/// </summary>
	public static WebUtils singleton = null;
	public static bool _CrackedDevice = false;
	/// <summary>
	/// Static, so it outlives a replaced singleton. SetiOSPlayer and SetLowResPlayer set it to true
	/// when passed "1", and nothing in this class sets it back to false.
	/// </summary>
	static private bool lowRes = false;

	/// <summary>
	/// In-flight asset bundle requests keyed by bundle name, or by prefab name for part loads.
	/// While an entry exists, further loads for that key join it instead of starting a new
	/// download.
	/// </summary>
	static private Dictionary<string, AssetBundleDownloadRequest> downloadingAssetBundles = new Dictionary<string, AssetBundleDownloadRequest>();

	static private string fontURL			 = null;
	static private string inAppMsgURL		 = null;
	static private string imageBundleURL	 = null;
	static private string prefabURL 		 = null;
	static private string litePrefabURL		 = null;
	static private string facebookURL		 = null;

	static private string userInfoURL 	 	 = null;
	static private string userLoadURL		 = null;
	static private string gunURL		  	 = null;
	static private string manufacturerURL	 = null;
	/// <summary>
	/// The ...URLKey fields are not addresses. They are suffixes appended to the cache names that
	/// the query methods build.
	/// </summary>
	static private string manufacturerURLKey = null;
	static private string dealerURL		  	 = null;
	static private string swatchesURL	  	 = null;
	static private string swatchesURLKey	 = null;
	static private string categoryURL		 = null;
	static private string categoryURLKey	 = null;
	static private string eitherOrGroupURL 	 = null;
	static private string eitherOrGroupURLKey = null;
	static private string conflictsURL		 = null;
	static private string conflictsURLKey	 = null;
	static private string AdSpotURL			 = null;
	static private string AdSpotImageURL	 = null;
	static private string FlavorTxtURL		 = null;

	static private string HeadsUpURL		 = null;
	static private string HeadsUpImageURL	 = null;

	static private string TipTxtURL			 = null;
	static private string RailSpacingURL	 = null;
	static private string ReticleImageURL	 = null;
	static private string partListURL		 = null;
	static private string partMountPointOffsetListURL		 = null;
	static private string partSelectListURL	 = null;
	static private string partSelectListURLKey = null;
	
	static private string newPartListURL	   = null;
	static private string newPartListURLKey	   = null;

	static private string bundleListURL	 	 = null;
	static private string bundleListURLKey	 = null;

	static private string sharedGunURL		 = null;
	static string sharedGunURL_GunType		 = null;
	static private string revisionURL	     = null;
	
	static private string DownloadedImagesURL = null;
	
	static private string uploadScreenshotURL= null;
	static private string baseSaveGunURL	 = null;
	static private string saveGunURL         = null;
	static private string saveOwnedURL       = null;
	
	/// <summary>
	/// pageTimeout is passed to both page and image queries. Asset bundle loads use the longer
	/// assetBundleTimeout, and the font and image bundle queries pass a literal 120.
	/// </summary>
	static float pageTimeout = 60;
	static float imageTimeout = 60;
	static float assetBundleTimeout = 120;

	/// <summary>
	/// Set last in Awake, after every URL field has been assigned.
	/// </summary>
	bool _isInitialized = false;
	public static bool IsInitialized
	{
		get
		{
			// Both checks are needed: a missing singleton and a singleton that has not finished
			// Awake both report false.
			return singleton != null && singleton._isInitialized;
		}
	}

	public bool hideLocation = false;
		
	private const string REDIRECTOR_URL = "https://www.portal.example/gunstruction/transfer.html?nu=";

	/// <summary>
	/// Holds only a value that passed IsValidGUID in LoadSharedGun; ClearSharedGun sets it back to
	/// null.
	/// </summary>
	private string sharedGunGUID;
	private string facebookLastError;
	public static string SharedGunGUID
	{
		get
		{
			if ( singleton == null )
				return null;

			return singleton.sharedGunGUID ;
		}
	}

	

	public static bool LowRes()  { return lowRes; }
	
	public static string OEM_PROFILE_URL
	{
		get;
		private set;
	}
	public static string OEM_SCRIPT_URL
	{
		get;
		private set;
	}

	public static string  ANALYTICS_URL_DEV
	{
		get;
		private set;
	}
	
	public static string  ANALYTICS_URL_LEGACY
	{
		get;
		private set;
	}
	
	/// <summary>
	/// The order matters. singleton is assigned before SetURLs so later steps can use it, and
	/// _isInitialized comes last so IsInitialized turns true only after the URLs exist. A second
	/// instance logs a warning and then replaces the first; it does not remove itself.
	/// </summary>
	public void Awake()
	{
		if ( singleton != null )
		{
			Debug.LogWarning( "[WebUtils] WebUtils singleton already exists in the scene" );
		}
		
		singleton = this;
		
		SetURLs();
		
		CheckForInitialSharedGun();
		CheckForLowRes();
		
		hideLocation = true;

		_isInitialized = true;
	}

	void SetURLs()
	{
		// Base url, this will change based on environment
		string URL = null;

		switch ( target )
		{
			// The default label shares this branch, so an enum value with no case of its own,
			// including a cast integer, falls back to the production base.
			case WebLocation.Production:
			default:
				URL = "https://www.portal.example/gunstruction/";
				break;
			case WebLocation.Staging:
				URL = "http://staging.portal.example/gunstruction/core/jkasfhStaging/";
				break;
			case WebLocation.Testing:
				URL = "http://203.0.113.10/gunstruction/";
				break;
			case WebLocation.Development:
				URL = "https://devserver.example/gunstruction_dev/";
				break;
			case WebLocation.Intranet_Testing:
				URL = "http://localhost/gunstruction/";
				break;
			case WebLocation.Intranet_Development:
				URL = "http://localhost/gunstruction_dev/";
				break;
			case WebLocation.Solsania_Production:
				URL = "https://www.portal.example/gunstruction/";
				break;
			case WebLocation.ASUS_PC:
				URL = "http://192.168.1.100/gunstruction_dev/";
				break;
		}

		// Staging file & folder names we re naming, these need to be uptdated on the server before transition to each environment
		string coreURL = URL + "core/fewifowenfoe/nfweionfo/";

		// On staging the core path is built without the extra "core/" segment, because the staging
		// base URL already contains one.
		if ( target == WebLocation.Staging )
		{
			coreURL = URL + "fewifowenfoe/nfweionfo/";
		}


		// New File Name
		inAppMsgURL = coreURL + "Messages/MessageWeb.gsdata";
		inAppMsgURL = coreURL + "Messages/MessageDroid.gsdata";


		// Versioned URLs
		string scriptURL = coreURL + "Scripts/Android/8_0/";
		
		fontURL = coreURL + "Fonts/web/8_0/";
		fontURL = coreURL + "Fonts/Android/8_0/";
		
		// With this flag set, image bundles come from an OEM folder and the platform/version
		// subfolder below is not appended; otherwise the path ends in the Android 8_0 folder.
		if ( UIManager.GUNSTRUCTION_SOLSANIA )
		{
			imageBundleURL = coreURL + "ImageBundles/OEM/Solsania/";
		}
		else
		{
			imageBundleURL = coreURL + "ImageBundles/";
		}
			
		if ( !UIManager.GUNSTRUCTION_SOLSANIA )
		{
			imageBundleURL += "Android/8_0/";
		}

		// Prefabs follow the same split as image bundles, and AssetBundleURL appends bundle file
		// names to this prefix.
		if ( UIManager.GUNSTRUCTION_SOLSANIA )
		{
			prefabURL = coreURL + "Prefabs/OEM/Solsania/Web/";
		}
		else
		{
			prefabURL = coreURL + "Prefabs/Android/8_0/";
		}
		
		facebookURL = URL + "core/Facebook/";


		// Remote file - this should not be versioned.
		userInfoURL = URL + "lib/jobs/ixtadorAuthCheckApi.html";
		
		// Staging replaces the address derived from URL with a fixed absolute one.
		if ( target == WebLocation.Staging )
		{
			userInfoURL = "http://staging.portal.example/gunstruction/lib/jobs/ixtadorAuthCheckApi.html";
		}

		// User interfaces
		userLoadURL = scriptURL + "backpack.html";

        // Game interfaces
		gunURL 		   			= scriptURL + "gun.html";
		manufacturerURL			= scriptURL + "manufacturers.html";
		manufacturerURLKey		= "_manufacturers";
		dealerURL				= scriptURL + "dealers.html";
		swatchesURL	   			= scriptURL + "swatches.html";
		swatchesURLKey 			= "_swatches";
		categoryURL	   			= scriptURL + "categories.html";
		categoryURLKey 			= "_categories";
		// Addresses ending in "_" or in a bare name are only prefixes; the query methods complete
		// them. For example, ConflictsQuery with gun type "AR15" requests Conflicts_AR15.xml under
		// this folder.
		conflictsURL   			= coreURL + "Scripts/Conflicts/Conflicts_";
		conflictsURLKey			= "_conflicts";
		AdSpotURL      			= coreURL + "Scripts/LiteAds/AdSpot_";
		// Folder bases: the image queries append the caller's image name to these.
		AdSpotImageURL 			= coreURL + "Scripts/LiteAds/";
		DownloadedImagesURL 	= coreURL + "Scripts/DownloadedImages/";

		FlavorTxtURL			= coreURL + "Scripts/FlavorTxt/FlavorText_";
		HeadsUpURL	   			= coreURL + "Scripts/HeadsUp/HeadsUp";
		HeadsUpImageURL			= coreURL + "Scripts/HeadsUp/";

		TipTxtURL	   		= coreURL + "Scripts/FlavorTxt/Tips_";
		RailSpacingURL		= coreURL + "Scripts/RailInfo/RailSpacing";
		ReticleImageURL		= coreURL + "Images/";


		eitherOrGroupURL 		= scriptURL + "eitherOrGroup.html";
		eitherOrGroupURLKey 	= "_eitherOrGroup";
		partListURL 			= scriptURL + "partList.html";
		partMountPointOffsetListURL = scriptURL + "mountPoints.html";
		// Same page as partListURL. PartSelectListQuery differs in sending a category and caching
		// the reply under a name ending in partSelectListURLKey.
		partSelectListURL 		= scriptURL + "partList.html";
		partSelectListURLKey 	= "_partList";

		bundleListURL 			= scriptURL + "bundleList.html";
		bundleListURLKey 		= "_bundleList";

		newPartListURL			= scriptURL + "newPartList.html";
		newPartListURLKey		= "_newPartList";

		sharedGunURL = scriptURL + "sharedGun.html";
		sharedGunURL_GunType = scriptURL + "sharedGunType.html";

		revisionURL = scriptURL + "revision.html";

		uploadScreenshotURL = scriptURL + "uploadShareImage.html";
		// A saved-gun link is this prefix followed directly by the GUID; ShareURL builds such
		// links and GetSavedGunGUID parses them.
		baseSaveGunURL = URL + "?guid="; // legacy url
		saveGunURL = scriptURL + "saveGun.html";
		saveOwnedURL = scriptURL + "saveOwned.html";

		OEM_SCRIPT_URL = scriptURL + "oem.html";

		OEM_PROFILE_URL = coreURL + "OEM/";

		ANALYTICS_URL_LEGACY = scriptURL + "analytics.html";
		
		ANALYTICS_URL_DEV = scriptURL + "analytics_dev.html";
	}
	
	public static void UseLitePrefab()
	{
	}

	/// <summary>
	/// Falls back to Production, with an error log, when no instance has registered.
	/// </summary>
	public static WebLocation GetTarget()
	{
		if ( singleton == null )
		{
			Debug.LogError("[WebUtils] Failed to find singleton - assuming production target");
			return WebLocation.Production;
		}
		return singleton.target;
	}

	/// <summary>
	/// The log omits the version query, but the returned address carries it. For example, ("rail",
	/// 3) gives prefabURL + "rail.unity3d?version=3".
	/// </summary>
	public static string AssetBundleURL( string _assetFilename, int version )
	{
		Debug.Log("[WebUtils] AssetBundleURL: " + prefabURL + _assetFilename + ".unity3d");
		return prefabURL + _assetFilename + ".unity3d?version=" + version;
	}

	/// <summary>
	/// The file name is lowercased before use, so "Arial" and "arial" request the same bundle.
	/// </summary>
	public static DownloadRequest FontQuery( string _filename )
	{
		Debug.Log("[WebUtils] ImageQuery: " + fontURL + _filename.ToLower() + ".unity3d");
		return new DownloadRequest( fontURL + _filename.ToLower() + ".unity3d", 120f );
	}

	/// <summary>
	/// Unlike DEPRECATED_ImageBundleQuery below, this passes Revision.PartRevision to the request
	/// alongside the address, instead of a timeout.
	/// </summary>
	public static BundleDownloadRequest ImageBundleQuery( string _categoryName )
	{
		Debug.Log("[WebUtils] ImageBundleQuery: " + imageBundleURL + _categoryName + ".unity3d");

		return new BundleDownloadRequest( imageBundleURL + _categoryName + ".unity3d", Revision.PartRevision );
	}

	public static DownloadRequest DEPRECATED_ImageBundleQuery( string _categoryName )
	{
		Debug.Log("[WebUtils] ImageBundleQuery: " + imageBundleURL + _categoryName + ".unity3d");
		
		return new DownloadRequest( imageBundleURL + _categoryName + ".unity3d", 120f );
	}

	public static DownloadRequest InAppMessageQuery()
	{
		Debug.Log("[WebUtils] InAppMessageQuery: " + inAppMsgURL );

		return new DownloadRequest( inAppMsgURL, 120f );
	}


	public static DownloadRequest UserInfoQuery()
	{
		Debug.Log("[WebUtils] UserInfoQuery: " + userInfoURL);
		return new DownloadRequest( userInfoURL, pageTimeout );
	}

	/// <summary>
	/// Returns null when no user id is set (id of zero or less), so callers must check the result
	/// before using it. The gun type string is sent as a number. For example, "AK" is sent as gunID
	/// 3.
	/// </summary>
	public static DownloadRequest UserLoadQuery() {
		if ( UserInformation.id <= 0 ) { return null; }

		WWWForm form2 = new WWWForm();
		form2.AddField( "userId", UserInformation.id );

		int guntype = 0;
		switch (SceneManager.GunType)
		{
		case "AR15":
			guntype = 1;
			break;
		case "AR308":
			guntype = 2;
			break;
		case "R700":
			guntype = 5;
			break;
		case "AK":
			guntype = 3;
			break;
		case "T22":
			guntype = 4;
			break;
		case "GLOCK":
			guntype = 6;
			break;
		case "HK9X":
			guntype = 7;
			break;
		}
		form2.AddField( "gunID", guntype );

		// The log decodes the encoded form bytes for display only; the request receives the form
		// object itself.
		Debug.Log("[WebUtils] UserLoadQuery: " + userLoadURL + " " + System.Text.Encoding.Default.GetString(form2.data));
		return new DownloadRequest( userLoadURL, form2, pageTimeout );
	}

	public static DownloadRequest GunQuery() {
		WWWForm form2 = new WWWForm();
		form2.AddField( "gun", SceneManager.GunType );

		Debug.Log("[WebUtils] GunQuery: " + gunURL + " " + System.Text.Encoding.Default.GetString(form2.data) );
		return new DownloadRequest( gunURL, form2, pageTimeout );
	}

	/// <summary>
	/// The cache name combines gun id, gun type and key. For example, gun 12 on "AR15" gives
	/// "12_AR15_manufacturers".
	/// </summary>
	public static CachedDownloadRequest ManufacturerQuery() {
		WWWForm form2 = new WWWForm();
		form2.AddField("gunId",Gun.GetId());
		form2.AddField( "platformID", SceneManager.GunType );

		Debug.Log("[WebUtils] ManufacturerQuery: " + manufacturerURL + " " + System.Text.Encoding.Default.GetString(form2.data));
		string cacheName = Gun.GetId().ToString() + "_" + SceneManager.GunType + manufacturerURLKey;
		return new CachedDownloadRequest( manufacturerURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// Same page as ManufacturerQuery but filtered by caliber. The cache name is keyed by caliber
	/// instead of gun id, for example "9mm_AR15_manufacturers".
	/// </summary>
	public static CachedDownloadRequest ManufacturerCaliberQuery(string _caliber)
	{
		WWWForm form2 = new WWWForm();
		form2.AddField("caliber",_caliber);
		form2.AddField( "platformID", SceneManager.GunType );
		
		Debug.Log("[WebUtils] ManufacturerCaliberQuery: " + manufacturerURL + " "  + System.Text.Encoding.Default.GetString(form2.data));
		string cacheName = _caliber + "_" + SceneManager.GunType + manufacturerURLKey;
		return new CachedDownloadRequest( manufacturerURL, form2, cacheName, pageTimeout );
	}

	public static CachedDownloadRequest DealerQuery()
	{
		Debug.Log("[WebUtils] DealerQuery: " + dealerURL );

		string cacheName = dealerURL.Replace(':', '_').Replace('/', '_').Replace('\\', '_');
		return new CachedDownloadRequest( dealerURL, cacheName, pageTimeout );
	}

	/// <summary>
	/// idsAsString is the parenthesised list from GetListAsString, sent as-is and used in the cache
	/// name. For example, gun 12 with ids [3,5] gives "12(3,5)_bundleList".
	/// </summary>
	public static CachedDownloadRequest ManufacturerFullGunQuery(List<int> _fullGunIds)
	{
		WWWForm form2 = new WWWForm();
		form2.AddField("gunId",Gun.GetId());

		string idsAsString = GetListAsString( _fullGunIds );
		form2.AddField("bundleIds",idsAsString);
		
		Debug.Log("[WebUtils] ManufacturerFullGunQuery: " + bundleListURL + " "  + System.Text.Encoding.Default.GetString(form2.data));
		string cacheName = Gun.GetId().ToString() + idsAsString + bundleListURLKey;
		return new CachedDownloadRequest( bundleListURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// Cached per gun id only, for example "12_swatches".
	/// </summary>
	public static CachedDownloadRequest SwatchesQuery() {	
		WWWForm form2 = new WWWForm();
		form2.AddField("gunId",Gun.GetId());

		Debug.Log("[WebUtils] SwatchesQuery: " + swatchesURL + " " + System.Text.Encoding.Default.GetString(form2.data) );
		string cacheName = Gun.GetId().ToString() + swatchesURLKey;
		return new CachedDownloadRequest( swatchesURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// Built as a plain DownloadRequest rather than a CachedDownloadRequest, unlike most catalogue
	/// queries.
	/// </summary>
	public static DownloadRequest RevisionQuery() {
		WWWForm form2 = new WWWForm();
		form2.AddField("gunId",Gun.GetId());
		
		Debug.Log("[WebUtils] RevisionQuery: " + revisionURL + " "  + System.Text.Encoding.Default.GetString(form2.data) );
		return new DownloadRequest( revisionURL, form2, pageTimeout );
	}

	/// <summary>
	/// Cached per gun type only, for example "AR15_categories".
	/// </summary>
	public static CachedDownloadRequest CategoryQuery() {
		WWWForm form2 = new WWWForm();
		form2.AddField( "platformID", SceneManager.GunType );

		Debug.Log("[WebUtils] CategoryQuery: " + categoryURL + " "  + System.Text.Encoding.Default.GetString(form2.data) );
		string cacheName = SceneManager.GunType + categoryURLKey;
		return new CachedDownloadRequest( categoryURL, form2, cacheName, pageTimeout );
	}

	public static CachedDownloadRequest EitherOrGroupQuery()
	{
		WWWForm form2 = new WWWForm();

		form2.AddField("gunId", Gun.GetId());

		Debug.Log("[WebUtils] EitherOrGroupQuery: " + eitherOrGroupURL + " "  + System.Text.Encoding.Default.GetString(form2.data) );
		string cacheName = Gun.GetId().ToString() + eitherOrGroupURLKey;
		return new CachedDownloadRequest( eitherOrGroupURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// Sends no form; the gun type is part of the address and of the cache name, for example
	/// "AR15_conflicts".
	/// </summary>
	public static CachedDownloadRequest ConflictsQuery()
	{
		Debug.Log("[WebUtils] ConflictQuery: " + conflictsURL + SceneManager.GunType+".xml");
		string cacheName = SceneManager.GunType + conflictsURLKey;
		return new CachedDownloadRequest( conflictsURL + SceneManager.GunType+".xml", cacheName, pageTimeout );
	}

	public static DownloadRequest AdSpotQuery()
	{
		Debug.Log("[WebUtils] AdSpotQuery: " + AdSpotURL + SceneManager.GunType + ".xml");

		return new DownloadRequest( AdSpotURL + SceneManager.GunType + ".xml", pageTimeout );
	}

	/// <summary>
	/// The caller's texture is passed through to the request together with the full image address.
	/// </summary>
	public static DownloadRequest AdSpotImageQuery( string _imageName, Texture2D _texture )
	{
		Debug.Log("[WebUtils] AdSpotImageQuery: " + _imageName );

		return new DownloadRequest( AdSpotImageURL + _imageName, _texture, pageTimeout );
	}

	public static DownloadRequest DownloadImageQuery( string _imageName, Texture2D _texture )
	{
		Debug.Log("[WebUtils] DownloadImageQuery: " + DownloadedImagesURL + _imageName );
		
		return new DownloadRequest( DownloadedImagesURL + _imageName, _texture, pageTimeout );
	}
	
	public static DownloadRequest HeadsUpImageQuery( string _imageName, Texture2D _texture )
	{
		Debug.Log("[WebUtils] HeadsUpImageQuery: " + _imageName );
		
		return new DownloadRequest( HeadsUpImageURL + _imageName, _texture, pageTimeout );
	}
	
	
	public static DownloadRequest TipTextQuery( string _name )
	{
		Debug.Log("[WebUtils] TipTextQuery: " + TipTxtURL + _name + ".xml");

		return new DownloadRequest( TipTxtURL + _name + ".xml", pageTimeout );
	}
	
	public static DownloadRequest CustomFlavorTextQuery( string _name )
	{
		Debug.Log("[WebUtils] CustomFlavorTextQuery: " + FlavorTxtURL + _name + ".xml");

		return new DownloadRequest( FlavorTxtURL + _name + ".xml", pageTimeout );
	}
	
	public static DownloadRequest HeadsUpQuery()
	{
		Debug.Log("[WebUtils] HeadsUpQuery: " + HeadsUpURL + ".xml");

		return new DownloadRequest( HeadsUpURL + ".xml", pageTimeout );
	}
	
	public static DownloadRequest RailInformationQuery()
	{
		Debug.Log("[WebUtils] RailInformationQuery: " + RailSpacingURL + ".xml");

		return new DownloadRequest( RailSpacingURL + ".xml", pageTimeout );
	}
	
	/// <summary>
	/// ".png" is appended here, while the other image queries expect the caller's name to already
	/// include any extension.
	/// </summary>
	public static DownloadRequest ReticleImageQuery( string _imageName, Texture2D _texture )
	{
		Debug.Log("[WebUtils] ReticleImageQuery: " + _imageName );
		
		return new DownloadRequest( ReticleImageURL + _imageName + ".png", _texture, pageTimeout );
	}

	/// <summary>
	/// Not cached. partIds is sent only when a list is given, and platformID only when
	/// _platformFilter is true, so a null list with the default asks for all parts of the gun on
	/// this platform.
	/// </summary>
	public static DownloadRequest PartListQuery( List<int> _partIdsList, bool _platformFilter = true  )
	{
		WWWForm form2 = new WWWForm();

		form2.AddField( "gunId", Gun.GetId());

		if ( _platformFilter)
			form2.AddField( "platformID", SceneManager.GunType );		

		if ( _partIdsList != null )
		{
			form2.AddField( "partIds", GetListAsString( _partIdsList ) );
		}
		
		Debug.Log("[WebUtils] PartListQuery: " + partListURL + " " + System.Text.Encoding.Default.GetString(form2.data));
		
		return new DownloadRequest( partListURL, form2, pageTimeout );
	}

	/// <summary>
	/// _partIdsList must not be null, because GetListAsString iterates it without a check.
	/// </summary>
	public static DownloadRequest PartMountPointOffsetListQuery( List<int> _partIdsList )
	{
		WWWForm form2 = new WWWForm();
		
		form2.AddField( "gunId", Gun.GetId());		
		form2.AddField( "partIds", GetListAsString( _partIdsList ) );
		
		Debug.Log("[WebUtils] PartMountPointOffsetListQuery: " + partMountPointOffsetListURL + " " + System.Text.Encoding.Default.GetString(form2.data));
		
		return new DownloadRequest( partMountPointOffsetListURL, form2, pageTimeout );
	}
	
	/// <summary>
	/// Returns a CachedDownloadRequest through the DownloadRequest return type, cached per gun id,
	/// for example "12_newPartList".
	/// </summary>
	public static DownloadRequest NewPartListQuery() {
		WWWForm form2 = new WWWForm();

		form2.AddField( "gunId", Gun.GetId());

		Debug.Log("[WebUtils] NewPartListQuery: " + newPartListURL + " "  + System.Text.Encoding.Default.GetString(form2.data));
		string cacheName = Gun.GetId().ToString() + newPartListURLKey;
		return new CachedDownloadRequest( newPartListURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// The cache name separates gun, category and platform. For example, gun 12, category 4, "AR15"
	/// gives "12_4_AR15_partList".
	/// </summary>
	public static DownloadRequest PartSelectListQuery( int _categoryId )
	{
		WWWForm form2 = new WWWForm();

		form2.AddField( "gunId", Gun.GetId());
		form2.AddField( "category", _categoryId.ToString() );
		form2.AddField( "platformID", SceneManager.GunType );
		
		Debug.Log("[WebUtils] PartSelectListQuery: " + partSelectListURL + " " + System.Text.Encoding.Default.GetString(form2.data));

		string cacheName = Gun.GetId().ToString() + "_" + _categoryId.ToString() + "_" + SceneManager.GunType + partSelectListURLKey;
		return new CachedDownloadRequest( partSelectListURL, form2, cacheName, pageTimeout );
	}


	/// <summary>
	/// The form always carries the parenthesised id list when one is given. Only such calls are
	/// cached; a null list yields an uncached request for the gun's whole bundle list.
	/// </summary>
	public static DownloadRequest BundleListQuery( List<int> _bundleIdsList ) {
		WWWForm form2 = new WWWForm();
		
		form2.AddField("gunId",Gun.GetId());

		if ( _bundleIdsList != null )
		{
			form2.AddField( "bundleIds", GetListAsString( _bundleIdsList ) );
		}
		
		Debug.Log("[WebUtils] BundleListQuery: " + bundleListURL + " "  + System.Text.Encoding.Default.GetString(form2.data));


		// The cache name uses "_"-separated ids instead of the parenthesised form. For example,
		// gun 7 with [3,5] gives "7_3_5_bundleList".
		if ( _bundleIdsList != null )
		{
			string bundleIds = string.Empty;

			foreach (int i in _bundleIdsList)
			{
				bundleIds += "_" + i;
			}

			string cacheName = Gun.GetId().ToString() + bundleIds + bundleListURLKey;
			return new CachedDownloadRequest( bundleListURL, form2, cacheName, pageTimeout );
		}
		
		return new DownloadRequest( bundleListURL, form2, pageTimeout );
	}


	/// <summary>
	/// Cached per gun and category, for example "12_4_bundleList".
	/// </summary>
	public static DownloadRequest BundleSelectListQuery( int _categoryId )
	{
		WWWForm form2 = new WWWForm();
		
		form2.AddField("gunId",Gun.GetId());
		form2.AddField( "category", _categoryId.ToString() );
		
		Debug.Log("[WebUtils] BundleSelectListQuery: " + bundleListURL + " " + System.Text.Encoding.Default.GetString(form2.data));

		string cacheName = Gun.GetId().ToString() + "_" + _categoryId.ToString() + bundleListURLKey;
		return new CachedDownloadRequest( bundleListURL, form2, cacheName, pageTimeout );
	}

	/// <summary>
	/// Both shared-gun queries send the GUID in an "id" field and differ only in the page they hit.
	/// </summary>
	public static DownloadRequest SharedGunTypeQuery( string _guid)
	{
		WWWForm form = new WWWForm();
		form.AddField( "id", _guid );
		
		Debug.Log("[WebUtils] SharedGunTypeQuery: " + sharedGunURL_GunType + " " + System.Text.Encoding.Default.GetString(form.data) );
		return new DownloadRequest( sharedGunURL_GunType ,form, pageTimeout);
	}
	
	public static DownloadRequest SharedGunQuery( string _guid )
	{
		WWWForm form = new WWWForm();
		form.AddField( "id", _guid );
		
		Debug.Log("[WebUtils] SharedGunQuery: " + sharedGunURL + " " + System.Text.Encoding.Default.GetString(form.data) );
		return new DownloadRequest( sharedGunURL ,form, pageTimeout);
	}

	/// <summary>
	/// The caller builds the whole form; these save and upload queries only choose the address and
	/// timeout, and log the encoded body.
	/// </summary>
	public static DownloadRequest SaveGunQuery( WWWForm _gunForm )
	{
		Debug.Log("[WebUtils] SaveGunQuery: " + saveGunURL + " " + System.Text.Encoding.Default.GetString(_gunForm.data) );

		return new DownloadRequest( saveGunURL, _gunForm, pageTimeout );
	}

	public static DownloadRequest SaveOwnedQuery( WWWForm _ownedForm )
	{
		Debug.Log("[WebUtils] SaveOwnedQuery: " + saveOwnedURL + " " + System.Text.Encoding.Default.GetString(_ownedForm.data) );

		return new DownloadRequest( saveOwnedURL, _ownedForm, pageTimeout );
	}

	public static DownloadRequest UploadScreenshotQuery( WWWForm _uploadForm )
	{
		Debug.Log("[WebUtils] UploadScreenshotQuery: " + uploadScreenshotURL + " " + System.Text.Encoding.Default.GetString(_uploadForm.data) );

		return new DownloadRequest( uploadScreenshotURL, _uploadForm, pageTimeout );		
	}

	/// <summary>
	/// Joins ids into a parenthesised, comma-separated string. For example, [3,5,9] becomes
	/// "(3,5,9)".
	/// </summary>
	private static string GetListAsString( List<int> _partIdsList )
	{
		string guids = null;

		foreach( int id in _partIdsList )
		{
			if ( guids == null )
			{
				guids = "(" + id.ToString();
			}
			else
			{
				guids = guids + "," + id.ToString();
			}
		}
		
		// For an empty list guids is still null, and concatenating null with ")" yields just ")".
		guids		  = guids + ")";

		return guids;
	}

	// This is a way to share a single download for multiple callers. In theory this should remove the messy code we have to share a single download request.
	static public void LoadAsset_Bundles( string _name, int _revision, AssetBundleDownloadRequest.AssetBundleDownloadedCallback _callback, BundleInformation _bundle, bool _returnBundle = false )
	{
		if ( singleton == null )
		{
			Debug.Log ("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return;
		}
		
		// The first caller for a name creates the request, registers it and starts its coroutine
		// on the singleton. Later callers only add their callback to callbackAB, so their
		// _revision, _bundle and _returnBundle are not used. In this class only
		// RemoveDownloadingAssetBundle removes entries.
		if ( downloadingAssetBundles.ContainsKey( _name ) == false )
		{
			Debug.Log ("[WebUtils] LoadAsset - Downloading " + _name );
			AssetBundleDownloadRequest request = new AssetBundleDownloadRequest( _name, _revision, _callback, _bundle, _returnBundle, assetBundleTimeout );
			// Registered before the coroutine starts, so any later call for the same name joins
			// this request.
			downloadingAssetBundles[_name] = request;
			
			singleton.StartCoroutine( request.WaitForDownloadRequest() );
		}
		else
		{
			Debug.Log ("[WebUtils] LoadAsset - Already Downloading " + _name );
			downloadingAssetBundles[_name].callbackAB += _callback;
		}
	}
	
	static public void LoadAsset( string _name, int _revision, AssetBundleDownloadRequest.AssetDownloadedCallback _callback, bool _returnBundle = false )
	{
		if ( singleton == null )
		{
			Debug.Log ("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return;
		}
		
		// Same sharing scheme as LoadAsset_Bundles, but later callers are chained onto the
		// callback delegate instead of callbackAB.
		if ( downloadingAssetBundles.ContainsKey( _name ) == false )
		{
			Debug.Log ("[WebUtils] LoadAsset - Downloading " + _name );
			AssetBundleDownloadRequest request = new AssetBundleDownloadRequest( _name, _revision, _callback, _returnBundle, assetBundleTimeout );
			downloadingAssetBundles[_name] = request;
			
			singleton.StartCoroutine( request.WaitForDownloadRequest() );
		}
		else
		{
			Debug.Log ("[WebUtils] LoadAsset - Already Downloading " + _name );
			downloadingAssetBundles[_name].callback += _callback;
		}
	}
	
	/// <summary>
	/// Part loads are keyed by prefab.name in the same dictionary as the name-based loads, so a
	/// part and a name-based load with the same name share one request.
	/// </summary>
	static public void LoadAsset( PartInformation _part, AssetBundleDownloadRequest.AssetDownloadedCallback _callback )
	{
		if ( _part == null || singleton == null ) 
		{
			Debug.Log ("[WebUtils] LoadAsset - Can not load null part (or can not find WebUtils component)");
			return; 
		}

		PrefabInformation prefab = _part.prefab;
		
		if ( _part.prefab == null ) 
		{
			Debug.Log ("[WebUtils] LoadAsset - Can not load part that has no prefab " + _part.id );
			return;
		}
		
		if ( downloadingAssetBundles.ContainsKey( prefab.name ) == false )
		{
			Debug.Log ("[WebUtils] LoadAsset - Downloading " + prefab.path  + prefab.name );
			AssetBundleDownloadRequest request = new AssetBundleDownloadRequest( prefab, _callback, false, assetBundleTimeout );
			downloadingAssetBundles[prefab.name] = request;
			
			singleton.StartCoroutine( request.WaitForDownloadRequest() );
		}
		else
		{
			Debug.Log ("[WebUtils] LoadAsset - Already Downloading " + prefab.path  + prefab.name);
			downloadingAssetBundles[prefab.name].callback += _callback;
		}
	}
	
	/// <summary>
	/// Frees the name so the next load for it starts a fresh download; a null name or an unknown
	/// key is ignored.
	/// </summary>
	static public void RemoveDownloadingAssetBundle( string _assetBundle )
	{
		if( _assetBundle == null )
			return;

		if( downloadingAssetBundles == null )
			return;

		if (!downloadingAssetBundles.ContainsKey(_assetBundle))
			return;

		downloadingAssetBundles.Remove(_assetBundle); 

	}

	/// <summary>
	/// Hands _url to Application.OpenURL.
	/// </summary>
	public static void OpenUrl( string _url, string _type = null, bool _sendSplyt = true)
	{
		if( _sendSplyt )
		{

		}
		
		Application.OpenURL( _url );
	}
	
	/// <summary>
	/// Appends the GUID directly to the saved-gun prefix, producing the link form that
	/// GetSavedGunGUID accepts.
	/// </summary>
	public static string ShareURL( string _guid )
	{
		Debug.Log ("[WebUtils] ShareGunURL: " + baseSaveGunURL + _guid);
		return baseSaveGunURL + _guid;
	}

	/// <summary>
	/// The appended local time, to the second, makes links built in different seconds differ; the
	/// log shows the address without it.
	/// </summary>
	public static string ScreenshotURL( string _screenshot )
	{
		Debug.Log ("[WebUtils] ScreenshotURL: " + facebookURL + _screenshot);
		return facebookURL + _screenshot + "?facebook_uniqueId=" + System.DateTime.Now.ToString("yyyyMMddhhmmss");
	}
	
	/// <summary>
	/// Returns the GUID only when the trimmed text starts with the saved-gun prefix and the
	/// remainder passes IsValidGUID; any other input, including null, gives null.
	/// </summary>
	public static string GetSavedGunGUID( string _url )
	{
		if( _url == null )
			return null;
		
		string content = _url.Trim();
		string logo 	 = baseSaveGunURL;

		if( !content.StartsWith( logo ) ) 
			return null;

		string guid		 = content.Substring(logo.Length);

		if( IsValidGUID( guid ) )
			return guid;

		return null;
	}

	/// <summary>
	/// _guid must not be null, because Length is read first. Only uppercase hex passes, so a
	/// lowercase GUID is rejected.
	/// </summary>
	public static bool IsValidGUID( string _guid )
	{
		if( _guid.Length != 36 )
			return false;

		if( _guid[8] != '-' || _guid[13] != '-' || _guid[18] != '-' || _guid[23] != '-' )
			return false;

		// The pattern always spans exactly 36 characters, so together with the length check an
		// unanchored match must cover the whole string.
		Regex re = new Regex("[A-F0-9]{8}(-[A-F0-9]{4}){3}-[A-F0-9]{12}");
		if( !re.IsMatch(_guid) )
			return false;

		return true;
	}


	public void CheckForInitialSharedGun()
	{
		Debug.Log ("[WebUtils] CheckForInitialSharedGun");
	}
	
	public void CheckForLowRes()
	{
		Debug.Log ("[WebUtils] CheckForLowRes" );
	}

	public static void PostShareToFacebook( string _url, string _pictureLocation ) {
		Debug.Log ("[WebUtils] PostShareToFacebook - " + _url + " " + _pictureLocation + " " + System.DateTime.Now.ToString("yyyyMMddhhmmss"));
	}

	public static void LoginToFacbook() {
	}

	void SetInit()
	{
		Debug.Log ("SetInit");
	}

	/// <summary>
	/// Showing the game again sets timeScale to 1, not to the value it had before hiding.
	/// </summary>
	void OnHideUnity(bool isGameShown)
	{
		Debug.Log ("OnHideUnity");
		if (!isGameShown)
		{
			// pause the game - we will need to hide
			Time.timeScale = 0f;
		}
		else
		{
			// start the game back up - we're getting focus again
			Time.timeScale = 1f;
		}
	}

	void OnLoggedIn()
	{
		Debug.Log ("Logged in");
	}

	public void ClearSharedGun() 
	{
		sharedGunGUID = null;
	}
	
	/// <summary>
	/// _guid must not be null, because it is trimmed first. An invalid GUID leaves any earlier
	/// sharedGunGUID in place.
	/// </summary>
	public void LoadSharedGun( string _guid ) 
	{
		Debug.LogWarning("Loading gun from GUID: " + _guid);

		string guidString = _guid.Trim();
		if( IsValidGUID(guidString) )
				sharedGunGUID = guidString;
		
	}

	/// <summary>
	/// With "1", sets lowRes and switches off the directional light, three scene lights found by
	/// name (including LowResLight) and every listed camera effect. Any other value switches off a
	/// subset of the effects and keeps DepthOfField. The lookups are not null-checked, so every
	/// named object and component must exist.
	/// </summary>
	public void SetiOSPlayer( string _lowRes )
	{
		if (_lowRes.Equals("1")){
			lowRes = true;

			CameraManager.CameraDirectionalLight.enabled = false;
			CameraManager.CameraDirectionalLight.shadows = LightShadows.None;
			
			GameObject.Find("PornFill").GetComponent<Light>().enabled = false;
			GameObject.Find("PornFill_Back").GetComponent<Light>().enabled = false;
			
			GameObject.Find("LowResLight").GetComponent<Light>().enabled = false;
			GameObject.Find("LowResLight").GetComponent<Light>().shadows = LightShadows.None;
			
			((UnityStandardAssets.ImageEffects.Antialiasing)(Camera.main.GetComponent("Antialiasing"))).enabled = false;
			((UnityStandardAssets.ImageEffects.BloomAndFlares)(Camera.main.GetComponent("BloomAndFlares"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ColorCorrectionCurves)(Camera.main.GetComponent("ColorCorrectionCurves"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ContrastEnhance)(Camera.main.GetComponent("ContrastEnhance"))).enabled = false;
			((UnityStandardAssets.ImageEffects.DepthOfField)(Camera.main.GetComponent("DepthOfField"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Fisheye)(Camera.main.GetComponent("Fisheye"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Grayscale)(Camera.main.GetComponent("Grayscale"))).enabled = false;
			((UnityStandardAssets.ImageEffects.NoiseAndGrain)(Camera.main.GetComponent("NoiseAndGrain"))).enabled = false;
			((UnityStandardAssets.ImageEffects.SepiaTone)(Camera.main.GetComponent("SepiaTone"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion)(Camera.main.GetComponent("ScreenSpaceAmbientOcclusion"))).enabled = false;
			((UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)(Camera.main.GetComponent("VignetteAndChromaticAberration"))).enabled = false;
		}
		else
		{
			((UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)(Camera.main.GetComponent("VignetteAndChromaticAberration"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ColorCorrectionCurves)(Camera.main.GetComponent("ColorCorrectionCurves"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ContrastEnhance)(Camera.main.GetComponent("ContrastEnhance"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion)(Camera.main.GetComponent("ScreenSpaceAmbientOcclusion"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Antialiasing)(Camera.main.GetComponent("Antialiasing"))).enabled = false;
			((UnityStandardAssets.ImageEffects.NoiseAndGrain)(Camera.main.GetComponent("NoiseAndGrain"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Grayscale)(Camera.main.GetComponent("Grayscale"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Fisheye)(Camera.main.GetComponent("Fisheye"))).enabled = false;
			((UnityStandardAssets.ImageEffects.BloomAndFlares)(Camera.main.GetComponent("BloomAndFlares"))).enabled = false;
			((UnityStandardAssets.ImageEffects.SepiaTone)(Camera.main.GetComponent("SepiaTone"))).enabled = false;
		}
		
	}
	
	/// <summary>
	/// Only "1" has an effect; any other value leaves lowRes unchanged.
	/// </summary>
	public void SetLowResPlayer( string _lowRes )
	{
		if ( _lowRes == "1" )
		{
			lowRes = true;
			ProcessLowResSettings();
		}
	}
	
	/// <summary>
	/// Unlike SetiOSPlayer, this null-checks the lights it finds and switches LowResLight on rather
	/// than off. The camera effects are still cast without checks, so Camera.main must carry each
	/// of them.
	/// </summary>
	public void ProcessLowResSettings()
	{
		if (lowRes){
			if( CameraManager.CameraDirectionalLight != null )
				CameraManager.CameraDirectionalLight.enabled = false;
			
			GameObject pornFill = GameObject.Find("PornFill");
			if( pornFill )
				pornFill.GetComponent<Light>().enabled = false;

			GameObject pornFillBack = GameObject.Find("PornFill_Back");
			if( pornFillBack )
				pornFillBack.GetComponent<Light>().enabled = false;
			
			GameObject lowResLight = GameObject.Find("LowResLight");
			if( lowResLight )
				lowResLight.GetComponent<Light>().enabled = true;
			
			((UnityStandardAssets.ImageEffects.Antialiasing)(Camera.main.GetComponent("Antialiasing"))).enabled = false;
			((UnityStandardAssets.ImageEffects.BloomAndFlares)(Camera.main.GetComponent("BloomAndFlares"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ColorCorrectionCurves)(Camera.main.GetComponent("ColorCorrectionCurves"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ContrastEnhance)(Camera.main.GetComponent("ContrastEnhance"))).enabled = false;
			((UnityStandardAssets.ImageEffects.DepthOfField)(Camera.main.GetComponent("DepthOfField"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Fisheye)(Camera.main.GetComponent("Fisheye"))).enabled = false;
			((UnityStandardAssets.ImageEffects.Grayscale)(Camera.main.GetComponent("Grayscale"))).enabled = false;
			((UnityStandardAssets.ImageEffects.NoiseAndGrain)(Camera.main.GetComponent("NoiseAndGrain"))).enabled = false;
			((UnityStandardAssets.ImageEffects.SepiaTone)(Camera.main.GetComponent("SepiaTone"))).enabled = false;
			((UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion)(Camera.main.GetComponent("ScreenSpaceAmbientOcclusion"))).enabled = false;
			((UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration)(Camera.main.GetComponent("VignetteAndChromaticAberration"))).enabled = false;
		}
	}

	public void PostShareToFacebookCallback( string _result )
	{
	}

	//
	// Messaging
	//
	public static bool ShouldDisplayInAppMessages()
	{
		// Messages are suppressed for the OEM build flag and for OEM sessions reported by
		// OEMManager.
		return UIManager.GUNSTRUCTION_SOLSANIA == false && OEMManager.IsOEM() == false;
	}

	/// <summary>
	/// Coroutine that downloads the message file and shows its message if its id differs from the
	/// last one stored.
	/// </summary>
	public static IEnumerator DownloadInAppMessages()
	{
		if ( ShouldDisplayInAppMessages () == false )
		{
			yield break;
		}

		DownloadRequest request = InAppMessageQuery();

		Debug.Log("[WebUtils] Downloading In App Mesages " + request.url );
		// Requires a registered singleton to run the nested download coroutine.
		yield return singleton.StartCoroutine( request.WaitForDownloadRequest() );
		
		if ( string.IsNullOrEmpty( request.error ) == false ) 
		{
			Debug.LogError( "[WebUtils] DownloadInAppMessages failed to download - " + request.url + " error " + request.error );
			yield break;
		}
		
		string txtData = request.Text;

		// The expected format is "id,text". Only the first two fields are used, so text after a
		// second comma is dropped.
		string[] data = txtData.Split( ',' );

		if ( data.Length > 1 )
		{
			int id =0;
			
			if ( int.TryParse(data[0], out id ) == true )
			{
				// GetInt returns 0 for a missing key, so a message with id 0 is never shown on a
				// fresh install.
				int tempId = PlayerPrefs.GetInt("InAppMessageId");

				if ( id != tempId )
				{
					// A literal backslash-n in the text becomes a line break. For example,
					// "5,Hi\nThere" shows two lines and stores 5, and the message then stays
					// hidden until the server sends another id.
					UIManager.DisplayMessageScene( data[1].Replace( "\\n", "\n"), "CloseMessageBox");
					PlayerPrefs.SetInt("InAppMessageId", id );
					PlayerPrefs.Save();
				}
			}
		}
	}
}
