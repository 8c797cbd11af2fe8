using Xunit;

// J28: an OEM partner's start (?oem=NAME in the page URL): its profile, logo, splash, tips and platforms, and its shop
// (the shop stand-in beside the server stand-in): prices and stock in part select, Buy Now and the backpack's checkout.
public class OEMTests
{
	const string Url = "--url";
	const string Partner = "http://localhost/gunstruction/index.html?oem=ridgeline";
	const string ToBarrels = ExplodeTests.ExplodeToBarrels;

	[Fact]
	public void APartnerStartShowsItsBrandPlatformsPricesAndStockAndBuysThroughItsShop()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), "frames 30\nscreen\npress AR15\nframes 2\nscreen\nframes 40\npress VIEW HERO GUN\nframes 3\n"
				+ "press BACKPACK\nframes 10\nscreen\npress CHECK OUT\nframes 5\npress BACK\nframes 10\n" + ToBarrels
				+ "press IMG_AR15_BBL_556_11\nframes 20\nscreen\npress BUY NOW\nframes 5\npress IMG_AR15_BBL_556_16\nframes 20\nscreen\npress BUY NOW\nframes 5\n", Url, Partner);
			string platforms = Player.After(output, "screen");
			Assert.Contains("[oem_ridgeline_logo]", platforms);
			Assert.Contains("[oem_ridgeline_splash]", platforms);
			Assert.True(Player.Shows(platforms, "Button", "AR15") && Player.Shows(platforms, "Button", "R700"));
			foreach (string hidden in new[] { "AR308", "AK", "T22", "GLOCK", "HK9X" }) Assert.False(Player.Shows(platforms, "Button", hidden));
			Assert.Contains("RIDGELINE TIP:", Player.After(output, "screen", 2));
			string cart = Player.After(output, "screen", 3);
			Assert.Contains("\"Ridgeline RA-15 Carbine\"", cart);
			Assert.Contains("\"$849.00\"", cart);
			Assert.Contains("\"In Stock\"", cart);
			Assert.Contains("[Application] OpenURL https://localhost:44380/checkout/cart/?products=5950", Player.After(output, "press CHECK OUT"));
			string outOfStock = Player.After(output, "screen", 4);
			Assert.Contains("\"$214.00\"", outOfStock);
			Assert.Contains("\"OUT OF STOCK\"", outOfStock);
			Assert.Contains("\"BUY NOW\" (disabled)", outOfStock);
			Assert.DoesNotContain("CreateCart", Player.After(output, "press BUY NOW"));
			string inStock = Player.After(output, "screen", 5);
			Assert.Contains("\"$189.50\"", inStock);
			Assert.DoesNotContain("OUT OF STOCK", inStock);
			Assert.Contains("[Application] OpenURL https://localhost:44380/checkout/cart/?products=5301", Player.After(output, "press BUY NOW", 2));
		}
	}

	[Fact]
	public void WithoutAPartnerOrWithAnUnknownOneNoShopShows()
	{
		using (new Server())
		{
			string output = Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + ToBarrels + "press IMG_AR15_BBL_556_11\nframes 20\nscreen\n");
			string select = Player.After(output, "screen");
			Assert.Contains("\"11.5in 5.56 NATO Carbine Barrel\"", select);
			Assert.DoesNotContain("BUY NOW", select);
			Assert.DoesNotContain("OUT OF STOCK", select);
			Assert.DoesNotContain("\"$214.00\"", select);
			Assert.DoesNotContain("/OEM/", output);
			Assert.DoesNotContain("MagentoService", output);

			string unknown = Player.Run(Paths.NewFolder(), "frames 30\npress CLOSE\nscreen\n", Url, "http://localhost/gunstruction/index.html?oem=nosuch");
			Assert.Contains("DownloadOEMProfile() : failed server call", unknown);
			Assert.True(Player.Shows(Player.After(unknown, "screen"), "Button", "AR308"));
			Assert.DoesNotContain("MagentoService", unknown);
		}
	}
}
