/*
 * Carries a rating change as old and new integer ratings; the parameterless constructor leaves
 * both at zero.
 */
namespace DalleVik.Portable.Models.Parameters
{
    public class RatingChangedCommandArguments
    {
        public RatingChangedCommandArguments()
        {
        }

        public RatingChangedCommandArguments(int oldRating, int newRating)
        {
            OldRating = oldRating;
            NewRating = newRating;
        }

        public int NewRating { get; set; }
        public int OldRating { get; set; }
    }
}
