/*
 * Extends the transmit generator contract with per-channel waveform playback. A signal is loaded
 * from a MemoryStream and can be unloaded, and trigger, timer, play mode, sample frequency,
 * back-off and frequency offset are set per channel. ChangeTriggerMode switches the trigger
 * between TrigSource values. The subscribe and unsubscribe calls pair with the PowerChanged event.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using System.IO;


namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface IAwgGen : ITxGenerator, IGenerator
    {
        AwgSignal GetAwgSignalConfiguration(int channel);

        void UnloadSignal(int channel);
        /// <summary>
        /// The setter takes no channel argument, so any channel selection has to travel inside the
        /// AwgTrigger value, whereas the getter is keyed by channel.
        /// </summary>
        void SetAwgTrigger(AwgTrigger awgTriggers);
        AwgTrigger GetAwgTrigger(int channel);

        void ChangeTriggerMode(Int32 channel, TrigSource type);

        void ChangeTriggerTimer(int channel, TimeCounter time);

        void SetTechnologyPacketSamplePeriod(int channel, int packetPeriod, int samplePeriod);

        /// <summary>
        /// Returns both periods through out parameters, mirroring SetTechnologyPacketSamplePeriod.
        /// </summary>
        void GetTechnologyPacketSamplePeriod(int channel, out int packetPeriod, out int samplePeriod);


        void SetPlaymode(int channel, PlayMode setplaymode, bool state);
        void SetBackOff(int channel, Double backoff);
        void SetFrequencyOffset(int channel, double freqOffset);
        void LoadSignal(int channel, MemoryStream signalToLoad);
        TimeCounter GetTimerConfiguration(int channel);
        void SetSampleFrequency(int channel, SamplingFrequency fs);
        void SetAwgMode(int channel, AwgMode setplaymode, bool state);
        void SetAwgState(int channel, Boolean state);

        void SubscribesToPowerAdjustedChange();

        void UnsubscribesToPowerAdjustedChange();

        event EventHandler<Int32> PowerChanged;
    }
}
