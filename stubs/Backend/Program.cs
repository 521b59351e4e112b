// Stand-in for the app's servers: one program serving every REST base URL under a prefix of its own, the sign-in service (/oidc) and the MQTT broker.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Backend;

/// <summary>How a path behaves: a collection listed as an array, or wrapped in an object, or read as its first match (One),
/// or a single document (Doc). Public ones are listed across users and readable without sign-in.</summary>
enum Kind { Coll, Wrap, One, Doc }

sealed record Shape(string Pattern, Kind Kind, bool Public = false, string Wrap = null, string Alias = null);

sealed class Req
{
    public HttpContext Http;
    public string Prefix, Path, User;
    public JsonNode Body;
    public string Method => Http.Request.Method;
    public string Full => Prefix + "/" + Path;
    public string[] Segs => Path.Split('/');
    public string Q(string k) => Http.Request.Query.TryGetValue(k, out var v) ? string.Join(",", v.ToArray()) : null;
}

static class Program
{
    internal static readonly Store Db = new();
    internal static Broker Mqtt;

    static readonly string[] Prefixes = { "trail", "search", "maint", "connectedvehicle", "messaging", "remoteoperations", "roles",
        "fcs", "routing", "elevation", "rcpsubscription", "etc", "eula", "factual", "yelp", "mapbox", "aeris" };

    /// <summary>The paths that differ from the default (a private collection); the first match wins.</summary>
    static readonly Shape[] Shapes =
    {
        new("trail/profile", Kind.Doc), new("trail/customerprofile", Kind.Doc), new("trail/rider", Kind.Doc),
        new("trail/appconfig", Kind.One, true), new("trail/eula", Kind.One, true), new("trail/eula/current", Kind.One, true, Alias: "trail/eula"),
        new("trail/community-policies", Kind.One, true),
        new("trail/community-policies/current", Kind.One, true, Alias: "trail/community-policies"),
        new("trail/model-health-specifications", Kind.One, true), new("trail/v3/vehicle-telemetry", Kind.One, true),
        new("trail/v1/vehicles/vin/*", Kind.Doc, true), new("trail/v1/servicebulletins/*", Kind.Doc, true), new("trail/v1/vehicles/*/warranty", Kind.Doc, true),
        new("trail/geofeatures/ride-condition", Kind.Coll, true), new("trail/v2/waypoints", Kind.Coll, true),
        new("trail/v1/trailsystems", Kind.Coll, true), new("trail/group-ride/group", Kind.Coll, true), new("trail/rider_group", Kind.Coll, true),
        new("trail/community-items", Kind.Coll, true, Alias: "trail/my-community-items"),
        new("trail/community-items/*/*", Kind.Doc), new("trail/group-ride/group/*/member", Kind.Doc), new("trail/group-ride/group/device-sharing", Kind.Doc),
        new("trail/group-ride/devices", Kind.Wrap, true, "devices"),
        new("trail/group-ride/device-profile", Kind.One, Alias: "trail/group-ride/device-profiles"),
        new("trail/equipment/specifications", Kind.Coll, true), new("trail/shares/reshare", Kind.Coll, Alias: "trail/shares"),
        new("trail/**/contents", Kind.Doc, true),
        new("connectedvehicle/api/v1/vehicle-settings/*/security", Kind.Doc, true),
        new("connectedvehicle/api/v1/vehicle-settings/*/ignition-security", Kind.Doc, true),
        new("connectedvehicle/api/v1/vehicle-settings/*/ignition-security/passcode", Kind.Doc, true),
        new("connectedvehicle/api/v1/vehicle-settings/*/ride", Kind.Doc, true),
        new("connectedvehicle/api/v1/vehicle-privacy-settings/*", Kind.Doc, true),
        new("connectedvehicle/api/v1/DeviceManagement/ota/*/operationinventory", Kind.Doc, true),
        new("connectedvehicle/api/v1/DeviceManagement/connected-devices/status", Kind.One, true, Alias: "connectedvehicle/api/v1/DeviceManagement/connected-devices"),
        new("connectedvehicle/api/v1/DeviceManagement/connected-devices/list", Kind.Coll, true, Alias: "connectedvehicle/api/v1/DeviceManagement/connected-devices"),
        new("roles/api/v1/vehicle-policies/vehicle-policy-settings", Kind.Doc), new("roles/api/v1/vehicle-policies", Kind.Coll),
        new("roles/api/v1/owner-grants", Kind.Coll), new("connectedvehicle/api/v1/active-alerts", Kind.Coll),
        new("fcs/api/v1/model-platforms", Kind.One, true),
        new("maint/api/v4/maintenance-schedules/*", Kind.Doc, true), new("maint/api/v4/maintenance-schedules/*/intervals/*", Kind.Doc, true),
        new("rcpsubscription/v1/subscriptions", Kind.Wrap, Wrap: "items"),
        new("etc/api/v1/wholegoods", Kind.One, true), new("etc/api/v1/errorcodes/**", Kind.Doc, true),
        new("trail/log", Kind.Coll, true),
    };

