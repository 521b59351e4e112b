
/*
 * Carries an optional rating and comment, both null by default. The constructors set neither, only
 * the rating, or both.
 */
namespace DalleVik.Portable
{
    public class ShowRidingConditionsLocationSelectorMessage
    {
        public ShowRidingConditionsLocationSelectorMessage()
        {
        }

        public ShowRidingConditionsLocationSelectorMessage(int? rating)
        {
            Rating = rating;
        }

        public ShowRidingConditionsLocationSelectorMessage(int? rating, string comment)
        {
            Rating = rating;
            Comment = comment;
        }

        public int? Rating { get; set; }
        public string Comment { get; set; }
    }
}
