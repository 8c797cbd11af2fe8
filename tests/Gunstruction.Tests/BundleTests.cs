using System.IO;
using Xunit;

// J16-J18: bundle select and bundle info, the vendor templates and the new parts list.
public class BundleTests
{
	const string ToUpperBundles = MenuTests.ToHeroGun + ExplodeTests.Explode + "tap Button_Upper_Mesh\nframes 30\ntap Button_Bundle_UpperReceiver_Mesh\nframes 40\n";

	[Fact]
	public void BundleSelectPreviewsShowsInfoCancelsAndAttaches()
	{
		using (new Server())
		{
			// Three passes: preview a bundle and open its info and a dealer link; back out and
			// answer NO to drop the preview; then reopen the list and SELECT the bundle.
			string output = Player.Run(Paths.NewFolder(), ToUpperBundles + "screen\npress IMG_AR15_Bundle_Upper11\nframes 20\nstate\nscreen\npress INFO\nframes 10\nscreen\n"
				+ "press Dealer_Frontier\npress BACK\nframes 10\npress BACK\nframes 2\npress NO\nframes 20\nstate\nscreen\n"
				+ "tap Button_Bundle_UpperReceiver_Mesh\nframes 40\npress IMG_AR15_Bundle_Upper11\nframes 20\npress SELECT\nframes 20\nstate\n");
			string list = Player.After(output, "screen");
			Assert.Contains("[IMG_AR15_Bundle_Upper16]", list);
			Assert.Contains("[IMG_AR15_Bundle_Upper11]", list);
			Assert.DoesNotContain("[IMG_AR15_Bundle_Upper300]", list);
			Assert.Contains("\"Corvid 11.5in Complete Upper\"", Player.After(output, "screen", 2));
			Assert.DoesNotContain("\"REMOVE\"", Player.After(output, "screen", 2));
			string preview = Player.After(output, "state");
			Assert.Contains("mode BundleSelect Active", preview);
			// While previewing, the state shows a copy of the original gun with the bundle's upper
			// already fitted.
			Assert.Contains("gun originalGun_Copy", preview);
			Assert.Contains("part 202 UpperReceiver \"CD-15 Billet Upper Receiver\"", preview);
			string info = Player.After(output, "screen", 3);
			Assert.Contains("\"Corvid 11.5in Complete Upper\"", info);
			Assert.Contains("\"$899.00\"", info);
			Assert.Contains("\"11.5in 5.56 NATO Carbine Barrel\"", info);
			Assert.Contains("OpenURL https://frontier.example/item/bundle41", Player.After(output, "press Dealer_Frontier"));
			string cancelled = Player.After(output, "state", 2);
			Assert.Contains("mode Explode Active", cancelled);
			// NO restores the original price, the bundle count and the upper on its mount.
			Assert.Contains("msrp 1849.99 bundles 1", cancelled);
			Assert.Contains("part 201 UpperReceiver \"RA-15 Flat-Top Upper Receiver\" parent 101 at UpperReceiver finish AR15_UPR_RA15_Mesh", cancelled);
			Assert.Contains("Label       819    31   184    38 \"$1849.99\"", Player.After(output, "screen", 4));
			string attached = Player.After(output, "state", 3);
			Assert.Contains("mode Explode Active", attached);
			// Attaching adds the bundle's $899.00, so 1849.99 + 899.00 = 2748.99, and the bundle
			// count goes from 1 to 2.
			Assert.Contains("msrp 2748.99 bundles 2", attached);
			Assert.Contains("part 202 UpperReceiver", attached);
			Assert.DoesNotContain("part 201 ", attached);

			// the R700 stock group's kits: the buffer tube kit takes the fixed stock off; the stock list or another kit cancelled gives the gun back
			output = Player.Run(Paths.NewFolder(), MenuTests.ToR700HeroGun + ExplodeTests.Explode + "tap Button_StockGroup_Mesh\nframes 30\ntap Button_Bundle_ReceiverExtension_Mesh\nframes 40\nscreen\n"
				+ "press IMG_R700_Bundle_ARStock\nframes 20\npress INFO\nframes 10\nscreen\npress BACK\nframes 10\npress SELECT\nframes 20\nstate\n"
				+ "tap Button_Stock_Mesh\nframes 40\npress BACK\nframes 20\nstate\n"
				+ "tap Button_Bundle_ReceiverExtension_Mesh\nframes 40\npress IMG_R700_Bundle_AdapterARStock\nframes 20\npress BACK\nframes 2\npress NO\nframes 20\nstate\nscreen\n");
			// The three states follow SELECT of the buffer tube kit, a stock list opened and left
			// with BACK, and an adapter kit previewed then cancelled. Each keeps the kit's sliding
			// stock, and the price stays 3109.98.
			Assert.Contains("[IMG_R700_Bundle_AdapterARStock]", Player.After(output, "screen"));
			Assert.Contains("\"Ridgeline Carbine Stock\"", Player.After(output, "screen", 2));
			attached = Player.After(output, "state");
			Assert.Contains("msrp 3109.98 bundles 2", attached);
			Assert.Contains("part 5701 SlidingStock \"Ridgeline Carbine Stock\" parent 5601", attached);
			Assert.DoesNotContain("part 5501", attached);
			cancelled = Player.After(output, "state", 2);
			Assert.Contains("msrp 3109.98 bundles 2", cancelled);
			Assert.Contains("part 5701 SlidingStock \"Ridgeline Carbine Stock\" parent 5601", cancelled);
			cancelled = Player.After(output, "state", 3);
			Assert.Contains("part 5701 SlidingStock \"Ridgeline Carbine Stock\" parent 5601", cancelled);
			// The cancelled preview must leave no 5602 part behind.
			Assert.DoesNotContain("part 5602", cancelled);
			Assert.Contains("\"$3109.98\"", Player.After(output, "screen", 3));
		}
	}

