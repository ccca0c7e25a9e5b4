/*
 * Builds four DaqChannel objects per DAQ generator and exposes them through a one-based indexer
 * and through per-unit sub-models. CaptureReady events from every generator are re-raised by the
 * model, and EnableEvents switches the generators' own capture-ready subscriptions. Initiate
 * pushes a timeout to every channel before starting the generators. Reset resets the generators,
 * turns events off and then resets the channels.
 */
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.DAQ
{
    public class DaqModel : IModel<DaqChannel>
    {
        private readonly List<IDaqGenerator> generators;
        private readonly List<DaqChannel> channels;
        private bool enableEvents;

        public DaqModel(ISignalPoolContainer pool, IDaqGenerator[] generators)
        {
            this.generators = generators?.ToList() ?? throw new ArgumentNullException(nameof(generators));
            this.channels = new List<DaqChannel>();

            foreach (var generator in generators)
            {
                for (int i = 1; i <= 4; ++i)
                {
                    // Unit 2 gives channels 9–12.
                    int channel = i + generator.UnitId * 4;
                    // Unlike the AWG model, each channel receives the whole pool container rather
                    // than a single direction's pool.
                    this.channels.Add(new DaqChannel(channel, pool, generator));
                }
            }

            foreach (var item in this.generators)
            {
                // Only this public constructor hooks the handler, so sub-models from FromUnit
                // never raise CaptureReady themselves.
                item.CaptureReady += this.DaqModel_CaptureReady;
            }
        }

        /// <summary>
        /// Stores the given lists without copying them.
        /// </summary>
        private DaqModel(List<IDaqGenerator> generators, List<DaqChannel> channels)
        {
            this.generators = generators ?? throw new ArgumentNullException(nameof(generators));
            this.channels = channels ?? throw new ArgumentNullException(nameof(channels));
        }

        public bool EnableEvents
        {
            get
            {
                return this.enableEvents;
            }

            set
            {
                if (this.enableEvents != value)
                {
                    Logger.Info($"Changing events state to {value}");
                    foreach (var item in this.generators)
                    {
                        if (value)
                        {
                            item.SubscribesToOnCaptureReady();
                        }
                        else
                        {
                            item.UnsubscribesToOnCaptureReady();
                        }
                    }

                    this.enableEvents = value;
                }
            }
        }

        public event EventHandler<int> CaptureReady;

        protected static readonly TraceSource Logger = TraceManager.Create("DAQ");

        public DaqChannel this[int key]
        {
            get
            {
                try
                {
                    return channels[key - 1];
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new IndexOutOfRangeException($@"Channel {key - 1} is not available in the system", e);
                }
            }
        }

        public IEnumerable<DaqChannel> GetChannels()
        {
            return channels.ToList();
        }

        public DaqModel FromUnit(int index)
        {
            // (Channel - 1) / 4 maps channels 1–4 to unit 0 and channels 5–8 to unit 1. With index
            // 1 this selects channels 5–8 and the generator whose UnitId is 1. The sub-model
            // shares these generator and channel objects, so its calls act on them directly.
            return new DaqModel(generators.Where(g => g.UnitId == index).ToList(),
                channels.Where(c => (c.Channel - 1) / 4 == index).ToList());
        }

        public void Initiate(int timeout)
        {
            foreach (var item in channels)
            {
                // Every channel gets the timeout before any generator is initiated.
                item.UpdateTimeout(timeout);
            }

            foreach (var generator in generators)
            {
                generator.Initiate();
            }
        }

        public void Abort()
        {
            foreach (var generator in generators)
            {
                generator.Abort();
            }
        }

		/// <summary>
		/// Number of nanoseconds that correspond to the delay that must be accounted for to receive the triggered capture after all is sent, in order to wait only for data that was sent after initiate
		/// </summary>
		public int CaptureCompensationDelay
        {
            get
            {
                // Reads only the first generator; with no generators the list indexer throws
                // ArgumentOutOfRangeException.
                return generators[0].GetCaptureDelay();
            }

            set
            {
                // Only the first generator is configured.
                generators[0].ConfigureCaptureDelay(value);
            }
        }

        public void Reset()
        {
            foreach (var generator in generators)
            {
                generator.Reset();
            }

            // Runs after the generator resets. Because the setter skips equal values, the
            // generators' unsubscribe calls happen only if events were on.
            this.EnableEvents = false;

            foreach (var channel in GetChannels())
            {
                channel.Reset();
            }
        }

        private void DaqModel_CaptureReady(object sender, int e)
        {
            // Re-raised with the model as sender and the int payload unchanged.
            this.CaptureReady?.Invoke(this, e);
        }
    }
}
