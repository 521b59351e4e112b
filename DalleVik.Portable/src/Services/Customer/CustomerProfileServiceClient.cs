/*
 * Keeps the signed-in customer's profile in step between the local user repository and the
 * customer-profile API. GetCustomerProfile runs syncs one at a time through a shared lock and
 * serves the cached profile once this session has synced. Otherwise it fetches from the server and
 * keeps whichever copy has the later LastModifiedDate. Each update method writes its change
 * locally first, then sends a JSON Patch for just that field on a background task the caller does
 * not await. ChangePassword stands apart and posts straight to the Auth0 change-password endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Marvin.JsonPatch;
using Newtonsoft.Json;

using Splat;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Auth0Api;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Storage;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services.Customer
{
	public class CustomerProfileServiceClient : ServiceClientBase, ICustomerProfileServiceClient, IEnableLogger
	{
		private readonly string controllerName = "customerprofile";

		private readonly IEventHub eventHub;
		private readonly ISingletonRepository<User> userRepository;
		private readonly IThreadInvocationHelper threadHelper;

		/// <summary>
		/// True once a server fetch has returned a profile; while it is set, GetCustomerProfile can
		/// answer from the local copy without going to the network.
		/// </summary>
		private bool hasSynced;

		// Semaphore for controlling the number of clients that can be requesting user profile synchronisation
		private SafeMutex profileSyncSemaphore = new SafeMutex(40000);

		public CustomerProfileServiceClient(
			ISingletonRepository<User> userRepository,
			IEventHub eventHub,
			HttpClient httpClient,
			IAuthStateService authService,
			IThreadInvocationHelper threadHelper) : base(httpClient, authService)
		{
			this.userRepository = userRepository;
			this.eventHub = eventHub;
			this.threadHelper = threadHelper;

			// Force the next sync on login
			this.eventHub.Subscribe<AuthenticationStateChangedMessage>(msg =>
			{
				if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
					this.hasSynced = false;
			});
		}

		/// <summary>
		/// Returns the local profile when one exists, no update is forced and this session has
		/// synced. Otherwise it asks the server: a local 10:00 against a remote 10:05 takes the
		/// remote copy and saves it locally in the background, while a remote 09:55 keeps the local
		/// copy. With no server answer, a local profile that lacks LastModifiedDate counts as no
		/// profile, and null is returned.
		/// </summary>
		public async Task<CustomerProfile> GetCustomerProfile(bool forceUpdate = false)
		{
			CustomerProfile localCustomerProfile = null;
			bool remoteUnreachable = false;

			var user = this.AuthService.CurrentUser;

			if (user != null)
				localCustomerProfile = user.CustomerProfile;

			bool isLocked = false;
			try
			{
				// The wait result is kept so the finally block releases only a lock that was
				// actually taken; the body runs even when it was not.
				isLocked = await this.profileSyncSemaphore.WaitAsync();

				if (localCustomerProfile != null && !forceUpdate && this.hasSynced)
				{

					return localCustomerProfile;
				}

				var profile = await this.GetFromServer(null);

				// null means network unavailable
				if (profile == null)
					remoteUnreachable = true;
				else
					this.hasSynced = true;

				// if network unavailable & we don't have a local user, fail
				if (remoteUnreachable && (localCustomerProfile == null || localCustomerProfile.LastModifiedDate.HasValue == false))
				{
					return null;
				}

				if (!remoteUnreachable)
				{
					// if we don't have a local user, take remote profile
					// or if remote resource most recent, take it
					if (localCustomerProfile == null ||
						localCustomerProfile.LastModifiedDate.HasValue == false ||
									   localCustomerProfile.LastModifiedDate < profile.LastModifiedDate)
					{
						localCustomerProfile = profile;

						// Not awaited, so the profile is returned before the local save finishes.
						this.SaveCustomerProfile(profile).Forget();
					}
				}
			}
			catch (Exception ex)
			{
				// Network and timeout failures pass silently, and other errors, such as a
				// non-success status from GetFromServer, are logged. Either way, the caller gets
				// the local profile read at the start, which may be null.
				if (ex is NetworkUnreachableException || ex is TimeoutException)
				{
					remoteUnreachable = true;
				}
				else
				{
					this.Log().Warn(ex, "Failed to load customer profile from server.");
				}
			}
			finally
			{
				if (isLocked)
				{
					this.profileSyncSemaphore.Release();
				}
			}

			return localCustomerProfile;
		}

		/// <summary>
		/// Saves locally and returns; the server patch runs later on a background task, so its
		/// failure never reaches the caller. Network and timeout errors are dropped silently, and
		/// anything else is only logged.
		/// </summary>
		public async Task UpdateCustomerProfileFirstName(CustomerProfile profile, CancellationTokenSource tokenSource = null)
		{
			await this.SaveCustomerProfile(profile);

			this.threadHelper.InvokeOnBackgroundThread(async () =>
			{
				try
				{
					await this.PatchFirstNameOnServer(profile, tokenSource);
				}
				catch (Exception ex)
				{
					if (!(ex is NetworkUnreachableException || ex is TimeoutException))
					{
						this.Log().Warn($"CustomerProfileServiceClient.UpdateCustomerProfile - exception: {ex.Message}");
					}
				}
			}).Forget();
		}

		/// <summary>
		/// Same local-then-background flow as the first-name update, patching only LastName.
		/// </summary>
		public async Task UpdateCustomerProfileLastName(CustomerProfile profile, CancellationTokenSource tokenSource = null)
		{
			await this.SaveCustomerProfile(profile);

			this.threadHelper.InvokeOnBackgroundThread(async () =>
			{
				try
				{
					await this.PatchLastNameOnServer(profile, tokenSource);
				}
				catch (Exception ex)
				{
					if (!(ex is NetworkUnreachableException || ex is TimeoutException))
					{
						this.Log().Warn($"CustomerProfileServiceClient.UpdateCustomerProfile - exception: {ex.Message}");
					}
				}
			}).Forget();
		}

		public async Task UpdateCustomerProfilePhone(CustomerProfile profile, CancellationTokenSource tokenSource = null)
		{
			// Blank or whitespace-only numbers are dropped before saving and sending, so a list
			// holding one real number and one entry of spaces keeps only the real number.
			profile.Phones = profile.Phones.Where(p => !string.IsNullOrWhiteSpace(p.PhoneNumber)).ToList();

			await this.SaveCustomerProfile(profile);

			this.threadHelper.InvokeOnBackgroundThread(async () =>
			{
				try
				{
					await this.PatchPhoneOnServer(profile, tokenSource);
				}
				catch (Exception ex)
				{
					if (!(ex is NetworkUnreachableException || ex is TimeoutException))
					{
						this.Log().Warn($"CustomerProfileServiceClient.UpdateCustomerProfile - exception: {ex.Message}");
					}
				}
			}).Forget();
		}

		public async Task UpdateCustomerProfileAddress(CustomerAddress address, CancellationTokenSource tokenSource = null)
		{
			// Needs a profile to edit; when GetCustomerProfile yields null, the call fails with
			// NetworkUnreachableException before anything is saved.
			var customerProfile = await this.GetCustomerProfile() ?? throw new NetworkUnreachableException();

			// An address with the same AddressId is replaced, and otherwise the new one is
			// appended; the whole address list is then patched to the server.
			var oldAddress = customerProfile.Addresses.FirstOrDefault(addr => addr.AddressId == address.AddressId);

			if (oldAddress != null)
				customerProfile.Addresses.Remove(oldAddress);

			customerProfile.Addresses.Add(address);

			await this.SaveCustomerProfile(customerProfile);

			this.threadHelper.InvokeOnBackgroundThread(async () =>
			{
				try
				{
					await this.PatchAddressOnServer(customerProfile, tokenSource);
				}
				catch (Exception ex)
				{
					if (!(ex is NetworkUnreachableException || ex is TimeoutException))
					{
						this.Log().Warn($"CustomerProfileServiceClient.UpdateCustomerProfile - exception: {ex.Message}");
					}
				}
			}).Forget();
		}

		/// <summary>
		/// Returns true only when the Auth0 request succeeds; any exception, including a
		/// non-success status, is logged, recorded as a failed call and turned into false.
		/// </summary>
		public async Task<bool> ChangePassword(string email)
		{
			var result = false;

			var changePasswordRequest = new ChangePasswordDto()
			{
				ClientId = AppConfig.Auth0ClientId,
				Connection = AppConfig.Auth0ConnectionName,
				Email = email
			};

			var mediaType = "application/json";
			var content = JsonConvert.SerializeObject(changePasswordRequest);

			var httpContent = new StringContent(content, Encoding.UTF8, mediaType);

			var requestUri = $"https://{AppConfig.Auth0DomainName}/dbconnections/change_password";

			// not using the standard calls as we don't want to inject a token
			using (var request = new HttpRequestMessage(HttpMethod.Post, requestUri))
			{
				request.Content = httpContent;

				var tag = $"POST {requestUri}";
				var start = DateTime.UtcNow;
				var networkId = DiagnosticsLogger.NextNetworkCallId;

				try
				{
					var responseSize = 0;
					using (var response = await this.SendAsync(request))
					{
						response.EnsureSuccessStatusCode();

						var responseString = await response.Content.ReadAsStringAsync();
						if (responseString != null)
							responseSize = responseString.Length * 2;
					}

					DiagnosticsLogger.RecordNetworkCall(networkId, "POST", start, requestUri, content.Length * 2, responseSize);

					result = true;
				}
				catch (Exception ex)
				{
					this.Log().Warn(ex, $"RiderProfileServiceClient: {tag}");

					DiagnosticsLogger.RecordNetworkCall(networkId, "POST", start, requestUri, content.Length * 2, 0, "Failed to change password: " + (ex.Message ?? "[NONE]"));

					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Copies only the name, address and phone fields onto the stored user, then reloads that
		/// user into AuthService.CurrentUser so later reads of the current user see the change.
		/// </summary>
		private async Task SaveCustomerProfile(CustomerProfile customerProfile)
		{
			await userRepository.Upsert(u =>
			{
				u.ProfileFirstName = customerProfile.FirstName;
				u.ProfileLastName = customerProfile.LastName;
				u.ProfileAddresses = customerProfile.Addresses;
				u.ProfilePhones = customerProfile.Phones;
			}).ConfigureAwait(true);

			AuthService.CurrentUser = await userRepository.Get();
		}

		/// <summary>
		/// Returns null when the response has no content or deserializes to null, which
		/// GetCustomerProfile treats as the server being unreachable; a non-success status throws
		/// instead.
		/// </summary>
		private async Task<CustomerProfile> GetFromServer(CancellationTokenSource tokenSource)
		{
			using (var response = await this.MakeGetRequest(controllerName, tokenSource))
			{
				response.EnsureSuccessStatusCode();

				if (this.HasContent(response))
				{
					var result = await response.DeserializeResponse<CustomerProfileDto>();

					if (result != null)
					{
						var customerProfile = result.ConvertToCustomerProfile();

						return customerProfile;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Sends a JSON Patch document holding a single replace operation for FirstName, built from
		/// a DTO of the profile, so other server fields stay untouched. A null profile throws
		/// ArgumentNullException.
		/// </summary>
		private async Task PatchFirstNameOnServer(CustomerProfile customerProfile, CancellationTokenSource tokenSource = null)
		{
			if (customerProfile == null)
			{
				throw new ArgumentNullException();
			}

			var customerProfileDto = new CustomerProfileDto(customerProfile);

			var customerProfileToUpdate = new JsonPatchDocument<CustomerProfileDto>();
			customerProfileToUpdate.Replace(p => p.FirstName, customerProfileDto.FirstName);

			using (var response = await this.MakePatchRequest(controllerName, customerProfileToUpdate, tokenSource))
			{
				response.EnsureSuccessStatusCode();
			}
		}
		/// <summary>
		/// Like the first-name patch, but the single replace targets LastName.
		/// </summary>
		private async Task PatchLastNameOnServer(CustomerProfile customerProfile, CancellationTokenSource tokenSource = null)
		{
			if (customerProfile == null)
			{
				throw new ArgumentNullException();
			}

			var customerProfileDto = new CustomerProfileDto(customerProfile);

			var customerProfileToUpdate = new JsonPatchDocument<CustomerProfileDto>();
			customerProfileToUpdate.Replace(p => p.LastName, customerProfileDto.LastName);

			using (var response = await this.MakePatchRequest(controllerName, customerProfileToUpdate, tokenSource))
			{
				response.EnsureSuccessStatusCode();
			}
		}
		/// <summary>
		/// Replaces the server's whole Phones collection with the DTO's list, from which
		/// UpdateCustomerProfilePhone has already removed blank numbers.
		/// </summary>
		private async Task PatchPhoneOnServer(CustomerProfile customerProfile, CancellationTokenSource tokenSource = null)
		{
			if (customerProfile == null)
			{
				throw new ArgumentNullException();
			}

			var customerProfileDto = new CustomerProfileDto(customerProfile);

			var customerProfileToUpdate = new JsonPatchDocument<CustomerProfileDto>();
			customerProfileToUpdate.Replace(p => p.Phones, customerProfileDto.Phones);

			using (var response = await this.MakePatchRequest(controllerName, customerProfileToUpdate, tokenSource))
			{
				response.EnsureSuccessStatusCode();
			}
		}
		/// <summary>
		/// Replaces the whole Addresses collection, so the list sent must already hold every
		/// address the customer keeps.
		/// </summary>
		private async Task PatchAddressOnServer(CustomerProfile customerProfile, CancellationTokenSource tokenSource = null)
		{
			if (customerProfile == null)
			{
				throw new ArgumentNullException();
			}

			var customerProfileDto = new CustomerProfileDto(customerProfile);

			var customerProfileToUpdate = new JsonPatchDocument<CustomerProfileDto>();
			customerProfileToUpdate.Replace(p => p.Addresses, customerProfileDto.Addresses);

			using (var response = await this.MakePatchRequest(controllerName, customerProfileToUpdate, tokenSource))
			{
				response.EnsureSuccessStatusCode();
			}
		}
	}
}
