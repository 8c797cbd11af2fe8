using Xunit;

// J20-J22: the model viewer's paint, animation, aim-down-sight and modular-part modes.
public class ViewerModesTests
{
	const string Upper = "tap 002_201_RA-15 Flat-Top Upper Receiver\n";

	// the line of one part in a state listing
	static string Part(string state, string id)
	{
		// The trailing space stops id 101 from matching a line for a longer id that starts with
		// 101.
		foreach (string line in state.Split('\n')) if (line.StartsWith("  part " + id + " ")) return line;
		// Empty when the part is absent, so any Contains on it fails.
		return "";
	}

	[Fact]
	public void PaintColoursCamosErasesAndExplodesTheGun()
	{
		using (new Server())
		{
			// colours: Flat Dark Earth is the second swatch; camos: Woodland the first; the swatch panel's camo slider spans 635-840 px
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press PAINT\nframes 3\npress COLORS\nclick 174 606\nscreen\n" + Upper + "state\n" +
				"tap 013_1401_Lumen LX-2 Micro Red Dot\nstate\nwait 1.5\nstate\n" +
				"press CAMO\nclick 92 606\npress APPLY TO ALL\nframes 2\nstate\nclick 800 507\nframes 2\nstate\n" +
				"press ERASE\n" + Upper + "state\npress ERASE ALL\nstate\npress EXPLODE\nwait 3\nstate\n");
			Assert.Contains("\"Ceramite Flat Dark Earth\"", Player.After(output, "screen"));
			string painted = Player.After(output, "state");
			// Only the tapped upper takes Flat Dark Earth; part 101 keeps its 0.050 grey.
			Assert.Contains("SWAP_Diffuse RGBA(0.660, 0.550, 0.400, 1.000)", Part(painted, "201"));
			Assert.Contains("SWAP_Diffuse RGBA(0.050, 0.050, 0.050, 1.000)", Part(painted, "101"));
			// The red dot first shows an incompatible finish; after 1.5 s it is back on its own
			// mesh in white.
			Assert.Contains(" incompatible finish Holograph_FUBAR_LowRes", Part(Player.After(output, "state", 2), "1401"));
			Assert.Contains("at RAIL_PIC_TOP_010 finish ACC_RD_LX2_Mesh SWAP_Diffuse RGBA(1.000, 1.000, 1.000, 1.000)", Part(Player.After(output, "state", 3), "1401"));

			string camo = Player.After(output, "state", 4);
			// APPLY TO ALL reaches 101 and 1501, yet the red dot keeps a plain diffuse; moving the
			// slider then raises the spread from 2.25 to 3.3.
			Assert.Contains("SWAP_Camo Camo_Woodland spread 2.25", Part(camo, "101"));
			Assert.Contains("SWAP_Camo Camo_Woodland spread 2.25", Part(camo, "1501"));
			Assert.Contains("SWAP_Diffuse", Part(camo, "1401"));
			Assert.Contains("SWAP_Camo Camo_Woodland spread 3.3", Part(Player.After(output, "state", 5), "101"));

			string erased = Player.After(output, "state", 6);
			// ERASE resets only the tapped upper; 101 keeps its camo until ERASE ALL.
			Assert.Contains("SWAP_Diffuse RGBA(0.050, 0.050, 0.050, 1.000)", Part(erased, "201"));
			Assert.Contains("Camo_Woodland", Part(erased, "101"));
			Assert.Contains("SWAP_Diffuse RGBA(0.050, 0.050, 0.050, 1.000)", Part(Player.After(output, "state", 7), "101"));
			string exploded = Player.After(output, "state", 8);
			// Exploding the gun keeps each part's parent and mount.
			Assert.Contains("parent 201 at Barrel finish", Part(exploded, "301"));
			Assert.Contains("parent 1101 at SlidingStock finish", Part(exploded, "1201"));

			output = Player.Run(Paths.NewFolder(), MenuTests.ToR700HeroGun + "press PAINT\nframes 3\npress COLORS\nclick 174 606\ntap R700_CHS_Precision_Mesh\npress EXPLODE\nwait 3\nstate\n");
			Assert.Contains("parent 5001 at Chassis finish R700_CHS_Precision_Mesh SWAP_Diffuse RGBA(0.660, 0.550, 0.400, 1.000)", Part(Player.After(output, "state"), "5401"));
		}
	}

	[Fact]
	public void AnimationModePlaysATappedPartsNextClipThenTheOneAfter()
	{
		using (new Server())
		{
			const string stock = "tap 012_1201_Carbine Collapsible Stock\nstate\n";
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press ANIMATE\nframes 2\nstate\n" + stock + "wait 1\nstate\n" + stock + "press BACK\nframes 2\nstate\n");
			// Entering the mode names the next clip without playing it; each tap plays that clip
			// and moves on to the other one.
			Assert.Contains("finish Holograph_Animated_LowRes Transparent/Diffuse RGBA(1.000, 1.000, 1.000, 1.000) animation Stock_Extend", Part(Player.After(output, "state"), "1201"));
			Assert.EndsWith("animation Stock_Collapse playing", Part(Player.After(output, "state", 2), "1201"));
			Assert.EndsWith("animation Stock_Collapse", Part(Player.After(output, "state", 3), "1201"));
			Assert.EndsWith("animation Stock_Extend playing", Part(Player.After(output, "state", 4), "1201"));
			string back = Player.After(output, "state", 5);
			Assert.Contains("mode ModelViewer Active", back);
			// BACK puts the stock's own mesh finish back.
			Assert.Contains("finish AR15_SS_Carbine_Mesh SWAP_Diffuse", Part(back, "1201"));

			output = Player.Run(Paths.NewFolder(), MenuTests.ToR700HeroGun + "press ANIMATE\nframes 2\ntap R700_BLT_R7_Mesh\nstate\n");
			Assert.EndsWith("animation Bolt_Close playing", Part(Player.After(output, "state"), "5201"));
		}
	}

	[Fact]
	public void AimDownSightMovesTheCameraToTheSightAndModularPartModeLoadsItsScene()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press AIM\nframes 30\nstate\npress BACK\nframes 3\nstate\n" +
				"press MODULAR\nframes 2\nstate\nscreen\npress BACK\nframes 2\nstate\n");
			string aim = Player.After(output, "state");
			Assert.Contains("mode AimDownSight Active", aim);
			Assert.Contains("camera (0.0, 3.5, 16.0) (0.0, 180.0, 0.0) fov 30", aim);
			Assert.Contains("mode ModelViewer Active", Player.After(output, "state", 2));
			// Leaving aim mode restores the viewer's camera and its fov of 40.
			Assert.Contains("camera (-49.0, 7.0, -0.0) (8.1, 90.0, 0.0) fov 40", Player.After(output, "state", 2));
			Assert.Contains("mode ModularPart Active", Player.After(output, "state", 3));
			Assert.True(Player.Shows(Player.After(output, "screen"), "Button", "BACK"));
			Assert.Contains("mode ModelViewer Active", Player.After(output, "state", 4));
		}
	}
}
