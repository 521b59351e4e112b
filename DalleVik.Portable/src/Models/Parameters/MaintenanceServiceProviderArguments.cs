/*
 * Carries provider types, an optional selected provider id, a provider record and an
 * other-description text, all of them optional constructor arguments.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Parameters
{
	public class MaintenanceServiceProviderArguments
	{
		public MaintenanceServiceProviderArguments(List<MaintenanceProviderType> providers = null, Guid? selectedProviderId = null, MaintenanceServiceProvider providerRecord = null, string otherDescription = null)
		{
			// A null list becomes a new empty one, so Providers is non-null after construction.
			Providers = providers ?? new List<MaintenanceProviderType>();
			SelectedProviderId = selectedProviderId;
			ServiceProvider = providerRecord;
			OtherDescription = otherDescription;
		}

		public List<MaintenanceProviderType> Providers { get; private set; }
		public Guid? SelectedProviderId { get; set; }
		public MaintenanceServiceProvider ServiceProvider { get; set; }
		public string OtherDescription { get; set; }
	}
}
