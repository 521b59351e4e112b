/*
 * Combinable flags for focus, sign-in and network state.
 */
using System;

namespace DalleVik.Portable.WorkPoller
{
  [Flags]
  public enum PollerAppStateValue
  {
    /// <summary>
    /// Being -1, with all bits set, HasFlag reports every flag as present.
    /// </summary>
    Empty = -1,
    AppFocused = 1 << 0,
    AppPaused = 1 << 1,
    UserAuthenticated = 1 << 2,
    UserNotAuthenticated = 1 << 3,
    HasNetworkConnectivity = 1 << 4,
    HasNoNetworkConnectivity = 1 << 5
  }
}
