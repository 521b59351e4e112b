/*
 * Results of ResolveConflict: keep local, take remote, merge both, or no change.
 */
namespace DalleVik.Portable.Synchronizer2
{
	public enum ConflictResult
	{
		Keep = 0,
		Take = 1,
		Merge = 2,
		NoChange = 3
	}
}
