/*
 * Keeps one BBIQUnit per IInstrumentBBIQ, in array order, addressed by a one-based unit ID. Each
 * unit forwards antenna count, timing advance and MAC address calls to its instrument. It also
 * records whether the BBIQ responds, by probing the antenna count at construction and after every
 * reset. FromUnitId by default refuses units whose probe failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.BBIQ
{
    public class BBIQModel
    {
        private readonly List<BBIQUnit> units;

        public BBIQModel(IInstrumentBBIQ[] instruments)
        {
            units = new List<BBIQUnit>();

            // A null array throws NullReferenceException here.
            foreach (var instrument in instruments)
            {
                units.Add(new BBIQUnit(instrument));
            }
        }

        public BBIQUnit FromUnitId(int unitId, bool throwException = true)
        {
            try
            {
                // Unit ID 1 is units[0]. When throwException is false, a unit whose probe failed
                // is still returned. PlatformNotSupportedException is not caught below, so it
                // reaches the caller.
                if(throwException && !units[unitId - 1].BBIQLoaded)
                {
                    throw new PlatformNotSupportedException("BBIQ not available in current platform mode.");
                }

                return units[unitId - 1];
            }
            catch (ArgumentOutOfRangeException e)
            {
                // An ID of 0, a negative ID or one past the last unit ends up here.
                throw new IndexOutOfRangeException($@"Unit ID {unitId} is not available in the system", e);
            }
        }

        public void Reset()
        {
            foreach(var unit in units)
            {
                unit.Reset();
            }
        }
    }

    public class BBIQUnit
    {
        /// <summary>
        /// One logger shared by all units.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("BBIQ");

        /// <summary>
        /// Wrapped instrument from Adapter instance
        /// </summary>
        private readonly IInstrumentBBIQ Instrument;

        /// <summary>
        /// Indicates if BBIQ is loaded as a part of PXIe chassis
        /// </summary>
        public bool BBIQLoaded
        {
            get;
            private set;
        }

        public BBIQUnit(IInstrumentBBIQ instrument)
        {
            Instrument = instrument;

            // Probes the instrument once while constructing.
            BBIQLoaded = IsBBIQAvailable();
        }

        /// <summary>
        /// Number of Transmitting Antennas and Receiving Antennas
        /// </summary>
        public int NumberAntennas
        {
            get
            {
                return Instrument.GetNumberOfAntennas();
            }

            set
            {
                Instrument.SetNumberOfAntennas(value);
            }
        }

        /// <summary>
        /// Timing advance Between Transmit and Receive
        /// </summary>
        public int TimingAdvance
        {
            get
            {
                return Instrument.GetTimingAdvance();
            }

            set
            {
                Instrument.SetTimingAdvance(value);
            }
        }

        public void Reset()
        {
            Instrument.Reset();

            // Re-probed after the instrument reset, so BBIQLoaded reflects the state after the
            // reset.
            BBIQLoaded = this.IsBBIQAvailable();
        }

        public void SetMacAddress(string MACAdress, BBIQCommunication communication)
        {
            // Only Local and Remote are handled; any other value throws ArgumentException and
            // nothing is set.
            switch (communication)
            {
                case BBIQCommunication.Local:
                    Instrument.SetLocalMACAddress(MACAdress);
                    break;
                case BBIQCommunication.Remote:
                    Instrument.SetRemoteMACAddress(MACAdress);
                    break;
                default:
                    throw new ArgumentException($@"Communication {communication}: not supported");
            }
        }

        public string GetMacAddress(BBIQCommunication communication)
        {
            switch (communication)
            {
                case BBIQCommunication.Local:
                    return Instrument.GetLocalMACAddress();
                case BBIQCommunication.Remote:
                    return Instrument.GetRemoteMACAddress();
                default:
                    throw new ArgumentException($@"Communication {communication}: not supported");
            }
        }

        private bool IsBBIQAvailable()
        {
            // Any exception from the probe counts as unavailable. Only a FormatException is
            // logged; every other exception is discarded.
            bool available = false;
            try
            {
                Instrument.GetNumberOfAntennas();
                available = true;
            }
            catch (FormatException e)
            {
                Logger.Error(e);
            }
            catch (Exception)
            { }

            // Logged on every probe, at construction and on each Reset.
            Logger.Info($@"BBIQ Available = {available}");

            return available;
        }
    }
}
