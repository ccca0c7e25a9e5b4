/*
 * Fans out status changes from reporters to remote subscribers, keeping one StatusEventDispatcher
 * per reporter name. The first subscription for a name creates its dispatcher and hooks that
 * reporter's StatusChanged event. Later subscriptions join the existing dispatcher. The last
 * unsubscribe disposes the dispatcher, unhooks the event and drops the entry. Each notification is
 * routed by the sender's name to its dispatcher.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
	using System;
	using System.Collections.Generic;
	using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
	using Keysight.InstrumentServices.Common;
	using Keysight.InstrumentServices.Common.StatusReporting;
	using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

	public sealed class StatusEventPublisher : IDisposable
	{
		/// <summary>
		/// Keyed by StatusReporterName, so reporters that share a name share one dispatcher.
		/// </summary>
		private Dictionary<string, StatusEventDispatcher> statusClients;

		private object clientListLock = new object();

		public StatusEventPublisher()
		{
			this.statusClients = new Dictionary<string, StatusEventDispatcher>();
		}


		public void Subscribe(IStatusReporter reporter, IStatusEvents subscriber)
		{
			string componentName = reporter.StatusReporterName;

			lock (this.clientListLock)
			{
				if (this.statusClients.ContainsKey(componentName))
				{
					// Checking Contains first stops a client from being subscribed twice and
					// getting duplicate notifications.
					if (!this.statusClients[componentName].Contains(subscriber))
					{
						this.statusClients[componentName].SubscribeClient(subscriber);
					}
				}
				else
				{
					this.statusClients[componentName] = new StatusEventDispatcher();
					this.statusClients[componentName].SubscribeClient(subscriber);
					// The event is hooked only when the dispatcher is created, so each reporter
					// name is dispatched once per change. Only the reporter passed with that first
					// subscription is hooked.
					reporter.StatusChanged += this.filterStatusNotifications;
				}
			}
		}

		public void Unsubscribe(IStatusReporter reporter, IStatusEvents subscriber)
		{
			string componentName = reporter.StatusReporterName;

			if (this.statusClients.ContainsKey(componentName))
			{
				this.statusClients[componentName].UnsubscribeClient(subscriber);

				if (this.statusClients[componentName].ClientCount == 0)
				{
					lock (this.clientListLock)
					{
						this.statusClients[componentName].Dispose();
						this.statusClients[componentName] = null;
						reporter.StatusChanged -= this.filterStatusNotifications;
						this.statusClients.Remove(componentName);
					}
				}
			}
		}

		private void filterStatusNotifications(IStatusReporter sender, ComponentState state)
		{
			StatusEventDispatcher dispatcher = null;

			// A change from a name with no dispatcher is dropped.
			if (this.statusClients.TryGetValue(sender.StatusReporterName, out dispatcher))
			{
				dispatcher.Dispatch(sender.StatusReporterName, state);
			}
		}

		public void Dispose()
		{
			this.dispose(true);
			GC.SuppressFinalize(this);
		}

		private void dispose(bool disposing)
		{
			lock (this.clientListLock)
			{
				// The null check turns a second Dispose into a no-op, because the first one sets
				// statusClients to null.
				if (statusClients != null)
				{
					foreach (var subscriber in statusClients)
					{
						if (subscriber.Value != null)
						{
							subscriber.Value.Dispose();
						}
					}

					statusClients.Clear();
					statusClients = null;
				}
			}
		}
	}
}
