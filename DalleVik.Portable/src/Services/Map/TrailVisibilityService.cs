/*
 * Sends trail opacity and visibility changes as messages through the event hub and reads the
 * selected trail vehicle class from configuration. A visibility change is written to configuration
 * and published only when it differs from the persisted value, so repeating the current value does
 * nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.Services.Map
{
	public class TrailVisibilityService : ITrailVisibilityService
	{
		private readonly IEventHub eventHubService;
		private readonly IConfigurationService configService;

		public TrailVisibilityService(IEventHub eventHubService, IConfigurationService configService)
		{
			this.eventHubService = eventHubService;
			this.configService = configService;
		}

		public void SetOpacityForVehicleClassCode(bool isOpaque, TrailSystemVehicleClass vehicleClassCode)
		{
			// The vehicle class goes into the message as its enum name string.
			var message = new TrailOpacityMessage { IsOpaque = isOpaque, VehicleClassCode = vehicleClassCode.ToString() };
			this.eventHubService.Publish(message);
		}

		public void SetDefaultOpacityForTrailTypes(List<TrailSystemVehicleClass> trailTypes)
		{
		}

		public async Task SetVisiblityForTrails(bool trailsAreVisible)
		{
			var msg = new TrailsVisibilityMessage { TrailsAreVisible = trailsAreVisible };
			// Compared against the persisted "TrailsAreVisible" property, not the in-memory
			// configuration.
			var currentTrailStatus = await configService.GetPersistedProperty<bool>("TrailsAreVisible");
			if (currentTrailStatus.Value != trailsAreVisible)
			{
				// Configuration is updated before the message is published.
				this.configService.ApplyChanges(obj => obj.TrailsAreVisible = trailsAreVisible);
				this.eventHubService.Publish<TrailsVisibilityMessage>(msg);
			}
		}
		
		public Task<TrailSystemVehicleClass?> GetSelectedVehicleClass()
		{
			// Gives null when there is no current configuration.
			return Task.FromResult(this.configService.CurrentConfiguration?.SelectedTrailVehicleClass);
		}
	}
}
