/*
 * Gives, for a key, a function that yields a Polly async policy.
 */
using System;
using Polly;

namespace DalleVik.Portable.Policies
{
    public interface IPolicyProviderAbstractFactory
    {
        Func<IAsyncPolicy> GetDynamicAsyncPolicyProvider(string dynamicKey);
    }
}
