/*
 * Hands email and SMS composition to other apps through Android intents started from the
 * application context. Both capability checks return true unconditionally.
 */
using System;

using Android.App;
using Android.Content;
using Android.Net;

using DalleVik.Portable.Services;
using DalleVik.Portable.Models;

using Xamarin.Forms;

namespace DalleVik.Droid.Services
{
    public class MessagingService : IMessagingService
    {
        public bool CanDoEmailMessaging()
        {
            return true;
        }

        public bool CanDoSMSMessaging()
        {
            return true;
        }

        public void OpenEmail(EmailMessage message)
        {
            var email = new Intent(Intent.ActionSend);
            // EXTRA_EMAIL takes a string array, so the single recipient is wrapped in one.
            email.PutExtra(Intent.ExtraEmail, new[] { message.To });
            email.PutExtra(Intent.ExtraSubject, message.Subject);
            email.PutExtra(Intent.ExtraText, message.Body);
            // The message/rfc822 type narrows the handlers Android offers to apps that accept
            // email.
            email.SetType("message/rfc822");
            // NewTask is needed because the activity is started from the application context, not
            // from an activity.
            email.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(email);
        }

        public void OpenSMS(string phoneNumber, string body)
        {
            var uri = Android.Net.Uri.Parse(string.Format("smsto:{0}", phoneNumber));
            var smsIntent = new Intent(Intent.ActionSendto, uri);
            // The smsto: URI carries the recipient, and sms_body prefills the text.
            smsIntent.PutExtra("sms_body", body);
            smsIntent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(smsIntent);
        }
    }
}
