// Stand-in for Prism's event aggregator (Prism.Events): publish/subscribe by event type, with weak or kept-alive subscribers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    public class SubscriptionToken
    {
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var e))
                    events[typeof(TEventType)] = e = new TEventType { UIContext = uiContext };
                return (TEventType)e;
            }
        }
    }

    public abstract class EventBase
    {
        internal SynchronizationContext UIContext;
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        class Subscription
        {
            public SubscriptionToken Token;
            public ThreadOption Thread;
            public Action<TPayload> Strong;
            public WeakReference Target;
            public MethodInfo Method;

            public Action<TPayload> GetAction()
            {
                if (Strong != null)
                    return Strong;
                var target = Target.Target;
                return target == null ? null : (Action<TPayload>)Method.CreateDelegate(typeof(Action<TPayload>), target);
            }
        }

        readonly List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>
        /// This stub has only this three-argument overload. Prism also offers shorter overloads and
        /// ones that take a filter predicate.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            var s = new Subscription { Token = new SubscriptionToken(), Thread = threadOption };
            if (keepSubscriberReferenceAlive || action.Target == null)
                s.Strong = action;
            else
            {
                s.Target = new WeakReference(action.Target);
                s.Method = action.Method;
            }
            lock (subscriptions)
                subscriptions.Add(s);
            return s.Token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Token == token);
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (subscriptions)
            {
                var i = subscriptions.FindIndex(s => Equals(s.GetAction(), subscriber));
                if (i >= 0)
                    subscriptions.RemoveAt(i);
            }
        }

        public void Publish(TPayload payload)
        {
            var calls = new List<(Action<TPayload>, ThreadOption)>();
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.GetAction() == null);
                foreach (var s in subscriptions)
                    calls.Add((s.GetAction(), s.Thread));
            }
            foreach (var (action, thread) in calls)
            {
                // When the aggregator captured no SynchronizationContext, this stub posts UIThread
                // subscribers through Device.BeginInvokeOnMainThread. Prism instead throws
                // InvalidOperationException when such a subscription is made.
                if (thread == ThreadOption.BackgroundThread)
                    Task.Run(() => action(payload));
                else if (thread == ThreadOption.UIThread && UIContext != null)
                    UIContext.Post(_ => action(payload), null);
                else if (thread == ThreadOption.UIThread)
                    Device.BeginInvokeOnMainThread(() => action(payload));
                else
                    action(payload);
            }
        }
    }
}
