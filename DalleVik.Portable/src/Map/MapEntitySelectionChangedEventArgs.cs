/*
 * Reports that the map entity with the given Guid became selected or deselected.
 */
using System;

namespace DalleVik.Portable.Map
{
    public class MapEntitySelectionChangedEventArgs
    {
        public Guid Entity { get; set; }

        public bool IsSelected { get; set; } = false;
    }
}
