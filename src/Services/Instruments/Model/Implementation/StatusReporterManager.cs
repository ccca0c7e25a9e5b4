/*
 * Keeps a registry of StatusReporterProxy objects by reporter name and serves status queries and
 * subscriptions to remote clients. AddReporter creates a proxy the first time a name appears.
 * Later registrations replace the reporter inside that same proxy, so code holding the proxy keeps
 * a valid object. Subscriptions hand the proxy to a StatusEventPublisher as the reporter to watch.
 * Query methods return null when the name is unknown or the reporter is not a StatusObserver.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using Keysight.InstrumentServices.Common.StatusReporting;
	using Keysight.Uxm.Platform.Logging;
	using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
	public class StatusReporterManager : IStatusReporterManager, IExtInstrumentStatus
	{
		readonly Dictionary<string, StatusReporterProxy> reporterList;
		private readonly StatusEventPublisher statusPublisher;
		protected static System.Diagnostics.TraceSource Logger = TraceManager.Create("StatusReporter");

		public StatusReporterManager()
		{
			this.reporterList = new Dictionary<string, StatusReporterProxy>();
			this.statusPublisher = new StatusEventPublisher();
		}

		#region IStatusReporterManager

		public void AddReporter(IStatusReporter reporter)
		{
			lock (this.reporterList)
			{
				if (this.reporterList.ContainsKey(reporter.StatusReporterName))
				{
					// Reusing the existing proxy keeps any handlers already attached to it, such
					// as the publisher's, while the reporter behind it changes.
					this.reporterList[reporter.StatusReporterName].Reporter = reporter;
				}
				else
				{
					var proxy = new StatusReporterProxy() { Reporter = reporter };
					this.reporterList.Add(proxy.StatusReporterName, proxy);
				}
			}
		}

		public StatusReporterProxy GetReporterProxy(string name)
		{
			try
			{
				// The indexer throws KeyNotFoundException for unknown names; the bare throw below
				// rethrows it with its stack trace after logging.
				return this.reporterList[name];
			}
			catch (KeyNotFoundException) // KeyNotFoundException
			{
				Logger.Error("GetGeneratorProxy() Key not found " + name);

				throw;
			}
		}

		public void RemoveReporter(IStatusReporter reporter)
		{
			lock (this.reporterList)
			{
				if (this.reporterList.ContainsKey(reporter.StatusReporterName))
				{
					// Reference comparison stops a stale reporter from removing a newer one that
					// was registered under the same name.
					if (this.reporterList[reporter.StatusReporterName].Reporter == reporter)
					{
						this.reporterList.Remove(reporter.StatusReporterName);
					}
				}
			}
		}

		public StatusReporterProxy TryGetReporterProxy(string name)
		{
			StatusReporterProxy ret = null;

			// Missing names yield null instead of an exception.
			this.reporterList.TryGetValue(name, out ret);

			return ret;
		}
		#endregion

		public string[] GetReporters(string componentName)
		{
			var genProxy = TryGetReporterProxy(componentName);

			if (genProxy != null && (genProxy.Reporter) is StatusObserver)
			{
				return ((genProxy.Reporter) as StatusObserver).GetReporters().ToArray();
			}

			return (null);
		}

		public ComponentState GetStatus(string componentName)
		{
			// For an unknown name a StatusReporter is built, but GetReporterProxy then logs and
			// rethrows KeyNotFoundException. For a known name, the proxy's current state is
			// assigned back to it and returned.
			IStatusReporter reporter = (IStatusReporter)TryGetReporterProxy(componentName) ??
				new StatusReporter(componentName, this);

			return reporter.CurrentState = this.GetReporterProxy(componentName).CurrentState;
		}

		public void SubscribeToStatusChanges(string componentName)
		{
			try
			{
				// The callback channel of the calling client becomes the subscriber. Errors,
				// including unknown names, are logged and swallowed, so the client receives no
				// fault.
				var callback = OperationContext.Current.GetCallbackChannel<IStatusEvents>();
				IStatusReporter genReporter = TryGetReporterProxy(componentName);
				// This lookup replaces the TryGetReporterProxy result and throws for unknown
				// names, which the catch below logs.
				genReporter = this.GetReporterProxy(componentName);
				this.statusPublisher.Subscribe(genReporter, callback);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.ToString());
			}
		}

		public void UnsubscribeFromStatusChanges(string componentName)
		{
			try
			{
				var callback = OperationContext.Current.GetCallbackChannel<IStatusEvents>();
				StatusReporterProxy genReporter = GetReporterProxy(componentName);
				this.statusPublisher.Unsubscribe(genReporter, callback);
			}
			catch (Exception ex)
			{
				Logger.Error(String.Format("UnsubscribeFromStatusChanges Error {0}", ex));
			}
		}

		public IStatusObserver GetStatusObserver(string componentName)
		{
			var genProxy = TryGetReporterProxy(componentName);

			if (genProxy != null && (genProxy.Reporter) is StatusObserver)
			{
				return (genProxy.Reporter) as StatusObserver;
			}
			return (null);
		}

		public string[] GetErrorQueue(string componentName)
		{
			// ToArray gives the caller a snapshot of the proxy's Errors.
			return TryGetReporterProxy(componentName).Errors.ToArray(); 
		}
	}
}
