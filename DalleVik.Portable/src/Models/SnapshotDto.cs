/*
 * Converts Snapshot models to and from a JSON form that packs width and height into one "WxH" size
 * string. The constructor builds that string and strips the URL's query, and ToSnapshot parses the
 * string back. The two static helpers convert whole sequences and return an empty list for null
 * input.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class SnapshotDto
    {
        public SnapshotDto() { }
        public SnapshotDto(Snapshot snapshot)
        {
            // A null snapshot yields a DTO with every property left at its default instead of
            // throwing.
            if (snapshot is null)
            {
                return;
            }
            // Drops the query string, e.g. "maps/a.png?w=1" is sent as "maps/a.png"; a null Url
            // stays null.
            Url = snapshot.Url?.Split('?')[0];
            // For example, a Width of 640 and a Height of 480 give "640x480".
            Size = $"{snapshot.Width}x{snapshot.Height}";
            MapType = snapshot.MapType;
        }

        [JsonProperty(PropertyName = "size", NullValueHandling = NullValueHandling.Ignore)]
        public string Size { get; set; }
        [JsonProperty(PropertyName = "url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
        [JsonProperty(PropertyName = "mapType", NullValueHandling = NullValueHandling.Ignore)]
        public MapType MapType { get; set; }

        public Snapshot ToSnapshot()
        {
            // -1 marks a missing size and stays when Size is blank or does not split into exactly
            // two parts, such as "640" or "1x2x3". A part that fails to parse becomes 0, because
            // TryParse resets its out value, so "axb" gives 0 by 0.
            int width = -1, height = -1;
            if (!string.IsNullOrWhiteSpace(Size))
            {
                var splitValue = Size.Split('x');
                if (splitValue.Length == 2) {
                    int.TryParse(splitValue[0], out width);
                    int.TryParse(splitValue[1], out height);
                }

            }
            return new Snapshot
            {
                Url = Url,
                Width = width,
                Height = height,
                MapType = MapType
            };
        }

        public static IEnumerable<Snapshot> ToSnapshots(IEnumerable<SnapshotDto> snapshotDtos)
        {
            if (snapshotDtos is null) { return new List<Snapshot>(); }
            var converted = new List<Snapshot>();
            foreach (var snapshot in snapshotDtos)
            {
                converted.Add(snapshot.ToSnapshot());
            }
            return converted ;
        }
        public static IEnumerable<SnapshotDto> FromSnapshots(IEnumerable<Snapshot> snapshots)
        {
            if (snapshots is null) { return new List<SnapshotDto>(); }
            var converted = new List<SnapshotDto>();
            foreach (var snapshot in snapshots)
            {
                converted.Add(new SnapshotDto(snapshot));
            }
            return converted;
        }

    }
}
