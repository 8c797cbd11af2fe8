/*
 * Checks a platform's main menu and model viewer. Picking a platform downloads its catalogue and
 * builds the hero gun, and leaving the menu removes the gun, its explode groups and the room. A
 * scratch build loads the chosen caliber's gun, and the camera and statistics respond to input.
 * The route strings here are the starting points the other test classes build on.
 */
using System.Globalization;
using Xunit;

// J2, J7-J11: a platform's main menu (MainMenuMode), the hero gun, a scratch build, the model viewer, its camera and statistics.
public class MenuTests
{
	// from the start to the AR15 main menu with its catalogue downloaded and the hero gun built
	public const string ToAR15 = "frames 30\npress CLOSE\npress AR15\nframes 40\n";
	/// <summary>
	/// These are consts, so other classes can join them into their own const scripts at compile
	/// time.
	/// </summary>
	public const string ToHeroGun = ToAR15 + "press VIEW HERO GUN\nframes 3\n";
	public const string ToR700HeroGun = "frames 30\npress CLOSE\npress R700\nframes 40\npress VIEW HERO GUN\nframes 3\n";

	[Fact]
	public void PickingAPlatformDownloadsTheCatalogueAndBuildsTheHeroGun()
	{
		using (new Server())
		{
			string data = Paths.NewFolder();
			// The data folder is kept for a second run, which must reuse the downloaded catalogue.
			string output = Player.Run(data, ToAR15 + "state\nscreen\n");
			string state = Player.After(output, "state");
			Assert.DoesNotContain("Dynamic Text", Player.After(output, "screen"));
			Assert.Contains("mode MainMenu Active", state);
			Assert.Contains("hero HeroGun - Gunstruction AR15 Carbine", state);
			Assert.Contains("part 101 LowerReceiver \"RA-15 Forged Lower Receiver\" parent - ", state);
			Assert.Contains("part 301 Barrel \"16in 5.56 NATO Mid-Length Barrel\" parent 201 at MNT_Barrel", state);
			Assert.Contains("part 1201 SlidingStock \"Carbine Collapsible Stock\" parent 1101 at MNT_SlidingStock", state);
			Assert.Contains("part 1501 FlashLight \"Brightline WL-600 Weapon Light\" parent 401 at RAIL_PIC_RIGHT_030", state);
			Assert.Contains("/categories.html", output);

			string again = Player.Run(data, ToAR15 + "state\n");
			Assert.Contains("hero HeroGun - Gunstruction AR15 Carbine", Player.After(again, "state"));
			// Looks between the CategoryQuery log line and the categories.html request in the
			// platform step. If no CategoryQuery line is logged, the [1] index throws and the test
			// fails.
			Assert.DoesNotContain("Finished downloading", Player.After(again, "frames 40").Split("categories.html")[0].Split("[WebUtils] CategoryQuery")[1]);
		}
	}

