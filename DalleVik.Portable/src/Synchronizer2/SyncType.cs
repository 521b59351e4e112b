/*
 * Which source a synchronization run concerns; the ISynchronizer overloads default to CVC.
 */
namespace DalleVik.Portable.Synchronizer2
{

	public enum SyncType
	{
		Local = 0,
		CVC = 1,
		IVI = 2,
		Furious = 3,
		B1 = 4
	}
}
