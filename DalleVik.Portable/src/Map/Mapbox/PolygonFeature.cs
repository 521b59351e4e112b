namespace DalleVik.Portable.Map.Mapbox
{
	/// <summary>
	/// Map feature drawn as an area enclosed by its coordinates.
	/// </summary>
	public class PolygonFeature : MultiPointFeature
	{
		public PolygonFeature(string entityId, string partId = null) : base(entityId, partId)
		{
		}
	}
}
