/*
 * Handles a vehicle's ignition security and remote ignition lock by calling the security settings
 * client and the remote operations client, keyed by VIN. Most query methods return null or false
 * for an empty VIN and log and swallow client failures, while UpdateIgnitionSecurity and the lock
 * command let client exceptions through. As a summary-data handler it merges ignition security
 * data from ConnectedVehicleSummary objects into each matching Vehicle, queuing the status
 * assignment through the thread helper. Eligibility lookups check whether a VIN may run a given
 * remote operation code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.RemoteOperations.Contracts;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
	public class ConnectedVehicleIgnitionSecurityService
		: IConnectedVehicleIgnitionSecurityService
		, IConnectedVehicleSummaryDataHandler
		, IEnableLogger
	{
		const double ExpirationDurationInSeconds = 8;

		readonly IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient;
		readonly IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient;
		readonly IThreadInvocationHelper threadHelper;

		public int ConnectedVehicleSummaryDataOrderOfOperations => 100;

		public ConnectedVehicleIgnitionSecurityService(
			IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient,
			IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient,
			IThreadInvocationHelper threadHelper)
		{
			// Each dependency is required; a null one throws ArgumentNullException at
			// construction.
			this.connectedVehicleSecuritySettingsClient = connectedVehicleSecuritySettingsClient ??
															throw new ArgumentNullException(nameof(connectedVehicleSecuritySettingsClient));
			this.connectedVehicleRemoteOperationsServiceClient = connectedVehicleRemoteOperationsServiceClient ??
															throw new ArgumentNullException(nameof(connectedVehicleRemoteOperationsServiceClient));
			this.threadHelper = threadHelper ?? throw new ArgumentNullException(nameof(threadHelper));
		}
		
		public async Task<IgnitionSecuritySummary> GetIgnitionSecurityAsync(string vin, CancellationToken cancellationToken = new CancellationToken())
		{
			IgnitionSecuritySummary result = null;

			if (string.IsNullOrEmpty(vin))
			{
				return result;
			}

			// Any client failure is logged as a warning and the method returns null, the same
			// result as an empty VIN.
			try
			{
				result = await connectedVehicleSecuritySettingsClient.GetIgnitionSecurityAsync(vin, cancellationToken);
			}
			catch (Exception e)
			{
				this.Log().Warn(e, "WARN: Vin identifier '" + vin + "' Failed to get Ignition Security Info.");
			}

			return result;
		}

		public async Task<bool> VerifyPasscodeAsync(string vin, string passcode, CancellationToken cancellationToken = new CancellationToken())
		{
			if (string.IsNullOrEmpty(vin))
			{
				this.Log().Error("VIN cannot be null or empty " + vin);
				return false;
			}

			if (string.IsNullOrEmpty(passcode))
			{
				this.Log().Error("Passcode cannot be null or empty " + passcode);
				return false;
			}

			// Success is judged only by the call not throwing, so any exception, including
			// cancellation, yields false, as does an empty VIN or passcode.
			try
			{
				await connectedVehicleSecuritySettingsClient.PostVerifyIgnitionSecurityPasscode(vin, passcode, cancellationToken);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public async Task<string> GetSecurityPasscodeAsync(string vin, CancellationToken cancellationToken = new CancellationToken())
		{
			string passcode = null;

			if (string.IsNullOrEmpty(vin))
			{
				this.Log().Warn("VIN cannot be null or empty " + vin);
				return passcode;
			}

			// A failure is logged as an error and null is returned, so null means either no VIN or
			// a failed request.
			try
			{
				passcode = await connectedVehicleSecuritySettingsClient.GetIgnitionSecurityPasscodeAsync(vin, cancellationToken);
			}
			catch (Exception e)
			{
				this.Log().Error(e, "Failed to get passcode");
			}

			return passcode;
		}

		/// <summary>
		/// There is no VIN check or catch here, so an empty VIN goes to the client and a failed
		/// PATCH surfaces to the caller.
		/// </summary>
		public async Task UpdateIgnitionSecurity(string vin, string status, string passcode, CancellationToken cancellationToken = new CancellationToken())
		{
			await connectedVehicleSecuritySettingsClient.PatchIgnitionSecurityAsync(
				vin,
				status,
				passcode,
				cancellationToken);
		}

		public async Task SendRemoteIgnitionLockCommandAsync(string vin, bool isOn, CancellationToken cancellationToken = default)
		{
			if (string.IsNullOrEmpty(vin))
			{
				this.Log().Warn("VIN cannot be null or empty " + vin);
				return;
			}

			// Posts operation code 4003 with the current UTC time and a single enable entry set to
			// isOn; exceptions from the client are not caught.
			await connectedVehicleRemoteOperationsServiceClient.PostRemoteOperationsAsync(
				vin,
				"4003",
				DateTime.UtcNow,
				new Dictionary<string, object>
				{
					{ "enable", isOn }
				},
				cancellationToken);
		}

		public async Task ApplyConnectedVehicleSummaryData(
			IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests,
			IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
		{
			foreach (var summaryRequest in vehicleSummaryRequests)
			{
				// A false flag is skipped here, and only a true flag passes the check below, so
				// nothing else reaches the apply call.
				if (summaryRequest.Vehicle == null || summaryRequest.GetIgnitionSecurity == false)
				{
					continue;
				}

				// Matches the summary by exact VIN and takes the first match; requests are applied
				// one after another, each awaited in turn.
				var vehicleSummary = vehicleSummaries.FirstOrDefault(a => a.Vin.Equals(summaryRequest.Vehicle.Vin));
				if (vehicleSummary == null)
				{
					continue;
				}
				if (summaryRequest.GetIgnitionSecurity == true)
				{
					await ApplyConnectedVehicleSummaryData(summaryRequest.Vehicle, vehicleSummary);
				}
			}
		}

		public Task ApplyConnectedVehicleSummaryData(
			Vehicle vehicle,
			ConnectedVehicleSummary vehicleSummary)
		{
			if (vehicle == null || vehicleSummary == null)
			{
				return Task.CompletedTask;
			}

			// The status is only touched when the summary reports ignition security as available
			// and lists no remote operation with code 4003, the code
			// SendRemoteIgnitionLockCommandAsync posts; otherwise the existing status is kept.
			var isIgnitionStatusAvailable = vehicleSummary.IgnitionSecuritySummary?.IsIgnitionSecurityAvailable() ?? false;
			var hasPendingRemoteOps =
				vehicleSummary
					.RemoteOperations?
					.Any(a => a.Code == 4003) ?? false;

			if (isIgnitionStatusAvailable && hasPendingRemoteOps == false)
			{
				if (vehicle.ConnectedVehicleData == null)
				{
					vehicle.ConnectedVehicleData = new ConnectedVehicleData();
				}

				// The loading flag of the stored summary is carried over to the newly parsed
				// status, so a refresh does not reset it.
				var isCurrentlyLoading =
					vehicle.ConnectedVehicleData.IgnitionSecurityStatus?.Summary?.IsLoading == true;
				var tempVehicleIgnitionSecurityStatus = vehicleSummary.IgnitionSecuritySummary.ParseVehicleIgnitionSecurityStatus(vehicle.Vin);
				if (tempVehicleIgnitionSecurityStatus.Summary != null)
				{
					tempVehicleIgnitionSecurityStatus.Summary.IsLoading = isCurrentlyLoading;
				}

				// Because && binds tighter than ||, the status is replaced when none is stored
				// yet, or when the parsed status is not Unknown and differs from the stored one.
				// An Unknown parse therefore never overwrites an existing status, and an unchanged
				// status is not reassigned.
				if (vehicle.ConnectedVehicleData.IgnitionSecurityStatus == null ||
				    tempVehicleIgnitionSecurityStatus.Status != IgnitionSecurityStatus.Unknown &&
				    vehicle.ConnectedVehicleData.IgnitionSecurityStatus?.Status != tempVehicleIgnitionSecurityStatus.Status)
				{
					// A parsed status without a VIN takes the vehicle's VIN.
					if (string.IsNullOrEmpty(tempVehicleIgnitionSecurityStatus.VIN))
					{
						tempVehicleIgnitionSecurityStatus.VIN = vehicle.Vin;
					}

					// Queue the assignment of the IgnitionSecurityStatus on the main thread.
					threadHelper.BeginInvoke(
						new Action(
							() =>
							{
								vehicle.ConnectedVehicleData.IgnitionSecurityStatus =
									tempVehicleIgnitionSecurityStatus;
							}));
				}
			}

			// This runs right after the assignment is queued, so it may still see the status
			// stored before that assignment runs. It only fills a missing Summary on that status
			// and never replaces one already set.
			if (vehicleSummary.IgnitionSecuritySummary != null)
			{
				if (vehicle.ConnectedVehicleData?.IgnitionSecurityStatus != null)
				{
					if (vehicle.ConnectedVehicleData?.IgnitionSecurityStatus.Summary == null)
					{
						vehicle.ConnectedVehicleData.IgnitionSecurityStatus.Summary = vehicleSummary.IgnitionSecuritySummary;
					}
				}
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Async method to get the remote operations eligibility(cta stuff) for the specified VIN.
		/// </summary>
		/// <param name="vin">VIN value to get eligibility for.</param>
		public async Task<Eligibility> GetEligibilityVin(
			string vin)
		{
			Eligibility result = null;

			if (string.IsNullOrEmpty(vin))
			{
				return result;
			}

			// A failed lookup is logged and handled like an empty VIN, returning null.
			try
			{
				result = await connectedVehicleRemoteOperationsServiceClient.GetEligibilityByVin(vin);
			}
			catch (Exception e)
			{
				this.Log().Warn(e, "Failed to get eligibility by VIN '" + vin + "'.");
			}

			return result;
		}
		/// <summary>
		/// Returns true only when the VIN's eligibility lists the given code with IsEligible set.
		/// An empty argument, a failed lookup or no matching entry all give false.
		/// </summary>
		public async Task<bool> IsVehicleRemoteEligible(string vin, string code)
		{
			if (string.IsNullOrEmpty(vin) || string.IsNullOrEmpty(code))
			{
				return false;
			}
			var EligibilityVin = await GetEligibilityVin(vin);
			if(EligibilityVin != null)
			{
				foreach (var ce in EligibilityVin.CodeEligibilities)
				{
					if (ce.Code == code && ce.IsEligible)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Async method to get the last remote ignition operation for the specified VIN.
		/// </summary>
		/// <param name="vin">VIN value to get last ignition operation info for.</param>
		protected async Task<VehicleCommandUpdateContract> GetLastRemoteIgnitionOperationByVinAsync(
			string vin,
			CancellationToken cancellationToken = new CancellationToken())
		{

			// Asks the client for code 4003 operations, passing 1 as the third argument, and
			// returns the first entry. An empty VIN, a null list or an empty list gives null, and
			// client exceptions propagate.
			if (string.IsNullOrEmpty(vin))
			{
				return null;
			}

			var operations = await connectedVehicleRemoteOperationsServiceClient.GetRemoteOpsByVinAsync(
				vin,
				"4003",
				1,
				cancellationToken);

			return operations?.FirstOrDefault();
		}
	}
}
