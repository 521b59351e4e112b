/*
 * Holds no data; its type alone signals that the vehicle collection changed.
 */
namespace DalleVik.Portable
{
    public class VehicleCollectionChangedMessage
    {
        public VehicleCollectionChangedMessage()
        {
        }
    }
}
