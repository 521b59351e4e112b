namespace DalleVik.Portable
{
  /// <summary>
	/// Vehicles changed messsage.
	/// </summary>
	public class VehiclesChangedMesssage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DalleVik.Portable.VehiclesChangedMesssage"/> class.
		/// </summary>
		public VehiclesChangedMesssage ()
		{
		}
	}
}
