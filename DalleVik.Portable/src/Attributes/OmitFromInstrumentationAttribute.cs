using System;

namespace DalleVik.Portable.Attributes
{
    /// <summary>Marks a member that call instrumentation leaves out.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
    public class OmitFromInstrumentationAttribute : Attribute
    {
    }
}
