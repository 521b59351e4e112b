/*
 * Declares the commands that IProtocolHandler sends or queries, a winch's installed status, and
 * the two names IConnectionManager.SetName accepts.
 */
namespace DalleVik.Portable.Bluetooth
{
    public enum WinchStatus
    {
        NotInstalled,
        Installed
    }

    public enum BluetoothCommand
    {
        GetValue, 
        SetValue,
        WinchIn,
        WinchOut,
        WinchStop,
        IsWinchInstalled,
        IsInPlowMode,
        GetVin
    }

    public enum BluetoothConnectionName
    {
        TextProtocol,
        ProxyProtocol
    }
}
