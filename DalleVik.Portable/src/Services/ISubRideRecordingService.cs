/*
 * Recording contract that accepts external GPS as LocationUpdateMessage, raises OnGpsUpdate, and
 * reads positions after a DateTime from a named log file. PlatformSupportsRideRecordingService and
 * GetGoodLocation answer synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Services
{
    public interface ISubRideRecordingService
    {
        event GpsUpdateEventHandler OnGpsUpdate;

        Task TakeExternalGPS(LocationUpdateMessage update);
        Task StartService();
        Task StopService();
        Task StartRecording(RideRecording activeRide);
        Task StopRecording();
        Task<IEnumerable<PositionDetail>> GetRecording(System.DateTime after, string logFile);
        bool PlatformSupportsRideRecordingService();
        PositionDetail GetGoodLocation(); 
    }
}
