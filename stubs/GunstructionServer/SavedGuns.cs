// Stand-in for the game server's save scripts (<coreURL>Scripts/Android/8_0/<name>.html): keeps what the game saves in the
// store and answers it back in the XML the game's parsers read.
//   saveGun        the gun's fields (GunModel.AddFormData) [saveSlot saveName userId userName]: keeps the gun as a SavedGun
//                  under a new upper-case GUID (guns/<GUID>.xml) and, with a slot and a user, in that user's slot too
//                  (users/<userId>/<gunID>/<slot>.xml); answers <SavedGuns><SavedGun [index name]><Data><GUID/>...
//   sharedGun      id               the kept SavedGun (GunModel.LoadGunFromXml): <Data> (GUID, Gun, Caliber), <Bundles><Bundle
//                                   id [price]/>, <Parts><Part index id [parentPartIndex ... price]/> in the order saved
//   sharedGunType  id               <SavedGun><Gun/><Caliber/></SavedGun> (MainerMenuMode.LoadSharedGun)
//   backpack       userId gunID     <Backpack><SavedGuns>the user's slots of that gun</SavedGuns><OwnedParts><Part id/>...
//   saveOwned      userId part_<n>  keeps the user's owned parts (users/<userId>/owned.xml)
// An unknown gun id answers 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

static class SavedGuns
{
	// the form field before a part's number, and the attribute of <Part> that keeps it
	static readonly (string field, string attribute)[] partFields =
	{
		("partIndex_", "index"), ("partId_", "id"), ("parentPartIndex_", "parentPartIndex"), ("parentPartCategoryId_", "parentPartCategoryId"),
		("mountPoint_", "mountPoint"), ("mountPercent_", "mountPercent"), ("mountGroupName_", "mountGroupName"), ("partBundleId_", "bundleId"),
		("partAnimation_", "initialAnimation"), ("partScratch_", "scratch"), ("partFlipped_", "flipped"), ("partColorId_", "colorId"),
		("partCamoId_", "camoId"), ("partCamoScale_", "camoScale"), ("partPrice_", "price"),
	};

	// the answer to a save script, or null when name is not one
	public static IResult Answer(string store, string name, IFormCollection form)
	{
		lock (typeof(SavedGuns))
		{
			switch (name)
			{
				case "saveGun.html": return Catalogue.Xml(new XElement("SavedGuns", Save(store, form)));
				case "sharedGun.html": return Shared(store, form["id"], gun => gun);
				case "sharedGunType.html": return Shared(store, form["id"], gun => new XElement("SavedGun", gun.Element("Data").Element("Gun"), gun.Element("Data").Element("Caliber")));
				case "backpack.html": return Catalogue.Xml(Backpack(store, Number(form["userId"]), Number(form["gunID"])));
				case "saveOwned.html": return Catalogue.Xml(SaveOwned(store, form));
				default: return null;
			}
		}
	}

	static XElement Save(string store, IFormCollection form)
	{
		string guid = Guid.NewGuid().ToString().ToUpperInvariant();
		XElement gun = new XElement("SavedGun",
			new XElement("Data", new XElement("GUID", guid), new XElement("Gun", (string)form["gunID"]), new XElement("Caliber", (string)form["caliber"])));
		int slot = Number(form["saveSlot"]), user = Number(form["userId"]);
		if (slot > 0) gun.Add(new XAttribute("index", slot), new XAttribute("name", WebUtility.UrlDecode(form["saveName"])));

		XElement bundles = new XElement("Bundles");
		for (int i = 1; i <= Number(form["numBundles"]); i++)
		{
			string index = i.ToString("D3");
			if (string.IsNullOrEmpty(form["bundle_" + index])) continue;
			XElement bundle = new XElement("Bundle", new XAttribute("id", (string)form["bundle_" + index]));
			if (!string.IsNullOrEmpty(form["bundlePrice_" + index])) bundle.Add(new XAttribute("price", (string)form["bundlePrice_" + index]));
			bundles.Add(bundle);
		}
		XElement parts = new XElement("Parts");
		for (int i = 1; i <= Number(form["numParts"]); i++)
		{
			string index = i.ToString("D3");
			if (string.IsNullOrEmpty(form["partId_" + index])) continue;
			XElement part = new XElement("Part");
			foreach ((string field, string attribute) in partFields)
			{
				if (!string.IsNullOrEmpty(form[field + index])) part.Add(new XAttribute(attribute, (string)form[field + index]));
			}
			parts.Add(part);
		}
		gun.Add(bundles, parts);

		Directory.CreateDirectory(Path.Combine(store, "guns"));
		gun.Save(Path.Combine(store, "guns", guid + ".xml"));
		if (slot > 0 && user > 0)
		{
			string folder = Path.Combine(store, "users", user.ToString(), Number(form["gunID"]).ToString());
			Directory.CreateDirectory(folder);
			gun.Save(Path.Combine(folder, slot + ".xml"));
		}
		return new XElement("SavedGun", gun.Attributes(), new XElement("Data", new XElement("GUID", guid)));
	}

	static IResult Shared(string store, string id, Func<XElement, XElement> change)
	{
		string file = Guid.TryParse(id, out Guid guid) ? Path.Combine(store, "guns", guid.ToString().ToUpperInvariant() + ".xml") : null;
		if (file == null || !File.Exists(file)) return Results.NotFound();
		return Catalogue.Xml(change(XElement.Load(file)));
	}

	static XElement Backpack(string store, int user, int gunId)
	{
		string folder = Path.Combine(store, "users", user.ToString());
		XElement saved = new XElement("SavedGuns");
		if (Directory.Exists(Path.Combine(folder, gunId.ToString())))
		{
			foreach (string file in Directory.GetFiles(Path.Combine(folder, gunId.ToString()), "*.xml").OrderBy(f => f)) saved.Add(XElement.Load(file));
		}
		string owned = Path.Combine(folder, "owned.xml");
		return new XElement("Backpack", saved, File.Exists(owned) ? XElement.Load(owned) : new XElement("OwnedParts"));
	}

	static XElement SaveOwned(string store, IFormCollection form)
	{
		XElement owned = new XElement("OwnedParts",
			form.Keys.Where(key => key.StartsWith("part_")).OrderBy(key => key).Select(key => new XElement("Part", new XAttribute("id", Number(form[key])))));
		string folder = Path.Combine(store, "users", Number(form["userId"]).ToString());
		Directory.CreateDirectory(folder);
		owned.Save(Path.Combine(folder, "owned.xml"));
		return owned;
	}

	static int Number(string value)
	{
		return int.TryParse(value, out int n) ? n : 0;
	}
}
