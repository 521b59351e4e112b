/*
 * Shares a link as plain text through the Android share chooser, started from the main activity.
 */
using Android.Content;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Droid.LocalServices.Share
{
    public class ShareService : INativeShareService
    {
        private const int SHARE_REQUEST_CODE = 12;

        public void Share(string link, string title, string description = null)
        {
            Intent shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType("text/plain");
            shareIntent.PutExtra(Intent.ExtraTitle, title);
            shareIntent.PutExtra(Intent.ExtraText, link);
            // The description is only added as the subject when it is not null.
            if (description != null)
                shareIntent.PutExtra(Intent.ExtraSubject, description);

            Intent chooserIntent = Intent.CreateChooser(shareIntent, "Share Via");
            MainActivity.Activity.StartActivityForResult(chooserIntent, SHARE_REQUEST_CODE);
        }

        public void Share(Portable.Models.Share share)
        {
            // This overload shares only the model's BranchLink and Title; no description is
            // passed, so no subject is set.
            this.Share(share.BranchLink, share.Title);
        }
    }
}