	[Fact]
	public void APlatformWithNoDataEndsInAMessageThatCloses()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\npress AK\nframes 20\nscreen\npress CLOSE\nscreen\n");
			Assert.Contains("FAILED TO DOWNLOAD", Player.After(output, "screen"));
			Assert.DoesNotContain("FAILED TO DOWNLOAD", Player.After(output, "screen", 2));
			Assert.True(Player.Shows(Player.After(output, "screen", 2), "Button", "PLATFORMS"));
		}
	}

	[Fact]
	public void ExitMainMenuReturnsToThePlatformsAndDestroysTheGunsExplodeGroupsAndRoom()
	{
		using (new Server())
		{
			// The scene tree is listed before and after PLATFORMS. The gun, its explode groups and
			// ENV_Flat go, and ENV_GunRack is present.
			string output = Player.Run(Paths.NewFolder(), ToAR15 + "tree Gunstruction 2\npress PLATFORMS\nframes 20\nstate\ntree Gunstruction 2\n");
			Assert.Contains("ExplodeGroups_AR15", Player.After(output, "tree Gunstruction 2"));
			Assert.Contains("mode MainerMenu Active", Player.After(output, "state"));
			string tree = Player.After(output, "tree Gunstruction 2", 2);
			Assert.DoesNotContain("HeroGun", tree);
			Assert.DoesNotContain("ExplodeGroups_AR15", tree);
			Assert.DoesNotContain("ENV_Flat", tree);
			Assert.Contains("ENV_GunRack", tree);
		}
	}

	[Fact]
	public void TheHeroGunOpensInTheViewerWithItsPriceAndLeavingAsksFirst()
	{
		using (new Server())
		{
			// The ad spot opens a URL, and HOME asks first. NO stays in the viewer with its copy
			// of the hero gun, and HOME then YES returns to the menu.
			string output = Player.Run(Paths.NewFolder(), ToHeroGun + "screen\npress AdSpot_AR15_Frontier\npress HOME\nscreen\npress NO\nstate\npress HOME\npress YES\nframes 3\nstate\n");
			string screen = Player.After(output, "screen");
			Assert.Contains("\"$1849.99\"", screen);
			Assert.Contains("[AdSpot_AR15_Frontier]", screen);
			Assert.Contains("[Application] OpenURL", Player.After(output, "press AdSpot_AR15_Frontier"));
			Assert.Contains("ABANDON CURRENT BUILD?", Player.After(output, "screen", 2));
			Assert.Contains("mode ModelViewer Active", Player.After(output, "state"));
			Assert.Contains("gun HeroGun - Gunstruction AR15 Carbine_Copy msrp 1849.99", Player.After(output, "state"));
			Assert.Contains("mode MainMenu Active", Player.After(output, "state", 2));
		}
	}

	[Fact]
	public void AScratchBuildLoadsTheCalibersScratchGun()
	{
		using (new Server())
		{
			// Choosing .300 BLK before SCRATCH loads that caliber's gun: its parts are flagged
			// scratch and it has no muzzle device.
			string output = Player.Run(Paths.NewFolder(), ToAR15 + "press BUILD\npress BUILD OPTIONS\npress .300 BLK\npress SCRATCH\nframes 20\nstate\n");
			string state = Player.After(output, "state");
			Assert.Contains("mode ModelViewer Active", state);
			Assert.Contains("platform AR15 LowerReceiver cal300blk", state);
			Assert.Contains("part 391 Barrel \"Standard .300 BLK Barrel\" parent 290 at MNT_Barrel scratch", state);
			Assert.DoesNotContain("MuzzleDevice", state);

			// The R700 offers only .308 WIN, and pressing BUILD again closes the options. The
			// scratch gun's standard receiver is then swapped for an R7 in the explode view.
			output = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\npress R700\nframes 40\npress BUILD\npress BUILD OPTIONS\nscreen\npress BUILD\nscreen\n"
				+ "press BUILD\npress BUILD OPTIONS\npress .308 WIN\npress SCRATCH\nframes 20\nstate\n"
				+ ExplodeTests.Explode + "tap Button_Receiver_Mesh\nframes 40\npress IMG_R700_RCV_R7\nframes 20\npress SELECT\nframes 20\nstate\n");
			Assert.True(Player.Shows(Player.After(output, "screen"), "Button", ".308 WIN"));
			Assert.False(Player.Shows(Player.After(output, "screen"), "Button", ".22LR"));
			Assert.False(Player.Shows(Player.After(output, "screen", 2), "Button", ".308 WIN"));
			Assert.Contains("mode ModelViewer Active", Player.After(output, "state"));
			Assert.Contains("part 5090 Receiver \"Standard Receiver\"", Player.After(output, "state"));
			Assert.Contains("part 5001 Receiver \"Cascade R7 Short Action Receiver\" parent - at Receiver finish", Player.After(output, "state", 2));
		}
	}

	[Fact]
	public void DragPinchAndKeysMoveTheViewersCamera()
	{
		using (new Server())
		{
			// Each camera line holds two parenthesised triples. The checks compare the first
			// number of the first triple, and each triple as text.
			string output = Player.Run(Paths.NewFolder(), ToHeroGun + "state\npinch 512 384 300 100 10\nstate\ndrag 500 400 700 400 10\nstate\npinch 512 384 100 300 10\nstate\nkey LeftArrow 10\nstate\nkey Space\nstate\n");
			string start = Player.After(output, "state").Split("camera ")[1].Split('\n')[0];
			string zoomedOut = Player.After(output, "state", 2).Split("camera ")[1].Split('\n')[0];
			string orbited = Player.After(output, "state", 3).Split("camera ")[1].Split('\n')[0];
			string zoomed = Player.After(output, "state", 4).Split("camera ")[1].Split('\n')[0];
			string panned = Player.After(output, "state", 5).Split("camera ")[1].Split('\n')[0];
			string reset = Player.After(output, "state", 6).Split("camera ")[1].Split('\n')[0];
			// The first pinch lowers that first number. Dragging changes the second triple, and
			// the second pinch changes the first. LeftArrow keeps the second triple but moves the
			// first, and Space restores exactly the camera from before the arrow key.
			Assert.True(double.Parse(zoomedOut.Split(',')[0].TrimStart('('), CultureInfo.InvariantCulture) < double.Parse(start.Split(',')[0].TrimStart('('), CultureInfo.InvariantCulture));
			Assert.NotEqual(start.Split(") (")[1], orbited.Split(") (")[1]);
			Assert.NotEqual(orbited.Split(") (")[0], zoomed.Split(") (")[0]);
			Assert.Equal(zoomed.Split(") (")[1], panned.Split(") (")[1]);
			Assert.NotEqual(zoomed, panned);
			Assert.Equal(zoomed, reset);
		}
	}

	[Fact]
	public void StatisticsShowTheGunsFiguresAndItsParts()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), ToHeroGun + "press STATISTICS\nframes 2\nscreen\npress PART DETAIL\nscreen\n");
			string overview = Player.After(output, "screen");
			Assert.Contains("\"35.15 inches\"", overview);
			Assert.Contains("\"6 lbs 6.40 oz\"", overview);
			Assert.Contains("\"$1849.99\"", overview);
			Assert.Contains("\"13.10 inches\"", overview);
			string detail = Player.After(output, "screen", 2);
			Assert.Contains("\"16in 5.56 NATO Mid-Length Barrel\"", detail);
			// Part detail lists a part's metadata as Field: value lines, such as the barrel's
			// length.
			Assert.Contains("\"Barrel Length: 16\"", detail);
		}
	}
}
