/*
 * Defines a map overlay that can be shown or hidden and raises events when its selection changes
 * and when it is shown.
 */
using System;


namespace DalleVik.Portable.Map
{
    public interface IMapOverlay
    {
        event EventHandler<MapEntitySelectionChangedEventArgs> SelectionChanged;
        event EventHandler Shown;

        bool IsVisible { get; set; }
    }
}
