/*
 * Builds and holds the CW transmit channels for a set of CW generators, eight per generator, each
 * tied to its TX signal in the pool. Callers reach a channel by a 1-based index or get a copied
 * list of all of them. Reset clears the generators first, then each channel reloads its state.
 * Power-change notices from any generator are raised again by the model, and EnableEvents turns
 * the power-adjust subscriptions of all generators on or off together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.CW
{
    public class CwModel : IModel<CwChannel>
    {
        protected static readonly TraceSource Logger = TraceManager.Create("CW");

        public event EventHandler<int> PowerChanged;
        private readonly List<ICwGen> generators;
        private readonly List<CwChannel> channels;
        private bool enableEvents;

        public CwModel(ISignalPoolContainer pool, ICwGen[] generators)
        {
            // A null array throws ArgumentNullException, and an empty one gives a model with no
            // channels.
            this.generators = generators?.ToList() ?? throw new ArgumentNullException("generators");
            channels = new List<CwChannel>();
            foreach (var generator in generators)
            {
                for (int c = 1; c <= 8; c++)
                {
                    // Channel numbers stay unique per unit: UnitId 0 yields 1..8 and UnitId 1
                    // yields 9..16.
                    int channel = c + generator.UnitId * 8;
                    channels.Add(new CwChannel(channel, pool[Direction.TX], generator));
                }
            }

            foreach (var generator in this.generators)
            {
                generator.PowerChanged += Generator_PowerChanged;
            }
        }

        public bool EnableEvents
        {
            get { return enableEvents; }
            set
            {
                // Only a real change reaches the generators, so repeating the same value does not
                // subscribe or unsubscribe twice.
                if (enableEvents != value)
                {
                    Logger.Info(string.Format("Changing events state to {0}", value));
                    foreach (var gen in generators)
                    {
                        if (value)
                            gen.SubscribesToPowerAdjustedChange();
                        else
                            gen.UnsubscribesToPowerAdjustedChange();
                    }
                    enableEvents = value;
                }
            }
        }

        /// <summary>
        /// Channel based by index  (1..n)
        /// </summary>
        /// <param name="key">The channel index</param>
        /// <returns>The channel with the given id</returns>
        public CwChannel this[int key]
        {
            get
            {
                try
                {
                    // The key selects a list position, which matches the channel number only when
                    // generators arrive in UnitId order starting at 0. Any key outside 1..Count
                    // becomes IndexOutOfRangeException.
                    return channels[key - 1];
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new IndexOutOfRangeException(string.Format("Channel {0} is not available in the system",
                        key - 1), e);
                }
            }
        }

        public IEnumerable<CwChannel> GetChannels()
        {
            // Returns a copy, so callers can iterate it while the model's own list stays as it is.
            return channels.ToList();
        }

        public void Reset()
        {
            foreach (var generator in generators)
            {
                generator.Reset();
            }

            foreach (CwChannel channel in GetChannels())
            {
                channel.Reset();
            }
        }

        private void Generator_PowerChanged(object sender, int e)
        {
            // The model, not the generator, is passed as sender, and the int is forwarded as
            // received.
            PowerChanged?.Invoke(this, e);
        }
    }
}
