/*
 * Builds and holds the power-measurement receive channels, four per PM generator, each tied to its
 * signal in the observation pool. Channels are reached by a 1-based index or as a copied list.
 * Reset clears the generators before each channel reloads its length from its signal. Unlike the
 * CW and noise models, it raises no power events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.PM
{
    public class PmModel : IModel<PmChannel>
    {
        private readonly List<IPMGen> generators;
        private readonly List<PmChannel> channels;

        public PmModel(ISignalPoolContainer pool, IPMGen[] generators)
        {
            // A null array throws ArgumentNullException, and an empty one leaves the model without
            // channels.
            this.generators = generators?.ToList() ?? throw new ArgumentNullException("generators");
            channels = new List<PmChannel>();
            foreach (var generator in generators)
            {
                for (int c = 1; c <= 4; c++)
                {
                    // There are four channels per unit: UnitId 0 gives 1..4 and UnitId 2 gives
                    // 9..12.
                    int channel = c + generator.UnitId * 4;
                    channels.Add(new PmChannel(channel, pool[Direction.OBSERVATION], generator));
                }
            }
        }

        /// <summary>
        /// Channel based by index  (1..n)
        /// </summary>
        /// <param name="key">The channel index</param>
        /// <returns>The channel with the given id</returns>
        public PmChannel this[int key]
        {
            get
            {
                try
                {
                    // A key outside 1..Count becomes IndexOutOfRangeException. The list position
                    // equals the channel number only when generators come in UnitId order from 0.
                    return channels[key - 1];
                }
                catch (ArgumentOutOfRangeException e)
                {
                    throw new IndexOutOfRangeException(String.Format("Channel {0} is not available in the system",
                                        key - 1), e);
                }
            }
        }

        public IEnumerable<PmChannel> GetChannels()
        {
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
    }
}
