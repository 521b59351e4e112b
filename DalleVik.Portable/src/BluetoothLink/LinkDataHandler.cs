using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.BluetoothLink
{
	public class LinkDataHandler : IBluetoothHandler, ILinkDataHandler, IEnableLogger, IMessenger, INotifyPropertyChanged
	{
		const string AlbeTiaDevicePrefix = "AlbeTia";
		private readonly LinkDecoder decoder = new LinkDecoder();
		private BluetoothService service;
		private object syncConnect = new object();
		private ConnectionState connectionState;
		private LinkData linkData = new LinkData();
		private BTDevice bluetoothDevice;
		//using this to start polling for more than just heartbeat message
		private Boolean hasRequestedInfo = false;
		public event System.EventHandler<LinkStateChangedEventArgs> LinkStateChanged = (a, b) => {
			
		};
		private event System.EventHandler<byte[]> PacketProcessed = (a, b) => {

		};

		public LinkDataHandler(BluetoothService service)
		{
			this.service = service;
			this.connectionState = ConnectionState.Disconnected;
			this.bluetoothDevice = null;
		}

		public Boolean IsConnected {
			get
			{
				return this.connectionState == ConnectionState.Connected;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private double _ReflashPercentComplete;

		public double ReflashPercentComplete
		{
			get { return _ReflashPercentComplete; }
			set
			{
				if (_ReflashPercentComplete == value) 
					return;
				_ReflashPercentComplete = value;
				OnPropertyChanged("ReflashPercentComplete");
			}
		}

		public String Connect()
		{
			String connected = String.Empty;
			if (this.connectionState == ConnectionState.Disconnected)
			{
				BTDevice[] devices = this.service.GetDevices();

				lock (syncConnect)
				{
					if (this.connectionState == ConnectionState.Disconnected)
					{
						bool choose = false;
						foreach (BTDevice d in devices)
						{
							if (d.Name.StartsWith (AlbeTiaDevicePrefix, StringComparison.OrdinalIgnoreCase))
							{
								this.bluetoothDevice = d;
								this.linkData = new LinkData(); //reset this on new connection to prevent lastknowedtime from being too far in past before any data is recieved from new module
								this.service.Connect (d, this);
								choose = true;


								connected = d.Name + "(" + d.Id + ")";

							}
						}

						if (!choose)
						{
							this.OnConnectFailure();
						}
					}
				}
			}
			return connected;
		}

		public Boolean Disconnect()
		{
			return this.service.Disconnect (this.bluetoothDevice);
		}

		public void OnConnectFailure()
		{
			this.LinkStateChanged(this, new LinkStateChangedEventArgs(LinkEventType.ConnectFailure));
		}

		public void StatusChangedHandler(ConnectionState newState, ConnectionState oldState)
		{
			this.connectionState = newState;
			this.Publish (new LinkStateChangedMessage());
			if(newState == ConnectionState.Connected)
			{
				this.hasRequestedInfo = false;
			}
			LinkStateChangedEventArgs linkEvent = new LinkStateChangedEventArgs((LinkEventType)newState, null);
			this.LinkStateChanged (this, linkEvent);
		}

		public void OnRead(Byte[] data)
		{
			Byte[][] packets = this.decoder.ProcessData(data, ref this.linkData);
			foreach (Byte[] p in packets)
			{
				this.PacketProcessed (this, p);
			}

			LinkStateChangedEventArgs linkEvent = new LinkStateChangedEventArgs(LinkEventType.NewData, this.linkData);
			this.LinkStateChanged (this, linkEvent);

			if(!this.hasRequestedInfo)
			{
				Task.Run (RequestData);
				this.hasRequestedInfo = true;
			}
		}

		public async Task<String> RequestVersion()
		{
			String version = string.Empty;
			await RequestMessage (LinkMessages.RequestVersion, 5, 2);
			await Task.Delay (2000);
#if DEBUG
			version = string.Format ("{0}(m)", this.linkData.Version);
#else
			version = this.linkData.Version;
#endif

			return version;
		}

		public async Task<byte[]> RequestMessage(string message, int timeout, int attempts, string successMessage = null)
		{
			byte[] acknowledgement = null;
			byte[] cleanMessage = this.BuildCleanMessageArray(message);
			EventHandler<byte[]> packetEventHandler =  (a, packet) =>
			{
				if(!String.IsNullOrEmpty(successMessage))
				{
					byte[] cleanSuccessMessage = this.BuildCleanMessageArray(successMessage);
					if(Enumerable.SequenceEqual(cleanSuccessMessage, packet))
					{
						acknowledgement = packet;
					}
				}
				else
				{
					if(packet[4] == cleanMessage[4] && packet[5] == cleanMessage[5])
					{
						acknowledgement = packet;
					}
				}
			};

			try
			{
				this.PacketProcessed += packetEventHandler;
				while(true)
				{
					acknowledgement = null;
					this.service.Write (this.bluetoothDevice, cleanMessage);

					DateTime end = DateTime.UtcNow.AddSeconds(timeout);

					while(DateTime.UtcNow < end && acknowledgement == null)
					{
						await Task.Delay (100);
					}

					if(acknowledgement != null)
					{
						break;
					}

					//if we didn't get our ack within the timeout
					attempts--;
					if(attempts <= 0)
					{
						this.PacketProcessed -= packetEventHandler;
						return null;
					}
				}
			}
			catch(Exception ex)
			{
				this.PacketProcessed -= packetEventHandler;
				this.Log().ErrorException ("TroubleCode", ex);
				return null;
			}

			this.PacketProcessed -= packetEventHandler;
			return acknowledgement;
		}

		public byte[] BuildCleanMessageArray(String message)
		{
			byte[] clean = null;
			if(!String.IsNullOrEmpty(message))
			{
				Byte[] packet = LinkDecoder.Hex2Bin (message);
				clean = LinkDecoder.FixCrc (packet);
			}
			return clean;
		}

		[DebuggerStepThrough]
		private async Task RequestData()
		{
			await this.RequestMessage (LinkMessages.RequestEcuIdEngineController, 5, 2); //5 second timeout on 2 total attempts
			await this.RequestMessage (LinkMessages.RequestEcuIdPowerSteering, 5, 2);
			await this.RequestMessage (LinkMessages.RequestEcuIdInstrumentCluster, 5, 2);
			await this.RequestMessage (LinkMessages.RequestModuleID, 5, 2);
			await this.RequestMessage (LinkMessages.RequestTroubleCodeEngineController, 5, 2);
			await this.RequestMessage (LinkMessages.RequestTroubleCodePowerSteering, 5, 2);
			await this.RequestMessage (LinkMessages.RequestTroubleCodeInstrumentCluster, 5, 2);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
