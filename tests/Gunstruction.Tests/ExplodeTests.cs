/*
 * Exercises the explode view from the hero gun: drilling into groups by tapping named mesh
 * buttons, choosing and removing parts in part select, sorting, paging, filters and part info
 * links. The route strings are public so BundleTests and MenuTests can start from the same places.
 * Each test sends one script and reads the nth screen or state listing with Player.After, so the
 * order of commands decides which listing an assertion reads.
 */
using Xunit;

// J12-J15, J27: the explode view, part select, filters, part info and the buy links, from the hero gun in the viewer.
public class ExplodeTests
{
	// from the model viewer to the explode view, and on to the upper's barrels
	public const string Explode = "press EXPLODE\nframes 40\n";
	/// <summary>
	/// Taps the upper group, then the barrel inside it, which opens the barrel part list.
	/// </summary>
	public const string ExplodeToBarrels = Explode + "tap Button_Upper_Mesh\nframes 30\ntap Button_Barrel_Mesh\nframes 40\n";
	const string ToExplode = MenuTests.ToHeroGun + Explode;
	const string ToBarrels = MenuTests.ToHeroGun + ExplodeToBarrels;

	/// <summary>
	/// Returns the first line that starts with start after leading whitespace, or an empty string
	/// if no line does.
	/// </summary>
	static string Line(string state, string start)
	{
		foreach (string line in state.Split('\n')) if (line.TrimStart().StartsWith(start)) return line;
		return "";
	}

	[Fact]
	public void TheExplodeViewDrillsIntoGroupsComesBackAndOpensPartSelect()
	{
		using (new Server())
		{
			// Four states: inside the upper group, back at the top, in the barrel list, and back
			// in the viewer after three BACKs.
			string output = Player.Run(Paths.NewFolder(), ToExplode + "tap Button_Upper_Mesh\nframes 30\nstate\npress BACK\nframes 30\nstate\n"
				+ "tap Button_Upper_Mesh\nframes 30\ntap Button_Barrel_Mesh\nframes 40\nstate\npress BACK\nframes 5\npress BACK\nframes 30\npress BACK\nframes 5\nstate\n");
			// The same barrel reports its mount as Barrel inside the group and as MNT_Barrel after
			// BACK.
			Assert.Contains("part 301 Barrel \"16in 5.56 NATO Mid-Length Barrel\" parent 201 at Barrel", Player.After(output, "state"));
			Assert.Contains("part 301 Barrel \"16in 5.56 NATO Mid-Length Barrel\" parent 201 at MNT_Barrel", Player.After(output, "state", 2));
			Assert.Contains("mode Explode Active", Player.After(output, "state", 2));
			Assert.Contains("mode PartSelect Active", Player.After(output, "state", 3));
			Assert.Contains("mode ModelViewer Active", Player.After(output, "state", 4));
		}
	}

	[Fact]
	public void ChoosingTheOtherStockOfTheEitherOrPairSwapsTheParts()
	{
		using (new Server())
		{
			// Picks the A2 stock, then the Precision stock, then opens the buffer tube list and
			// presses SELECT with no new pick.
			string output = Player.Run(Paths.NewFolder(), ToExplode + "tap Button_Lower_Mesh\nframes 30\ntap Button_Stock_Mesh\nframes 40\npress IMG_AR15_STK_A2\nframes 20\npress SELECT\nframes 20\nstate\n"
				+ "tap Button_Stock_Mesh\nframes 40\npress IMG_AR15_STK_Precision\nframes 20\npress SELECT\nframes 20\nstate\n"
				+ "tap Button_ReceiverExtension_Mesh\nframes 40\npress SELECT\nframes 20\nscreen\n");
			string state = Player.After(output, "state");
			// The A2 stock takes the buffer tube and sliding stock off, the other half of the
			// either-or pair.
			Assert.Contains("part 1301 Stock \"A2 Fixed Rifle Stock\" parent 101", state);
			Assert.DoesNotContain("ReceiverExtension", state);
			Assert.DoesNotContain("SlidingStock", state);
			// a stock whose catalogue finish is a camo attaches with it
			Assert.Contains("part 1302 Stock \"Polymer Works Fixed Precision Stock\" parent 101 at Stock finish AR15_STK_Precision_Mesh SWAP_Camo Camo_Woodland", Player.After(output, "state", 2));
			// the other button of the pair selected again unchanged leaves the tally at the gun's total
			Assert.Contains("\"$1978.99\"", Player.After(output, "screen"));
		}
	}

