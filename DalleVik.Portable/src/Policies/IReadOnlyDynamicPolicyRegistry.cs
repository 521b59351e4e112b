namespace DalleVik.Portable.Policies
{
    using Polly;
    using Polly.Registry;
    using System;

    /// <summary>
    /// Extendable interface for providing more granular Policy pattern resolutions of Polly policies and the default path.
    /// </summary>
    public interface IReadOnlyDynamicPolicyRegistry
    {
        /// <summary>
        /// Gets the <see cref="IAsyncPolicy"/> by dynamic key, falling back to the unique key if one isn't found.
        /// </summary>
        /// <param name="dynamicKey">The dynamic key used to select a policy building provider.</param>
        /// <param name="uniqueKey">The key to identify a policy in the registry.</param>
        /// <returns>Returns an <see cref="IAsyncPolicy"/> instance matching the provided dynamicKey if one is defined, otherwise the
        /// unique key or null if no policy is found</returns>
        IAsyncPolicy GetDynamicAsyncPolicy(String dynamicKey, String uniqueKey);

        /// <summary>
        /// Gets the policy built by the provider that handles the dynamic key.
        /// </summary>
        /// <param name="dynamicKey">The dynamic key.</param>
        /// <returns>
        /// Returns the policy built by the provider that handles the dynamic key.  If not provider handling that key is found, returns
        /// null.
        /// </returns>
        IAsyncPolicy GetDynamicAsyncPolicy(string dynamicKey);
    }
}
