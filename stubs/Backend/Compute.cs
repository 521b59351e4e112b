// Stand-in for the app's servers: the endpoints that compute their answer from what is stored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using static Backend.Program;

namespace Backend;

static class Compute
{
    const string Commands = "remoteoperations/api/v1/remote-operations", Dtc = "trail/v1/vehicle-diagnostic-trouble-codes";
    static readonly string[] Pending = { "Pending", "PendingKeyOn", "SentToVehicle", "Processing", "ProcessedOnDevice" };
    static readonly int[] KnownCodes = { 23, 4001, 4002, 4003 };

    /// <summary>Method, path pattern, whether it may be called without sign-in, and the handler.</summary>
    internal static readonly (string Method, string Pattern, bool Open, Func<Req, IResult> Run)[] Routes =
    {
        ("GET", "trail/vehicle/*/readings", false, r => Merge(Db.In(r.Full).Where(d => !d.Deleted)) is JsonObject o ? Ok(o) : Results.NoContent()),
        ("GET", "trail/events/search", true, r => Ok(Json.Array(Db.In("trail/events").Where(d => !d.Deleted && Json.Has(d.Body, r.Q("search")))
            .TakeLast(int.TryParse(r.Q("limit"), out var n) ? n : int.MaxValue).Select(d => d.Body)))),
        ("GET", "trail/community-items", true, r => Ok(Json.Array(Page(r, Feed(r))))),
        ("GET", "trail/**/contents", true, Contents),
        ("POST", "trail/v1/images/moderate", false, Image),
        ("GET", "trail/v1/images/*", true, r => Images.TryGetValue(r.Segs[2], out var b) ? Results.File(b, "image/jpeg") : Results.NotFound()),
        ("GET", "trail/community-items/*", true, r => Feed(r).FirstOrDefault(o => Json.Str(o, "id") == r.Segs[1]) is JsonObject o ? Ok(o) : Results.NotFound()),
        ("PUT", "trail/notification/*/notification/*", false, r => Db.Find("trail/notification", r.Segs[1]) is Doc d
            ? Ok(Db.Put(d.Coll, d.Id, new JsonObject { ["notificationStatus"] = r.Segs[3] }, r.User, true).Body) : Results.NotFound()),
        ("GET", "trail/place", true, Places), ("GET", "trail/place/standard", true, Places), ("GET", "search/place", true, Places),
        ("GET", "factual/t/places", true, Backend.Places.Factual), ("GET", "yelp/v2/search", true, Backend.Places.Yelp),
        ("GET", "mapbox/geocoding/v5/mapbox.places/*", true, Backend.Places.Geocode),
        ("GET", "aeris/observations/*", true, Weather.Latest), ("GET", "aeris/observations/archive/*", true, Weather.Archive),
        ("GET", "aeris/observations/summary/*", true, Weather.Summary),
        ("POST", "trail/v2/waypoints/public", true, r => Ok(Json.Array(Db.In("trail/v2/waypoints").Where(d => !d.Deleted).Select(d => d.Body)))),
        ("POST", "trail/geofeatures/ride-condition/multiple", true,
            r => Ok(Json.Array(Db.In("trail/geofeatures/ride-condition").Where(d => !d.Deleted).Select(d => d.Body)))),
        ("GET", "trail/shares/*/*/*", true, r => Db.FindAnywhere("trail", r.Segs[3]) is Doc d && !d.Deleted ? Ok(d.Body) : Results.NotFound()),
        ("POST", "trail/group-ride/status-item", false, Status),
        ("PUT", "trail/rider", false, Rider),
        ("PUT", "trail/group-ride/group/*/member", false, Join),
        ("POST", "trail/group-ride/messages", false, Send),
        ("DELETE", "trail/group-ride/group/*/member", false, r => Db.Find("#" + r.Full, r.User + "@") is Doc m && !m.Deleted
            && Db.Delete(m, null) != null ? Results.NoContent() : Results.NotFound()),
        ("PUT", "trail/community-items/*/likes", false, r => Vote(r, "like", r.Q("type"))),
        ("PUT", "trail/community-items/*/ratings", false, r => Vote(r, "rating", r.Q("rating"))),
        ("GET", "trail/group-ride/my-groups", false, r => Ok(Json.Array(MyGroups(r).Select(d => d.Body)))),
        ("GET", "trail/group-ride/messages", false, r => Ok(Room(r.Q("groupId"), r.Q("messagesAfter")))),
        ("GET", "trail/group-ride/messages-for-all-groups", false,
            r => Ok(new JsonArray(MyGroups(r).Select(g => (JsonNode)Room(g.Id, r.Q("messagesAfter"))).ToArray()))),
        ("POST", "search/search", true, r => Ok(Found(r, Searchable(r).Where(x => Json.Has(x.Doc.Body, Json.Str(r.Body as JsonObject, "searchText")))))),
        ("POST", "search/search/suggest", true, r => Ok(Found(r, Searchable(r).Where(x => Json.Has(x.Doc.Body, Json.Str(r.Body as JsonObject, "searchText")))))),
        ("POST", "search/search/retrieve", true, r => Ok(Found(r, Searchable(r).Where(x =>
            (Json.Get(r.Body as JsonObject, "id") as JsonArray)?.Any(i => i?.ToString() == x.Doc.Id) == true)))),
        ("GET", "search/experience", true, r => Ok(Json.Array(Searchable(r).Where(x => Json.Has(x.Doc.Body, r.Q("name"))).Select(x => Props(x.Doc, x.Type))))),
        ("POST", "routing/api/v1/routing/route", false, Route),
        ("PUT", "trail/v1/rides/*/images", false, RideImages),
        ("GET", "connectedvehicle/api/v1/Location", false, r => Ok(new JsonObject
            { ["vin"] = r.Q("vin"), ["locations"] = Locations(r.Q("vin"), int.TryParse(r.Q("count"), out var c) ? c : 1) })),
        ("GET", "connectedvehicle/api/v1/Location/location-history", false, History),
        ("POST", "connectedvehicle/api/v1/Location/multiple-vehicles", false, r => Ok(new JsonObject
        {
            ["responses"] = new JsonArray(Each(r).Select(q => (JsonNode)new JsonObject
                { ["vin"] = Json.Str(q, "vin"), ["locations"] = Locations(Json.Str(q, "vin"), (int)(Json.Num(q, "count") ?? 1)) }).ToArray())
        })),
        ("POST", "connectedvehicle/api/v1/vehicle-settings/ride/multiple-vehicles", false, r => Ok(Json.Array(Each(r).Select(q => Json.Str(q, "vin"))
            .Select(v => Db.Find($"#connectedvehicle/api/v1/vehicle-settings/{v}/ride", "@")).Where(d => d != null).Select(d => d.Body)))),
        ("POST", "connectedvehicle/api/v1/summaries/vehicle", false, r => Ok(new JsonArray(Each(r).Select(q => (JsonNode)Summary(Json.Str(q, "vin"))).ToArray()))),
        ("POST", "remoteoperations/api/v2/remote-operations", false, PostCommands),
        ("PATCH", Commands + "/*", false, UpdateCommand), ("PUT", Commands + "/*", false, UpdateCommand),
        ("GET", Commands, false, r => Ok(Json.Array(Db.In(Commands).Where(d => !d.Deleted && Json.Str(d.Body, "vin") == r.Q("vin")
                && (r.Q("code") == null || r.Q("code").Split(',').Contains(Json.Str(d.Body, "code")))
                && (r.Q("status") == null || r.Q("status").Split(',').Contains(Json.Str(d.Body, "status"), StringComparer.OrdinalIgnoreCase)))
            .Reverse().Take(int.TryParse(r.Q("top"), out var t) ? t : int.MaxValue).Select(d => d.Body)))),
        ("GET", "remoteoperations/api/v1/eligibility/*", false, r => Ok(Eligibility(r.Segs[3]))),
        ("GET", Dtc, false, r => Ok(Json.Array(Db.In(Dtc).Where(d => !d.Deleted && Json.Str(d.Body, "vin") == r.Q("vin")
                && (string.Equals(r.Q("viewDismissed"), "true", StringComparison.OrdinalIgnoreCase) || Json.Str(d.Body, "dismissedDate") == null)
                && (string.Equals(r.Q("viewRead"), "true", StringComparison.OrdinalIgnoreCase) || Json.Str(d.Body, "readDate") == null))
            .Select(d => d.Body)))),
        ("PUT", Dtc, false, r => Mark(r, "readDate")), ("PUT", Dtc + "/dismiss", false, r => Mark(r, "dismissedDate")),
        ("DELETE", "trail/v1/maintenance-records/*", false, r => (Db.Find("trail/v1/maintenance-records", r.Segs[2])
            ?? Db.Under("trail/v1/vehicles").FirstOrDefault(d => d.Id == r.Segs[2])) is Doc d && !d.Deleted ? Ok(Db.Delete(d, r.Q("deletionDate")).Body) : Results.NotFound()),
        ("POST", "messaging/contacts", false, r => Contact(r, null)), ("PUT", "messaging/contacts/*", false, r => Contact(r, r.Segs[1])),
    };