	[Fact]
	public void ChoosingABufferTubeInTheR700StockGroupReplacesTheStock()
	{
		using (new Server())
		{
			// First a buffer tube, which drops the fixed stock. Then two sliding stocks in turn,
			// the second replacing the first. Then a folding adapter and a stock on it, and
			// finally the adapter list selected unchanged.
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToR700HeroGun + Explode
				+ "tap Button_StockGroup_Mesh\nframes 30\ntap Button_ReceiverExtension_Mesh\nframes 40\npress IMG_R700_RE_MilSpec\nframes 20\npress SELECT\nframes 20\nstate\n"
				+ "tap Button_SlidingStock_Mesh\nframes 40\npress IMG_R700_SS_Carbine\nframes 20\npress SELECT\nframes 20\ntap Button_SlidingStock_Mesh\nframes 40\npress IMG_R700_SS_Adjustable\nframes 20\npress SELECT\nframes 20\nstate\n"
				+ "tap Button_StockAdapter_Mesh\nframes 40\npress IMG_R700_ADP_Folding\nframes 20\npress SELECT\nframes 30\ntap Button_AdapterStock_Mesh\nframes 40\npress IMG_R700_STK_Hunter\nframes 20\npress SELECT\nframes 30\nstate\n"
				+ "tap Button_StockAdapter_Mesh\nframes 40\npress SELECT\nframes 30\nscreen\n");
			string state = Player.After(output, "state");
			Assert.Contains("part 5601 ReceiverExtension", state);
			Assert.DoesNotContain("part 5501 Stock", state);
			Assert.Contains("part 5702 SlidingStock \"Polymer Works Adjustable Stock\" parent 5601", Player.After(output, "state", 2));
			Assert.DoesNotContain("part 5701", Player.After(output, "state", 2));
			// The hunter stock's parent is 5801 rather than the tube, 5601.
			Assert.Contains("part 5502 Stock \"Polymer Works Hunter Stock\" parent 5801", Player.After(output, "state", 3));
			// the adapter selected again unchanged leaves the tally at the gun's total
			Assert.Contains("\"$3407.99\"", Player.After(output, "screen"));
		}
	}

	[Fact]
	public void PartSelectListsSortsPreviewsAndAttachesWithConflictsMarked()
	{
		using (new Server())
		{
			// Screen one is the default order with a conflict icon. V, MSRP and ASCENDING change
			// the sort for screen two. Two clicks at the same point bracket screen three, which
			// hides the 11in barrel; the second click brings it back for the preview.
			string output = Player.Run(Paths.NewFolder(), ToBarrels + "screen\npress V\npress MSRP\npress ASCENDING\nscreen\nclick 307 111\nscreen\nclick 307 111\n"
				+ "press IMG_AR15_BBL_556_11\nframes 20\nstate\npress BACK\nscreen\npress NO\nframes 10\nstate\n"
				+ "tap Button_Barrel_Mesh\nframes 40\npress IMG_AR15_BBL_556_11\nframes 20\npress BACK\npress YES\nframes 10\nstate\n");
			string list = Player.After(output, "screen");
			Assert.True(list.IndexOf("[IMG_AR15_BBL_556_16]") < list.IndexOf("[IMG_AR15_BBL_556_11]"));
			Assert.Contains("[UI_Icon_Conflict]", list);
			string descending = Player.After(output, "screen", 2);
			Assert.True(descending.IndexOf("[IMG_AR15_BBL_556_11]") < descending.IndexOf("[IMG_AR15_BBL_556_16]"));
			Assert.DoesNotContain("[IMG_AR15_BBL_556_11]", Player.After(output, "screen", 3));
			// Previewing a conflicting barrel fits it to the gun, marked incompatible.
			Assert.Contains("part 302 Barrel \"11.5in 5.56 NATO Carbine Barrel\" parent 201 at MNT_Barrel incompatible", Player.After(output, "state"));
			// BACK with a preview pending asks to accept. NO keeps the 16in barrel, and on the
			// second pass YES keeps the 11in one along with its price.
			Assert.Contains("ACCEPT CHANGES?", Player.After(output, "screen", 4));
			Assert.Contains("part 301 Barrel", Player.After(output, "state", 2));
			Assert.Contains("part 302 Barrel", Player.After(output, "state", 3));
			Assert.Contains("msrp 2138.99", Player.After(output, "state", 3));
		}
	}

	[Fact]
	public void PartSelectPagesAListOfMoreThanFifty()
	{
		using (new Server())
		{
			// The magazine list is long enough to page. The first page has a next arrow and the
			// surplus magazine; the second has a previous arrow and no surplus magazine.
			string output = Player.Run(Paths.NewFolder(), ToExplode + "tap Button_Lower_Mesh\nframes 30\ntap Button_Magazine_Mesh\nframes 40\nscreen\npress UI_Arrow_Next\nframes 5\nscreen\n");
			string first = Player.After(output, "screen"), second = Player.After(output, "screen", 2);
			Assert.Contains("[UI_Arrow_Next]", first);
			Assert.Contains("[IMG_AR15_MAG_Surplus40]", first);
			Assert.DoesNotContain("[IMG_AR15_MAG_Surplus40]", second);
			Assert.Contains("[UI_Arrow_Prev]", second);
		}
	}

	[Fact]
	public void RemoveTakesAnOptionalPartOffTheGun()
	{
		using (new Server())
		{
			// After REMOVE, the tally on screen stays at the hero gun's price. SELECT then takes
			// the muzzle device off while the barrel stays.
			string output = Player.Run(Paths.NewFolder(), ToExplode + "tap Button_Upper_Mesh\nframes 30\ntap Button_MuzzleDevice_Mesh\nframes 40\npress REMOVE\nframes 10\nscreen\npress SELECT\nframes 10\nstate\n");
			Assert.Contains("\"$1849.99\"", Player.After(output, "screen"));
			Assert.DoesNotContain("MuzzleDevice", Player.After(output, "state"));
			Assert.Contains("part 301 Barrel", Player.After(output, "state"));
		}
	}

	[Fact]
	public void FiltersOnPriceAndMakerNarrowTheListAndStayTicked()
	{
		using (new Server())
		{
			// Filter rows sit at y 184, 245 and 368. A click at x 302 opens the field choices, at
			// 947 the values, and at 71 the row's tick box, which the third pass clears on two
			// rows.
			string output = Player.Run(Paths.NewFolder(), ToBarrels + "press FILTER\nclick 302 184\npress Price Max\nclick 947 184\npress 250.00\n"
				+ "click 302 245\npress Manufacturer\nclick 947 245\npress Ridgeline Arms\npress APPLY\nframes 3\nscreen\npress FILTER\nscreen\n"
				+ "click 71 184\nclick 71 245\npress APPLY\nframes 3\nscreen\n"
				+ "press BACK\nframes 5\ntap Button_MuzzleDevice_Mesh\nframes 40\npress FILTER\nclick 302 368\npress Thread Pitch\nclick 947 368\npress 1/2x28\npress APPLY\nframes 3\n"
				+ "press FILTER\nscreen\nclick 302 184\npress Price Min\nclick 947 184\npress 100.00\npress APPLY\nframes 3\nscreen\n");
			string narrowed = Player.After(output, "screen");
			// Price Max 250 together with the maker keeps the 16in barrel and drops the 11in one.
			Assert.Contains("[IMG_AR15_BBL_556_16]", narrowed);
			Assert.DoesNotContain("[IMG_AR15_BBL_556_11]", narrowed);
			string reopened = Player.After(output, "screen", 2);
			Assert.Contains("\"Price Max\"", reopened);
			Assert.Contains("\"250.00\"", reopened);
			Assert.Contains("\"Ridgeline Arms\"", reopened);
			Assert.Contains("\"X\"", reopened);
			Assert.Contains("[IMG_AR15_BBL_556_11]", Player.After(output, "screen", 3));
			// a filter on a metadata field (the muzzle devices' Thread Pitch, in their Type row) reopens ticked and the next APPLY keeps it
			Assert.Contains("Button       51   353    41    31 \"X\"", Player.After(output, "screen", 4));
			// The fourth APPLY is the one after Price Min is added, so its log must still carry
			// the Thread Pitch filter.
			Assert.Contains("adding filterField: ThreadPitch value: 1/2x28", Player.After(output, "press APPLY", 4));
			// a filter that matches nothing empties the list
			Assert.DoesNotContain("[IMG_AR15_MD_", Player.After(output, "screen", 5));
		}
	}

	[Fact]
	public void PartInfoShowsTheDetailsAndItsLinksOpen()
	{
		using (new Server())
		{
			// Covers a barrel's info, its gear locker and a dealer link, and BUY's dealer list,
			// then a bundle's info with its own gear locker.
			string output = Player.Run(Paths.NewFolder(), ToBarrels + "press INFO\nframes 10\nscreen\npress GEAR LOCKER\npress Dealer_GunsmithDepot\npress BACK\nframes 5\n"
				+ "press BUY\nscreen\npress Dealer_Frontier\npress CLOSE\n"
				+ "press BACK\nframes 30\ntap Button_Bundle_UpperReceiver_Mesh\nframes 40\npress IMG_AR15_Bundle_Upper11\nframes 20\npress INFO\nframes 10\npress GEAR LOCKER\n");
			string info = Player.After(output, "screen");
			Assert.Contains("\"16in 5.56 NATO Mid-Length Barrel\"", info);
			Assert.Contains("\"$229.99\"", info);
			Assert.Contains("\"Ridgeline Arms\"", info);
			// Weight prints as pounds and ounces, the ounces to two decimals.
			Assert.Contains("\"2 lbs 0.00 oz\"", info);
			Assert.Contains("\"Barrel Length\"", info);
			Assert.Contains("OpenURL https://www.ar15.com/gear-locker/gearLockerItem.html?i=4301", Player.After(output, "press GEAR LOCKER"));
			Assert.Contains("OpenURL https://gunsmithdepot.example/p/301", Player.After(output, "press Dealer_GunsmithDepot"));
			Assert.Contains("[Dealer_Frontier]", Player.After(output, "screen", 2));
			Assert.Contains("OpenURL https://frontier.example/item/301", Player.After(output, "press Dealer_Frontier"));
			// a bundle's gear locker after the part's opens the bundle's link alone
			string bundleLocker = Player.After(output, "press GEAR LOCKER", 2);
			Assert.Contains("OpenURL https://www.gearsite.example/gear-locker/gearLockerItem.html?i=0", bundleLocker);
			Assert.DoesNotContain("i=4301", bundleLocker);
		}
	}
}
