/*
 * Selects among injected key-aware factories for a policy key. IsKeyPartiallyKnown asks whether
 * any factory claims the key. GetDynamicAsyncPolicyProvider returns the provider of the first
 * dynamic-async-capable factory that claims it.
 */
using Polly;
using Polly.Registry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Policies
{
    public class PolicyProviderAbstractFactory : IPolicyProviderAbstractFactory
    {
        protected IEnumerable<IKeyAwarePolicyProviderFactory> KeyAwarePolicyProviderFactories { get; }

        /// <summary>
        /// Filtered again on every access, so only factories that also implement the dynamic async
        /// interface take part, and their order in the injected sequence decides which one wins.
        /// </summary>
        protected IEnumerable<IDynamicAsyncPolicyProviderFactory> DynamicAsyncPolicyProviderFactories =>
               KeyAwarePolicyProviderFactories.OfType<IDynamicAsyncPolicyProviderFactory>();

        public PolicyProviderAbstractFactory(IEnumerable<IKeyAwarePolicyProviderFactory> keyAwarePolicyProviderFactories)
        {
            KeyAwarePolicyProviderFactories = keyAwarePolicyProviderFactories;
        }

        public bool IsKeyPartiallyKnown(string dynamicKey)
        {
            // A null factory sequence answers false instead of throwing.
            if (KeyAwarePolicyProviderFactories is null)
            {
                return false;
            }

            return KeyAwarePolicyProviderFactories.Any(ppf => ppf.IsKeyPartiallyKnown(dynamicKey));
        }

        public Func<IAsyncPolicy> GetDynamicAsyncPolicyProvider(string dynamicKey)
        {
            var policy = this.DynamicAsyncPolicyProviderFactories.FirstOrDefault(factory => factory.IsKeyPartiallyKnown(dynamicKey));

            try
            {
                var policyProvider = policy?.GetDynamicAsyncPolicyProvider(dynamicKey);

                // Both cases, no claiming factory and a claiming factory returning null, end in
                // KeyNotFoundException, which the registry's dynamic lookup catches and turns into
                // null.
                if (policyProvider is null)
                {
                    throw new KeyNotFoundException($"No dynamic async policy provider found for {dynamicKey} dynamic key");
                }

                return policyProvider;
            }
            catch (KeyNotFoundException e)
            {
                throw e;
            }
        }
    }
}
