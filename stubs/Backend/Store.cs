// Stand-in for the app's servers: the in-memory store of the JSON documents the app sends, by resource path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>One stored document: an item of a collection (Coll + Id) or a single document (Id null).</summary>
sealed class Doc
{
    public string Coll, Id, Owner;
    public JsonObject Body;
    public DateTime Received;
    public bool Deleted => Json.Str(Body, "deletionDate") != null;
}

static class Json
{
    public static readonly JsonSerializerOptions Options = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string Text(JsonNode n) => n?.ToJsonString(Options) ?? "null";

    public static string Now() => DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);

    /// <summary>The property of that name in any casing (Newtonsoft on the app's side reads it so too).</summary>
    public static JsonNode Get(JsonObject o, string name) =>
        o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    public static string Str(JsonObject o, string name) => Get(o, name) is JsonValue v && v.GetValueKind() != JsonValueKind.Null
        ? (v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString()) : null;

    public static double? Num(JsonObject o, params string[] names) =>
        names.Select(n => Get(o, n)).OfType<JsonValue>().Select(v => v.TryGetValue(out double d) ? d
            : double.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null)
            .FirstOrDefault(d => d != null);

    /// <summary>Whether a text is found in the document's name, title or description (an empty text is found everywhere).</summary>
    public static bool Has(JsonObject o, string text) => string.IsNullOrWhiteSpace(text)
        || new[] { "name", "title", "description" }.Any(k => Str(o, k)?.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase) == true)
        || Get(o, "properties") is JsonObject p && Has(p, text);

    public static DateTime? Date(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture,
        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    /// <summary>Applies a JSON Patch (add, replace, remove) to a copy of the document (or to an empty one); member names match in any casing.</summary>
    public static JsonObject Patch(JsonObject doc, JsonArray ops)
    {
        var root = doc?.DeepClone().AsObject() ?? new JsonObject();
        foreach (var op in ops.OfType<JsonObject>())
        {
            var path = (Str(op, "path") ?? "").Trim('/').Split('/');
            JsonNode at = root;
            foreach (var seg in path[..^1])
            {
                at = at is JsonArray a ? a[int.Parse(seg)] : Get(at as JsonObject, seg) ?? (((JsonObject)at)[seg] = new JsonObject());
            }
            var (key, value, remove) = (path[^1], Get(op, "value")?.DeepClone(), Str(op, "op") == "remove");
            if (at is JsonObject o)
            {
                key = o.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Key ?? key;
                if (remove) o.Remove(key); else o[key] = value;
            }
            else if (at is JsonArray list)
            {
                if (key == "-") list.Add(value);
                else if (remove) list.RemoveAt(int.Parse(key));
                else if (Str(op, "op") == "add") list.Insert(int.Parse(key), value);
                else list[int.Parse(key)] = value;
            }
        }
        return root;
    }

    public static JsonArray Array(IEnumerable<JsonNode> nodes) => new(nodes.Select(n => n?.DeepClone()).ToArray());
}

sealed class Store
{
    readonly Dictionary<string, Doc> docs = new();
    public readonly object Gate = new();

    static string Key(string coll, string id) => coll + "\n" + id;

    public Doc Find(string coll, string id) => docs.GetValueOrDefault(Key(coll, id));
    public Doc FindAnywhere(string prefix, string id) =>
        docs.Values.FirstOrDefault(d => d.Id == id && d.Coll.StartsWith(prefix + "/", StringComparison.Ordinal));
    public IEnumerable<Doc> In(string coll) => docs.Values.Where(d => d.Coll == coll).OrderBy(d => d.Received);
    public IEnumerable<Doc> Under(string prefix) => docs.Values.Where(d => d.Coll.StartsWith(prefix + "/", StringComparison.Ordinal));
    public bool IsColl(string coll) => docs.Values.Any(d => d.Coll == coll);

    /// <summary>Stores (or with merge, patches) a document; an id is given if absent and the modified time stamped.</summary>
    public Doc Put(string coll, string id, JsonObject body, string owner, bool merge = false)
    {
        var old = Find(coll, id);
        if (Json.Get(body, "lastModifiedDate") == null)
        {
            body["lastModifiedDate"] = Json.Now();
        }
        if (old != null && merge)
        {
            foreach (var p in body.ToList())
            {
                body.Remove(p.Key);
                var k = old.Body.FirstOrDefault(q => string.Equals(q.Key, p.Key, StringComparison.OrdinalIgnoreCase)).Key ?? p.Key;
                old.Body[k] = p.Value;
            }
            body = old.Body;
        }
        if (id != null && !coll.StartsWith('#') && Json.Get(body, "id") == null)
        {
            body["id"] = id;
        }
        if (Json.Get(body, "creationDate") == null)
        {
            body["creationDate"] = Json.Str(old?.Body, "creationDate") ?? Json.Now();
        }
        var doc = new Doc { Coll = coll, Id = id, Owner = old?.Owner ?? owner, Body = body, Received = DateTime.UtcNow };
        docs[Key(coll, id)] = doc;
        return doc;
    }

    /// <summary>Soft delete: the document stays, marked with its deletion date.</summary>
    public Doc Delete(Doc doc, string deletionDate)
    {
        // The app's own DeletionDate (null until now) is the field marked, in whatever casing it came.
        doc.Body[doc.Body.FirstOrDefault(p => string.Equals(p.Key, "deletionDate", StringComparison.OrdinalIgnoreCase)).Key ?? "deletionDate"] = deletionDate ?? Json.Now();
        doc.Received = DateTime.UtcNow;
        return doc;
    }
}
