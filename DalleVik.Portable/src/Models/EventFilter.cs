/*
 * Scores how well an event's description and name match free search text by counting word-prefix
 * hits, and wraps the event with that score.
 */
using System.Text.RegularExpressions;

namespace DalleVik.Portable.Models
{
    public class EventFilter
    {
        public string SearchText { get; private set; }

        public EventFilter(string searchText)
        {
            this.SearchText = searchText;
        }

        public MatchResult<Event> MatchResult(Event e)
        {
            return new MatchResult<Event>
            {
                Item = e,
                Strength = this.GetStrength(e)
            };
        }

        private int GetStrength(Event e)
        {
            if (string.IsNullOrWhiteSpace(this.SearchText))
            {
                return 0;
            }

            // Example: "Bike, ride!" becomes "bike ride", which gives the pattern (\bbike|\bride).
            // Against the name "Riders bike club" that yields 2 hits. Only word characters and
            // whitespace survive the strip, so no regex metacharacters reach the pattern.
            var strippedString = Regex.Replace(this.SearchText.ToLowerInvariant(), @"[^\w\s]+", string.Empty);
            if (string.IsNullOrWhiteSpace(strippedString))
            {
                return 0;
            }

            var pattern = @"(\b" + Regex.Replace(strippedString.Trim(), @"[\s]+", @"|\b") + @")";

            var str = ((e.Description ?? string.Empty) + " " + (e.Name ?? string.Empty)).Trim().ToLowerInvariant();
            return Regex.Matches(str, pattern).Count;
        }
    }
}
