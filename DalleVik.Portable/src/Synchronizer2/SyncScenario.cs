/*
 * How a record's local and remote copies compare; OverrideForScenario maps one to a SyncAction.
 */
namespace DalleVik.Portable.Synchronizer2
{
	public enum SyncScenario
	{
		OnlyExistsLocally = 0,
		OnlyExistsRemotely = 1,
		BothSoftDeleted = 2,
		LocalSoftDeleted = 3,
		RemoteSoftDeleted = 4,
		RequiresDeconfliction = 5
	}
}
