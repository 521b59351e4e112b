using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Ivi
{
    /// <summary>
    /// Picks a display name not yet taken on the display by numbering the requested one: "Ride", "Ride 2", "Ride 3" ...
    /// </summary>
    public class NameResolver
    {
        private readonly HashSet<string> takenNames;

        public NameResolver(IEnumerable<string> takenNames)
        {
            this.takenNames = new HashSet<string>(takenNames ?? Enumerable.Empty<string>());
        }

        public string CreateNonDuplicateDisplayName(string requestedName)
        {
            var name = requestedName;
            for (var n = 2; takenNames.Contains(name); n++)
                name = requestedName + " " + n;
            return name;
        }
    }
}
