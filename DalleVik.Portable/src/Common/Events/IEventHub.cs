/*
 * Declares a typed publish-subscribe hub: Publish sends a payload of type T, each Subscribe
 * variant returns a token object that Unsubscribe takes, and the variants differ by thread and
 * keep-alive.
 */
using System;

namespace DalleVik.Portable.Common.Events
{
    public interface IEventHub
    {
        bool LanguageChangedInCurrentInstance { get; set; }
        void Publish<T>(T payload);
        object SubscribeWithKeepAlive<T>(Action<T> handler);
        object SubscribeOnUiThreadWithKeepAlive<T>(Action<T> handler);
        object SubscribeOnBackgroundThreadWithKeepAlive<T>(Action<T> handler);
        object Subscribe<T>(Action<T> handler);
        object SubscribeOnUiThread<T>(Action<T> handler);
        object SubscribeOnBackgroundThread<T>(Action<T> handler);
        void Unsubscribe<T>(object subscriptionToken);
    }
}
