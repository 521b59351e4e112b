// Stands in for Firebase Cloud Messaging for Android (FirebaseMessagingService, RemoteMessage): no push server reaches this machine; a message arrives as Firebase delivers it, a MESSAGING_EVENT intent started on the app's messaging service (the host's `push` line), and no token arrives.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Firebase.Messaging
{
    [Register("com/google/firebase/messaging/FirebaseMessagingService", DoNotGenerateAcw = true)]
    public class FirebaseMessagingService : Android.App.Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public override IBinder OnBind(Intent intent) => null;
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }

        /// <summary>A message's data comes as the intent's extras.</summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == MessagingEvent)
                OnMessageReceived(new RemoteMessage(intent.Extras.KeySet().ToDictionary(k => k, k => intent.Extras.GetString(k))));
            return StartCommandResult.NotSticky;
        }
    }

    [Register("com/google/firebase/messaging/RemoteMessage", DoNotGenerateAcw = true)]
    public sealed class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }
}
