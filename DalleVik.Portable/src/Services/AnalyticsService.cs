/*
 * Sends analytics events to Xamarin Insights through one shared instance, Instance. Its Client
 * passes the event name and the property dictionary on unchanged.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    /// <summary>Tracks named events with their properties through the app's analytics (Insights).</summary>
    public class AnalyticsService
    {
        public const string PropValue = "Value";
        public const string PropValue_QuestionMarkButton = "QuestionMarkButton";

        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public AnalyticsClient Client { get; } = new AnalyticsClient();

        public class AnalyticsClient
        {
            /// <summary>
            /// The dictionary is handed to Insights as it is; this method adds no properties and
            /// filters none.
            /// </summary>
            public void Track(string name, Dictionary<string, string> properties) => Xamarin.Insights.Track(name, properties);
        }
    }
}
