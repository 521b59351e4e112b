// Stand-in for the Aeris weather API: the observations stored on this backend (aeris/observations, each with its place's lat/lon), answered for the place asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using static Backend.Program;

namespace Backend;

static class Weather
{
    /// <summary>How far from the place asked an observation still counts as taken there.</summary>
    const double Reach = 5000;

    /// <summary>The observations stored within reach of the "lat,lon" of the path's last segment, oldest first.</summary>
    static List<(JsonObject Ob, DateTime Time)> At(Req r)
    {
        var place = r.Segs[^1].Split(',').Select(t => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
        return Db.In("aeris/observations").Where(d => !d.Deleted && place.Length == 2 && Compute.Point(d.Body) is (double lat, double lon)
                && Compute.Meters(place[0], place[1], lat, lon) <= Reach)
            .Select(d => (d.Body, Json.Date(Json.Str(d.Body, "time") ?? "") ?? d.Received)).OrderBy(o => o.Item2).ToList();
    }

    static IResult NoData() => Ok(new JsonObject
    {
        ["success"] = false, ["error"] = new JsonObject { ["code"] = "warn_no_data", ["description"] = "No data available" }, ["response"] = new JsonArray(),
    }, 404);

    /// <summary>The latest observation at the place.</summary>
    internal static IResult Latest(Req r) => At(r) is { Count: > 0 } obs
        ? Ok(new JsonObject { ["success"] = true, ["response"] = new JsonArray(new JsonObject { ["ob"] = obs[^1].Ob.DeepClone() }) }) : NoData();

    /// <summary>The observations at the place since "from" (as "-24hours"), one period each.</summary>
    internal static IResult Archive(Req r)
    {
        var hours = int.TryParse((r.Q("from") ?? "").Replace("hours", ""), out var h) ? h : -24;
        var obs = At(r).Where(o => o.Time >= DateTime.UtcNow.AddHours(hours)).ToList();
        return obs.Count == 0 ? NoData() : Ok(new JsonObject
        {
            ["success"] = true,
            ["response"] = new JsonArray(new JsonObject { ["periods"] = new JsonArray(obs.Select(o => (JsonNode)new JsonObject { ["ob"] = o.Ob.DeepClone() }).ToArray()) }),
        });
    }

    /// <summary>The day's summary at the place: the latest snow depth stored.</summary>
    internal static IResult Summary(Req r) => At(r).LastOrDefault(o => Json.Get(o.Ob, "snowDepthCM") != null).Ob is JsonObject ob
        ? Ok(new JsonObject
        {
            ["success"] = true,
            ["response"] = new JsonObject { ["periods"] = new JsonArray(new JsonObject { ["snowDepthCM"] = Json.Str(ob, "snowDepthCM") }) },
        })
        : NoData();
}
