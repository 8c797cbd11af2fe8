// Stand-ins for the Prime31 plug-ins. GoogleIAB is a billing stand-in: it records each request and answers
// unpaid (nothing is ever bought through it). EtceteraAndroid is a device stand-in: saving to the gallery
// copies the file into a Gallery folder under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	public static class GoogleIAB
	{
		public static readonly List<string> requests = new List<string>();

		public static void init(string publicKey)
		{
			requests.Add("init");
			Debug.Log("[GoogleIAB] init (billing stand-in)");
		}

		public static void queryInventory(string[] skus)
		{
			requests.Add("queryInventory " + string.Join(",", skus));
			Debug.Log("[GoogleIAB] queryInventory " + string.Join(",", skus) + ": nothing owned");
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			requests.Add("purchaseProduct " + sku);
			Debug.Log("[GoogleIAB] purchaseProduct " + sku + ": not paid");
		}
	}

	public static class EtceteraAndroid
	{
		public static bool saveImageToGallery(string pathToPhoto, string title)
		{
			if (!File.Exists(pathToPhoto)) return false;
			string gallery = Path.Combine(Application.persistentDataPath, "Gallery", title);
			Directory.CreateDirectory(gallery);
			File.Copy(pathToPhoto, Path.Combine(gallery, Path.GetFileName(pathToPhoto)), true);
			Debug.Log("[EtceteraAndroid] saved " + Path.GetFileName(pathToPhoto) + " to the gallery " + title);
			return true;
		}
	}
}