    /// <summary>Marks a vehicle's trouble codes (or the one named by id) read or dismissed now.</summary>
    static IResult Mark(Req r, string field)
    {
        foreach (var d in Db.In(Dtc).Where(d => Json.Str(d.Body, "vin") == r.Q("vin") && (r.Q("id") == null || d.Id == r.Q("id"))).ToList())
        {
            Db.Put(Dtc, d.Id, new JsonObject { [field] = Json.Now() }, r.User, true);
        }
        return Results.NoContent();
    }

    /// <summary>A check-in contact is refused (409) when another of the user's contacts has the same email or phone.</summary>
    static IResult Contact(Req r, string id)
    {
        const string coll = "messaging/contacts";
        var body = r.Body as JsonObject ?? new JsonObject();
        var others = Db.In(coll).Where(d => !d.Deleted && d.Owner == r.User && d.Id != (id ?? Json.Str(body, "id"))).ToList();
        bool Used(string k) => Json.Get(body, k) is JsonNode v && others.Any(d => JsonNode.DeepEquals(v, Json.Get(d.Body, k)));
        var (email, phone) = (Used("email"), Used("phone"));
        if (email || phone)
        {
            return Ok(new JsonObject { ["isEmailUsed"] = email, ["isPhoneUsed"] = phone }, 409);
        }
        return id == null ? Ok(Create(r, coll, body).Body, 201) : Ok(Db.Put(coll, id, body, r.User).Body);
    }

