/*
 * Map plugin with a legend image, a scaling flag, a visibility-change event and a HideLegend call.
 */
using System;

namespace DalleVik.Portable.PageModels
{
    public interface IMapPluginWithLegend
    {
        event EventHandler<bool> LegendVisibilityChanged;

        string LegendImage { get; }

        bool IsHeightScaled { get; }

        void HideLegend();
    }
}
