/*
 * Contract for receive-side capture. Channels are enabled with ChannelProperties, then linked,
 * mapped and triggered. Captures start with Initiate and stop with Abort, either per channel or
 * for all, and FetchData returns the CaptureData for a given Signal. Trigger timing is either
 * periodic, from packet, sample and activation values, or a single event at a 64-bit system
 * counter. CaptureReady, with an Int32 payload, pairs with the subscribe and unsubscribe calls.
 */
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using ConnectorId = Keysight.Uxm.Platform.Services.Instruments.Model.Interface.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    public interface IDaqGenerator : IRxGenerator, IGenerator
    {
        ConnectorId GetMapping(int channel);

        ChannelConfig GetChannelConfig(int channel);

        void Initiate(int channel);

        void Initiate();

        /// <summary>
        /// This overload also passes a FormatTechnology for the capture being started.
        /// </summary>
        void Initiate(int channelId, FormatTechnology technology);

        void Abort(int channel);

        void Abort();

        void ConfigureCaptureDelay(int delay);

        int GetCaptureDelay();

        /// <summary>
        /// Sets a period for packet and sample 
        /// </summary>
        /// <param name="technologyCounters">packet and sample periods</param>
        void SetChannelTechnologyPeriod(TechnologyCounters technologyCounters);

        TechnologyCounters GetChannelTechnologyPeriod(int channel);

        /// <summary>
        /// Enables the channel.
        /// </summary>
        /// <param name="daqProperties"></param>
        void EnableChannel(ChannelProperties daqProperties);

        ChannelProperties GetChannelProperties(int channel);

        /// <summary>
        /// Disables the channel.
        /// </summary>
        /// <param name="channels">Channel number.</param>
        void DisableChannel(int channels);

        /// <summary>
        /// Configures the link.
        /// </summary>
        void ConfigureLink(ChannelLink link);

        /// <summary>
        /// Disables the link.
        /// </summary>
        /// <param name="channels">Channel number.</param>
        void DisableLink(int channels);
        #region Trigger

        void ConfigureTrigger(DaqTrigger trigger);

        DaqTrigger GetTriggerConfig(int channel);

        CaptureData FetchData(Signal daqSignal);

        bool IsChannelDisabled(int c);

        void SetTriggerCaptureArmDelay(Int32 channel, Double armDelay);

        void SetTriggerCaptureDelay(Int32 channel, Double delay);

        void SetTriggerCapturePretrigger(Int32 channel, Double pretrigger);

        /// <summary>
        /// Takes the same DaqTrigger type that ConfigureTrigger accepts, but keyed by an explicit
        /// channel.
        /// </summary>
        void SetTriggerSource(Int32 channel, DaqTrigger source);

        void SetPeriodicTriggerConfig(Int32 channel, Int32 packet, Int32 sample, Int32 activation);

        /// <summary>
        /// Returns the three values given to SetPeriodicTriggerConfig through out parameters.
        /// </summary>
        void GetPeriodicTriggerConfig(Int32 channel, out Int32 packet, out Int32 sample, out Int32 activation);

        void SetSingleEventTriggerConfig(Int32 channel, Int64 systemCounter);

        Int64 GetSingleEventTriggerConfig(Int32 channel);

        #endregion Trigger

        void SubscribesToOnCaptureReady();

        void UnsubscribesToOnCaptureReady();

        event EventHandler<Int32> CaptureReady;
    }
}
