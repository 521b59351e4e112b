// Stand-in for the outside place servers the app calls by host: Factual's and Yelp's place search and Mapbox's geocoding, answered from the places stored on this backend (trail/place).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using static Backend.Program;

namespace Backend;

static class Places
{
    /// <summary>A stored place's category (its poiCategory) and what Factual's category ids and Yelp's category filters call it.</summary>
    static readonly (string Category, int[] FactualIds, string[] YelpFilters)[] Categories =
    {
        ("food", new[] { 338 }, new[] { "food" }), ("fuel", new[] { 417 }, new[] { "servicestations" }),
        ("lodging", new[] { 432 }, new[] { "hotels" }), ("medical", new[] { 70, 71, 74 }, new[] { "emergencyrooms", "urgent_care" }),
    };

    /// <summary>A place's own fields: a feature's properties, or the document itself.</summary>
    static JsonObject Props(Doc d) => Json.Get(d.Body, "properties") as JsonObject ?? d.Body;

    static string Address(Doc d, string key) => Json.Str(Json.Get(Props(d), "address") as JsonObject, key);

    static IEnumerable<(string Category, int[] FactualIds, string[] YelpFilters)> CategoriesOf(Doc d)
    {
        var own = Json.Get(Props(d), "poiCategory") is JsonArray a ? a.Select(c => c?.ToString()) : new[] { Json.Str(Props(d), "poiCategory") };
        return Categories.Where(c => own.Contains(c.Category, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>The stored places inside the box between two corners (given in any order): those within the radius of its
    /// middle that reaches its corners, and inside its edges.</summary>
    static IEnumerable<(Doc Doc, double Lat, double Lon)> InBox(double lat1, double lon1, double lat2, double lon2)
    {
        var (midLat, midLon) = ((lat1 + lat2) / 2, (lon1 + lon2) / 2);
        return Compute.StoredPlaces(midLat, midLon, Math.Max(Compute.Meters(midLat, midLon, lat1, lon1), Compute.Meters(midLat, midLon, lat2, lon1))).Select(d => (Doc: d, At: Compute.Point(d.Body).Value))
            .Where(x => x.At.Item1 >= Math.Min(lat1, lat2) && x.At.Item1 <= Math.Max(lat1, lat2) && x.At.Item2 >= Math.Min(lon1, lon2) && x.At.Item2 <= Math.Max(lon1, lon2))
            .Select(x => (x.Doc, x.At.Item1, x.At.Item2));
    }

    static double[] Numbers(string text) => (text ?? "").Split(',', '|')
        .Select(t => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();

    /// <summary>Factual's place search: the places in the $rect of "geo" whose category has one of the filter's category ids
    /// (and, where the filter searches the name, whose name holds one of its terms).</summary>
    internal static IResult Factual(Req r)
    {
        var rect = (JsonNode.Parse(r.Q("geo") ?? "{}")?["$rect"] as JsonArray)?.Select(v => (double)v).ToArray() ?? new double[0];
        if (rect.Length != 4)
        {
            return Ok(new JsonObject { ["status"] = "error", ["message"] = "geo needs a $rect of four numbers" }, 400);
        }
        var (ids, terms) = (new List<int>(), new List<string>());
        Filters(string.IsNullOrEmpty(r.Q("filters")) ? null : JsonNode.Parse(r.Q("filters")), ids, terms);
        var found = InBox(rect[0], rect[1], rect[2], rect[3]).Where(p => (ids.Count == 0 || CategoriesOf(p.Doc).Any(c => c.FactualIds.Intersect(ids).Any()))
            && (terms.Count == 0 || terms.Any(t => Json.Str(Props(p.Doc), "name")?.Contains(t.Trim(), StringComparison.OrdinalIgnoreCase) == true)));
        var data = found.Take(int.TryParse(r.Q("limit"), out var n) ? n : 20).Select(p => (JsonNode)new JsonObject
        {
            ["factual_id"] = p.Doc.Id, ["name"] = Json.Str(Props(p.Doc), "name"), ["address"] = Address(p.Doc, "street"),
            ["locality"] = Address(p.Doc, "city"), ["region"] = Address(p.Doc, "state"), ["postcode"] = Address(p.Doc, "postalCode"),
            ["country"] = Address(p.Doc, "country"), ["latitude"] = p.Lat, ["longitude"] = p.Lon, ["tel"] = Json.Str(Props(p.Doc), "phone"),
            ["website"] = Json.Str(Props(p.Doc), "website"), ["email"] = Json.Str(Props(p.Doc), "email"),
            ["category_ids"] = new JsonArray(CategoriesOf(p.Doc).SelectMany(c => c.FactualIds).Select(i => (JsonNode)i).ToArray()),
            ["category_labels"] = new JsonArray(CategoriesOf(p.Doc).Select(c => (JsonNode)new JsonArray(c.Category)).ToArray()),
        });
        return Ok(new JsonObject { ["status"] = "ok", ["response"] = new JsonObject { ["data"] = new JsonArray(data.ToArray()) } });
    }

    /// <summary>The category ids ("category_ids": {"$includes_any": [...]}) and name search terms ("name": {"$search": "a,b"}) anywhere in a filter.</summary>
    static void Filters(JsonNode node, List<int> ids, List<string> terms)
    {
        foreach (var child in node is JsonObject o ? o.Select(p => (Key: p.Key, Value: p.Value)) : (node as JsonArray ?? new JsonArray()).Select(v => (Key: (string)null, Value: v)))
        {
            if (child.Key == "category_ids" && child.Value?["$includes_any"] is JsonArray any)
            {
                ids.AddRange(any.Select(i => (int)i));
            }
            else if (child.Key == "name" && child.Value?["$search"] is JsonValue search)
            {
                terms.AddRange(search.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                Filters(child.Value, ids, terms);
            }
        }
    }

    /// <summary>Yelp's search: the places inside "bounds" (south-west|north-east) whose category is one of category_filter, as businesses.</summary>
    internal static IResult Yelp(Req r)
    {
        var box = Numbers(r.Q("bounds"));
        if (box.Length != 4)
        {
            return Ok(new JsonObject { ["error"] = new JsonObject { ["id"] = "INVALID_PARAMETER", ["text"] = "bounds needs two corners" } }, 400);
        }
        var filters = (r.Q("category_filter") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        var found = InBox(box[0], box[1], box[2], box[3]).Where(p => filters.Length == 0 || CategoriesOf(p.Doc).Any(c => c.YelpFilters.Intersect(filters).Any()));
        var businesses = found.Take(int.TryParse(r.Q("limit"), out var n) ? n : 20).Select(p => (JsonNode)new JsonObject
        {
            ["id"] = p.Doc.Id, ["name"] = Json.Str(Props(p.Doc), "name"), ["phone"] = Json.Str(Props(p.Doc), "phone"),
            ["display_phone"] = Json.Str(Props(p.Doc), "phone"), ["url"] = Json.Str(Props(p.Doc), "website"), ["is_closed"] = false,
            ["categories"] = new JsonArray(CategoriesOf(p.Doc).SelectMany(c => c.YelpFilters).Select(f => (JsonNode)new JsonArray(f, f)).ToArray()),
            ["location"] = new JsonObject
            {
                ["coordinate"] = new JsonObject { ["latitude"] = p.Lat, ["longitude"] = p.Lon },
                ["address"] = new JsonArray(new[] { Address(p.Doc, "street") }.Where(s => s != null).Select(s => (JsonNode)s).ToArray()),
                ["city"] = Address(p.Doc, "city"), ["state_code"] = Address(p.Doc, "state"), ["postal_code"] = Address(p.Doc, "postalCode"),
                ["country_code"] = Address(p.Doc, "country"),
            },
        }).ToArray();
        return Ok(new JsonObject { ["total"] = businesses.Length, ["businesses"] = new JsonArray(businesses) });
    }

    /// <summary>Mapbox's forward geocoding: the stored places whose name holds the text of "{text}.json", as features with their city, region and country as context.</summary>
    internal static IResult Geocode(Req r)
    {
        var text = Uri.UnescapeDataString(r.Segs[^1][..^".json".Length]);
        var features = Compute.StoredPlaces(null, null, 0).Where(d => text.Trim().Length > 0 && Json.Str(Props(d), "name")?.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase) == true
            && Compute.Point(d.Body) != null).Select(d =>
        {
            var (lat, lon) = Compute.Point(d.Body).Value;
            var name = Json.Str(Props(d), "name");
            var context = new[] { ("postcode", "postalCode"), ("place", "city"), ("region", "state"), ("country", "country") }
                .Where(c => Address(d, c.Item2) != null).Select(c => (JsonNode)new JsonObject { ["id"] = c.Item1 + "." + d.Id, ["text"] = Address(d, c.Item2) }).ToArray();
            return (JsonNode)new JsonObject
            {
                ["id"] = "poi." + d.Id, ["type"] = "Feature", ["place_type"] = new JsonArray("poi"), ["text"] = name,
                ["place_name"] = string.Join(", ", new[] { name, Address(d, "street"), Address(d, "city"), Address(d, "state"), Address(d, "postalCode"), Address(d, "country") }.Where(s => s != null)),
                ["center"] = new JsonArray(lon, lat), ["geometry"] = new JsonObject { ["type"] = "Point", ["coordinates"] = new JsonArray(lon, lat) },
                ["context"] = new JsonArray(context),
            };
        }).ToArray();
        return Ok(new JsonObject { ["type"] = "FeatureCollection", ["query"] = new JsonArray(text), ["features"] = new JsonArray(features) });
    }
}
