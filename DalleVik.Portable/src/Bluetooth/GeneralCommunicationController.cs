using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Singleton that is responsible for providing communication service via Bluetooth
    /// with current specific services supporting this type of connection.
    /// (E.g.: The default communication service is set if connection is not valid).
    /// </summary>
    public class GeneralCommunicationController : IGeneralCommunicationController
    {
        private readonly ITextProtocolConnectionManager connectionManager;
        private readonly ITextProtocolCommunicationService disconnectedService;
        private readonly IEventHub eventHub;
        private readonly IThreadInvocationHelper threadHelper;

        private ITextProtocolCommunicationService connectedService;
        private ITextProtocolCommunicationService currentCommunicationService;

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Initializes instance of communication controller.
        /// </summary>
        /// <param name="textProtocolConnectionManager">Bluetooth connection manager instance for handling 
        /// connection with electronic control unit (ECU).</param>
        /// <param name="eventHub">Events hub that is responsible for passing event messages
        /// between components.</param>
        public GeneralCommunicationController(ITextProtocolConnectionManager textProtocolConnectionManager,
           IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            // Starts on the disconnected service, so calls made before any connection event get
            // false and the default values.
            disconnectedService = new TextProtocolDisconnectedCommunicationService();
            currentCommunicationService = disconnectedService;

            connectionManager = textProtocolConnectionManager;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            // Services switch only on this event, so a connection that already exists at
            // construction is not picked up until the next event.
            connectionManager.IsConnectedChanged += ConnectionManager_IsConnectedChanged;
        }

        /// <summary>
        /// Requests firmware version from the ECU.
        /// </summary>
        /// <returns>Firmware version in case of the success.</returns>
        public async Task<string> GetFirmwareVersion()
        {
            return await currentCommunicationService.GetFirmwareVersion();
        }

        /// <summary>
        /// Makes an attempt for connecting to the ECU. 
        /// </summary>
        public async Task SeekForDeviceAndConnect()
        {
            // When IsEnabled is false, this returns without trying to connect.
            if (IsEnabled)
            {
                await connectionManager?.SeekForDeviceAndConnect();
            }
        }

        private void ConnectionManager_IsConnectedChanged(object sender, bool isConnected)
        {
            // This part is intended for setting correct state in case if Bluetooth
            // communication is unexpectedly terminated.
            if (connectionManager != null)
            {
                // Switches only when the event and the manager agree. A true event that the
                // manager no longer confirms changes nothing.
                if (connectionManager.IsConnected() && isConnected)
                {
                    // One connected service is reused across repeated connect events, which keeps
                    // a single protocol handler.
                    if (connectedService == null)
                    {
                        connectedService = new TextProtocolCommunicationService(connectionManager, eventHub, threadHelper);
                    }
                    currentCommunicationService = connectedService;
                }
                else
                {
                    if (!isConnected)
                    {
                        // The current service is switched before the old one is disposed, so new
                        // calls reach the disconnected service rather than a disposed one.
                        currentCommunicationService = disconnectedService;
                        if (connectedService != null)
                        {
                            connectedService.Dispose();
                            connectedService = null;
                        }
                    }
                }
            }
        }
    }
}
