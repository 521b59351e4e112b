/*
 * Contract for a string-keyed property bag exposed as a dictionary, with has, set and remove calls
 * returning bool.
 */
namespace DalleVik.Portable.AppState
{
    using System.Collections.Generic;

    public interface IAppCurrentProperties
    {
        IDictionary<string, object> Properties { get; }

        bool HasProperty(string propertyName);

        bool SetProperty(string propertyName, object value);

        bool RemoveProperty(string propertyName);
    }
}
