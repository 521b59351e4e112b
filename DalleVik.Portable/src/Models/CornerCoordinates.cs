namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Four corner positions of an area. The constructor gives each corner a new Position, so none
    /// of them starts out null.
    /// </summary>
    public class CornerCoordinates
    {
        public CornerCoordinates()
        {
            NorthWest = new Position();
            NorthEast = new Position();
            SouthWest = new Position();
            SouthEast = new Position();
        }

        public Position NorthWest { get; set; }
        public Position NorthEast { get; set; }
        public Position SouthWest { get; set; }
        public Position SouthEast { get; set; }
    }
}
