// Stand-in for the game server's catalogue scripts (<coreURL>Scripts/Android/8_0/<name>.html). Each answers the root
// element its parser reads, from data/catalogue: the shared files (revision, dealers, swatches, manufacturers) and a
// folder a platform (gun, categories, eitherOrGroups, bundles, parts, newParts), filtered by the form fields sent:
//   revision, dealers, swatches                  the file as it is
//   manufacturers  platformID [caliber]          every manufacturer with that platform's full guns only (a FullGun's
//                                                platform attribute); with caliber, only those with a full gun of it
//   gun            gun                           the platform's gun (404 for a platform with no data)
//   categories     platformID
//   eitherOrGroup  gunId
//   bundleList     gunId [bundleIds "(1,2)" | category]
//   partList       platformID or gunId [partIds "(1,2)" | category]
//   mountPoints    gunId partIds                 the mount points of those parts' prefabs: the children of each prefab
//                                                placeholder's root named MNT_, UMNT_, RAIL_ or ATT_, with their place
//   newPartList    gunId
// A platform is named by platformID (or gun), else found by the Id of its gun.xml matching gunId.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

static class Catalogue
{
	// the answer to a catalogue script, or null when name is not one
	public static IResult Answer(string catalogue, string prefabs, string name, IFormCollection form)
	{
		switch (name)
		{
			case "revision.html": return Xml(XElement.Load(Path.Combine(catalogue, "revision.xml")));
			case "dealers.html": return Xml(XElement.Load(Path.Combine(catalogue, "dealers.xml")));
			case "swatches.html": return Xml(XElement.Load(Path.Combine(catalogue, "swatches.xml")));
			case "manufacturers.html": return Manufacturers(catalogue, Platform(catalogue, form), form["caliber"]);
			case "gun.html": return Platform(catalogue, form, "gun.xml", gun => gun);
			case "categories.html": return Platform(catalogue, form, "categories.xml", categories => categories);
			case "eitherOrGroup.html": return Platform(catalogue, form, "eitherOrGroups.xml", groups => groups);
			case "newPartList.html": return Platform(catalogue, form, "newParts.xml", items => items);
			case "bundleList.html": return Platform(catalogue, form, "bundles.xml", bundles => Select(bundles, form, "bundleIds"));
			case "partList.html": return Platform(catalogue, form, "parts.xml", parts => Select(parts, form, "partIds"));
			case "mountPoints.html": return Platform(catalogue, form, "parts.xml", parts => MountPoints(prefabs, Select(parts, form, "partIds")));
			default: return null;
		}
	}

	// answers the platform's file after change, or 404 when the form names no platform with data
	static IResult Platform(string catalogue, IFormCollection form, string file, Func<XElement, XElement> change)
	{
		string platform = Platform(catalogue, form);
		if (platform == null) return Results.NotFound();
		return Xml(change(XElement.Load(Path.Combine(catalogue, platform, file))));
	}

	static string Platform(string catalogue, IFormCollection form)
	{
		string platform = form["platformID"];
		if (string.IsNullOrEmpty(platform)) platform = form["gun"];
		if (!string.IsNullOrEmpty(platform))
		{
			return platform.All(char.IsLetterOrDigit) && Directory.Exists(Path.Combine(catalogue, platform)) ? platform : null;
		}
		foreach (string folder in Directory.GetDirectories(catalogue))
		{
			if ((string)XElement.Load(Path.Combine(folder, "gun.xml")).Element("Id") == form["gunId"].ToString()) return Path.GetFileName(folder);
		}
		return null;
	}

	// the children whose id is in the list field, else whose Data/Category is the category field, else all
	static XElement Select(XElement root, IFormCollection form, string idsField)
	{
		string list = form[idsField];
		string category = form["category"];
		IEnumerable<XElement> items = root.Elements();
		if (!string.IsNullOrEmpty(list))
		{
			HashSet<string> ids = new HashSet<string>(list.Trim('(', ')').Split(',').Select(id => id.Trim()));
			items = items.Where(item => ids.Contains((string)item.Attribute("id")));
		}
		else if (!string.IsNullOrEmpty(category))
		{
			items = items.Where(item => (string)item.Element("Data")?.Element("Category") == category);
		}
		return new XElement(root.Name, items);
	}

	static IResult Manufacturers(string catalogue, string platform, string caliber)
	{
		if (platform == null) return Results.NotFound();
		XElement all = XElement.Load(Path.Combine(catalogue, "manufacturers.xml"));
		all.Elements("Manufacturer").Elements("FullGun").Where(gun => (string)gun.Attribute("platform") != platform).Remove();
		all.Elements("Manufacturer").Elements("FullGun").Attributes("platform").Remove();
		if (!string.IsNullOrEmpty(caliber))
		{
			all.Elements("Manufacturer").Where(m => !m.Elements("FullGun").Any(gun => !string.IsNullOrEmpty(gun.Attributes().FirstOrDefault(a => a.Name.LocalName == caliber)?.Value))).Remove();
		}
		return Xml(all);
	}

	// <Prefabs><Prefab id><MountPoint name><Pos x y z/><Rot x y z/></MountPoint>...</Prefab>...</Prefabs>
	static XElement MountPoints(string prefabs, XElement parts)
	{
		XElement answer = new XElement("Prefabs");
		HashSet<string> done = new HashSet<string>();
		foreach (XElement prefab in parts.Elements("Part").Elements("Prefab"))
		{
			if (!done.Add((string)prefab.Attribute("id"))) continue;
			XElement node = new XElement("Prefab", new XAttribute("id", (string)prefab.Attribute("id")));
			string file = Path.Combine(prefabs, (string)prefab.Attribute("name") + ".unity3d");
			if (File.Exists(file))
			{
				using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
				foreach (JsonElement root in doc.RootElement.GetProperty("prefabs").EnumerateArray())
				{
					if (!root.TryGetProperty("children", out JsonElement children)) continue;
					foreach (JsonElement child in children.EnumerateArray())
					{
						string name = child.GetProperty("name").GetString();
						if (!new[] { "MNT_", "UMNT_", "RAIL_", "ATT_" }.Any(name.StartsWith)) continue;
						node.Add(new XElement("MountPoint", new XAttribute("name", name), Vector("Pos", child, "position"), Vector("Rot", child, "rotation")));
					}
				}
			}
			answer.Add(node);
		}
		return answer;
	}

	static XElement Vector(string name, JsonElement node, string property)
	{
		string[] xyz = { "0", "0", "0" };
		if (node.TryGetProperty(property, out JsonElement v)) xyz = v.EnumerateArray().Select(f => f.GetRawText()).ToArray();
		return new XElement(name, new XAttribute("x", xyz[0]), new XAttribute("y", xyz[1]), new XAttribute("z", xyz[2]));
	}

	// an XML answer, as the game's parsers read it (the save scripts answer the same way)
	public static IResult Xml(XElement root)
	{
		return Results.Text(root.ToString(), "text/xml");
	}
}
