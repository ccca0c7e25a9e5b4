/*
 * Keeps the BBIQ settings (antenna count, local and remote MAC addresses and timing advance) in
 * private fields, so each getter returns what the matching setter last stored. No hardware is
 * involved. The instance counts as connected from construction, and Connect and Disconnect only
 * flip that flag.
 */
using Keysight.Uxm.Platform.Boards.Interfaces;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubBBIQInstrument : IInstrumentBBIQ
    {
        /// <summary>
        /// Backing values for the setter/getter pairs. Until a setter runs, the antenna count and
        /// timing advance read 0 and both MAC addresses read null.
        /// </summary>
        int NumberOfAntennas;
        string RemoteMACAddress;
        string LocalMACAddress;
        int TimingAdvance;

        /// <summary>
        /// Connected starts true, so a caller that checks it before calling Connect already sees a
        /// connected instrument.
        /// </summary>
        public StubBBIQInstrument(string address)
        {
            this.Address = address;
            this.Connected = true;
        }
        #region IInstrumentBase

        /// <summary>
        /// Adddress of instrument backend
        /// </summary>
        public string Address { get; set; }

        public uint StatusOperCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public uint StatusQuesCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public bool Connected { get; private set; }

        /// <summary>
        /// Connect to backend.
        /// </summary>
        public void Connect()
        {
            this.Connected = true;
        }

        /// <summary>
        /// Disconnect from backend.
        /// </summary>
        public void Disconnect()
        {
            this.Connected = false;
        }

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public int GetAdjustPowerQuestRegCond()
        {
            throw new System.NotImplementedException();
        }

        public int GetAdjustPowerQuestRegEnable()
        {
            throw new System.NotImplementedException();
        }

        public int GetAdjustPowerQuestRegEvent()
        {
            throw new System.NotImplementedException();
        }

        public string GetIDN()
        {
            // Fixed identity text. It does not depend on Address or on any stored setting.
            return "BBIQ Instrument";

        }

        public string GetLocalMACAddress()
        {
            return this.LocalMACAddress;
        }

        public int GetNumberOfAntennas()
        {
            return this.NumberOfAntennas;
        }

        public string GetRemoteMACAddress()
        {
            return this.RemoteMACAddress;
        }

        public int GetTimingAdvance()
        {
            return this.TimingAdvance;
        }

        /// <summary>
        /// Clears nothing, so values set earlier still read back unchanged after Reset.
        /// </summary>
        public void Reset()
        {
        }

        public void SetAdjustPowerQuestRegEnable(int mask)
        {
        }

        /// <summary>
        /// Stored exactly as given, with no format check; null is kept and returned by
        /// GetLocalMACAddress.
        /// </summary>
        public void SetLocalMACAddress(string macAddress)
        {
            this.LocalMACAddress = macAddress;
        }

        /// <summary>
        /// Any int is accepted and returned as is, including zero or negative counts.
        /// </summary>
        public void SetNumberOfAntennas(int antenna)
        {
            this.NumberOfAntennas = antenna;
        }

        public void SetRemoteMACAddress(string macAddress)
        {
            this.RemoteMACAddress = macAddress;
        }

        public void SetTimingAdvance(int timingAdvance)
        {
            this.TimingAdvance = timingAdvance;
        }
        #endregion // IInstrumentBase
    }
}
