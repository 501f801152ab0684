/*
 * Process-wide publish/subscribe keyed by MediatorToken. Each token holds a list of callbacks in
 * subscription order. Notify runs them one after another on the caller's thread. NotifyAsync
 * starts one task per callback and does not wait for them. Subscribers stay referenced in the
 * static dictionary until they call Unsubscribe.
 */
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalretec.KMM.UI.WPF.Models
{
    public static class Mediator
    {
        private static IDictionary<MediatorToken, List<Action<object>>> _TokenCallbacksDictionary =
            new Dictionary<MediatorToken, List<Action<object>>>();

        public static void Subscribe(
            MediatorToken token,
            Action<object> callback) {
            // Duplicates are allowed: a delegate subscribed twice is called twice per
            // notification.
            if (_TokenCallbacksDictionary.ContainsKey(token)) {
                _TokenCallbacksDictionary[token].Add(callback);
            } else {
                var list = new List<Action<object>>() { callback };
                _TokenCallbacksDictionary.Add(token, list);
            }
        }

        public static void Unsubscribe(
            MediatorToken token,
            Action<object> callback) {
            if (_TokenCallbacksDictionary.TryGetValue(token, out var callbacks)) {
                // Removes the first delegate equal to the one given, meaning the same target and
                // method, so a freshly written lambda will not match. Empty lists remain in the
                // dictionary.
                _ = callbacks?.Remove(callback);
            }
        }

        public static void Notify(
            MediatorToken token,
            object args = null) {
            if (_TokenCallbacksDictionary.ContainsKey(token)) {
                // A callback that subscribes or unsubscribes on the same token during this loop
                // makes List.ForEach throw. An exception from any callback also stops the
                // callbacks after it.
                _TokenCallbacksDictionary[token].ForEach(callback => {
                    callback(args);
                });
            }
        }

        public static void NotifyAsync(
            MediatorToken token,
            object args = null) {
            if (_TokenCallbacksDictionary.ContainsKey(token)) {
                _TokenCallbacksDictionary[token].ForEach(callback => {
                    // The tasks are never observed, so their exceptions are not reported here, and
                    // the callbacks may run in any order and in parallel.
                    _ = Task.Factory.StartNew(() => callback(args));
                });
            }
        }
    }
}
