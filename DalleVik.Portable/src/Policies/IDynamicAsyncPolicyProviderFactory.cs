using System;
using Polly;
using Polly.Registry;

namespace DalleVik.Portable.Policies
{
    /// <summary>
    /// A way to allow varying timeouts on a per message basis expressed through extensions on an HttpRequestMessage.
    /// </summary>
    public interface IDynamicAsyncPolicyProviderFactory : IKeyAwarePolicyProviderFactory
    {
        /// <summary>
        /// Gets the dynamic async policy provider.
        /// </summary>
        /// <param name="dynamicKey">The dynamic key.</param>
        /// <returns>
        /// A function that returns an an <see cref="IAsyncPolicy" /> that can be executed once, or many times.
        /// </returns>
        Func<IAsyncPolicy> GetDynamicAsyncPolicyProvider(String dynamicKey);
    }

    /// <summary>
    /// Lets a registry test whether a factory handles a dynamic key before asking it for a policy.
    /// </summary>
    public interface IKeyAwarePolicyProviderFactory
    {
        /// <summary>
        /// Determines whether this policy provider factory can handle the specified dynamic key.
        /// </summary>
        /// <param name="dynamicKey">The dynamic key to test.</param>
        /// <returns>
        ///   <c>true</c> if the policy provider factory can handle the specified dynamic key; otherwise, <c>false</c>.
        /// </returns>
        Boolean IsKeyPartiallyKnown(String dynamicKey);
    }
}
