/*
 * Adds an overridable geographic coordinate to the shared model base.
 */
namespace DalleVik.Portable.Models
{
  public class ModelWithLocation : ModelBase
  {
    public virtual GeoCoordinate GeoCoordinate { get; set; }
  }
}
