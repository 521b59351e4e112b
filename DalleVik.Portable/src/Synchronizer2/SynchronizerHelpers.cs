/*
 * Decides, for a local and a remote copy of one model, which sync action to take, which copy it
 * applies to, and which model then needs extended data. IdentifySyncScenario classifies the pair
 * by presence and soft deletion. IdentifySyncAction maps that scenario to an action, using
 * deletion and modification dates and the model's own conflict resolution, and a local model may
 * override the result. IdentifyModelForExtendedDataSynchronization then picks a model from the
 * chosen action.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using JetBrains.Annotations;

namespace DalleVik.Portable.Synchronizer2
{
    public static class SynchronizerHelpers
    {
        public static T IdentifyModelForExtendedDataSynchronization<T>(
            T localModel,
            T applicableModel,
            SyncAction syncAction,
            out bool triggerLocalSync) where T : ISynchronizable
        {
            // Only Nothing, LocalStore and the merged store yield a model; every other action
            // returns default with triggerLocalSync false.
            var model = default(T);
            triggerLocalSync = false;
            switch (syncAction)
            {
                case SyncAction.Nothing:
                    model = localModel;
                    // With Nothing the local copy stays current, so it is the one flagged for a
                    // local sync.
                    triggerLocalSync = true;
                    break;
                case SyncAction.LocalStore:
                case SyncAction.LocalAndRemoteStoreWithMerged:
                    model = applicableModel;
                    break;
            }

            // A model without extended-data support is dropped and the flag cleared, even after
            // Nothing set it.
            if (model == null || !(model is ISynchronizableWithExtendedData<T>))
            {
                triggerLocalSync = false;
                return default(T);
            }

            return model;
        }

        public static SyncAction IdentifySyncAction<T>([CanBeNull] T local, [CanBeNull] T remote, out T applicableModel)
            where T : ModelBase, ISynchronizable
        {
            var syncScenario = IdentifySyncScenario(local, remote);
            // Only a non-null local model can override; when it returns an action, that action
            // wins and local becomes the applicable model.
            if (local != null
                && local is ISynchronizableWithSyncScenarioOverride modelWithSyncScenarioOverride)
            {
                var syncActionOverride = modelWithSyncScenarioOverride.OverrideForScenario(syncScenario);
                if (syncActionOverride != null)
                {
                    applicableModel = local;
                    return syncActionOverride.Value;
                }
            }

            switch (syncScenario)
            {
                case SyncScenario.OnlyExistsLocally:
                    applicableModel = local;
                    return local.IsSoftDeleted
                        ? SyncAction.RemoteDelete
                        : SyncAction.RemoteStore;
                case SyncScenario.OnlyExistsRemotely:
                    applicableModel = remote;
                    return remote.IsSoftDeleted
                        ? SyncAction.LocalDelete
                        : SyncAction.LocalStore;
                case SyncScenario.BothSoftDeleted:
                    applicableModel = null;
                    return SyncAction.Nothing;
                case SyncScenario.LocalSoftDeleted:
                    // Local deletion wins when it is at or after the remote edit: deleted at 12:00
                    // against a remote edit at 11:59 gives RemoteDelete, but an edit at 12:01
                    // gives LocalStore with the remote copy. A remote with no LastModifiedDate
                    // always loses.
                    var localDeletionWins = local.DeletionDate.Value.ToUniversalTime() >= remote.LastModifiedDate?.ToUniversalTime()
                            || !remote.LastModifiedDate.HasValue;
                    applicableModel = localDeletionWins ? local : remote;
                    return localDeletionWins
                        ? SyncAction.RemoteDelete
                        : SyncAction.LocalStore;
                case SyncScenario.RemoteSoftDeleted:
                    // Local is applicable in both outcomes. The remote deletion must be strictly
                    // later; at equal times the local copy is pushed with RemoteStore.
                    applicableModel = local;
                    return (remote.DeletionDate.Value.ToUniversalTime() > local.LastModifiedDate?.ToUniversalTime()
                            || !local.LastModifiedDate.HasValue)
                        ? SyncAction.LocalDelete
                        : SyncAction.RemoteStore;
                case SyncScenario.RequiresDeconfliction:
                    // The local model decides; on Merge it also supplies mergedModel, which
                    // becomes the applicable model.
                    var conflictResolution = local.ResolveConflict(remote, out var mergedModel);
                    SyncAction syncAction = SyncAction.Nothing;
                    switch (conflictResolution)
                    {
                        case ConflictResult.Keep:
                            applicableModel = local;
                            syncAction = SyncAction.RemoteStore;
                            break;
                        case ConflictResult.Take:
                            applicableModel = remote;
                            syncAction = SyncAction.LocalStore;
                            break;
                        case ConflictResult.Merge:
                            applicableModel = mergedModel;
                            syncAction = SyncAction.LocalAndRemoteStoreWithMerged;
                            break;
                        // Any other resolution leaves both copies untouched.
                        default:
                            applicableModel = null;
                            syncAction = SyncAction.Nothing;
                            break;
                    }

                    return syncAction;
                default:
                    applicableModel = null;
                    return SyncAction.Nothing;
            }
        }

        /// <summary>
        /// Soft deletion means only that DeletionDate has a value.
        /// </summary>
        static bool IsSoftDeleted(this ISynchronizable model) => model.DeletionDate.HasValue;

        private static SyncScenario IdentifySyncScenario<T>(T local, T remote) where T : ISynchronizable
        {
            if (local != null && remote == null)
            {
                return SyncScenario.OnlyExistsLocally;
            }

            if (local == null && remote != null)
            {
                return SyncScenario.OnlyExistsRemotely;
            }

            // Checks run in order, so a pair deleted on both sides never reaches the single-side
            // cases.
            if (local.IsSoftDeleted() && remote.IsSoftDeleted())
            {
                return SyncScenario.BothSoftDeleted;
            }

            if (local.IsSoftDeleted())
            {
                return SyncScenario.LocalSoftDeleted;
            }

            if (remote.IsSoftDeleted())
            {
                return SyncScenario.RemoteSoftDeleted;
            }

            // Both copies exist and neither is deleted.
            return SyncScenario.RequiresDeconfliction;
        }
    }
}
