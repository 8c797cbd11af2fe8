// Stand-in for the game's server (http://localhost/gunstruction/): serves the files of its data folder as they are,
// answers the sign-in check with the user of its settings (or none), appends each analytics event to a file, and
// answers the catalogue scripts from data/catalogue (Catalogue.cs) and the save scripts from its store (SavedGuns.cs).
// Beside it, in the same process, runs the OEM shop stand-in (Shop.cs).
// Settings (appsettings.json or --Name=value): Urls, Data (the data folder, copied beside the program), Store (where what is sent is kept),
// User:Id and User:Name (0 and empty: nobody signed in), Shop:Port (the shop's https port on localhost).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
WebApplication app = builder.Build();
IConfiguration config = app.Configuration;

string data = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, config["Data"] ?? "data"));
string store = string.IsNullOrEmpty(config["Store"]) ? Path.Combine(Path.GetTempPath(), "GunstructionServer") : Path.GetFullPath(config["Store"]);
Directory.CreateDirectory(store);
string www = Path.Combine(data, "www");
string catalogue = Path.Combine(data, "catalogue");
const string core = "core/fewifowenfoe/nfweionfo/";
string prefabs = Path.Combine(www, core + "Prefabs/Android/8_0");

app.MapGet("/gunstruction/lib/jobs/ixtadorAuthCheckApi.html", () =>
{
	int id = config.GetValue<int>("User:Id");
	string name = config["User:Name"] ?? "";
	return Results.Text("<arfgsiAPI><userID>" + id + "</userID><userName>" + WebUtility.HtmlEncode(name) + "</userName></arfgsiAPI>", "text/xml");
});

app.MapMethods("/gunstruction/{**path}", new[] { "GET", "POST" }, async (HttpContext context, string path) =>
{
	IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
	string name = Path.GetFileName(path);
	if (name.StartsWith("analytics") && name.EndsWith(".html"))
	{
		string line = DateTime.UtcNow.ToString("o") + "\t" + name + "\t" + form["user_id"] + "\t" + form["event_type"] + "\t" + form["meta"];
		lock (store) File.AppendAllText(Path.Combine(store, "analytics.log"), line + Environment.NewLine);
		return Results.Text("OK");
	}
	if (path.StartsWith(core + "Scripts/Android/8_0/"))
	{
		IResult answer = Catalogue.Answer(catalogue, prefabs, name, form) ?? SavedGuns.Answer(store, name, form);
		if (answer != null) return answer;
	}
	string file = Path.GetFullPath(Path.Combine(www, path));
	if (!file.StartsWith(www) || !File.Exists(file)) return Results.NotFound();
	return Results.File(file, ContentType(file));
});

// the shop listens before the game's server answers, so a game that finds the server finds the shop too
WebApplication shop = Shop.Create(config, data);
await shop.StartAsync();
await app.RunAsync();
await shop.StopAsync();

static string ContentType(string file)
{
	switch (Path.GetExtension(file).ToLowerInvariant())
	{
		case ".xml": return "text/xml";
		case ".png": return "image/png";
		case ".jpg": return "image/jpeg";
		case ".json": return "application/json";
		default: return "application/octet-stream";
	}
}
