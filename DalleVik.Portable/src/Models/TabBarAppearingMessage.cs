namespace DalleVik.Portable.Models
{
	// -------------------------------------------------------------
	// Title: TabBarAppearingMessage
	// Description: Message class used to signal that the main tab page is appearing.
	// -------------------------------------------------------------
	public class TabBarAppearingMessage
	{

	}
}
