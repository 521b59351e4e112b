namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// We will display the collection page with items on a map to the top page drawer when this message is dispatched
    /// 
    /// </summary>
    public class ShowUpdatedCollectionOnMapMessage
    {
        /// <summary>
        /// There is no constructor, so Collection stays null until a sender sets it.
        /// </summary>
        public Collection Collection { get; set; }
    }
}