	[Fact]
	public void TemplatesListTheCalibersVendorsAndTheirGunsAndSelectOneIntoTheViewer()
	{
		using (new Server())
		{
			// TEMPLATE lists the vendors, and a vendor thumbnail followed by SELECT lists its
			// guns. One gun is previewed, BACK returns to the vendor page, and a second SELECT
			// path puts the gun in the viewer.
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToAR15 + "press BUILD\npress BUILD OPTIONS\npress TEMPLATE\nframes 30\nscreen\n"
				+ "press Thumb_Corvid\nframes 3\npress Logo_Corvid\npress SELECT\nframes 30\nscreen\npress IMG_AR15_FG_CD15SBR\nframes 40\nscreen\nstate\n"
				+ "press BACK\nframes 3\nscreen\npress SELECT\nframes 30\npress IMG_AR15_FG_CD15SBR\nframes 40\npress SELECT\nframes 20\nstate\n");
			string vendors = Player.After(output, "screen");
			Assert.Contains("[Thumb_Ridgeline]", vendors);
			Assert.Contains("[Thumb_Corvid]", vendors);
			Assert.Contains("OpenURL https://corvid.example/", Player.After(output, "press Logo_Corvid"));
			string guns = Player.After(output, "screen", 2);
			Assert.Contains("[IMG_AR15_FG_CD15SBR]", guns);
			Assert.DoesNotContain("[IMG_AR15_FG_CD300]", guns);
			string gun = Player.After(output, "screen", 3);
			Assert.Contains("\"$1599.00\"", gun);
			Assert.Contains("\"Caliber\"", gun);
			Assert.Contains("\"Barrel Length\"", gun);
			Assert.Contains("\"11.5\"", gun);
			// The preview state already carries the template gun's lower before any SELECT.
			Assert.Contains("part 102 LowerReceiver \"CD-15 Billet Lower Receiver\"", Player.After(output, "state"));
			string back = Player.After(output, "screen", 4);
			Assert.Contains("\"sales@corvid.example\"", back);
			Assert.Contains("[Thumb_Ridgeline]", back);
			string viewer = Player.After(output, "state", 2);
			Assert.Contains("mode ModelViewer Active", viewer);
			// The state prints the price as 1599 without decimals, while the label shows $1599.00.
			Assert.Contains("gun Corvid CD-15 SBR msrp 1599 bundles 1", viewer);
		}
	}

	[Fact]
	public void NewPartsListPartsAndBundlesAndOpenTheirInfo()
	{
		using (new Server())
		{
			// A bundle entry's INFO gives the first state. BACK, then a part entry's INFO, gives
			// the second.
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToAR15 + "press NEW PARTS\nframes 40\nscreen\npress NEW_AR15_30\nframes 20\nscreen\n"
				+ "press INFO\nframes 20\nstate\npress BACK\nframes 20\npress NEW_AR15_1402\nframes 20\npress INFO\nframes 20\nstate\n");
			string list = Player.After(output, "screen");
			Assert.Contains("[NEW_AR15_1402]", list);
			Assert.Contains("[NEW_AR15_33]", list);
			Assert.Contains("\"13in M-LOK Handguard\"", list);
			Assert.Contains("\"Ridgeline A2 Fixed Stock Kit\"", Player.After(output, "screen", 2));
			// the kit's stock is one side of the AR15_Stock either-or pair: applying it takes the buffer tube and sliding stock off
			string bundleInfo = Player.After(output, "state");
			Assert.Contains("mode BundleInfo Active", bundleInfo);
			Assert.Contains("part 1301 Stock \"A2 Fixed Rifle Stock\" parent 190 at MNT_Stock", bundleInfo);
			Assert.DoesNotContain("ReceiverExtension", bundleInfo);
			Assert.DoesNotContain("SlidingStock", bundleInfo);
			Assert.Contains("mode PartInfo Active", Player.After(output, "state", 2));

			// the R700's new kit goes onto its scratch build's chassis, priced once
			output = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\npress R700\nframes 40\npress NEW PARTS\nframes 40\npress NEW_R700_73\nframes 20\npress INFO\nframes 20\nstate\n");
			bundleInfo = Player.After(output, "state");
			// The kit adds two parts, the tube on 5490 and the stock on the tube, yet the price is
			// 109.99 with one bundle, so the kit is counted once.
			Assert.Contains("msrp 109.99 bundles 1", bundleInfo);
			Assert.Contains("part 5601 ReceiverExtension \"Ridgeline Mil-Spec Buffer Tube\" parent 5490", bundleInfo);
			Assert.Contains("part 5701 SlidingStock \"Ridgeline Carbine Stock\" parent 5601", bundleInfo);
		}
	}

	[Fact]
	public void AnEmptyNewPartsListEndsInAMessageThatReturnsToTheMenu()
	{
		string data = Paths.NewFolder();
		Copy(Paths.Built("stubs/GunstructionServer", "data"), data);
		// An empty NewPartList root gives AR15 no new parts, which the menu reports as a download
		// failure.
		File.WriteAllText(Path.Combine(data, "catalogue", "AR15", "newParts.xml"), "<NewPartList/>");
		using (new Server("--Data=" + data))
		{
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToAR15 + "press NEW PARTS\nframes 40\nscreen\npress CLOSE\nframes 20\nstate\n");
			Assert.Contains("FAILED TO DOWNLOAD", Player.After(output, "screen"));
			Assert.Contains("mode MainMenu Active", Player.After(output, "state"));
		}
	}

	/// <summary>
	/// Mirrors a directory tree. Every subfolder is created first so the copies have targets, and
	/// paths are mapped by replacing the from prefix with to. File.Copy without overwrite throws on
	/// an existing file, so to should start empty.
	/// </summary>
	static void Copy(string from, string to)
	{
		foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(from, to));
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(file, file.Replace(from, to));
	}
}
