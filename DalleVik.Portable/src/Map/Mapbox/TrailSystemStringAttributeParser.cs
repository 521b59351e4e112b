/*
 * Builds a TrailSystem from a point feature's string attributes, matching keys regardless of case.
 * Missing or unparsable values fall back to defaults instead of failing. A feature without
 * attributes gives null.
 */
namespace DalleVik.Portable.Map.Mapbox
{
	using System;
	using System.Globalization;
	using System.Linq;
	using DalleVik.Portable.Models;

	/// <summary>
	/// Reads a trail system from a baked point's string attributes, keyed by the TrailSystem property names in any case.
	/// </summary>
	public class TrailSystemStringAttributeParser
	{
		public TrailSystem ToTrailSystem(PointFeature feature)
		{
			if (feature?.StringAttributes == null)
				return null;

			string Get(string key) => feature.StringAttributes.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
			// Description falls back to empty, TotalMiles to null and the type to TrailSystem when
			// missing or unparsable.
			var trailSystem = new TrailSystem
			{
				Name = Get(nameof(TrailSystem.Name)),
				Description = Get(nameof(TrailSystem.Description)) ?? string.Empty,
				DataSource = Get(nameof(TrailSystem.DataSource)),
				TotalMiles = double.TryParse(Get(nameof(TrailSystem.TotalMiles)), NumberStyles.Float, CultureInfo.InvariantCulture, out var miles) ? miles : (double?)null,
				TypeIndicator = Enum.TryParse(Get("trailSystemType"), true, out TrailSystem.TrailSystemType type) ? type : TrailSystem.TrailSystemType.TrailSystem
			};
			// The entity id is used only when it parses as a Guid.
			if (Guid.TryParse(Get(MapFeature.EntityIdField), out var guid))
				trailSystem.Guid = guid;
			if (feature.Coordinate != null)
				trailSystem.GeoCoordinate = new GeoCoordinate(feature.Coordinate);
			// A value like ["X", "Y"] splits on commas, brackets, quotes and spaces into X and Y.
			// Each piece is parsed case-sensitively, and pieces that do not parse are skipped.
			foreach (var vehicleClass in (Get(nameof(TrailSystem.VehicleClasses)) ?? string.Empty).Split(new[] { ',', '[', ']', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries))
				if (Enum.TryParse(vehicleClass, out TrailSystem.TrailSystemVehicleClass parsed))
					trailSystem.VehicleClasses.Add(parsed);
			return trailSystem;
		}
	}
}