    static IEnumerable<JsonObject> Each(Req r) => (r.Body as JsonArray ?? new JsonArray()).Select(n => n as JsonObject ?? new JsonObject { ["vin"] = n?.ToString() });

    /// <summary>The latest value of each field over the given readings, oldest first.</summary>
    static JsonObject Merge(IEnumerable<Doc> docs)
    {
        JsonObject m = null;
        foreach (var d in docs)
        {
            m ??= new JsonObject();
            foreach (var p in d.Body.Where(p => p.Value != null))
            {
                m[p.Key] = p.Value.DeepClone();
            }
        }
        return m;
    }

    static IEnumerable<Doc> Located(string vin) => Readings(vin).Where(d => Json.Num(d.Body, "lat") != null);

    static IEnumerable<Doc> Readings(string vin) => Db.Under("trail").Where(d => Match("trail/vehicle/*/readings", d.Coll) && !d.Deleted
        && string.Equals(Json.Str(d.Body, "vin"), vin, StringComparison.OrdinalIgnoreCase))
        .OrderBy(d => Json.Date(Json.Str(d.Body, "time") ?? "") ?? d.Received);

    /// <summary>Sets a ride's images to the image Guids sent and answers with the ride's recording.</summary>
    static IResult RideImages(Req r)
    {
        if (Db.Find("trail/v1/rides", r.Segs[2]) is not Doc d || d.Owner != r.User || Json.Get(d.Body, "rideRecording") is not JsonObject ride)
        {
            return Results.NotFound();
        }
        ride.Where(p => p.Key.Equals("images", StringComparison.OrdinalIgnoreCase)).Select(p => p.Key).ToList().ForEach(k => ride.Remove(k));
        ride["Images"] = new JsonArray(((r.Body as JsonArray) ?? new JsonArray()).Select(g => (JsonNode)new JsonObject { ["Guid"] = g?.DeepClone() }).ToArray());
        return Ok(ride);
    }

