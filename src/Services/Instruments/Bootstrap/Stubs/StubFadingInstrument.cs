/*
 * Stands in for a fading emulator board, with only its connection flag and identity working.
 * Connect and Disconnect toggle the flag that Connected reads. Dispose and Reset do nothing, and
 * GetIDN and GetEmulationState return fixed strings. The status properties and the file,
 * emulation, Doppler, gain, mapping and matrix members throw NotImplementedException, so a caller
 * exercising any of them fails immediately.
 */
using System;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubFadingInstrument : IInstrumentFading
    {
        #region IInstrumentFading Members

        public StubFadingInstrument(string address)
        {
            Address = address;
        }

        public string Address { get; set; }

        public event EventHandler<int> PowerAdjusted;
         
        public event EventHandler BoardDisconnected;
        
        public uint StatusOperCond
        {
            get { throw new NotImplementedException(); }
        }

        public uint StatusQuesCond
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// False from construction until Connect. Disconnect clears it and Dispose leaves it, so
        /// the stub can be connected again after either.
        /// </summary>
        private bool connected;

        public bool Connected { get { return connected; } }

        public void Connect()
        {
            this.connected = true;
        }

        public void Disconnect()
        {
            this.connected = false;
        }

        /// <summary>
        /// Empty, so disposing neither disconnects nor blocks later calls, and Connected keeps its
        /// last value.
        /// </summary>
        public void Dispose()
        {
        }

        public void LoadFile(string ftpFile)
        {
            throw new NotImplementedException();
        }

        public void StartEmulation()
        {
            throw new NotImplementedException();
        }

        public void StopEmulation()
        {
            throw new NotImplementedException();
        }

        public void PauseEmulation()
        {
            throw new NotImplementedException();
        }

        public void SetDopplerFrequency(double frequency)
        {
            throw new NotImplementedException();
        }

        public double GetDopplerFrequency()
        {
            throw new NotImplementedException();
        }

        public double GetEmulationGains(int inputStream, int outputStream)
        {
            throw new NotImplementedException();
        }

        public int[] GetOutputMapping(int input)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This stub keeps no emulation, matrix or mapping state, so there is nothing to clear.
        /// </summary>
        public void Reset()
        {
        }

        public string GetIDN()
        {
            // The same string for every instance, whatever its Address or connection state.
            return "StubFading";
        }

        public void SetInputMapping(int inputL1Stream, int inputEmulation)
        {
            throw new NotImplementedException();
        }

        public void SetZeroMatrix()
        {
            throw new NotImplementedException();
        }

        public void SetIdentityMatrix()
        {
            throw new NotImplementedException();
        }

        public void ApplyMatrix()
        {
            throw new NotImplementedException();
        }

        public int GetInputMapping(int inputL1Stream)
        {
            throw new NotImplementedException();
        }

        public string GetEmulationState()
        {
            return "";
        }

        public void SetStaticMatrix(double input, double output, double real, double imag)
        {
            throw new NotImplementedException();
        }

        public double GetEmulationMaxGains(int inputStream, int outputStream)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
