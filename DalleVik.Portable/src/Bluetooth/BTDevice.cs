namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Properties for a Bluetooth Device
    /// </summary>
    public class BTDevice
	{
		/// <summary>
		/// Id is the key BluetoothService uses for streams; a null Id counts as not connected.
		/// </summary>
		public BTDevice(string name, string id)
		{
			Name = name;
			Id = id;
		}

        /// <summary>
        /// Device name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Device address.
        /// </summary>
        public string Id { get; private set; }
	}
}