    /// <summary>Query keys that steer a list rather than name a field to match.</summary>
    static readonly string[] Steering = { "receivedAfter", "includeDeleted", "modifiedAfter", "lastModifiedDate", "deletionDate", "limit",
        "top", "page", "size", "count", "cached", "since", "start", "stop", "minutesSinceActive", "metersRadius", "latitude", "longitude",
        "lat", "lon", "radius", "boxWest", "boxSouth", "boxEast", "boxNorth", "search", "startDate", "query", "maxMessageCount",
        "messagesAfter", "maxMessageHistorySeconds", "updateOnly", "returnAllFailureReasons", "maxResults", "maxStandardResults", "poiTypes" };

    static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration.GetValue("Port", 5080)}");
        }
        var app = builder.Build();
        Mqtt = new Broker(app.Configuration.GetValue("Mqtt:Port", 1883));
        await Mqtt.StartAsync();
        _ = Ntp.Serve(app.Configuration.GetValue("Ntp:Port", 1123));
        Oidc.Map(app);
        Maps.Map(app);
        app.Map("/{prefix}/{**path}", Handle);
        await app.RunAsync();
    }

    static async Task<IResult> Handle(HttpContext http, string prefix, string path)
    {
        if (!Prefixes.Contains(prefix))
        {
            return Results.NotFound();
        }
        var r = new Req { Http = http, Prefix = prefix, Path = string.Join('/', (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries)), User = Oidc.UserOf(http) };
        r.Body = await ReadBody(http.Request);
        lock (Db.Gate)
        {
            if (r.Method == "PATCH" && r.Body is JsonArray ops)
            {
                var (shape, coll, id) = Resolve(r.Full);
                var old = shape.Kind == Kind.Doc ? Db.Find("#" + coll, (shape.Public ? "" : r.User) + "@" + r.Q("vin")) : id == null ? null : Db.Find(coll, id);
                var patched = Json.Patch(old?.Body, ops);
                if (!ops.OfType<JsonObject>().Any(o => string.Equals(Json.Str(o, "path"), "/lastModifiedDate", StringComparison.OrdinalIgnoreCase)))
                {
                    patched.Remove(patched.FirstOrDefault(p => string.Equals(p.Key, "lastModifiedDate", StringComparison.OrdinalIgnoreCase)).Key ?? "");
                }
                r.Body = patched;
                http.Request.Method = "PUT";
            }
            var compute = Compute.Routes.FirstOrDefault(c => c.Method == r.Method && Match(c.Pattern, r.Full));
            if (compute.Run != null)
            {
                return compute.Open || r.User != null ? compute.Run(r) : Results.Unauthorized();
            }
            return Rest(r);
        }
    }

    static async Task<JsonNode> ReadBody(HttpRequest q)
    {
        if (q.HasFormContentType)
        {
            var form = await q.ReadFormAsync();
            var o = new JsonObject();
            foreach (var f in form)
            {
                if (Parse(f.Value.ToString()) is JsonObject part)
                {
                    part.ToList().ForEach(p => { part.Remove(p.Key); o[p.Key] = p.Value; });
                }
                else
                {
                    o[f.Key] = f.Value.ToString();
                }
            }
            foreach (var file in form.Files)
            {
                o["fileName"] ??= file.FileName;
            }
            return o;
        }
        using var reader = new StreamReader(q.Body);
        return Parse(await reader.ReadToEndAsync());
    }

    static JsonNode Parse(string s)
    {
        try { return string.IsNullOrWhiteSpace(s) ? null : JsonNode.Parse(s); }
        catch (JsonException) { return null; }
    }

    /// <summary>Segment match; "*" is one segment, "**" any number of them.</summary>
    internal static bool Match(string pattern, string path) => Match(pattern.Split('/'), 0, path.Split('/'), 0);

    static bool Match(string[] p, int i, string[] s, int j)
    {
        if (i == p.Length) return j == s.Length;
        if (p[i] == "**") return Enumerable.Range(j, s.Length - j + 1).Any(k => Match(p, i + 1, s, k));
        return j < s.Length && (p[i] == "*" || string.Equals(p[i], s[j], StringComparison.OrdinalIgnoreCase)) && Match(p, i + 1, s, j + 1);
    }

    /// <summary>Finds how a path is served: its shape, the collection it names and the item id (null for the collection itself).</summary>
    static (Shape Shape, string Coll, string Id) Resolve(string full)
    {
        var shape = Shapes.FirstOrDefault(s => Match(s.Pattern, full));
        if (shape != null)
        {
            return (shape, shape.Alias ?? full, null);
        }
        var cut = full.LastIndexOf('/');
        var parent = full[..cut];
        var id = full[(cut + 1)..];
        shape = Shapes.FirstOrDefault(s => s.Kind != Kind.Doc && Match(s.Pattern, parent));
        if (shape != null)
        {
            return (shape, shape.Alias ?? parent, id);
        }
        var plain = new Shape(full, Kind.Coll);
        if (!Db.IsColl(full) && parent.Contains('/') && (Db.IsColl(parent) || Guid.TryParse(id, out _)))
        {
            return (plain, parent, id);
        }
        return (plain, full, null);
    }

    internal static bool Visible(Doc d, Req r, Shape s) => s.Public || d.Owner == r.User;

    internal static IResult Ok(JsonNode n, int status = 200) => Results.Content(Json.Text(n), "application/json", null, status);

    static IResult Rest(Req r)
    {
        var (shape, coll, id) = Resolve(r.Full);
        var read = r.Method == "GET";
        if (r.User == null && !(read && (shape.Public || id != null)))
        {
            return Results.Unauthorized();
        }
        if (shape.Kind == Kind.Doc)
        {
            return Single(r, shape, coll);
        }
        var body = r.Body as JsonObject;
        switch (r.Method)
        {
            case "GET" when id != null:
                var item = Db.Find(coll, id);
                return item == null || item.Deleted ? Results.NotFound() : Ok(item.Body);
            case "GET":
                var list = List(r, shape, coll).ToList();
                return shape.Kind switch
                {
                    Kind.One => list.Count == 0 ? Results.NotFound() : Ok(list[^1].Body),
                    Kind.Wrap => Ok(new JsonObject { [shape.Wrap] = Json.Array(list.Select(d => d.Body)) }),
                    _ => Ok(Json.Array(list.Select(d => d.Body))),
                };
            case "POST" when id == null && r.Body is JsonArray arr:
                if (arr.All(n => n is JsonValue))
                {
                    var keys = arr.Select(n => n.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    return Ok(Json.Array(List(r, shape, coll).Where(d => keys.Contains(d.Id) || keys.Contains(Json.Str(d.Body, "vin") ?? "")).Select(d => d.Body)));
                }
                return Ok(Json.Array(arr.OfType<JsonObject>().Select(o => Create(r, coll, o.DeepClone().AsObject()).Body)), 201);
            case "POST" when id == null:
                return Ok(Create(r, coll, body ?? new JsonObject()).Body, 201);
            case "POST" or "PUT" or "PATCH" when id != null || Json.Str(body, "id") != null:
                id ??= Json.Str(body, "id");
                var existed = Db.Find(coll, id) != null;
                return Ok(Db.Put(coll, id, body ?? new JsonObject(), r.User, r.Method == "PATCH").Body, existed ? 200 : 201);
            case "PUT" or "PATCH":
                var hits = List(r, shape, coll).Where(d => Owns(d, r)).ToList();
                if (hits.Count == 0)
                {
                    return body == null ? Results.NoContent() : Ok(Create(r, coll, body).Body, 201);
                }
                hits.ForEach(d => Db.Put(coll, d.Id, body?.DeepClone().AsObject() ?? new JsonObject(), r.User, true));
                return Ok(hits[0].Body);
            case "DELETE" when id != null:
                var gone = Db.Find(coll, id);
                return gone == null || gone.Deleted ? Results.NotFound() : Ok(Db.Delete(gone, r.Q("deletionDate")).Body);
            case "DELETE":
                var dels = List(r, shape, coll).Where(d => Owns(d, r)).ToList();
                dels.ForEach(d => Db.Delete(d, r.Q("deletionDate")));
                return dels.Count == 0 ? Results.NoContent() : Ok(dels[0].Body);
        }
        return Results.StatusCode(405);
    }

    static bool Owns(Doc d, Req r) => d.Owner == r.User;

    /// <summary>Stores a new item under its own id, or the Guid of the app's model (or of the model it wraps, as a ride its recording), else a new one.</summary>
    internal static Doc Create(Req r, string coll, JsonObject body) => Db.Put(coll, new[] { Json.Str(body, "id"), Json.Str(body, "guid") }
        .Concat(body.Select(p => Json.Str(p.Value as JsonObject, "guid")))
        .FirstOrDefault(k => k != null && k != Guid.Empty.ToString()) ?? Guid.NewGuid().ToString(), body, r.User);

    /// <summary>The items of a collection that the caller sees, after the synchroniser's filters and the query's field matches.</summary>
    internal static System.Collections.Generic.IEnumerable<Doc> List(Req r, Shape shape, string coll)
    {
        var after = Json.Date(r.Q("receivedAfter") ?? r.Q("modifiedAfter") ?? r.Q("lastModifiedDate") ?? "");
        var withDeleted = string.Equals(r.Q("includeDeleted"), "true", StringComparison.OrdinalIgnoreCase);
        var matches = r.Http.Request.Query.Where(q => !Steering.Contains(q.Key, StringComparer.OrdinalIgnoreCase)).ToList();
        var list = Db.In(coll).Where(d => Visible(d, r, shape) && (withDeleted || !d.Deleted) && (after == null || d.Received > after)
            && Json.Has(d.Body, r.Q("search") ?? r.Q("query"))
            && matches.All(q => Json.Get(d.Body, q.Key) == null || string.Equals(Json.Str(d.Body, q.Key), q.Value.ToString(), StringComparison.OrdinalIgnoreCase)));
        return int.TryParse(r.Q("limit") ?? r.Q("top"), out var n) ? list.TakeLast(n) : list;
    }

    /// <summary>A single document at its path: per user unless public, and per vehicle where the query names one.</summary>
    static IResult Single(Req r, Shape shape, string path)
    {
        var id = (shape.Public ? "" : r.User) + "@" + r.Q("vin");
        var doc = Db.Find("#" + path, id);
        switch (r.Method)
        {
            case "GET":
                return doc == null || doc.Deleted ? Results.NotFound() : Ok(doc.Body);
            case "DELETE":
                return doc == null ? Results.NotFound() : Ok(Db.Delete(doc, r.Q("deletionDate")).Body);
            default:
                var body = r.Body as JsonObject ?? new JsonObject { ["value"] = r.Body };
                if (r.Method != "PATCH")
                {
                    body.Remove("deletionDate");
                }
                return Ok(Db.Put("#" + path, id, body, r.User, r.Method == "PATCH" && doc != null && !doc.Deleted).Body, doc == null ? 201 : 200);
        }
    }
}
