/*
 * Extension that reads a vehicle VIN, and optionally a URI, from the records of a scanned NFC tag.
 */
using System;
using System.Linq;
using Plugin.NFC;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Services
{
	public static class NFCHelpers
	{
		public static VehicleTagInfo GetVehicleTagInfo(this ITagInfo tagInfo)
		{
			if (tagInfo?.Records == null || !tagInfo.Records.Any())
				return null;

			string uri = null, vin = null;
			// Later matches override earlier ones, and a URI without a VIN yields null.
			foreach(var record in tagInfo.Records)
			{
				var message = record.Message;
				if (record.MimeType == "text/plain" && !string.IsNullOrWhiteSpace(message) && message.IsValidVin())
					vin = message;
				else if (!String.IsNullOrEmpty(record.Uri))
					uri = record.Uri;
			}
			if(!string.IsNullOrEmpty(vin))
			{
				return new VehicleTagInfo(uri, vin);
			}
			return null;
		}
	}
}
