/*
 * Lets a model name its own SyncAction for a given SyncScenario, or return null.
 */
namespace DalleVik.Portable.Synchronizer2
{
	public interface ISynchronizableWithSyncScenarioOverride : ISynchronizable
	{
    SyncAction? OverrideForScenario(SyncScenario scenario);
	}
}
