// Stand-in for the Localytics Xamarin.Forms analytics SDK: keeps the customer and push ids it is given and sends nothing.
using System.Collections.Generic;
using System.Diagnostics;

namespace LocalyticsXamarin.Forms
{
    public interface ILocalyticsXamarinForms
    {
        string PushRegistrationId { get; set; }
        void TagEvent(string eventName, IDictionary<string, string> attributes = null);
        void TagScreen(string screen);
        void SetCustomerId(string customerId);
    }

    public class LocalyticsXamarinForms : ILocalyticsXamarinForms
    {
        public string PushRegistrationId { get; set; }

        private string customerId;

        public void TagEvent(string eventName, IDictionary<string, string> attributes = null) => Debug.WriteLine($"[analytics] event {eventName}");

        public void TagScreen(string screen) => Debug.WriteLine($"[analytics] screen {screen}");

        public void SetCustomerId(string customerId) => this.customerId = customerId;
    }
}
