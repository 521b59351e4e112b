/*
 * Checks how the extended policy registry resolves async policies: a key the synchroniser factory
 * knows yields a built policy, while a key no factory knows finds nothing unless a second key
 * names a policy added by hand.
 */
using DalleVik.Portable.Policies;
using Polly;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    // The synchroniser's policies, built per key by the registered factories and kept in the registry.
    public class PolicyRegistryTests
    {
        [Fact]
        public void AKeyNoFactoryKnowsGivesTheUniqueKeysPolicyElseNone()
        {
            var registry = new ExtendedPolicyRegistry(new PolicyProviderAbstractFactory(new IKeyAwarePolicyProviderFactory[] { new SynchronizerPolicyProviderFactory() }));
            var uploads = Policy.NoOpAsync();
            registry.Add("Uploads", uploads);

            Assert.NotNull(registry.GetDynamicAsyncPolicy(PolicyKeys.Synchronizer.SyncTypeDynamicAsyncPolicy));
            Assert.Null(registry.GetDynamicAsyncPolicy("PolicyKeys:Uploads"));
            Assert.Same(uploads, registry.GetDynamicAsyncPolicy("PolicyKeys:Uploads", "Uploads"));
        }
    }
}
