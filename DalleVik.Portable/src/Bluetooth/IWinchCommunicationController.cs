/*
 * Declares the winch subset: in, out and stop commands plus winch-installed and plow-mode queries,
 * all asynchronous.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface IWinchCommunicationController
    {
        Task SendWinchInCommand();
        Task SendWinchOutCommand();
        Task SendWinchStopCommand();

        Task<bool> IsWinchInstalled();

        Task<bool> IsInPlowMode();
    }
}
