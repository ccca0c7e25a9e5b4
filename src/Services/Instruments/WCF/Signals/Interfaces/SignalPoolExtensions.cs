/*
 * Adds lookups and helpers to any ISignalPool. Typed ids for channels, receive channels, cells and
 * streams are turned into internal numbers by Utils.GetInternalIndex, with a size for each id
 * type, and then matched against a signal's Channel or Cell. The reconfiguration helpers reduce
 * signals to their target connectors and pass those to the pool's ReconfigureSignals. GetPower
 * combines the source power of every active signal on one connector and direction into a single
 * dBm value.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using KeysightInstadriverDomain = Keysight.InstrumentServices.Common.Domain;
    using UploadChannels = Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

    public static class SignalPoolExtensions
    {
        public static T Find<T>(
            this ISignalPool pool,
            int channel) where T : KeysightInstadriverDomain.Signal
        {
            // Returns the first match the pool reports; when there is none it throws instead of
            // returning null, unlike the cell lookups below.
            T signal = pool.Find<T>(s => s.Channel == channel);
            if (signal == null)
            {
                throw new ArgumentOutOfRangeException(
                    $"{channel} is not available in the system");
            }
            return signal;
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.ChannelId channel) where T : KeysightInstadriverDomain.Signal
        {
            // The size 8 is the same count of transmit signals per unit that SignalPool creates
            // for AWG, CW and GNG generators.
            return Find<T>(pool, Utils.GetInternalIndex((int)channel, 8));
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.RxChannelId channel) where T : KeysightInstadriverDomain.Signal
        {
            // The size 4 is the same count of receive signals per unit that SignalPool creates for
            // DAQ and PM generators.
            return Find<T>(pool, Utils.GetInternalIndex((int)channel, 4));
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.OutputCellId cell) where T : KeysightInstadriverDomain.Signal, ICellDependent
        {
            // Cell lookups return null when no signal has that cell and do not throw; T must be
            // cell-dependent so that Cell can be read.
            return pool.Find<T>(s => s.Cell == Utils.GetInternalIndex((int)cell, 16));
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.InputCellId cell) where T : KeysightInstadriverDomain.Signal, ICellDependent
        {
            return pool.Find<T>(s => s.Cell == Utils.GetInternalIndex((int)cell, 16));
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.OutputStreamId stream) where T : KeysightInstadriverDomain.Signal
        {
            // The sizes 32 here and 16 below are the counts of transmit and receive streams
            // SignalPool creates per TS unit.
            return Find<T>(pool, Utils.GetInternalIndex((int)stream, 32));
        }

        public static T Find<T>(
            this ISignalPool pool,
            UploadChannels.InputStreamId stream) where T : KeysightInstadriverDomain.Signal
        {
            return Find<T>(pool, Utils.GetInternalIndex((int)stream, 16));
        }

        public static IEnumerable<T> FindAll<T>(
            this ISignalPool pool,
            UploadChannels.OutputCellId cell) where T : KeysightInstadriverDomain.Signal, ICellDependent
        {
            return pool.FindAll<T>(s => s.Cell == Utils.GetInternalIndex((int)cell, 16));
        }

        public static IEnumerable<T> FindAll<T>(
            this ISignalPool pool,
            UploadChannels.InputCellId cell) where T : KeysightInstadriverDomain.Signal, ICellDependent
        {
            return pool.FindAll<T>(s => s.Cell == Utils.GetInternalIndex((int)cell, 16));
        }

        public static IEnumerable<T> FindAll<T>(
            this ISignalPool pool,
            int cell) where T : KeysightInstadriverDomain.Signal, ICellDependent
        {
            // Compares the raw number with no index conversion, so the caller must already hold
            // the internal cell number.
            return pool.FindAll<T>(s => s.Cell == cell);
        }

        #region

        public static void ReconfigureSignals(
            this ISignalPool pool, KeysightInstadriverDomain.Connector connector)
        {
            var connectors = new List<KeysightInstadriverDomain.Connector> { connector };
            pool.ReconfigureSignals(connectors);
        }

        public static void ReconfigureSignal(
                    this ISignalPool pool, KeysightInstadriverDomain.Signal signal)
        {
            var connectors = new List<KeysightInstadriverDomain.Connector> { signal.TargetConnector };
            pool.ReconfigureSignals(connectors);
        }

        public static void ReconfigureSignals<T>(
            this ISignalPool pool, params T[] signals) where T : KeysightInstadriverDomain.Signal
        {
            // Signals that share a connector give only one entry, so each connector is passed
            // once.
            pool.ReconfigureSignals(
                signals.Select(s => s.TargetConnector).Distinct().ToList());
        }

        #endregion

        #region

        public static double GetPower(
            this ISignalPool pool,
            KeysightInstadriverDomain.ConnectorId connector,
            KeysightInstadriverDomain.Direction direction)
        {
            // A signal counts only when its State is on, its direction matches and its target
            // connector has the given id.
            var activeSignals = pool.FindAll(s =>
                s.State &&
                s.Direction == direction &&
                s.TargetConnector.Id == connector);

            if (!activeSignals.Any())
            {
                // Negative infinity dBm means no power; returning early also avoids taking the
                // logarithm of a zero sum.
                return double.NegativeInfinity;
            }
            return PowerAverage(activeSignals);
        }

        private static double PowerAverage(
            IEnumerable<KeysightInstadriverDomain.Signal> signals)
        {
            // Each dBm value is turned into milliwatts, the values are added and the sum is turned
            // back into dBm, so the result is the total power: two signals at 0 dBm give 1 + 1 = 2
            // mW, and 10·log10(2) ≈ 3.01 dBm.
            var totalMW = signals.Sum(s => Math.Pow(10, s.SourcePower / 10));
            var totalDBM = 10 * Math.Log10(totalMW);
            return totalDBM;
        }
        #endregion
    }
}
