/*
 * Simulates a PPM L1 board whose capture settings are kept in memory, with the same behaviour as
 * the LTE stub but a different identity. The address comes straight from the constructor,
 * Technology reports "Stub", and GetIDN combines a fixed prefix with the Address. EVM and power
 * thresholds are single fields, triggers map trigger mask to cell mask, and Initiate and Abort
 * toggle a capture flag. Reset clears all of these but not Connected, and the status properties,
 * capture delay and channel, and external-trigger members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubPpmL1Instrument : IInstrumentPpmL1
    {
        #region IInstrumentPpmL1 Members

        List<System.Collections.IDictionary> dictionaries;
        /// <summary>
        /// One entry per trigger mask, so a repeated mask overwrites its cell mask and distinct
        /// masks accumulate.
        /// </summary>
        Dictionary<int, int> currentTriggerConfig;
        uint EVMConfig;
        double PowerConfig;
        /// <summary>
        /// Starts false, Initiate sets it, and Abort and Reset clear it.
        /// </summary>
        bool CaptureInitated;

        public StubPpmL1Instrument(string address)
        {
            // Takes the address as given, where the LTE stub builds it from a unit id.
            this.Address = address;
            this.currentTriggerConfig = new Dictionary<int, int>();
            this.CaptureInitated = false;
        }

        public string Address { get; set; }

        public uint StatusOperCond { get { throw new NotImplementedException(); } }
        public uint StatusQuesCond { get { throw new NotImplementedException(); } }

        public string Technology => "Stub";

        /// <summary>
        /// The private setter means only Connect and Disconnect change this; it starts false.
        /// </summary>
        public bool Connected { get; private set; }

        public event Action<int> PowerAdjusted;

        public event Action BoardDisconnected;

        public event Action<int> TriggerGenerated;

        public void Abort()
        {
            this.CaptureInitated = false;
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
            this.Connected = true;
        }

        public void Disconnect()
        {
            this.Connected = false;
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
            // Re-reads Address on every call, so a changed Address shows up in the reply.
            return "StubPpmDaqInstrument_NR " + this.Address + " Stub";
        }

        public double GetPowerBasedCaptureConfiguration()
        {
            return PowerConfig;
        }

        public string GetCaptureTriggerConfiguration()
        {
            // Gives the first mask pair only, such as "2, 8" after ConfigureCaptureTrigger(2, 8)
            // alone. An empty dictionary, as after construction or Reset, makes First throw
            // InvalidOperationException.
            return string.Format("{0}, {1}", this.currentTriggerConfig.Keys.First(), this.currentTriggerConfig.Values.First());
        }

        public void Initiate()
        {
            this.CaptureInitated = true;
        }

        /// <summary>
        /// Does nothing with the cell id or gains, so repeated calls have no effect.
        /// </summary>
        public void PowControl_SetConfiguration(int cellId, double[] gains)
        {
        }

        /// <summary>
        /// Connection state and Address survive Reset; only capture flag, thresholds and trigger
        /// masks are cleared.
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
