/*
 * Simulates the LTE variant of a PPM L1 board. Capture configuration is kept in memory and read
 * back, while the status properties, the capture delay and channel, and every external-trigger
 * member throw NotImplementedException. The EVM and power thresholds are single fields, and
 * capture triggers live in a dictionary from trigger mask to cell mask. Initiate and Abort only
 * set and clear a capture flag. Reset zeroes the thresholds, empties the trigger dictionary and
 * clears that flag, but leaves the connection state alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubPpmDaqInstrument_LTE : IInstrumentPpmL1
    {
        #region IInstrumentPpm Members

        List<System.Collections.IDictionary> dictionaries;
        /// <summary>
        /// Keyed by trigger mask, so configuring the same mask again replaces its cell mask while
        /// different masks accumulate.
        /// </summary>
        Dictionary<int, int> currentTriggerConfig;
        uint EVMConfig;
        double PowerConfig;
        /// <summary>
        /// False at construction, set by Initiate, and cleared by Abort and Reset.
        /// </summary>
        bool CaptureInitated;

        public StubPpmDaqInstrument_LTE(int unitId)
        {
            // The address is built from the unit id, so two stubs made with the same id get the
            // same Address. The property stays settable afterwards.
            this.Address = "10.168." + unitId + ".2";
            this.currentTriggerConfig = new Dictionary<int, int>();
            this.CaptureInitated = false;
        }

        public string Address { get; set; }

        public uint StatusOperCond { get { throw new NotImplementedException(); } }

        public uint StatusQuesCond { get { throw new NotImplementedException(); } }

        /// <summary>
        /// False until Connect; Disconnect clears it again.
        /// </summary>
        bool connected;

        public bool Connected
        {
            get { return connected; }
        }

        public string Technology => "LTE";

        public event Action<int> PowerAdjusted;

        public event Action BoardDisconnected;

        public event Action<int> TriggerGenerated;

        public void Abort()
        {
            CaptureInitated = false;
        }

        public void ConfigureCaptureDelay(uint delay)
        {
            throw new NotImplementedException();
        }

        public void ConfigureCaptureChannel(string channel)
        {
            throw new NotImplementedException();
        }

        public void ConfigureEVMBasedCapture(uint EVM)
        {
            this.EVMConfig = EVM;
        }

        public void ConfigurePowerBasedCapture(double power)
        {
            this.PowerConfig = power;
        }

        public void ConfigureCaptureTrigger(int triggerMask, int cellMask)
        {
            this.currentTriggerConfig[triggerMask] = cellMask;
        }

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
        }

        public uint GetCaptureDelay()
        {
            throw new NotImplementedException();
        }

        public string GetCaptureChannel()
        {
            throw new NotImplementedException();
        }

        public uint GetEVMBasedCaptureConfiguration()
        {
            return this.EVMConfig;
        }

        public string GetIDN()
        {
            // Built from the current Address on each call, so it follows any later change to that
            // property.
            return "StubPpmDaqInstrument_LTE " + this.Address + " Stub";
        }

        public double GetPowerBasedCaptureConfiguration()
        {
            return PowerConfig;
        }

        public string GetCaptureTriggerConfiguration()
        {
            // Reports only the first key and first value, which Keys and Values enumerate in
            // matching order, so the result is one mask pair even when several are configured. For
            // example, ConfigureCaptureTrigger(1, 4) alone gives "1, 4". With nothing configured,
            // including after Reset, First throws InvalidOperationException.
            return string.Format("{0}, {1}", this.currentTriggerConfig.Keys.First(), this.currentTriggerConfig.Values.First());
        }

        public void Initiate()
        {
            this.CaptureInitated = true;
        }

        /// <summary>
        /// Accepts and discards the gains, so the call succeeds without changing any state.
        /// </summary>
        public void PowControl_SetConfiguration(int cellId, double[] gains)
        {
        }

        /// <summary>
        /// Connected and Address are untouched, so a connected stub stays connected through Reset.
        /// </summary>
        public void Reset()
        {
            this.CaptureInitated = false;
            this.PowerConfig = 0;
            this.EVMConfig = 0;
            this.currentTriggerConfig.Clear();
        }

        public void ConfigureExternalTrigger(int id, int triggerMask, int cellMask)
        {
            throw new NotImplementedException();
        }

        public void SetModeExternalTrigger(int id, TriggerMode TriggerMode)
        {
            throw new NotImplementedException();
        }

        public void SetDelayExternalTrigger(int id, int delay)
        {
            throw new NotImplementedException();
        }

        public void SetWidthExternalTrigger(int id, int width)
        {
            throw new NotImplementedException();
        }

        public void SetStateExternalTrigger(int id, bool state)
        {
            throw new NotImplementedException();
        }

        public void ConfigurePowerBasedExternalTrigger(int id, double power)
        {
            throw new NotImplementedException();
        }

        public void ConfigureEVMBasedExternalTrigger(int id, double evm)
        {
            throw new NotImplementedException();
        }

        public void ConfigureChannelExternalTrigger(int trigger, string channel)
        {
            throw new NotImplementedException();
        }

        public void ResetExternalTrigger(int id)
        {
            throw new NotImplementedException();
        }

        public string GetInfoExternalTrigger(int id)
        {
            throw new NotImplementedException();
        }

        public bool IsExternalTriggerConfigured(int id)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
