/*
 * Extends Polly's PolicyRegistry so that a policy for a dynamic key is built by the injected
 * provider factory on first request. The policy is then stored in the registry, and later lookups
 * return that stored instance.
 */
using Polly;
using Polly.Registry;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Policies
{
    public class ExtendedPolicyRegistry : PolicyRegistry, IReadOnlyDynamicPolicyRegistry
    {
        private readonly IPolicyProviderAbstractFactory policyProviderAbstractFactory;

        public ExtendedPolicyRegistry(IPolicyProviderAbstractFactory policyProviderAbstractFactory)
        {
            this.policyProviderAbstractFactory = policyProviderAbstractFactory;
        }

        public IAsyncPolicy GetDynamicAsyncPolicy(string dynamicKey, string uniqueKey)
        {
            var compositeKey = PolicyKeys.CreateCompositeKey(dynamicKey, uniqueKey);

            // Tries the composite of both keys first, creating it if a factory claims it. If none
            // does, it falls back to a policy already registered under the unique key alone, and
            // otherwise returns null.
            return GetDynamicAsyncPolicy(compositeKey) ?? (this.TryGet(uniqueKey, out IAsyncPolicy policy) ? policy : null);
        }

        public IAsyncPolicy GetDynamicAsyncPolicy(string dynamicKey)
        {
            if (!this.ContainsKey(dynamicKey))
            {
                Func<IAsyncPolicy> policyProvider;
                try
                {
                    // An unknown key is signalled by KeyNotFoundException, which becomes a null
                    // result here.
                    policyProvider = policyProviderAbstractFactory.GetDynamicAsyncPolicyProvider(dynamicKey);
                }
                catch (KeyNotFoundException)
                {
                    // No factory handles the key.
                    return null;
                }
                // TryAdd leaves an entry added meanwhile under the same key in place; Get then
                // returns whichever policy is stored.
                this.TryAdd(dynamicKey, policyProvider());
            }
            return this.Get<IAsyncPolicy>(dynamicKey);
        }
    }
}