    static JsonObject Location(Doc d) => new()
    {
        ["latitude"] = Json.Num(d.Body, "lat"), ["longitude"] = Json.Num(d.Body, "lon"), ["bearing"] = (int)(Json.Num(d.Body, "bearing", "heading") ?? 0),
        ["time"] = Json.Str(d.Body, "time") ?? d.Received.ToString("O"),
    };

    /// <summary>A vehicle's locations, newest first, from the readings posted for it.</summary>
    static JsonArray Locations(string vin, int count) => new(Located(vin).Reverse().Take(Math.Max(count, 1)).Select(d => (JsonNode)Location(d)).ToArray());

    static IResult History(Req r)
    {
        var from = Json.Date(r.Q("start") ?? "") ?? DateTime.MinValue;
        var to = Json.Date(r.Q("stop") ?? "") ?? DateTime.MaxValue;
        var list = Located(r.Q("vin")).Select(Location).Where(l => Json.Date(Json.Str(l, "time")) is DateTime t && t >= from && t <= to).ToList();
        return Ok(new JsonObject { ["vin"] = r.Q("vin"), ["locations"] = new JsonArray(list.ToArray()), ["records"] = list.Count, ["size"] = list.Count, ["page"] = 1 });
    }

    static JsonObject Summary(string vin)
    {
        JsonNode Doc(string path) => Db.Find("#connectedvehicle/api/v1/" + path, "@") is Doc d && !d.Deleted ? d.Body.DeepClone() : null;
        var s = new JsonObject
        {
            ["vin"] = vin, ["rideSettings"] = Doc($"vehicle-settings/{vin}/ride"), ["privacySettings"] = Doc($"vehicle-privacy-settings/{vin}"),
            ["locationSecuritySettings"] = Doc($"vehicle-settings/{vin}/security"), ["ignitionSecurity"] = Doc($"vehicle-settings/{vin}/ignition-security"),
            ["telemetry"] = Merge(Readings(vin)),
            ["latestLocation"] = Locations(vin, 1).FirstOrDefault()?.DeepClone(),
            ["activeAlert"] = Db.In("connectedvehicle/api/v1/active-alerts").LastOrDefault(d => !d.Deleted && Json.Str(d.Body, "vin") == vin)?.Body.DeepClone(),
        };
        foreach (var k in s.Where(p => p.Value == null).Select(p => p.Key).ToList())
        {
            s.Remove(k);
        }
        return s;
    }

