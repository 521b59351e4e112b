/*
 * Wraps the 2017-protocol display handler as an IVI adapter. IsConnected is read live from the
 * handler, while DisplayVin is kept here. On each RideCommandDisplayMessage from the event hub,
 * the VIN is read from the display when connected, or cleared when not. PropertyChanged is then
 * raised for both IsConnected and DisplayVin. Starting a connection is forwarded to the handler,
 * and so are requests for vehicle data.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Ivi.Dortabex.OnRoad2018;
using DalleVik.Portable.Ivi.Dortabex.V2017;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using Splat;

namespace DalleVik.Portable.Ivi.Dortabex
{
    /// <summary>
    /// The 2017-protocol display handler (off-road 2017 and on-road 2018 displays) as an IVI adapter: the
    /// connection follows the handler's RideCommandDisplayMessage, and the VIN is read from the display on connect.
    /// </summary>
    public class DortabexIviAdapter : IDortabex2017IviAdapter, IDortabexOnRoad2018IviAdapter, IIviWithVin, IIviWithGaugeData, IEnableLogger
    {
        private readonly IDortabex2017IviHandler handler;

        public event PropertyChangedEventHandler PropertyChanged;

        public DortabexIviAdapter(IDortabex2017IviHandler handler, IEventHub eventHub)
        {
            this.handler = handler;
            eventHub.SubscribeWithKeepAlive<RideCommandDisplayMessage>(async message =>
            {
                try
                {
                    // If the read throws, DisplayVin keeps its earlier value, but both change
                    // notifications below still fire.
                    DisplayVin = handler.IsConnected ? await handler.GetVehicleVIN() : null;
                }
                catch (Exception e)
                {
                    this.Log().Error(e, "Reading the display's VIN failed");
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayVin)));
            });
        }

        public bool IsConnected => handler.IsConnected;
        public string DisplayVin { get; private set; }
        public string LogTag => nameof(DortabexIviAdapter);
        public Task SeekForDeviceAndConnect() => handler.SeekForDeviceAndConnect();
        /// <summary>
        /// The handler must also implement IIviWithGaugeData, or this cast throws.
        /// </summary>
        public Task<VehicleData> GetVehicleData() => ((IIviWithGaugeData)handler).GetVehicleData();
    }
}
