/*
 * Wraps the cross-platform NFC plugin so that callers get either every raw tag read or only the
 * reads that parse into a vehicle tag with a URL and VIN. Starting and stopping act only when NFC
 * is both available and enabled. The plugin calls and handler changes are queued onto the main
 * thread without being awaited, so each method returns before listening actually starts or stops.
 */
using System;
using Plugin.NFC;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Services
{
	public class NFCService : INFCService
	{
		public event EventHandler<ITagInfo> OnTagRead;
		public event EventHandler<VehicleTagInfo> OnVehicleTagRead;

		private readonly IThreadInvocationHelper threadHelper;

		public NFCService(IThreadInvocationHelper threadHelper)
		{
			this.threadHelper = threadHelper;
		}

		public bool IsNFCAvailable => CrossNFC.Current.IsAvailable;
		public bool IsNFCEnabled => CrossNFC.Current.IsEnabled;

		public void StartListening()
		{
			if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
			{
				threadHelper.InvokeOnMainThreadAsync(() =>
				{
					CrossNFC.Current.StartListening();
					// Each start call adds another subscription, so two calls without
					// StopListening raise OnTagRead twice per tag.
					CrossNFC.Current.OnMessageReceived += CrossNFC_OnMessageReceived;
				});
			}
		}

		public void StartListeningForVehicleTag()
		{
			if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
			{
				threadHelper.InvokeOnMainThreadAsync(() =>
				{
					CrossNFC.Current.StartListening();
					CrossNFC.Current.OnMessageReceived += CrossNFC_OnMessageReceived_VehicleHandler;
				});
			}
		}

		public void StopListening()
		{
			if (CrossNFC.Current.IsAvailable && CrossNFC.Current.IsEnabled)
			{
				threadHelper.InvokeOnMainThreadAsync(() =>
				{
					// Both handlers are removed whichever start method was used; removing one that
					// was never added has no effect.
					CrossNFC.Current.OnMessageReceived -= CrossNFC_OnMessageReceived;
					CrossNFC.Current.OnMessageReceived -= CrossNFC_OnMessageReceived_VehicleHandler;
					CrossNFC.Current.StopListening();
				});
			}
		}

		private void CrossNFC_OnMessageReceived(ITagInfo tagInfo)
		{
			OnTagRead?.Invoke(this, tagInfo);
		}

		private void CrossNFC_OnMessageReceived_VehicleHandler(ITagInfo tagInfo)
		{
			// Tags for which the helper returns null are dropped.
			var vti = NFCHelpers.GetVehicleTagInfo(tagInfo);
			if (vti != null)
			{
				OnVehicleTagRead?.Invoke(this, vti);
			}
		}
	}

	public class VehicleTagInfo
	{
		public VehicleTagInfo(string url, string vin)
		{
			Url = url;
			Vin = vin;
		}

		public string Url { get; private set; }

		public string Vin { get; private set; }
	}
}