    static IResult Places(Req r)
    {
        double? Q(string k) => double.TryParse(r.Q(k), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
        var (lat, lon, radius) = (Q("latitude"), Q("longitude"), Q("metersRadius") ?? double.MaxValue);
        return Ok(new JsonObject { ["type"] = "FeatureCollection", ["features"] = Json.Array(StoredPlaces(lat, lon, radius).Select(d => d.Body)) });
    }

    /// <summary>The places stored (trail/place) within the radius of a position, or all of them where no position is given.</summary>
    internal static IEnumerable<Doc> StoredPlaces(double? lat, double? lon, double radius) => Db.In("trail/place").Where(d => !d.Deleted && (lat == null || lon == null
        || (Point(d.Body) is (double y, double x) && Meters(lat.Value, lon.Value, y, x) <= radius)));

    /// <summary>A document's position: a GeoJSON point geometry, or latitude/longitude fields.</summary>
    internal static (double, double)? Point(JsonObject o)
    {
        if (Json.Get(o, "geometry") is JsonObject g && Json.Get(g, "coordinates") is JsonArray c && c.Count >= 2 && c[0] is JsonValue)
        {
            return ((double)c[1], (double)c[0]);
        }
        var lat = Json.Num(o, "latitude", "lat");
        var lon = Json.Num(o, "longitude", "lon", "lng");
        return lat != null && lon != null ? (lat.Value, lon.Value) : null;
    }

    internal static double Meters(double lat1, double lon1, double lat2, double lon2)
    {
        double R(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
        return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
    }

    /// <summary>The route through the given points: one straight off-trail segment per requested leg.</summary>
    static IResult Route(Req r)
    {
        var legs = (Json.Get(r.Body as JsonObject, "segments") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(s =>
        {
            double V(string k) => Json.Num(s, k) ?? 0;
            var length = Meters(V("startLatitude"), V("startLongitude"), V("endLatitude"), V("endLongitude"));
            return (JsonNode)new JsonObject
            {
                ["type"] = "Feature",
                ["geometry"] = new JsonObject
                {
                    ["type"] = "LineString",
                    ["coordinates"] = new JsonArray(new JsonArray(V("startLongitude"), V("startLatitude")), new JsonArray(V("endLongitude"), V("endLatitude"))),
                },
                ["properties"] = new JsonObject { ["segmentType"] = "OffTrail", ["distance"] = length },
            };
        });
        return Ok(new JsonObject { ["results"] = new JsonArray(new JsonObject { ["type"] = "FeatureCollection", ["features"] = new JsonArray(legs.ToArray()) }) });
    }

    /// <summary>A device's group-ride status is kept (one per device) and the others' statuses since receivedAfter come back.</summary>
    static IResult Status(Req r)
    {
        const string coll = "trail/group-ride/status-item";
        var since = Json.Date(r.Q("receivedAfter") ?? "") ?? DateTime.MinValue;
        var body = r.Body as JsonObject ?? new JsonObject();
        var mine = Db.Put(coll, Json.Str(body, "deviceId") ?? r.User, body, r.User);
        return Ok(new JsonObject { ["updates"] = Json.Array(Db.In(coll).Where(d => d != mine && !d.Deleted && d.Received > since).Select(d => d.Body)) });
    }

    /// <summary>Keeps the rider's position (one per user) with the rider's id and e-mail as the sign-in service knows them, and answers it with the other
    /// riders' last ones as NearbyRiders, within radius metres when above 0.</summary>
    static IResult Rider(Req r)
    {
        var body = r.Body as JsonObject ?? new JsonObject();
        foreach (var (key, value) in new[] { ("Id", Oidc.RiderId(r.User)), ("Guid", Oidc.RiderId(r.User)), ("Email", Oidc.Email(r.User)) })
        {
            body[body.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Key ?? key] = value;
        }
        var mine = Db.Put("#trail/rider", r.User + "@", body, r.User);
        var radius = double.TryParse(r.Q("radius"), NumberStyles.Float, CultureInfo.InvariantCulture, out var m) ? m : 0;
        var here = Point(Json.Get(mine.Body, "location") as JsonObject);
        var near = Db.In(mine.Coll).Where(d => d != mine && !d.Deleted && (radius <= 0
            || here is (double lat, double lon) && Point(Json.Get(d.Body, "location") as JsonObject) is (double y, double x) && Meters(lat, lon, y, x) <= radius));
        var answer = mine.Body.DeepClone().AsObject();
        answer["NearbyRiders"] = Json.Array(near.Select(d => d.Body));
        return Ok(answer);
    }

    static readonly Dictionary<string, byte[]> Images = new();

    /// <summary>Keeps an uploaded picture (the form's file) and answers its model with the address it is served from.</summary>
    static IResult Image(Req r)
    {
        if (r.Http.Request.Form.Files.FirstOrDefault() is not IFormFile file)
        {
            return Results.BadRequest();
        }
        using var bytes = new System.IO.MemoryStream();
        file.OpenReadStream().CopyTo(bytes);
        var id = r.Q("id") ?? Guid.NewGuid().ToString();
        Images[id] = bytes.ToArray();
        var url = $"{r.Http.Request.Scheme}://{r.Http.Request.Host}/trail/v1/images/{id}";
        var body = new JsonObject { ["imageUrl"] = url, ["thumbnailUrl"] = url, ["timestamp"] = r.Q("timestamp"), ["lat"] = r.Q("lat"), ["lon"] = r.Q("lon") };
        return Ok(Db.Put("trail/v1/images", id, body, r.User).Body, 201);
    }

    static readonly string[] Linked = { "waypoint", "plannedRide", "trackedRide", "geofence", "collection", "event" };

    /// <summary>The content key of an item's entityType, sent as the enum's number or name.</summary>
    static string LinkKey(JsonObject item) => Json.Str(item, "entityType") is string t
        ? int.TryParse(t, out var n) ? Linked.ElementAtOrDefault(n - 1) : Linked.FirstOrDefault(k => string.Equals(k, t, StringComparison.OrdinalIgnoreCase)) : null;

    /// <summary>The community feed, newest first: the riders' posts (my-community-items) as feed items, each with the entity it links.</summary>
    static IEnumerable<JsonObject> Feed(Req r) => List(r, new Shape("trail/community-items", Kind.Coll, true), "trail/my-community-items").Reverse().Select(d =>
    {
        var o = d.Body.DeepClone().AsObject();
        void Fill(string k, string v) { if (Json.Get(o, k) == null) o[k] = v; }
        Fill("appSku", r.Http.Request.Headers["Ext-Sku"].ToString());
        Fill("riderId", d.Owner);
        Fill("sharedByName", d.Owner);
        var link = Json.Get(o, "linkedItem") as JsonObject;
        if (Json.Get(o, "content") == null && LinkKey(link) is string key && Db.FindAnywhere("trail", Json.Str(link, "id")) is Doc e && !e.Deleted)
        {
            o["content"] = new JsonObject { [key] = e.Body.DeepClone() };
        }
        return o;
    });

    /// <summary>A collection's or event's contents (named by the id before "contents"): the entities its items name, one list per kind.</summary>
    static IResult Contents(Req r)
    {
        if (Db.FindAnywhere("trail", r.Segs[^2]) is not Doc c || c.Deleted)
        {
            return Results.NotFound();
        }
        var o = new JsonObject();
        foreach (var item in (Json.Get(c.Body, "items") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
        {
            if (LinkKey(item) is string key && Db.FindAnywhere("trail", Json.Str(item, "id")) is Doc e && !e.Deleted)
            {
                ((o[key + "s"] ??= new JsonArray()) as JsonArray).Add(e.Body.DeepClone());
            }
        }
        return Ok(o);
    }

    /// <summary>The page (from 1) of the given size, when both are asked for.</summary>
    static IEnumerable<JsonObject> Page(Req r, IEnumerable<JsonObject> all) =>
        int.TryParse(r.Q("page"), out var p) && int.TryParse(r.Q("size"), out var z) ? all.Skip((p - 1) * z).Take(z) : all;

    /// <summary>Keeps the user's like or rating of a community item and answers the item's community content counted over all users.</summary>
    static IResult Vote(Req r, string kind, string value)
    {
        var id = r.Segs[1];
        var votes = $"trail/community-items/{id}/votes";
        var mine = Db.Put(votes, r.User, new JsonObject { [kind] = value }, r.User, true).Body;
        var all = Db.In(votes).Select(d => d.Body).ToList();
        var stars = all.Select(v => (int?)Json.Num(v, "rating")).Where(v => v is >= 1 and <= 5).Select(v => v.Value).ToList();
        var ratings = new JsonObject { ["tot"] = stars.Count, ["avg"] = stars.Count == 0 ? 0 : stars.Average() };
        for (var i = 1; i <= 5; i++)
        {
            ratings["ct" + i] = stars.Count(s => s == i);
        }
        var likes = all.Select(v => Json.Str(v, "like")).Where(l => l != null).GroupBy(l => l)
            .Select(g => (JsonNode)new JsonObject { ["type"] = g.Key, ["count"] = g.Count() });
        var content = new JsonObject { ["ratings"] = ratings, ["likeCounts"] = new JsonArray(likes.ToArray()) };
        if (Db.Find("trail/my-community-items", id) is Doc item)
        {
            Db.Put(item.Coll, id, new JsonObject { ["communityContent"] = content.DeepClone() }, item.Owner, true);
        }
        ratings["myRating"] = (int?)Json.Num(mine, "rating") ?? 0;
        content["myLikeType"] = Json.Str(mine, "like");
        return Ok(content);
    }

    /// <summary>Joins the caller to a group: a private one asks for its passcode, or its id as the invitation code.</summary>
    static IResult Join(Req r)
    {
        var body = r.Body as JsonObject ?? new JsonObject();
        if (Db.Find("trail/group-ride/group", r.Segs[2]) is not Doc g || g.Deleted)
        {
            return Results.NotFound();
        }
        if (Json.Str(g.Body, "isPrivate") == "true" && Json.Str(g.Body, "passcode") != Json.Str(body, "passcode")
            && !string.Equals(Json.Str(body, "invideCode"), g.Id, StringComparison.OrdinalIgnoreCase))
        {
            return Results.Unauthorized();
        }
        Db.Put("#" + r.Full, r.User + "@", body, r.User);
        return Results.NoContent();
    }

    /// <summary>Keeps each message the app sends as one message of its group's room, from the sending device.</summary>
    static IResult Send(Req r)
    {
        var body = r.Body as JsonObject;
        foreach (var m in (Json.Get(body, "messages") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(m => m.DeepClone().AsObject()))
        {
            m["groupId"] = Json.Str(body, "groupdId");
            m["fromSenderId"] = Json.Str(body, "deviceId");
            m["lat"] = Json.Num(m, "latitude") ?? 0;
            m["lon"] = Json.Num(m, "longitude") ?? 0;
            m["receivedAt"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Db.Put("trail/group-ride/messages", Json.Str(m, "messageId") ?? Guid.NewGuid().ToString(), m, r.User);
        }
        return Results.NoContent();
    }

    static IEnumerable<Doc> MyGroups(Req r) => Db.In("trail/group-ride/group").Where(g => !g.Deleted
        && (g.Owner == r.User || Db.Find($"#trail/group-ride/group/{g.Id}/member", r.User + "@") is Doc m && !m.Deleted));

    static JsonObject Room(string groupId, string after)
    {
        var since = Json.Date(after ?? "") ?? DateTime.MinValue;
        var messages = Db.In("trail/group-ride/messages").Where(d => !d.Deleted && d.Received > since
            && string.Equals(Json.Str(d.Body, "groupId"), groupId, StringComparison.OrdinalIgnoreCase));
        return new JsonObject { ["groupId"] = groupId, ["nextMessagesAfter"] = Json.Now(), ["messages"] = Json.Array(messages.Select(d => d.Body)) };
    }

    /// <summary>What search sees: the caller's own documents and the public ones, with the result type their collection stands for.</summary>
    static IEnumerable<(Doc Doc, string Type)> Searchable(Req r)
    {
        var types = (Json.Get(r.Body as JsonObject, "types") as JsonArray)?.Select(t => t?.ToString()).ToList();
        var type = Json.Str(r.Body as JsonObject, "type");
        foreach (var d in Db.Under("trail").Where(d => !d.Deleted))
        {
            var kind = d.Coll switch
            {
                "trail/geofeatures/geofence" => "Area",
                "trail/geofeatures/planned-ride" or "trail/v2/planned-rides" => "PlannedRide",
                "trail/collections" => "Collection",
                "trail/v2/waypoints" => "PublicWaypoint",
                "trail/v1/trailsystems" => "TrailSystem",
                "trail/place" => "Poi",
                var c when c.Contains("dealer") => "Dealer",
                var c when c.Contains("waypoint") => "Waypoint",
                var c when c.EndsWith("rides") || c.Contains("recording") => "TrackedRide",
                _ => null,
            };
            var open = kind is "PublicWaypoint" or "TrailSystem" or "Poi" or "Dealer";
            if (kind != null && (open || d.Owner == r.User) && (types == null || types.Count == 0 || types.Contains(kind, StringComparer.OrdinalIgnoreCase))
                && (type == null || string.Equals(type, kind, StringComparison.OrdinalIgnoreCase)))
            {
                yield return (d, kind);
            }
        }
    }

    static JsonObject Props(Doc d, string type)
    {
        var p = (Json.Str(d.Body, "type") == "Feature" && Json.Get(d.Body, "properties") is JsonObject inner ? inner : d.Body).DeepClone().AsObject();
        p["id"] ??= d.Id;
        p["resultType"] = type;
        p["searchType"] = type;
        return p;
    }

    static JsonObject Found(Req r, IEnumerable<(Doc Doc, string Type)> hits)
    {
        var limit = (int?)Json.Num(r.Body as JsonObject, "limit") is int n && n > 0 ? n : 5;
        var features = hits.Take(limit).Select(x => (JsonNode)new JsonObject
        {
            ["type"] = "Feature",
            ["geometry"] = Point(x.Doc.Body) is (double lat, double lon) ? new JsonObject { ["type"] = "Point", ["coordinates"] = new JsonArray(lon, lat) } : null,
            ["properties"] = Props(x.Doc, x.Type),
        });
        return new JsonObject
        {
            ["sessionId"] = Json.Str(r.Body as JsonObject, "sessionId") ?? Guid.NewGuid().ToString(),
            ["results"] = new JsonObject { ["type"] = "FeatureCollection", ["features"] = new JsonArray(features.ToArray()) },
        };
    }

    /// <summary>Each posted command is stored as pending and its update published on the vehicle's topics.</summary>
    static IResult PostCommands(Req r)
    {
        var made = Each(r).Select(q =>
        {
            var props = new JsonObject();
            foreach (var p in q.Where(p => p.Key is not ("vin" or "code" or "startDate")))
            {
                props[p.Key] = p.Value is JsonValue v ? v.ToString() : p.Value?.ToJsonString();
            }
            var code = Json.Str(q, "code");
            var cmd = new JsonObject
            {
                ["vin"] = Json.Str(q, "vin"), ["code"] = int.TryParse(code, out var c) ? c : 0, ["status"] = "Pending", ["enabled"] = true,
                ["priority"] = "Normal", ["startDate"] = Json.Str(q, "startDate") ?? Json.Now(), ["modificationDate"] = Json.Now(),
                ["issuedBy"] = r.User, ["properties"] = props,
            };
            return Create(r, Commands, cmd);
        }).ToList();
        made.ForEach(Publish);
        return Ok(Json.Array(made.Select(d => d.Body)), 201);
    }

    static IResult UpdateCommand(Req r)
    {
        if (Db.Find(Commands, r.Segs[3]) is not Doc d || r.Body is not JsonObject body)
        {
            return Results.NotFound();
        }
        body["modificationDate"] = Json.Now();
        Db.Put(Commands, d.Id, body, r.User, true);
        Publish(d);
        return Ok(d.Body);
    }

    static void Publish(Doc cmd)
    {
        var vin = Json.Str(cmd.Body, "vin");
        Mqtt.Publish($"vin/{vin}/rc/upd", Json.Text(cmd.Body));
        Mqtt.Publish($"vin/{vin}/rc/elg", Json.Text(Eligibility(vin)));
    }

    /// <summary>A code is eligible unless a command of that code is still pending for the vehicle.</summary>
    static JsonObject Eligibility(string vin)
    {
        var cmds = Db.In(Commands).Where(d => !d.Deleted && Json.Str(d.Body, "vin") == vin).ToList();
        var codes = KnownCodes.Select(c => c.ToString()).Union(cmds.Select(d => Json.Str(d.Body, "code")));
        return new JsonObject
        {
            ["vin"] = vin,
            ["codeEligibilities"] = new JsonArray(codes.Select(code =>
            {
                var busy = cmds.LastOrDefault(d => Json.Str(d.Body, "code") == code && Pending.Contains(Json.Str(d.Body, "status"), StringComparer.OrdinalIgnoreCase));
                var reasons = new JsonArray();
                if (busy != null)
                {
                    reasons.Add(new JsonObject { ["key"] = "LastExecutionDate", ["thresholdDate"] = Json.Str(busy.Body, "creationDate") });
                }
                return (JsonNode)new JsonObject { ["code"] = code, ["isEligible"] = busy == null, ["ineligibleReasons"] = reasons };
            }).ToArray()),
        };
    }
}
