/*
 * A class with no members beyond an empty parameterless constructor.
 */
namespace DalleVik.Portable
{
	public class LinkStateChangedMessage
	{
		public LinkStateChangedMessage()
		{
		}
	}
}
