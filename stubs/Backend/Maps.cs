// Stand-in for the app's servers: the offline map catalog and packs (served from the backend's maps folder) and the server log that the app posts to without sign-in.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Backend;

static class Maps
{
    /// <summary>GET trail/maps/[thirdparty/]catalog.json lists the packs in that folder of the maps store (setting "Maps", else ./maps):
    /// one pack per file, its code the file's name without extension; GET trail/maps/FILE gives the file. POST trail/log stores the entries.</summary>
    public static void Map(WebApplication app)
    {
        var store = Path.GetFullPath(app.Configuration["Maps"] ?? "maps");
        app.MapGet("/trail/maps/{**path}", (string path) =>
        {
            var full = Path.GetFullPath(Path.Combine(store, path ?? ""));
            if (!full.StartsWith(store, StringComparison.Ordinal))
            {
                return Results.NotFound();
            }
            if (Path.GetFileName(full) == "catalog.json")
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(full));
                var packs = dir.Exists ? dir.GetFiles().Where(f => f.Name != "catalog.json").OrderBy(f => f.Name) : Enumerable.Empty<FileInfo>();
                return Program.Ok(new JsonObject
                {
                    ["Version"] = dir.Exists ? dir.LastWriteTimeUtc.ToString("yyyyMMddHHmmss") : "0",
                    ["Packages"] = new JsonArray(packs.Select(f => (JsonNode)new JsonObject
                    {
                        ["PackageCode"] = Path.GetFileNameWithoutExtension(f.Name), ["File"] = f.Name, ["Size"] = f.Length, ["SkmSize"] = f.Length,
                        ["UnzipSize"] = f.Length, ["Type"] = 1,
                        ["Languages"] = new JsonArray(new JsonObject { ["TlName"] = Path.GetFileNameWithoutExtension(f.Name), ["LngCode"] = "en" }),
                    }).ToArray()),
                });
            }
            return File.Exists(full) ? Results.File(full, "application/octet-stream") : Results.NotFound();
        });
        app.MapPost("/trail/log", async (HttpContext h) =>
        {
            var body = JsonNode.Parse(await new StreamReader(h.Request.Body).ReadToEndAsync()) as JsonObject;
            var entries = (Json.Get(body, "entries") as JsonArray)?.OfType<JsonObject>().ToList() ?? new();
            lock (Program.Db.Gate)
            {
                return Program.Ok(Json.Array(entries.Select(e => Program.Db.Put("trail/log", Guid.NewGuid().ToString(), e.DeepClone().AsObject(), Oidc.UserOf(h)).Body)), 201);
            }
        });
    }
}
