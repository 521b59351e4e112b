/*
 * Wraps name/value pairs that are passed to the map to filter which features of the selected
 * layers are shown.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace DalleVik.Portable.Map.Mapbox
{
    public class FilterProperties : ReadOnlyCollection<FilterProperty>
    {
        /// <summary>
        /// ToList copies the params array, so later edits to the caller's array are not seen; with
        /// no arguments the collection is empty.
        /// </summary>
        public FilterProperties(params FilterProperty[] properties) : base(properties.ToList().AsReadOnly())
        {
        }
    }

    public class FilterProperty
    {
        public FilterProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
