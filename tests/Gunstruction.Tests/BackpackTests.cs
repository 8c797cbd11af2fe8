using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// J6, J24-J26: the backpack (BackpackMode): save the gun to a slot and share it, load it back, open a shared link, the
// current gun's cart and the owned parts.
public class BackpackTests
{
	const string SignedIn = "--User:Id=42";
	const string Tester = "--User:Name=Tester";

	// from the hero gun in the viewer into the backpack's saved-guns tab
	const string ToSavedGuns = MenuTests.ToHeroGun + "press BACKPACK\nframes 5\npress SAVED GUNS\n";

	// names slot 1 (the first empty slot's field) and saves the gun there
	const string SaveMyCarbine = "press - EMPTY -\ntype My Carbine\nkey Return\nframes 10\n";

	// the cart rows at the default 1024x768 screen: the barrel's OWNED, the flashlight's and the handguard's REMOVE and the bundle's PAID
	const string OwnBarrel = "click 512 249\n";
	const string RemoveFlashlight = "click 604 629\n";
	const string RemoveHandguard = "click 604 318\n";
	/// <summary>
	/// Types 1500 into the bundle's paid field and commits it with Return. The cart then expects
	/// $1500.00 in place of the total.
	/// </summary>
	const string PayForBundle = "click 839 146\ntype 1500\nkey Return\n";

	// pastes a shared link into the platform menu's link field
	static string Paste(string link)
	{
		return "frames 30\npress CLOSE\npress OPEN SHARED LINK\nclick 512 556\ntype " + link + "\nframes 80\n";
	}

	/// <summary>
	/// Takes the 36 upper-case hex-and-dash characters after the first ?guid= in the text, or an
	/// empty string when there is no match.
	/// </summary>
	static string Guid(string text)
	{
		return Regex.Match(text, "\\?guid=([0-9A-F-]{36})").Groups[1].Value;
	}

	[Fact]
	public void SavingToASlotStoresTheGunShowsItsLinkAndAsksBeforeOverwriting()
	{
		using (Server server = new Server(SignedIn, Tester))
		{
			// After the first save, the same slot, now named My Carbine, is picked again and
			// renamed. The second screen must show the overwrite prompt, and the Return that
			// follows must send no SaveGunQuery.
			string output = Player.Run(Paths.NewFolder(), ToSavedGuns + SaveMyCarbine + "screen\npress CLOSE\npress My Carbine\ntype Carbine Two\nkey Return\nframes 5\nscreen\n");
			string saved = Player.After(output, "screen");
			Assert.True(Player.Shows(saved, "Label", "My Carbine"));
			Assert.Contains("SAVE SUCCESSFUL", saved);
			string guid = Guid(saved);
			Assert.NotEqual("", guid);
			// The slot file lives at users/<user id>/1/1.xml. Its part line must keep the
			// flashlight's parent, category, mount point and bundle.
			string slot = File.ReadAllText(Path.Combine(server.Store, "users", "42", "1", "1.xml"));
			Assert.Contains("index=\"1\" name=\"My Carbine\"", slot);
			Assert.Contains("<GUID>" + guid + "</GUID>", slot);
			Assert.Contains("<Part index=\"14\" id=\"1501\" parentPartIndex=\"5\" parentPartCategoryId=\"4\" mountPoint=\"RAIL_PIC_RIGHT_030\" bundleId=\"20\" />", slot);
			Assert.True(File.Exists(Path.Combine(server.Store, "guns", guid + ".xml")));
			Assert.Contains("OVERWRITE SAVED GUN?", Player.After(output, "screen", 2));
			Assert.DoesNotContain("SaveGunQuery", Player.After(output, "key Return", 2));
		}
	}

	[Fact]
	public void LoadingSlotOneRebuildsTheSavedGun()
	{
		using (new Server(SignedIn, Tester))
		{
			// Saves the gun, removes the flashlight from the cart and applies, then goes home and
			// loads slot 1. The first state lacks the flashlight and the second has it back; GET
			// SHARE LINK then saves the loaded gun again.
			string output = Player.Run(Paths.NewFolder(), ToSavedGuns + SaveMyCarbine + "press CLOSE\npress CURRENT GUN\nframes 2\n" + RemoveFlashlight +
				"press APPLY\nframes 5\npress BACK\nframes 3\nstate\npress HOME\npress YES\nframes 5\npress LOAD\npress My Carbine\nframes 30\nstate\n" +
				"press BACKPACK\nframes 5\npress SAVED GUNS\npress GET SHARE LINK\nframes 10\n");
			Assert.DoesNotContain("part 1501", Player.After(output, "state"));
			string state = Player.After(output, "state", 2);
			Assert.Contains("mode ModelViewer Active", state);
			Assert.Contains("part 1201 SlidingStock \"Carbine Collapsible Stock\" parent 1101 at MNT_SlidingStock", state);
			Assert.Contains("part 1501 FlashLight \"Brightline WL-600 Weapon Light\" parent 401 at RAIL_PIC_RIGHT_030", state);
			// the loaded gun saves the same fields as the gun saved: parts, parents, mount points, colours, bundles
			string first = Regex.Match(Player.After(output, "key Return"), "SaveGunQuery: .*(gunType=.*)").Groups[1].Value;
			string again = Regex.Match(Player.After(output, "press GET SHARE LINK"), "SaveGunQuery: .*(gunType=.*)").Groups[1].Value;
			Assert.Contains("partColorId_012=2", first);
			Assert.Contains("mountPoint_014=RAIL_PIC_RIGHT_030&partBundleId_014=20", first);
			Assert.Equal(first, again);
		}
	}

