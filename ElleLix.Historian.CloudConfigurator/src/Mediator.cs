/*
 * Routes navigation tokens to callbacks through a static map that holds a list per token, kept in
 * subscription order. Notify calls each callback with its argument, and a token with no
 * subscribers is ignored. Adding the same callback twice makes it run twice.
 */
namespace ElleLix.Historian.CloudConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Carries navigation requests from the view models to whoever subscribed to them (the window).
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<ViewModelNavigate, List<Action<object>>> Subscribers = new Dictionary<ViewModelNavigate, List<Action<object>>>();

        public static void Subscribe(ViewModelNavigate token, Action<object> callback)
        {
            if (!Subscribers.TryGetValue(token, out var callbacks))
            {
                Subscribers[token] = callbacks = new List<Action<object>>();
            }

            callbacks.Add(callback);
        }

        public static void Notify(ViewModelNavigate token, object args)
        {
            if (Subscribers.TryGetValue(token, out var callbacks))
            {
                // Notify loops over a copy of the list, so a callback can subscribe to the same
                // token while it runs without breaking the enumeration.
                foreach (var callback in callbacks.ToList())
                {
                    callback(args);
                }
            }
        }
    }
}
