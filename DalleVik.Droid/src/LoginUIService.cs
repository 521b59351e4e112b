/*
 * Runs the OIDC login flow and turns the result into a stored AuthState. User cancellation returns
 * null, while other failures are logged and thrown. Before saving, a reauthentication must produce
 * the same rider as the prior session. Pre-login, error and post-login logging share one GUID for
 * each flow.
 */
using System;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Threading;

namespace DalleVik.Droid
{
	public class LoginUIService : IEnableLogger,  ILoginUIService
	{
		private readonly IUserDialogs dialogService;

		private readonly IOidcClient authClient;

		private readonly IAuthStateService authService;

		private readonly Func<Logger> loggerGetter;

		private readonly IXamarinEssentialsService xamarinEssentialsService;

		public LoginUIService (IAuthStateService authService, IUserDialogs dialogService, 
			IOidcClient authClient, Func<Logger> loggerGetter, IXamarinEssentialsService xamarinEssentialsService)
		{
			this.authService = authService;
			this.dialogService = dialogService;
			this.authClient = authClient;
			this.loggerGetter = loggerGetter;
			this.xamarinEssentialsService = xamarinEssentialsService;
		}

		public bool DisableCustomTabAuth { get; set; }

		public async Task<AuthState> DisplayLoginUi(bool isSignUp = false, string seedEmailAddress = null, bool forceLogin = false, bool isReauth = false, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Read before logging in so a reauth can compare the previous rider with the new one.
			var priorAuth = await authService.Get ();
			var logger = this.loggerGetter ();
			var flowName = Guid.NewGuid();

			this.Log ().Debug ("DalleVik.Droid.LocalServices.LoginUIService.DisplayLoginUI");
			await logger.DoPreLoginLogging(flowName.ToString(), "NoPackageNameAvailable-ResolveInfoFlags Unsupported");

			AuthLoginResult loginResult;
			try
			{
				loginResult = await this.authClient.LoginAsync (seedEmailAddress, forceLogin, cancellationToken);
			}
			catch (InvalidOperationException ex)
			{
				// Returns null only when the inner exception is a cancellation and this caller's
				// token asked for it; other InvalidOperationExceptions are logged as timeouts and
				// rethrown.
				if (ex.InnerException is OperationCanceledException && cancellationToken.IsCancellationRequested)
				{
					return null;
				}
				this.Log().Error(ex, "Network timeout at login.");
				throw ex;
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, "Unknown exception at login.");
				throw ex;
			}

			if (loginResult.IsError)
			{

				await logger.DoErrorLoginLogging(flowName.ToString(), loginResult.Error);

				// Only the exact "UserCancel" error returns null; any other error text becomes a
				// thrown exception.
				if (loginResult.Error == "UserCancel")
				{
					this.Log ().Info ("User canceled the login prompt.");
				}
				else
				{
					var exception = new Exception(loginResult.Error);
					this.Log ().Error (exception, "Unknown error at login.");
					throw exception;
				}
				return null;
			}
			// verify the login is correct
			if (isReauth && priorAuth != null)
			{ 
				// If both profiles, or both rider ids, are null, the ids compare equal and the
				// check passes. A mismatch throws with the prior email appended to the message.
				if(priorAuth.Profile?.RiderId != loginResult.Profile?.RiderId)
				{
					var exceptionError = new Exception (StringResources.ReauthDoesNotMatch + "\n\n" + priorAuth.Profile?.Email);
					this.Log().Error(exceptionError, "Reauth RiderID does not match Login RiderID");
					throw exceptionError;
				}
			}
			this.Log().Debug("User ID token for {0} application received", AppConfig.AppSku);
			this.Log().Debug("User Access token for {0} application received", AppConfig.AppSku);
			this.Log().Debug("Refresh token received");

			// Built from the new refresh and access tokens plus the saved install token, or an
			// empty string if none is saved. It is then copied into the stored state through
			// Upsert.
			var auth = new AuthState().LogIn(loginResult.RefreshToken, loginResult.AccessToken, xamarinEssentialsService.PreferencesGet("AuthInstallToken", string.Empty));
			auth.Profile = loginResult.Profile;

			await authService.Upsert((a) => a.Clone(auth));

			await logger.DoPostLoginLogging(flowName.ToString(), auth.Profile);

			return auth;
		}

		public async Task<User> PerformLogin(string userName, string password)
		{
			//This doesn't work with our new login provider, ignore
			await Task.Delay(0);
			if (System.Diagnostics.Debugger.IsAttached)
				System.Diagnostics.Debugger.Break();
			throw new NotImplementedException();
		}

		/// <summary>
		/// Passes straight through to the OIDC client.
		/// </summary>
		public async Task<String> RenewAccessToken(String refreshToken)
		{
			return await authClient.RefreshAccessToken(refreshToken);
		}
	}
}
