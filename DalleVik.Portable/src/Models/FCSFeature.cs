/*
 * Feature entry with its name, display text, description and whether it is available.
 */
namespace DalleVik.Portable.Models
{
	public class FCSFeature
	{
		public string Name { get; set; }
		public string Display { get; set; }
		public string Description { get; set; }
		public bool IsAvailable { get; set; }
	}
}
