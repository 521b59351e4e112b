namespace DalleVik.Portable.Map.Mapbox
{
	using System;
	using System.Globalization;
	using System.Linq;
	using DalleVik.Portable.Models;

	/// <summary>
	/// Reads a land parcel from a polygon's string attributes, keyed by the Parcel property names in any case.
	/// </summary>
	public class ParcelInformationStringAttributeParser
	{
		public Parcel ToParcelInformation(PolygonFeature feature)
		{
			if (feature?.StringAttributes == null)
				return null;

			string Get(string key) => feature.StringAttributes.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
			return new Parcel
			{
				Points = feature.Coordinates ?? new ObservableCollectionEx<ILatLon>(),
				Owner = Get(nameof(Parcel.Owner)),
				Address = Get(nameof(Parcel.Address)),
				Type = Get(nameof(Parcel.Type)),
				Description = Get(nameof(Parcel.Description)),
				ParcelNumb = Get(nameof(Parcel.ParcelNumb)),
				Size = double.TryParse(Get(nameof(Parcel.Size)), NumberStyles.Float, CultureInfo.InvariantCulture, out var size) ? size : (double?)null
			};
		}
	}
}
