/*
 * Receives app-not-responding reports. Each ANRError is serialized with BinaryFormatter into an
 * in-memory stream and read back, to check that it survives the round trip. The error is then
 * logged as a warning. If the round trip fails, that failure is logged as an error, and the
 * warning is still written afterwards.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ANRWatchDog;
using Splat;

namespace DalleVik.Droid.LocalServices.ANRWatchDog
{
    public class ANRListener : IANRListener, IEnableLogger
    {
        private readonly bool showDebugInfo;

        public void OnAppNotResponding(ANRError error)
        {
            try
            {
                var binaryFormatter = new BinaryFormatter();
                using (var memoryStream = new MemoryStream())
                {
                    binaryFormatter.Serialize(memoryStream, error);
                    var binaryFormatter2 = new BinaryFormatter();
                    // Rewinding is required because Serialize leaves the stream at its end, so
                    // Deserialize would otherwise have nothing to read.
                    memoryStream.Position = 0L;
                    var anr = (ANRError)binaryFormatter2.Deserialize(memoryStream);
                }
            }
            catch (Exception exception)
            {
                this.Log().Error(exception, "Unable to serialize & deserialize ANR error");
            }

            this.Log().Warn(error, "ANR");
        }
    }
}
