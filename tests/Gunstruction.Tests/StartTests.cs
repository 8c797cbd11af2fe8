using System.IO;
using Xunit;

// J1, J3, J4, J5: the start and the platform menu (MainerMenuMode), run from the host example against the server stand-in.
public class StartTests
{
	[Fact]
	public void StartShowsThePlatformMenuAndLoadsTheUserOfTheSignInCheck()
	{
		using (new Server("--User:Id=42", "--User:Name=Tester"))
		{
			string output = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\nscreen\nstate\npress AR15\nframes 4\nscreen\n");
			Assert.Contains("[FontManager] PrepareFonts()", output);
			Assert.Contains("[MainerMenuMode] Enter()", output);
			Assert.Contains("[SceneManager] LoadTipTextFromXML() - 2 tips for HK9X", output);
			string screen = Player.After(output, "screen");
			foreach (string platform in new[] { "AR15", "AR308", "AK", "T22", "R700", "GLOCK", "HK9X" }) Assert.Contains("\"" + platform + "\"", screen);
			Assert.Contains("user 42 Tester", Player.After(output, "state"));
			// The second screen, taken after AR15 is pressed, shows that platform's tip.
			Assert.Contains("AR15 TIP:", Player.After(output, "screen", 2));
		}
		using (new Server())
		{
			// With no user configured, the state shows user 0 with an empty name in the free
			// edition.
			Assert.Contains("user 0  free True", Player.After(Player.Run(Paths.NewFolder(), "frames 30\nstate\n"), "state"));
		}
	}

	[Fact]
	public void WithTheServerDownTheFailureMessageCanBeClosed()
	{
		// No server is started here, so the download fails.
		string output = Player.Run(Paths.NewFolder(), "frames 10\nscreen\npress CLOSE\nscreen\n");
		Assert.Contains("FAILED TO DOWNLOAD", Player.After(output, "screen"));
		Assert.DoesNotContain("FAILED TO DOWNLOAD", Player.After(output, "screen", 2));
		Assert.Contains("Button", Player.After(output, "screen", 2));
	}

	[Fact]
	public void ClearCacheAsksFirstAndOnYesDropsTheCachedQueries()
	{
		using (new Server())
		{
			string data = Paths.NewFolder();
			// Preferences are tab-separated keys and values; cached_queries lists the cached keys,
			// each ended by a semicolon.
			File.WriteAllText(Path.Combine(data, "PlayerPrefs.txt"), "cached_queries\t1_AR15_categories;\n1_AR15_categories\tH4sIAAAAAAAAA\n");
			string output = Player.Run(data, "frames 30\npress CLOSE\npress CLEAR CACHE\npress NO\nscreen\npress CLEAR CACHE\npress YES\nscreen\n");
			Assert.DoesNotContain("Clearing Cache", Player.After(output, "press NO"));
			Assert.Contains("Cache Cleared", Player.After(output, "screen", 2));
			string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt"));
			// Clearing raises the modifier to 1 and removes the cached entry.
			Assert.Contains("clearCacheModifier\t1", prefs);
			Assert.DoesNotContain("1_AR15_categories", prefs);
		}
	}

	[Fact]
	public void UpgradeAndRestoreAreAnsweredUnpaidAndTheFreeEditionStays()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\npress UPGRADE\npress RESTORE PURCHASES\nstate\n");
			Assert.Contains("[GoogleIAB] purchaseProduct net.gunstruction.full.fullupgrade: not paid", output);
			Assert.Contains("[GoogleIAB] queryInventory", output);
			Assert.Contains("free True", Player.After(output, "state"));
		}
	}

	[Fact]
	public void NewsOpensAndClosesAndTheInAppMessageShowsOnce()
	{
		using (new Server())
		{
			string data = Paths.NewFolder();
			// The first CLOSE removes the welcome message and the second the one under it; the
			// second run reuses the data folder, so the message is not shown again.
			string output = Player.Run(data, "frames 30\nscreen\npress CLOSE\npress CLOSE\npress NEWS\nframes 3\nscreen\npress CLOSE\nscreen\n");
			Assert.Contains("WELCOME TO GUNSTRUCTION", Player.After(output, "screen"));
			string news = Player.After(output, "screen", 2);
			Assert.Contains("NEW THIS MONTH", news);
			Assert.Contains("[HeadsUp_News]", news);
			Assert.DoesNotContain("NEW THIS MONTH", Player.After(output, "screen", 3));
			Assert.DoesNotContain("WELCOME TO GUNSTRUCTION", Player.Run(data, "frames 30\nscreen\n"));
		}
	}

	[Fact]
	public void TheMenuCameraMovesToItsNextShotAfterItsInterval()
	{
		using (new Server())
		{
			// Eleven seconds is long enough for the camera to reach its next shot.
			string output = Player.Run(Paths.NewFolder(), "frames 30\nstate\nwait 11\nstate\n");
			Assert.Contains("camera (-60.0, 15.0, 0.0)", Player.After(output, "state"));
			Assert.Contains("camera (-45.0, 10.0, 35.0)", Player.After(output, "state", 2));
		}
	}
}
