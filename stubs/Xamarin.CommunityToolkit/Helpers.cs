// Stand-in for Xamarin.CommunityToolkit.Helpers (MultiBindingCondition and the generic weak event manager).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.CommunityToolkit.Helpers
{
    public enum MultiBindingCondition
    {
        All,
        Any,
    }

    // Holds handlers by event name without keeping their targets alive.
    public class WeakEventManager<TEventArgs>
    {
        readonly Dictionary<string, List<(WeakReference Target, MethodInfo Method)>> handlers = new Dictionary<string, List<(WeakReference, MethodInfo)>>();

        /// <summary>
        /// Unlike the toolkit's manager, which throws ArgumentNullException for a null handler or
        /// an empty event name, this stub checks neither. A null handler fails when its Target is
        /// read, and an empty name is stored as a key.
        /// </summary>
        public void AddEventHandler(EventHandler<TEventArgs> handler, [CallerMemberName] string eventName = "")
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(eventName, out var list))
                    handlers[eventName] = list = new List<(WeakReference, MethodInfo)>();
                list.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.GetMethodInfo()));
            }
        }

        public void RemoveEventHandler(EventHandler<TEventArgs> handler, [CallerMemberName] string eventName = "")
        {
            lock (handlers)
            {
                if (handlers.TryGetValue(eventName, out var list))
                {
                    var i = list.FindIndex(h => h.Method == handler.GetMethodInfo() && h.Target?.Target == handler.Target);
                    if (i >= 0)
                        list.RemoveAt(i);
                }
            }
        }

        public void RaiseEvent(object sender, TEventArgs eventArgs, string eventName)
        {
            var calls = new List<(object, MethodInfo)>();
            lock (handlers)
            {
                if (!handlers.TryGetValue(eventName, out var list))
                    return;
                list.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                foreach (var (target, method) in list)
                    calls.Add((target?.Target, method));
            }
            foreach (var (target, method) in calls)
            {
                if (method.IsStatic || target != null)
                    method.Invoke(target, new object[] { sender, eventArgs });
            }
        }
    }
}
