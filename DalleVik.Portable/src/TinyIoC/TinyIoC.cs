namespace TinyIoC
{
    using System.Linq.Expressions;
#if NETFX_CORE
    using System.Reflection.RuntimeExtensions;
#endif

    public enum DuplicateImplementationActions { RegisterSingle, RegisterMultiple, Fail }
    public enum NamedResolutionFailureActions { AttemptUnnamedResolution, Fail }
    public enum UnregisteredResolutionActions { AttemptResolve, Fail, GenericsOnly }
}
