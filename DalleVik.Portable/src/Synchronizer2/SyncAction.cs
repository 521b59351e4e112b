/*
 * Sync steps: nothing, store or delete on either side, or merge both.
 */
namespace DalleVik.Portable.Synchronizer2
{
  public enum SyncAction
  {
    Nothing = 0,
    LocalStore = 1,
    LocalDelete = 2,
    RemoteStore = 3,
    RemoteDelete = 4,
    LocalAndRemoteStoreWithMerged = 5
  }
}
