// Stand-in for an OEM partner's shop: the Magento REST API that Magento.MagentoService calls, over https on this machine
// (https://localhost:<Shop:Port>, the Host of the OEM profiles in data/www/.../OEM), with a certificate made at start.
//   GET  /api/rest/products                         every product of data/shop/products.json, by entity_id
//   GET  /api/rest/products?...filter[1][in][n]=id  only the products of those entity_ids
//   GET  /api/rest/products/<id>                    the one product (404 when the shop has no such product)
//   POST /api/rest/cart                             (the profiles' ShoppingCartPath) the cart the game posts, {"Products":
//                                                   {"<id>": {"productId", "quantity"}}}: answers status, message and
//                                                   redirectUrl (the shop's cart page with the product ids), or a status
//                                                   other than 200 when a product is unknown or out of stock
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

static class Shop
{
	public static WebApplication Create(IConfiguration config, string data)
	{
		JsonObject products = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "shop", "products.json"))).AsObject();
		WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
		builder.WebHost.UseUrls("https://localhost:" + config.GetValue<int>("Shop:Port"));
		X509Certificate2 certificate = Certificate();
		builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
		WebApplication shop = builder.Build();

		shop.MapGet("/api/rest/products", (HttpContext context) =>
		{
			string[] ids = context.Request.Query.Where(q => q.Key.StartsWith("filter[1][in]")).Select(q => q.Value.ToString()).ToArray();
			JsonObject answer = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> p in products)
			{
				if (context.Request.Query.ContainsKey("filter[1][attribute]") && !ids.Contains(p.Key)) continue;
				answer[p.Key] = p.Value.DeepClone();
			}
			return Results.Text(answer.ToJsonString(), "application/json");
		});
		shop.MapGet("/api/rest/products/{id}", (string id) =>
			products.ContainsKey(id) ? Results.Text(products[id].ToJsonString(), "application/json") : Results.NotFound());
		shop.MapPost("/api/rest/cart", async (HttpContext context) =>
		{
			JsonObject cart = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())["Products"].AsObject();
			string[] missing = cart.Select(p => p.Key).Where(id => !products.ContainsKey(id) || (string)products[id]["is_in_stock"] != "1").ToArray();
			JsonObject answer = missing.Length > 0 || cart.Count == 0
				? new JsonObject { ["status"] = "409", ["message"] = "not available: " + string.Join(",", missing), ["redirectUrl"] = "" }
				: new JsonObject
				{
					["status"] = "200",
					["message"] = cart.Count + " products added to the cart",
					["redirectUrl"] = "https://" + context.Request.Host + "/checkout/cart/?products=" + string.Join(",", cart.Select(p => p.Key)),
				};
			return Results.Text(answer.ToJsonString(), "application/json");
		});
		return shop;
	}

	// a self-signed certificate for localhost, made afresh each start
	static X509Certificate2 Certificate()
	{
		using (RSA rsa = RSA.Create(2048))
		{
			CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
			names.AddDnsName("localhost");
			request.CertificateExtensions.Add(names.Build());
			using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
			{
				return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
			}
		}
	}
}
