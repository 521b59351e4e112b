// Stand-in for Xamarin.Insights (a discontinued analytics service): tracked events are sent nowhere.
using System.Collections.Generic;
using System.Diagnostics;

namespace Xamarin
{
    public static class Insights
    {
        public static void Track(string trackIdentifier, IDictionary<string, string> table = null) => Debug.WriteLine($"[insights] {trackIdentifier}");
    }
}
