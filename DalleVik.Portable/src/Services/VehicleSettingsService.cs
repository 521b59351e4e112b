/*
 * Keeps an in-memory cache of ride settings keyed by VIN in front of the settings client. The
 * cache is filled on every successful fetch and every successful post. A VIN the server has no
 * settings for is cached as a default object holding only the VIN. Posting raises
 * VehicleSettingsChanged after the cache is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
	public class VehicleSettingsService : IVehicleSettingsService, IEnableLogger
	{
		private readonly IVehicleSettingsServiceClient vehicleSettingsServiceClient;
		private Dictionary<string, VehicleSettings> vehicleSettings = new Dictionary<string, VehicleSettings>();
		
		public event EventHandler<VehicleSettings> VehicleSettingsChanged;
		
		public VehicleSettingsService(IVehicleSettingsServiceClient vehicleSettingsServiceClient)
		{
			this.vehicleSettingsServiceClient = vehicleSettingsServiceClient;
		}
		
		public async Task<VehicleSettings> GetVehicleRideSetting(string vin, bool useCache = true)
		{
			if(string.IsNullOrWhiteSpace(vin))
				throw new ArgumentNullException(nameof(vin));

			VehicleSettings results = null;
			
			// Skipping the cache still refreshes it, since the fetched result is stored below.
			if(useCache && vehicleSettings.ContainsKey(vin))
				return vehicleSettings[vin];

			try
			{
				results = await vehicleSettingsServiceClient.Get(vin);
				if (results == null)
				{
					results = new VehicleSettings()
					{
						Vin = vin
					};
				}
				vehicleSettings[vin] = results;
			}
			catch (UserUnauthorizedException)
			{
				// swallow this exception because the user may be anonymous
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, "Failed to retrieve Vehicle Ride Settings.");
			}
			
			// After any exception nothing is cached and null is returned; the batch method fills
			// in defaults instead.
			return results;
		}
		
		public async Task<IEnumerable<VehicleSettings>> GetVehicleRideSettings(IEnumerable<string> vins, bool useCache = true)
		{
			if(vins == null || !vins.Any())
				throw new ArgumentNullException(nameof(vins));
			
			List<string> vinsToRequest = new List<string>();
			List<VehicleSettings> results = new List<VehicleSettings>();
			
			foreach(string vin in vins)
			{
				if(useCache && vehicleSettings.ContainsKey(vin))
				{
					results.Add(vehicleSettings[vin]);
				}
				else
				{
					vinsToRequest.Add(vin);
				}
			}

			if (vinsToRequest.Any())
			{
				try
				{
					// All uncached VINs go in one request; cached entries come first in the
					// result, then fetched ones in server order.
					var fetchedSettings = await vehicleSettingsServiceClient.Get(vinsToRequest);

					if (fetchedSettings == null)
					{
						foreach(string vin in vinsToRequest)
						{
							var vS = new VehicleSettings()
							{
								Vin = vin
							};
							vehicleSettings[vin] = vS;
							results.Add(vS);
						}
					}
					else
					{
						foreach(VehicleSettings v in fetchedSettings)
						{
							vehicleSettings[v.Vin] = v;
							results.Add(v);
						}
					}
				}
				catch (UserUnauthorizedException)
				{
					// swallow this exception because the user may be anonymous
				}
				catch (Exception ex)
				{
					this.Log().Error(ex, "Failed to retrieve Vehicle multiple Ride Settings.");
				}
			}

			// Adds a default for each requested VIN still missing, including after a failed
			// request. Asking for A, B and C with A cached and only B returned gives A, B and a
			// default C.
			foreach(var vin in vinsToRequest)
			{
				if(!results.Any(r => r.Vin == vin))
				{
					VehicleSettings v = new VehicleSettings()
					{
						Vin = vin
					};
					
					vehicleSettings[vin] = v;
					results.Add(v);
				}
			}

			return results;
		}
		
		public async Task Post(string vin, VehicleSettings settings)
		{
			// If the post throws, the cache and the event are left untouched.
			await vehicleSettingsServiceClient.Post(vin, new VehicleSettingsDto(settings, vin));
			vehicleSettings[vin] = settings;
			VehicleSettingsChanged?.Invoke(this, settings);
		}
	}
}
