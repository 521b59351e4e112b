using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Marks a class that publishes and subscribes to messages through the MessengerExtension methods.
    /// </summary>
    public interface IMessenger
    {
    }

    public class UseMetricChangedMessage
    {
        public UseMetricChangedMessage(bool useMetric)
        {
            UseMetric = useMetric;
        }

        public bool UseMetric { get; }
    }
}

namespace DalleVik.Portable
{
    using DalleVik.Portable.Services;

    /// <summary>
    /// Messages travel through Xamarin.Forms' MessagingCenter, keyed by the message type; any sender reaches every subscriber of that type.
    /// </summary>
    public static class MessengerExtension
    {
        static string Key<T>() => typeof(T).FullName;

        public static void Publish<T>(this IMessenger sender, T message)
        {
            MessagingCenter.Send<object, T>(sender, Key<T>(), message);
        }

        public static void Subscribe<T>(this IMessenger subscriber, Action<T> action)
        {
            MessagingCenter.Subscribe<object, T>(subscriber, Key<T>(), (s, m) => action(m));
        }

        public static void SubscribeOnMainThread<T>(this IMessenger subscriber, Action<T> action)
        {
            MessagingCenter.Subscribe<object, T>(subscriber, Key<T>(), (s, m) => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => action(m)));
        }

        public static void Unsubscribe<T>(this IMessenger subscriber)
        {
            MessagingCenter.Unsubscribe<object, T>(subscriber, Key<T>());
        }
    }
}
