/*
 * Decides whether a remote wake state and its modifier count as awake and ready: true only for
 * Awake with Full or Limited, so Awake with None or Waking with Full gives false.
 */
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public static class TcuSubscriptionsExtensions
    {
        public static bool IsTcuDeviceAwakeAndReady(this RemoteWakeStates remoteWakeState, RemoteWakeStateModifiers modifier)
        {
            bool ret = false;
            if (remoteWakeState == RemoteWakeStates.Awake)
            {
                if (modifier == RemoteWakeStateModifiers.Full || modifier == RemoteWakeStateModifiers.Limited)
                    ret = true;
            }

            return ret;
        }
    }
}
