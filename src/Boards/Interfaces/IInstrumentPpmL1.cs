using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Contract for the L1 of the power meter. The cell and trigger selections are passed as bit
    /// masks.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentPpmL1 : IInstrumentBase
    {
        /// <summary>
        /// Returns the Technology.
        /// Could be: WCDMA, GSM or LTE
        /// </summary>
        string Technology { get; }

        #region PCS (UE-PowerControl)

        /// <summary>
        /// Configures the Power Control Subsystem
        /// </summary>
        /// <param name="cellId">DL cell. LSB = CELL_1, .. MSB = CELL_8</param>
        /// <param name="gains">Gain Adjustment needed in dB</param>
        void PowControl_SetConfiguration(int cellId, double[] gains);
        #endregion
        #region Burst Capture

        /// <summary>
        /// Aborts the current Burst Capture acquisition
        /// </summary>
        void Abort();

        /// <summary>
        /// Initiates Burst Capture
        /// </summary>
        void Initiate();

        /// <summary>
        /// Configures a capture to start when a combination of events/cells are present.
        /// </summary>
        /// <param name="triggerMask">Mask of events to trigger the capture. For LTE: LSB = BEC, .. MSB = SSP.
        ///                           For WCDMA: LSB = 1, .. MSB = 256.</param>
        /// <param name="cellMask">Mask of the cells to trigger the capture: LSB = CELL_1, .. MSB = CELL_16</param>  
        void ConfigureCaptureTrigger(int triggerMask, int cellMask);

        /// <summary>
        /// Retrieves the actual capture trigger configuration
        /// </summary>
        /// <returns>The actual capture trigger configuration represented as a list of [events,cells]</returns>
        string GetCaptureTriggerConfiguration();

        /// <summary>
        /// Configures the power based capture trigger
        /// </summary>
        /// <param name="power">Actual Power in dBm</param>
        void ConfigurePowerBasedCapture(double power);

        /// <summary>
        /// Retrieves the power based capture configuration
        /// </summary>
        /// <returns>Actual Power in dBm</returns>
        double GetPowerBasedCaptureConfiguration();

        /// <summary>
        /// Configures the EVM based capture trigger
        /// </summary>
        /// <param name="EVM">EVM in percent (Value indicates the acceptable EVM measurement)</param>
        void ConfigureEVMBasedCapture(UInt32 EVM);

        /// <summary>
        /// Retrieves the EVM based capture configuration
        /// </summary>
        /// <returns>EVM in percent</returns>
        UInt32 GetEVMBasedCaptureConfiguration();

        /// <summary>
        /// Configures the Capture Delay
        /// </summary>
        /// <param name="delay">Capture delay in [Tc=40.6nsec] resolution, the waiting time after a trigger has
        /// fired and the data is captured / acquired</param>
        void ConfigureCaptureDelay(UInt32 delay);

        /// <summary>
        /// Retrieves the Capture Delay configuration
        /// </summary>
        /// <returns>Capture delay in [Tc=40.6nsec] resolution, the waiting time after a trigger has
        /// fired and the data is captured / acquired</returns>
        UInt32 GetCaptureDelay();

        /// <summary>
        /// Configures the Capture Channel(analysis filter)
        /// </summary>
        /// <param name="channel">"18.75k", "1M25", "5M", "10M", "15M"</param>
        void ConfigureCaptureChannel(string channel);

        /// <summary>
        /// Retrieves the Capture Channel(analysis filter) configuration
        /// </summary>
        /// <returns>Value to indicate the analysis filter</returns>
        string GetCaptureChannel();

        #endregion

        #region External Trigggers

        /// <summary>
        /// Configures an External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="triggerMask">Set the event mask of the selected external trigger</param>
        /// <param name="cellMask">Set the cell mask of the selected external trigger</param>
        void ConfigureExternalTrigger(int id, int triggerMask, int cellMask);

        /// <summary>
        /// Configures the trigger mode of the External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="TriggerMode">Mode of the selected external trigger</param>
        void SetModeExternalTrigger(int id, TriggerMode TriggerMode);

        /// <summary>
        /// Configures the delay of the External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="delay">=Defines the delay for the Capture. One xTC corresponds to 40.6 ns</param>
        void SetDelayExternalTrigger(int id, int delay);

        /// <summary>
        /// Configures the width of the External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="width">=Defines the width of the Capture. One xTC corresponds to 40.6 ns</param>
        void SetWidthExternalTrigger(int id, int width);

        /// <summary>
        /// Configures the state of the External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="state">true: Activate.  
        ///                     false: Deactivate.
        /// </param>
        void SetStateExternalTrigger(int id, bool state);

        /// <summary>
        /// Configures the Power Based External Capture
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="power">Trigger level</param>
        void ConfigurePowerBasedExternalTrigger(int id, double power);

        /// <summary>
        /// Configures the EVM Based External Capture
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="evm">Trigger start level [0=effectively, 92=29%, 93=31%, 94=34%, 95=36%, 96=39%]</param>
        void ConfigureEVMBasedExternalTrigger(int id, double evm);

        /// <summary>
        /// Configures the Channel of the External trigger
        /// </summary>
        /// <param name="trigger">Identification number of External trigger[0..15]. Maximum 16</param>
        /// <param name="channel">Accepted Inputs: "18.75k", "1M25", "5M", "10M", "15M"</param>
        void ConfigureChannelExternalTrigger(int trigger, string channel);

        /// <summary>
        /// Reset the configuration parameters of the External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        void ResetExternalTrigger(int id);

        #region Read-back interfaces

        /// <summary>
        /// Returns the configuration of the selected External trigger
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        string GetInfoExternalTrigger(int id);

        /// <summary>
        /// Returns if the selected External capture is configured
        /// </summary>
        /// <param name="id">Identification number of External trigger[0..15]. Maximum 16</param>
        bool IsExternalTriggerConfigured(int id);

        #endregion

        #endregion
    }
}
