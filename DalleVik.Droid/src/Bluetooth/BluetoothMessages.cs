namespace DalleVik.Droid.Bluetooth
{
    /// <summary>
    /// Kinds of message reported by the Bluetooth code, one for each read, write, name, status,
    /// failure or timeout event.
    /// </summary>
    public enum BluetoothMessages
    {
        Read,
        Write,
        DeviceName,
        StatusChanged,
        Failure,
        Timeout
    }
}
