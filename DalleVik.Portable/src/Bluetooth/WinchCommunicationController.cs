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
        /// Set only in the constructor, so every call goes to the disconnected service: queries
        /// answer false and commands do nothing.
        /// </summary>
        private ITextProtocolCommunicationService currentService;

        public WinchCommunicationController()
        {
            currentService = new TextProtocolDisconnectedCommunicationService();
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
