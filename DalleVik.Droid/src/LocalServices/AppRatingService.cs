/*
 * Opens this app's listing in an installed store app, and falls back to a web store URL from
 * AppConfig when no app can handle the market link.
 */
using System;
using DalleVik.Portable;
using DalleVik.Portable.Services;
using Xamarin.Essentials;
using Android.Content;
using Android.Content.PM;
using Splat;
using Uri = Android.Net.Uri;
using Intent = Android.Content.Intent;

namespace DalleVik.Droid.LocalServices
{



    public class AppRatingService : IAppRatingService, IEnableLogger
    {
        public AppRatingService()
        {
        }

        public void RateApp()
        {
            // The market scheme is handled only by store apps, and the package name picks out this
            // app's own listing.
            string appUrl = $"market://details?id={MainActivity.Activity.PackageName}";
            try
            {
                var appRateIntent = new Intent(Intent.ActionView, Uri.Parse(appUrl));
                MainActivity.Activity.StartActivity(appRateIntent);
            }
            catch (PackageManager.NameNotFoundException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (ActivityNotFoundException)
            {
                // Reached when no installed app handles the market URI; an exception from this
                // second StartActivity is not caught by the later catch clause and reaches the
                // caller.
                string url = AppConfig.GetPlatformBrandStoreUrl(AppConfig.AppSku);
                var intent = new Intent(Intent.ActionView, Uri.Parse(url));
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                MainActivity.Activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Could not open app rating url.");
            }
        }
    }
}
