/*
 * Builds and holds the noise-generator TX channels, eight per generator, each linked to its TX
 * signal in the pool. Channels are reached by a 1-based index or as a copied list. Reset clears
 * the generators first and then reloads each channel from its signal. Power-change notices from
 * the generators are raised again by the model, and EnableEvents toggles power-adjust
 * subscriptions on every generator at once. The covariance matrix is read and written through the
 * first generator only.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;

using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.GNG
{
    public class GngModel : IModel<GngChannel>
    {
        protected static readonly TraceSource Logger = TraceManager.Create("GNG");

        public event EventHandler<int> PowerChanged;
        private readonly List<IGngGen> generators;
        private readonly List<GngChannel> channels;
        private bool enableEvents;

        public GngModel(ISignalPoolContainer pool, IGngGen[] generators)
        {
            // A null array throws ArgumentNullException, and an empty one gives a model with no
            // channels.
            this.generators = generators?.ToList() ?? throw new ArgumentNullException("generators");
            channels = new List<GngChannel>();
            foreach (var generator in generators)
            {
                for (int c = 1; c <= 8; c++)
                {
                    // UnitId 0 gives channels 1..8 and UnitId 1 gives 9..16, so channel numbers
                    // stay unique per unit.
                    int channel = c + generator.UnitId * 8;
                    channels.Add(new GngChannel(channel, pool[Direction.TX], generator));
                }
            }

            foreach (var generator in this.generators)
            {
                generator.PowerChanged += Generator_PowerChanged;
            }

        }

        /// <summary>
        /// Channel based by index  (1..n)
        /// </summary>
        /// <param name="key">The channel index</param>
        /// <returns>The channel with the given id</returns>
        public GngChannel this[int key]
        {
            get
            {
                try
                {
                    // The key is a list position, equal to the channel number only when generators
                    // come in UnitId order from 0. Keys outside 1..Count raise
                    // IndexOutOfRangeException.
                    return channels[key - 1];
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new IndexOutOfRangeException(string.Format("Channel {0} is not available in the system",
                        key - 1), e);
                }
            }
        }

        public IEnumerable<GngChannel> GetChannels()
        {
            return channels.ToList();
        }

        public Complex[,] CovarianceMatrix
        {
            // With no generators, the List indexer throws ArgumentOutOfRangeException here.
            get { return generators[0].GetCovariance(); }
            set { generators[0].SetCovariance(value); }
        }

        public void Reset()
        {
            // Generators are reset first, and then each channel reloads its cached values from its
            // signal.
            foreach (var generator in generators)
            {
                generator.Reset();
            }

            foreach (GngChannel channel in GetChannels())
            {
                channel.Reset();
            }
        }

        public bool EnableEvents
        {
            get { return enableEvents; }
            set
            {
                // Only a real change reaches the generators, which avoids duplicate subscribe or
                // unsubscribe calls.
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

        private void Generator_PowerChanged(object sender, int e)
        {
            PowerChanged?.Invoke(this, e);
        }
    }
}
