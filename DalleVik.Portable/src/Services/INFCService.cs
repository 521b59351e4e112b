/*
 * Contract for NFC tags: check availability and enablement, start or stop listening, and receive
 * raw tag or vehicle tag events.
 */
using Plugin.NFC;
using System;

namespace DalleVik.Portable.Services
{
    public interface INFCService
    {
        event EventHandler<ITagInfo> OnTagRead;

        event EventHandler<VehicleTagInfo> OnVehicleTagRead;

        bool IsNFCAvailable { get; }

        bool IsNFCEnabled { get;}

        void StartListening();
        void StopListening();

        void StartListeningForVehicleTag();
    }
}
