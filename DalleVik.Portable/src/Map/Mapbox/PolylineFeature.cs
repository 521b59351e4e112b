namespace DalleVik.Portable.Map.Mapbox
{
	/// <summary>
	/// Map feature drawn as a line through its coordinates.
	/// </summary>
	public class PolylineFeature : MultiPointFeature
	{
		public PolylineFeature(string entityId, string partId = null) : base(entityId, partId)
		{
		}

		public override string ToString()
		{
			return $"PolylineFeature@{GetHashCode()} {Coordinates?.Count}";
		}
	}
}
