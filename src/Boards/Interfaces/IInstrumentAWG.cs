using System;
using System.Numerics;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// IQstreamer interface extension for Generation of Complex Complex I/Q and Frequency resp.Instruments
    /// </summary>
    public interface IInstrumentAWG : IInstrumentBase, IInstrumentStatus
    {
        /// <summary>
        /// Board-level events that every AWG implementation must expose.
        /// </summary>
        event EventHandler<int> PowerAdjusted;

        event EventHandler BoardDisconnected;
    }

    /// <summary>
    /// IQstreamer interface extension for Generation of Complex Complex I/Q and Frequency resp.Instruments
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IInstrumentAWG2 : IInstrumentAWG
    {
        #region Mapping

        /// <summary>
        /// Set mapping between channel and connector.
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <param name="channel">Channel ID</param>
        void SetMapping(int channel, int[] connector);

        /// <summary>
        /// Get mapping between channel and connector.
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <returns>Channel ID</returns>
        int GetMapping(int channel);

        #endregion

        #region CW mode

        /// <summary>
        /// Turn CW on/off
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="state">true - On, false - Off</param>
        void SetState(int channel, bool state);

        /// <summary>
        /// Get on/off state for CW
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>true - On, false - Off</returns>
        bool GetState(int channel);

        /// <summary>
        /// Configure CW frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="frequency">Frequency (Hz)</param>
        void SetFrequencyOffset(int channel, double frequency);

        /// <summary>
        /// Get CW frequency offset
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetFrequencyOffset(int channel);

        /// <summary>
        /// Configure RF frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="rfFrequency">Frequency (Hz)</param>
        void SetRfFrequency(int channel, double rfFrequency);

        /// <summary>
        /// Get RF frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetRfFrequency(int channel);

        /// <summary>
        /// Configure channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="power">Power (dBm)</param>
        void SetPower(int channel, double power);

        /// <summary>
        /// Get configured channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetPower(int channel);

        /// <summary>
        /// Get actual channel Power
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetActualPower(int channel);

        /// <summary>
        /// Get the maximum allowed Power for the channel with respect to the configured backoff 
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetMaxPower(int channel);

        /// <summary>
        /// Get the minimum allowed Power for the channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Power (dBm)</returns>
        double GetMinPower(int channel);

        /// <summary>
        /// Set Backoff
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="backoff">Backoff (dBr)</param>
        void SetBackoff(int channel, double backoff);

        /// <summary>
        /// Get Backoff
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Backoff (dBr)</returns>
        double GetBackoff(int channel);

        #region File control

        /// <summary>
        /// Load file for a specific channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="ftpUri">File URI</param>
        void LoadSignal(int channel, string fileUri);

        /// <summary>
        /// Check if signals are load in the AWG.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Load/Unload state</returns>
        bool isSignalLoaded(int channel);

        /// <summary>
        /// Get file name which is assigned to the channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>File URI</returns>
        string GetSignalLoadedFile(int channel);

        /// <summary>
        /// Frees the signal that LoadSignal attached to the channel.
        /// </summary>
        void UnloadSignal(int channel);

        /// <summary>
        /// Set playback mode for files stored in the arbitrary waveform generator.
        /// </summary>
        /// <param name="chann">Channel ID</param>
        /// <param name="mode">Mode</param>
        void SetPlayMode(int channel, AwgPlayMode mode);

        /// <summary>
        /// Read the playback mode for a file stored in the arbitrary waveform generator.
        /// </summary>
        /// <param name="chann">Channel ID</param>
        /// <returns><see cref="AwgPlayMode"/></returns>
        AwgPlayMode GetPlayMode(int channel);

        /// <summary>
        /// Set the stream mode of a specific channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="mode">AwgStreamMode</param>
        void SetMode(int channel, AwgStreamMode mode);

        /// <summary>
        /// Get the stream mode of a specific channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>AwgStreamMode</returns>
        AwgStreamMode GetMode(int channel);
        #endregion

        #region Trigger and Timers

        /// <summary>
        /// Configure trigger source. 
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="trigSource"><see cref="TrigSource"/></param>
        void SetTriggerSource(int channel, TrigSource trigSource);

        /// <summary>
        /// Read the used trigger source.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns><see cref="TrigSource"/></returns>
        TrigSource GetTriggerSource(int channel);

        /// <summary>
        /// Configure the sample and packet counters of the trigger, respective to the configured sample and packet frames.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="sampleCounter">Sample counter</param>
        /// <param name="packetCounter">Packet counter</param>
        void SetTriggerSamplePacketCounters(int channel, uint sampleCounter, uint packetCounter);

        /// <summary>
        /// Configure the sample counter of the trigger, respective to the configured sample frame.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="sampleCounter">Sample counter</param>
        void SetTriggerSampleCounters(int channel, uint sampleCounter);

        /// <summary>
        /// Configure the system counter of the trigger, respective to the configured system frame.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="systemCounter">System counter</param>
        void SetTriggerSystemCounter(int channel, ulong systemCounter);

        /// <summary>
        /// Configure partition size, packet and sample counters of the trigger, respective to the configured partition size and packet/sample partition.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="partitionSize">Partition size</param>
        /// <param name="packet">Packet counter</param>
        /// <param name="sample">Sample counter</param>
        void SetTriggerPsPartitionCounters(int channel, uint partitionSize, uint packet, uint sample);

        /// <summary>
        /// Read the trigger timer.
        /// Timer could be: 
        ///     - Packet/Sample counter.
        ///     - Sample counter.
        ///     - System counter.
        ///     - Partitioned packet/sample counter.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        string[] GetTriggerTimer(int channel);


        /// <summary>
        /// Configure the packet and sample periodicity for Technonology specific timer.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packetPeriod">Packets</param>
        /// <param name="samplePeriod">Samples</param>
        void SetTechnologyPeriod(int channel, int packetPeriod, int samplePeriod);

        /// <summary>
        /// Read the configured packet and sample periodicity for Technonology specific timer.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packetPeriod">Packets</param>
        /// <param name="samplePeriod">Samples</param>
        void GetTechnologyPeriod(int channel, out int packetPeriod, out int samplePeriod);
        #endregion

        #region Sample Frequency
        /// <summary>
        /// Get AWG Sample Frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns><see cref="AwgSamplingFrequency"/></returns>
        AwgSamplingFrequency GetSampleFrequency(int channel);

        /// <summary>
        /// Set AWG Sample Frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="fs"><see cref="AwgSamplingFrequency"/></param>
        void SetSampleFrequency(int channel, AwgSamplingFrequency fs);
        #endregion
        #endregion
    };
}
