/*
 * Builds eight AwgChannel objects per AWG generator, all bound to the Tx signal pool, and exposes
 * them through a one-based indexer. Each generator's PowerChanged event is re-raised as the
 * model's own, and EnableEvents turns the generators' power-adjusted subscriptions on or off.
 * Reset runs every generator reset before any channel reset.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.AWG
{
    public class AwgModel : IModel<AwgChannel>
    {
        private readonly List<IAwgGen> generators;
        private readonly List<AwgChannel> channels;
        private bool enableEvents;

        public AwgModel(ISignalPoolContainer pool, IAwgGen[] generators)
        {
            // Copies the array; a null array throws before any channel is built.
            this.generators = generators?.ToList() ?? throw new ArgumentNullException(nameof(generators));
            this.channels = new List<AwgChannel>();

            foreach (var generator in generators)
            {
                for (int i = 1; i <= 8; ++i)
                {
                    // Unit 0 gives channels 1–8 and unit 1 gives 9–16.
                    int channel = i + generator.UnitId * 8;
                    this.channels.Add(new AwgChannel(channel, pool[Direction.Tx], generator));
                }
            }

            foreach (var item in this.generators)
            {
                // Hooked once in the constructor, whatever EnableEvents says; EnableEvents only
                // controls the generators' own power-adjusted subscriptions.
                item.PowerChanged += this.Generator_PowerChanged;
            }
        }

        public bool EnableEvents
        {
            get
            {
                return this.enableEvents;
            }

            set
            {
                // Setting the current value again makes no generator calls.
                if (this.enableEvents != value)
                {
                    Logger.Info($"Changing events state to {value}");
                    foreach (var item in this.generators)
                    {
                        if (value)
                        {
                            item.SubscribesToPowerAdjustedChange();
                        }
                        else
                        {
                            item.UnsubscribesToPowerAdjustedChange();
                        }
                    }

                    this.enableEvents = value;
                }
            }
        }

        public event EventHandler<int> PowerChanged;

        protected static readonly TraceSource Logger = TraceManager.Create("AWG");

        public AwgChannel this[int key]
        {
            get
            {
                try
                {
                    // Uses list position, so key 1 is the first channel built. This matches the
                    // channel number only when generators arrive in UnitId order from 0. An
                    // out-of-range key becomes IndexOutOfRangeException, whose message shows key -
                    // 1.
                    return channels[key - 1];
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new IndexOutOfRangeException($@"Channel {key - 1} is not available in the system", e);
                }
            }
        }

        public IEnumerable<AwgChannel> GetChannels()
        {
            // Returns a copy, so callers cannot alter the model's list.
            return channels.ToList();
        }

        public void Reset()
        {
            foreach (var generator in generators)
            {
                generator.Reset();
            }
            foreach (var channel in GetChannels())
            {
                channel.Reset();
            }
        }

        private void Generator_PowerChanged(object sender, int e)
        {
            // The model replaces the sender; the int payload is passed on unchanged.
            this.PowerChanged?.Invoke(this, e);
        }
    }
}
