/*
 * Wraps a Prism IEventAggregator so that each payload type T is its own channel, the
 * PubSubEvent<T> that GetEvent returns for that type. Publish, every subscribe variant and both
 * Unsubscribe overloads look up that event and make one call on it. When the call goes through,
 * they log the elapsed time via DiagnosticsLogger.RecordMethodCall under a label made of "EH.", an
 * operation name and T's simple name. Subscribe variants differ only in ThreadOption and
 * keep-alive, and all funnel into the private Subscribe.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Models;
using Prism.Events;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Common.Events
{
    public class EventHub : IEventHub
    {
        private IEventAggregator aggregator;

        public EventHub(IEventAggregator agg)
        {
            this.aggregator = agg;
        }

        /// <summary>
        /// When true, SubscribeOnUiThread first removes the same delegate's existing subscription
        /// before adding a new one.
        /// </summary>
        public bool LanguageChangedInCurrentInstance { get; set; }

        public void Publish<T>(T payload)
        {
            var methodStart = DateTime.UtcNow;
            var evt = this.aggregator.GetEvent<PubSubEvent<T>>();
            evt.Publish(payload);
            DiagnosticsLogger.RecordMethodCall(methodStart, $"EH.{nameof(this.Publish)}<{typeof(T).Name}>");
        }

        /// <summary>
        /// Keep-alive variants pass true so Prism holds a strong reference to the handler; the
        /// others leave a weak reference.
        /// </summary>
        public object SubscribeWithKeepAlive<T>(Action<T> handler)
        {
            return this.Subscribe(handler, ThreadOption.PublisherThread, true, "SubscribeWithKeepAlive");
        }

        public object SubscribeOnUiThreadWithKeepAlive<T>(Action<T> handler)
        {
            return this.Subscribe(handler, ThreadOption.UIThread, true, "SubscribeOnUiThreadWithKeepAlive");
        }

        public object SubscribeOnBackgroundThreadWithKeepAlive<T>(Action<T> handler)
        {
            return this.Subscribe(handler, ThreadOption.BackgroundThread, true, "SubscribeOnBackgroundThreadWithKeepAlive");
        }

        /// <summary>
        /// No caller name is passed, so CallerMemberName fills in "Subscribe" for the log label.
        /// </summary>
        public object Subscribe<T>(Action<T> handler)
        {
            return this.Subscribe(handler, ThreadOption.PublisherThread);
        }

        public object SubscribeOnUiThread<T>(Action<T> handler)
        {
            if (LanguageChangedInCurrentInstance)
            {
                this.Unsubscribe(handler);
            }

            return this.Subscribe(handler, ThreadOption.UIThread);
        }

        public object SubscribeOnBackgroundThread<T>(Action<T> handler)
        {
            return this.Subscribe(handler, ThreadOption.BackgroundThread, false, "SubscribeOnBackgroundThread");
        }

        /// <summary>
        /// T must match the T used when subscribing, because it picks the PubSubEvent&lt;T&gt; the
        /// token is removed from. With a debugger attached, a non-SubscriptionToken breaks and
        /// returns without logging.
        /// </summary>
        public void Unsubscribe<T>(object subscriptionToken)
        {
            var methodStart = DateTime.UtcNow;
            var stoken = subscriptionToken as SubscriptionToken;
            if (stoken == null && Debugger.IsAttached)
            {
                Debugger.Break();
                return;
            }
            var evt = this.aggregator.GetEvent<PubSubEvent<T>>();
            evt.Unsubscribe(stoken);
            DiagnosticsLogger.RecordMethodCall(methodStart, $"EH.{nameof(this.Unsubscribe)}<{typeof(T).Name}>");
        }

        /// <summary>
        /// Removes by delegate rather than by token; only SubscribeOnUiThread calls it.
        /// </summary>
        private void Unsubscribe<T>(Action<T> handler)
        {
            var methodStart = DateTime.UtcNow;
            if (handler == null && Debugger.IsAttached)
            {
                Debugger.Break();
                return;
            }
            var evt = this.aggregator.GetEvent<PubSubEvent<T>>();
            evt.Unsubscribe(handler);

            DiagnosticsLogger.RecordMethodCall(methodStart, $"EH.{nameof(this.Unsubscribe)}<{typeof(T).Name}>");
        }

        object Subscribe<T>(Action<T> handler, ThreadOption threadOption, bool withKeepAlive = false, [CallerMemberName] string callerName = "")
        {
            var methodStart = DateTime.UtcNow;
            var evt = this.aggregator.GetEvent<PubSubEvent<T>>();
            var subToken = evt.Subscribe(handler, threadOption, withKeepAlive);

            DiagnosticsLogger.RecordMethodCall(methodStart, $"EH.{callerName}<{typeof(T).Name}>");

            return subToken;
        }
    }
}
