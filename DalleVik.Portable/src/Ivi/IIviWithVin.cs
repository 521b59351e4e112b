/*
 * An adapter that exposes the vehicle VIN its display reported.
 */
namespace DalleVik.Portable.Ivi
{
    public interface IIviWithVin
    {
        string DisplayVin { get; }
    }
}
