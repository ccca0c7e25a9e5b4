/*
 * Simulates a sync board that starts out connected and answers with a fixed identity and a fixed
 * system time.
 */
using System;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubSyncInstrument : IInstrumentSync
    {
        #region IInstrumentSync Members

        private bool connected;

        public StubSyncInstrument(string address)
        {
            this.Address = address;
            // Starts connected, so Connected is true without a Connect call; Disconnect and
            // Connect still toggle it.
            this.connected = true;
        }

        public string Address { get; set; }

        public uint StatusOperCond { get { throw new NotImplementedException(); } }

        public uint StatusQuesCond { get { throw new NotImplementedException(); } }

        public bool Connected { get { return connected; } }

        public void Connect()
        {
            this.connected = true;
        }

        public void Disconnect()
        {
            this.connected = false;
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public string GetIDN()
        {
            return "Sync Instrument";
        }

        public double GetSystemTime()
        {
            // Returns the same constant on every call, so the simulated system time never
            // advances.
            return 12354.00;
        }

        public void Reset()
        {
        }
        #endregion
    }
}
