/*
 * Declares a local SupportedOSPlatformAttribute so members can be tagged with a platform name, as
 * the registration method is tagged with "android21.0".
 */
namespace System.Runtime.Versioning {
    /// <summary>
    /// Applications of this attribute are kept in metadata only when the code using it is compiled
    /// with the symbol NEVER defined.
    /// </summary>
    [global::System.Diagnostics.ConditionalAttribute("NEVER")]
    [global::System.AttributeUsageAttribute (global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Event | global::System.AttributeTargets.Method | global::System.AttributeTargets.Module | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    sealed class SupportedOSPlatformAttribute : global::System.Attribute {
        /// <summary>
        /// The platform name is accepted but not stored.
        /// </summary>
        public SupportedOSPlatformAttribute (string platformName)
        {
        }
    }
}
