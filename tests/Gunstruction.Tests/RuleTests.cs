using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Rules that need no start: the project's own parsers and classes, called directly.
public class RuleTests
{
	/// <summary>
	/// Category ids 1 and 2 are what Part's category argument refers to, and the conflict searches
	/// below match on these names.
	/// </summary>
	const string Categories =
		"<CategoryData><Category id=\"1\" name=\"LowerReceiver\"/><Category id=\"2\" name=\"Stock\"/></CategoryData>";

	const string Manufacturers =
		"<Manufacturers><Manufacturer id=\"1\" name=\"Acme\"><Valid_AR15>True</Valid_AR15></Manufacturer>" +
		"<Manufacturer id=\"2\" name=\"Brand\"><Valid_AR15>True</Valid_AR15></Manufacturer></Manufacturers>";

	const string MountPoints =
		"<Prefabs><Prefab id=\"10\"><MountPoint name=\"MNT_Stock\"><Pos x=\"0\" y=\"0\" z=\"-1\"/></MountPoint></Prefab></Prefabs>";

	/// <summary>
	/// Category 1 parts share prefab 10, the only one with a mount point; the others get 20 + id,
	/// so part 2 uses prefab 22 and part 3 uses prefab 23.
	/// </summary>
	static string Part(int id, string name, int category, int manufacturer, float msrp, string buffer)
	{
		return "<Part id=\"" + id + "\" name=\"" + name + "\" lockerItemID=\"-1\">" +
			"<Prefab id=\"" + (category == 1 ? 10 : 20 + id) + "\" name=\"P" + id + "\" path=\"p\" revision=\"1\"/>" +
			"<Data><Category>" + category + "</Category><Manufacturer>" + manufacturer + "</Manufacturer><MSRP>" + msrp + "</MSRP><allcal>True</allcal></Data>" +
			"<Metadata><Buffer>" + buffer + "</Buffer></Metadata></Part>";
	}

	static void LoadCatalogue()
	{
		// The catalogues are static, so each test clears them to start from the same three parts;
		// test parallelisation is turned off for the assembly so tests never share them at once.
		Category.ResetCategories();
		Manufacturer.ResetManufacturers();
		PartInformation.ClearPartInformation();
		PrefabInformation.prefabs.Clear();
		Category.LoadCategoriesFromXml(Categories);
		Manufacturer.LoadManufacturersFromXml(Manufacturers);
		// Parts name their category and manufacturer by id, and those are loaded before them.
		PartInformation.LoadGunPartsFromXml("<Parts>" +
			Part(1, "Rifle Lower", 1, 1, 150f, "Rifle") +
			Part(2, "Carbine Stock", 2, 1, 50f, "Carbine") +
			Part(3, "Rifle Stock", 2, 2, 200f, "Rifle") + "</Parts>", null);
		PrefabInformation.LoadPrefabMountPointOffsets(MountPoints);
	}

	/// <summary>
	/// Fails the test at once if the gun refuses the part, so a later assertion never runs on a
	/// half-built gun.
	/// </summary>
	static GunModelPart Attach(GunModel _gun, int _partId, GunModelPart _parent)
	{
		GunModelPart part = GunModelPart.CreateInstance("part" + _partId);
		part.SetPartInfo(PartInformation.GetPartInformation(_partId));
		Assert.True(_gun.AddPart(part, _parent));
		return part;
	}

	[Fact]
	public void ConflictDataMarksBothConflictingPartsOfTheGun()
	{
		LoadCatalogue();
		// RifleLower matches only part 1 and CarbineStock only part 2; part 3 is a Stock with a
		// Rifle buffer, so it matches neither search.
		Assert.True(PartConflicts.LoadFromXML(
			"<ConflictData><Searches>" +
			"<Search><Name>RifleLower</Name><Category>LowerReceiver</Category><Criterion type=\"Value\" metadata=\"Buffer\">Rifle</Criterion></Search>" +
			"<Search><Name>CarbineStock</Name><Category>Stock</Category><Criterion type=\"Value\" metadata=\"Buffer\">Carbine</Criterion></Search>" +
			"</Searches><Conflicts><Conflict><Search>RifleLower</Search><Search>CarbineStock</Search></Conflict></Conflicts></ConflictData>"));

		GunModel gun = GunModel.CreateInstance("AR15", "LowerReceiver");
		GunModelPart lower = Attach(gun, 1, null);
		GunModelPart stock = Attach(gun, 2, lower);

		gun.CheckForConflicts();

		Assert.True(lower.isIncompatible);
		Assert.True(stock.isIncompatible);
		Assert.True(gun.PartCausesConflict(PartInformation.GetPartInformation(2)));
		Assert.False(gun.PartCausesConflict(PartInformation.GetPartInformation(3)));
	}

	[Fact]
	public void PartFilterDropsPartsOutsideThePriceRangeAndOfOtherManufacturers()
	{
		LoadCatalogue();
		PartInformation cheap = PartInformation.GetPartInformation(2);
		PartInformation dear = PartInformation.GetPartInformation(3);

		// True means the part is dropped: part 2 at 50 lies outside 100-300, while part 3 at 200
		// stays.
		PartFilter price = new PartFilter("MSRP", 100f, 300f);
		Assert.True(price.FilterPartInformation(cheap));
		Assert.False(price.FilterPartInformation(dear));

		// The lower-case "acme" still keeps part 2 of Acme, so the match ignores case; part 3 of
		// Brand is dropped.
		PartFilter maker = new PartFilter("Manufacturer", new List<string> { "acme" });
		Assert.False(maker.FilterPartInformation(cheap));
		Assert.True(maker.FilterPartInformation(dear));
	}

	[Fact]
	public void CaliberNamesMapToTheirDiameters()
	{
		Assert.Equal(Caliber.Diameter.cal223rem, Caliber.GetDiameterFromString("223"));
		Assert.Equal(Caliber.Diameter.cal308Win, Caliber.GetDiameterFromString("cal308Win"));
		Assert.Equal(Caliber.Diameter.cal300wm, Caliber.GetDiameterFromString("cal300wm"));
		// A name that is not known falls back to cal223rem.
		Assert.Equal(Caliber.Diameter.cal223rem, Caliber.GetDiameterFromString("unknown"));
		Assert.Equal("cal65grendel", Caliber.GetStringFromDiameter(Caliber.GetDiameterFromString("cal65grendel")));
	}
}
