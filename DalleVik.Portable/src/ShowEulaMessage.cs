using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	/// <summary>
	/// Handles messages that request the app to navigate to a particular Eula
	/// </summary>
	public class ShowEulaMessage
	{
		/// <summary>
		/// Holds the Eula to open. The constructor does not check it for null.
		/// </summary>
		public ShowEulaMessage(Eula eula)
		{
			Eula = eula;
		}
		public Eula Eula { get; set; }
	}
}
