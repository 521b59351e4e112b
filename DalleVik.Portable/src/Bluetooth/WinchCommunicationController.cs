using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Singleton that is responsible for providing winch communication service based on connection
    /// through Bluetooth, via current specific services supporting this type of connection.
    /// (E.g.: The default communication service is set if connection is not valid).
    /// </summary>
    public class WinchCommunicationController : IWinchCommunicationController
    {
        /// <summary>
        /// The service on the link while the winch is connected, else the disconnected one, whose
        /// queries answer false and whose commands do nothing.
        /// </summary>
        private ITextProtocolCommunicationService currentService;

        public WinchCommunicationController(ITextProtocolConnectionManager textProtocolConnectionManager,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            currentService = new TextProtocolDisconnectedCommunicationService();
            // Follows the link, also one already up at construction: one service per connection,
            // and the old service is disposed only after calls go to the new one.
            EventHandler<bool> switchService = (sender, isConnected) =>
            {
                if (isConnected != (currentService is TextProtocolCommunicationService))
                {
                    var oldService = currentService;
                    currentService = isConnected
                        ? new TextProtocolCommunicationService(textProtocolConnectionManager, eventHub, threadHelper)
                        : (ITextProtocolCommunicationService)new TextProtocolDisconnectedCommunicationService();
                    oldService.Dispose();
                }
            };
            textProtocolConnectionManager.IsConnectedChanged += switchService;
            switchService(textProtocolConnectionManager, textProtocolConnectionManager.IsConnected());
        }

        /// <summary>
        /// Returns true if winch is in plow mode.
        /// </summary>
        public async Task<bool> IsInPlowMode()
        {
            return await currentService.IsInPlowMode();
        }

        /// <summary>
        /// Returns true if winch is installed. 
        /// </summary>
        public async Task<bool> IsWinchInstalled()
        {
            return await currentService.IsWinchInstalled();
        }

        /// <summary>
        /// Method used to send winch command with information to start winch
        /// and roll in a winch cable.
        /// </summary>
        public async Task SendWinchInCommand()
        {
            await currentService.SendWinchInCommand();
        }

        /// <summary>
        /// Method used to send winch command with information to start winch
        /// and roll out a winch cable.
        /// </summary>
        public async Task SendWinchOutCommand()
        {
            await currentService.SendWinchOutCommand();
        }

        public async Task SendWinchStopCommand()
        {
            await currentService.SendWinchStopCommand();
        }
    }
}
