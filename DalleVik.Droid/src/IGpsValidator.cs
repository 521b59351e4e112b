/*
 * Contract for deciding whether an Android location fix is acceptable.
 */
using Android.Locations;

namespace DalleVik.Droid
{
    public interface IGpsValidator
    {
        bool ValidateLocation(Location location);
    }
}
