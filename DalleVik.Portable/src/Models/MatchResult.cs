/*
 * Pairs an item with a strength score used to decide whether it matches.
 */
namespace DalleVik.Portable.Models
{
    public class MatchResult<T>
    {
        public T Item;
        public int Strength { get; set; }
        /// <summary>
        /// Only a strength above zero counts as a match, so 0 and negative values give false.
        /// </summary>
        public bool IsMatch => Strength > 0;
    }
}