	[Fact]
	public void PastingASharedLinkOnThePlatformMenuLoadsItsPlatformAndGun()
	{
		using (new Server())
		{
			// a link to a gun the server doesn't have ends in the failure message, and the platform picked next loads its own hero gun
			string shared = Player.Run(Paths.NewFolder(), Paste("http://localhost/gunstruction/?guid=01234567-89AB-CDEF-0123-456789ABCDEF") + "screen\n" +
				MenuTests.ToR700HeroGun + "state\npress BACKPACK\nframes 5\npress SAVED GUNS\npress GET SHARE LINK\nframes 10\nscreen\n");
			Assert.Contains("FAILED TO DOWNLOAD", Player.After(shared, "screen"));
			Assert.Contains("gun HeroGun - Gunstruction R700 Precision Rifle_Copy", Player.After(shared, "state"));
			// The GUID shown for the R700 hero gun is pasted in a second run with a new data
			// folder, so the gun can only come from the server.
			string link = "http://localhost/gunstruction/?guid=" + Guid(Player.After(shared, "screen", 2));
			string output = Player.Run(Paths.NewFolder(), Paste(link) + "state\n");
			Assert.Contains("sharedGunType.html", output);
			string state = Player.After(output, "state");
			Assert.Contains("mode ModelViewer Active", state);
			Assert.Contains("platform R700 Receiver cal308Win", state);
			Assert.Contains("gun Shared Gun msrp 2999.99 bundles 1", state);
			Assert.Contains("part 5501 Stock \"Cascade PRS Fixed Stock\" parent 5401 at MNT_Stock", state);
		}
	}

	[Fact]
	public void TheCartTakesOwnedPartsAPricePaidAndRemovalsAndTheOwnedPartsComeBackNextStart()
	{
		using (Server server = new Server(SignedIn, Tester))
		{
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press BACKPACK\nframes 5\nscreen\n" + OwnBarrel + PayForBundle + RemoveFlashlight +
				"screen\npress APPLY\nframes 5\nstate\n");
			string cart = Player.After(output, "screen");
			Assert.True(Player.Shows(cart, "Button", "Gunstruction AR15 Carbine"));
			Assert.True(Player.Shows(cart, "Button", "16in 5.56 NATO Mid-Length Barrel"));
			// Both labels first show the gun's total. After the changes, the lower one shows the
			// 1500 paid.
			Assert.Contains("Label       655   131   123    31 \"$1849.99\"", cart);
			Assert.Contains("Label       461   660   123    31 \"$1849.99\"", cart);
			Assert.Contains("ToggleButton: BackpackRow_Owned_3", output);
			Assert.Contains("ToggleButton: BackpackRow_Remove_14", output);
			string changed = Player.After(output, "screen", 2);
			Assert.Contains("Label       461   660   123    31 \"$1500.00\"", changed);
			// This X covers the point OwnBarrel clicked, so it is the barrel's ticked owned
			// toggle.
			Assert.Contains("Button      471   234    82    31 \"X\"", changed);
			Assert.DoesNotContain("part 1501", Player.After(output, "state"));
			// Owned parts go to owned.xml in the user's folder. The next run, with a fresh data
			// folder, still lists the barrel with its X.
			Assert.Contains("<Part id=\"301\" />", File.ReadAllText(Path.Combine(server.Store, "users", "42", "owned.xml")));

			string next = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press BACKPACK\nframes 5\npress OWNED PARTS\nscreen\n");
			string owned = Player.After(next, "screen");
			Assert.True(Player.Shows(owned, "Button", "16in 5.56 NATO Mid-Length Barrel"));
			Assert.True(Player.Shows(owned, "Button", "X"));
		}
	}

	[Fact]
	public void SignedOutTheViewerHasNoSaveAndSavingToASlotIsRefused()
	{
		using (Server server = new Server())
		{
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "screen\npress BACKPACK\nframes 5\npress SAVED GUNS\n" + SaveMyCarbine + "screen\n");
			// Signed out, the viewer has no SAVE button, and a slot save ends in a message with no
			// query sent and no guns folder made.
			Assert.False(Player.Shows(Player.After(output, "screen"), "Button", "SAVE"));
			Assert.Contains("YOU MUST BE LOGGED IN", Player.After(output, "screen", 2));
			Assert.DoesNotContain("SaveGunQuery", output);
			Assert.False(Directory.Exists(Path.Combine(server.Store, "guns")));
		}
	}

	[Fact]
	public void AnsweringTheApplyPromptOpensTheTabAskedFor()
	{
		using (new Server(SignedIn, Tester))
		{
			// Switching tab with an unapplied cart change raises the prompt. YES applies and shows
			// owned parts, whose listing has no TOTAL MSRP.
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press BACKPACK\nframes 5\n" + OwnBarrel + "press OWNED PARTS\nscreen\npress YES\nframes 5\nscreen\n");
			Assert.Contains("Apply Changes?", Player.After(output, "screen"));
			string owned = Player.After(output, "screen", 2);
			Assert.DoesNotContain("TOTAL MSRP", owned);
			Assert.Contains("Button       51   131   410    31 \"16in 5.56 NATO Mid-Length Barrel\"", owned);

			// the tab waits for the prompt on the handguard's attachments: NO keeps them, YES takes them off
			string removal = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press BACKPACK\nframes 5\n" + RemoveHandguard + "press OWNED PARTS\npress YES\nframes 2\npress NO\nframes 5\nstate\n"
				+ "press CURRENT GUN\nframes 2\n" + RemoveHandguard + "press OWNED PARTS\npress YES\nframes 2\npress YES\nframes 5\nstate\n");
			// Any exception printed in either pass fails the test.
			Assert.DoesNotContain("Exception", removal);
			Assert.Contains("part 1501 FlashLight", Player.After(removal, "state"));
			Assert.DoesNotContain("part 1501", Player.After(removal, "state", 2));
		}
	}
}
