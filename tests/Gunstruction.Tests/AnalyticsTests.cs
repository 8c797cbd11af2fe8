using System.IO;
using System.Linq;
using Xunit;

// J29: the analytics events of part and bundle select and attach reach the server stand-in's analytics_dev.html.
public class AnalyticsTests
{
	[Fact]
	public void SelectingAndAttachingAPartAndABundleEachSendOneEvent()
	{
		using (Server server = new Server())
		{
			Player.Run(Paths.NewFolder(), MenuTests.ToHeroGun + "press EXPLODE\nframes 40\ntap Button_Upper_Mesh\nframes 30\ntap Button_Barrel_Mesh\nframes 40\n"
				+ "press IMG_AR15_BBL_556_11\nframes 20\npress SELECT\nframes 30\ntap Button_Bundle_UpperReceiver_Mesh\nframes 40\n"
				+ "press IMG_AR15_Bundle_Upper16\nframes 20\npress SELECT\nframes 30\n");
			string[] events = File.ReadAllLines(Path.Combine(server.Store, "analytics.log"))
				.Select(line => line.Split('\t')).Where(f => f[1] == "analytics_dev.html").Select(f => f[3] + " " + f[4]).ToArray();
			Assert.Equal(new[]
			{
				"part_selected {\"gun_type\":\"AR15\",\"part_id\":301}",
				"part_selected {\"gun_type\":\"AR15\",\"part_id\":302}",
				"part_attached {\"gun_type\":\"AR15\",\"part_id\":302}",
				"bundle_selected {\"gun_type\":\"AR15\",\"bundle_id\":40}",
				"bundle_attached {\"gun_type\":\"AR15\",\"bundle_id\":40}",
			}, events);
		}
	}
}
