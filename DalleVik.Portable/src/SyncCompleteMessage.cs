/*
 * Empty class with no members beyond a parameterless constructor.
 */
namespace DalleVik.Portable
{
	public class SyncCompleteMessage
	{
		public SyncCompleteMessage()
		{
		}
	}
}
