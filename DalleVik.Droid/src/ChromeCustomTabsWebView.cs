/*
 * Opens the sign-in page for an OIDC login and hands the redirect back as a task result. When the
 * chosen browser package is Chrome, it uses a styled Custom Tab. Otherwise it falls back to a
 * plain view intent. The returned task completes only when the activity mediator raises a message,
 * which the handler maps to a success or timeout result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using AndroidX.Browser.CustomTabs;
using IdentityModel.OidcClient.Browser;
using Auth0.OidcClient;
using Color = Android.Graphics.Color;

namespace DalleVik.Droid
{

    public class ChromeCustomTabsWebView: IBrowser
    {

        /// <summary>
        /// Activity that launches the Custom Tab and backs the tab session manager.
        /// </summary>
        private readonly Activity context;
        /// <summary>
        /// Package picked by CustomTabsHelper when the object is built; it stays fixed for the
        /// object's lifetime and decides which launch path InvokeAsync takes.
        /// </summary>
        private string packageToUse;
        private string[] availablePackages;

        /// <summary>
        /// Replaced with a new instance on every InvokeAsync call, even on the fallback path where
        /// its session is never used.
        /// </summary>
        private CustomTabsActivityManager customTabsManager;

        public ChromeCustomTabsWebView(Activity context)
        {
            this.context = context;

            packageToUse = CustomTabsHelper.GetPackageNameToUse(this.context);
            availablePackages = CustomTabsHelper.Packages;

        }

        public string PackageToUse => packageToUse;

        public string[] AvailablePackages => availablePackages;

        /// <summary>
        /// The task is not completed here: it completes later, when the mediator delivers the
        /// redirect or a cancel message.
        /// </summary>
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = new CancellationToken())
        {
            var tcs = new TaskCompletionSource<BrowserResult>();

            if (string.IsNullOrWhiteSpace(options.StartUrl))
            {
                throw new ArgumentException("Missing StartUrl", nameof(options));
            }

            if (string.IsNullOrWhiteSpace(options.EndUrl))
            {
                throw new ArgumentException("Missing EndUrl", nameof(options));
            }

            // Subscribing only after both URL checks means a thrown ArgumentException leaves no
            // handler attached to the shared mediator.
            Auth0.OidcClient.ActivityMediator.Instance.ActivityMessageReceived += MessageReceived;

            void MessageReceived(string response)
            {
                // Detaching on the first message makes each call consume exactly one mediator
                // message, so later logins do not complete an already finished task.
                Auth0.OidcClient.ActivityMediator.Instance.ActivityMessageReceived -= MessageReceived;

                // A user cancel or a null message is reported as Timeout rather than as an error,
                // so the caller gets a result instead of an exception.
                if (response == "UserCancel" || response == null)
                {
                    tcs.SetResult(new BrowserResult { ResultType = BrowserResultType.Timeout });
                    return;
                }

                tcs.SetResult(new BrowserResult { Response = response ,ResultType = BrowserResultType.Success});
            }

            
            customTabsManager = new CustomTabsActivityManager(context);

            // This is true for any package other than Chrome, including a null package, because
            // Equals on the literal returns false for null.
            var browserNotInstalled = !"com.android.chrome".Equals(packageToUse, StringComparison.OrdinalIgnoreCase);
            if (browserNotInstalled)
            {
                var uri = Android.Net.Uri.Parse(options.StartUrl);

                var intent = new Intent(Intent.ActionView, uri);
                // NewTask is needed because the intent starts from the application context rather
                // than an activity; NoHistory keeps the browser page off the back stack.
                intent.AddFlags(ActivityFlags.NoHistory)
                      .AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
                return tcs.Task;
            }

            var builder =
      new CustomTabsIntent.Builder(customTabsManager.Session)
            .SetShowTitle(true).SetUrlBarHidingEnabled(true);

            var customTabColorSchemeParams = new CustomTabColorSchemeParams.Builder()
               .SetToolbarColor((int)Color.Argb(255, 52, 152, 219)).Build();

            // The toolbar colour is set only for the dark colour scheme; the light scheme keeps
            // the browser default.
            builder.SetColorSchemeParams(CustomTabsIntent.ColorSchemeDark, customTabColorSchemeParams);
                
            var customTabsIntent = builder.Build();
            // Pinning the intent to the chosen package stops Android from offering a browser
            // chooser.
            customTabsIntent.Intent.SetPackage(packageToUse);
            customTabsIntent.LaunchUrl(context, Android.Net.Uri.Parse(options.StartUrl));

            return tcs.Task;

        }
    }


}
