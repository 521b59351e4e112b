/*
 * Extends the shared sensor manager contract with starting the Android location sensor.
 */
using DalleVik.Portable.Managers;

namespace DalleVik.Droid.Manager
{
    public interface IDroidSensorManager : ISensorManager
    {
        void StartLocationSensor();
    }
}
