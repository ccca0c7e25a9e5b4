// Replaces the event dispatchers of the instrument-services common library
// (Keysight.InstrumentServices.Common: WcfEventDispatcher<T>, TaskDispatcher), written from the
// dispatchers in src/Services/Instruments/Dispatcher and the services that subscribe clients.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.InstrumentServices.Common
{
    /// <summary>Runs notifications off the caller's thread, one after the other.</summary>
    public static class TaskDispatcher
    {
        private static readonly object Gate = new object();
        private static Task last = Task.CompletedTask;

        public static readonly TraceSource Logger = TraceManager.Create("Dispatcher");

        /// <summary>Queues the action behind the ones already queued; failures are logged.</summary>
        public static Task Run(Action action)
        {
            lock (Gate)
            {
                last = last.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Dispatch failed: {0}", ex);
                    }
                }, TaskScheduler.Default);
                return last;
            }
        }
    }

    /// <summary>
    /// Keeps the WCF callback channels of subscribed clients and sends each of them a
    /// notification; a client whose channel is closed or faulted is dropped. A callback is
    /// matched by the session of its channel: Mono gives a new callback proxy for every message
    /// of one session.
    /// </summary>
    public class WcfEventDispatcher<T> : IDisposable where T : class
    {
        private readonly List<T> clients = new List<T>();

        public int ClientCount
        {
            get { lock (clients) { return clients.Count; } }
        }

        public bool Contains(T client)
        {
            lock (clients) { return clients.Any(c => Same(c, client)); }
        }

        private static bool Same(T a, T b)
        {
            var sessionId = (a as IContextChannel)?.SessionId;
            return ReferenceEquals(a, b) || (sessionId != null && sessionId == (b as IContextChannel)?.SessionId);
        }

        public void SubscribeClient(T client)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            lock (clients)
            {
                if (!clients.Any(c => Same(c, client)))
                {
                    clients.Add(client);
                }
            }
        }

        public void UnsubscribeClient(T client)
        {
            lock (clients) { clients.RemoveAll(c => Same(c, client)); }
        }

        /// <summary>Drops every subscribed client.</summary>
        public void UnsubscribeAllClient()
        {
            lock (clients) { clients.Clear(); }
        }

        /// <summary>Sends the notification to every subscribed client, in the background.</summary>
        protected Task privateDispatch(Action<T> notification)
        {
            T[] targets;
            lock (clients) { targets = clients.ToArray(); }

            return TaskDispatcher.Run(() =>
            {
                foreach (var client in targets)
                {
                    var channel = client as ICommunicationObject;
                    if (channel != null && channel.State != CommunicationState.Opened)
                    {
                        UnsubscribeClient(client);
                        continue;
                    }

                    try
                    {
                        notification(client);
                    }
                    catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is ObjectDisposedException)
                    {
                        TaskDispatcher.Logger.Warning("Client dropped from {0}: {1}", GetType().Name, ex.Message);
                        UnsubscribeClient(client);
                    }
                }
            });
        }

        public void Dispose()
        {
            lock (clients) { clients.Clear(); }
        }
    }
}
