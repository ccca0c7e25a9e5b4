using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using System;
using System.IO;
using System.Numerics;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    /// <summary>
    /// GetCovariance and SetCovariance take no channel, unlike the other members.
    /// GetNoiseSystemTime returns long but SetNoiseSystemTime takes int, so only values within
    /// Int32 range can be written back.
    /// </summary>
    public interface IGngGen : ITxGenerator, IGenerator
    {

        /// <summary>
        /// Overload of the inherited GetPowerRange(int) that adds a bandwidth; SetPower takes a
        /// bandwidth as well.
        /// </summary>
        Range<double> GetPowerRange(int channel, double bandwidth);

        /// <summary>
        /// Gets the maximum bandwidth.
        /// </summary>
        double GetMaxBandwidth(int channel);
        /// <summary>
        /// Gets the minimum bandwidth.
        /// </summary>
        double GetMinBandwidth(int channel);

        /// <summary>
        /// Sets the frequency offset.
        /// </summary>
        void SetFrequencyOffset(int channel, double freqOffset);

        /// <summary>
        /// Sets the state.
        /// </summary>
        void SetState(int channel, bool state);

        /// <summary>
        /// Sets the power.
        /// </summary>
        void SetPower(int channel, double power, double bandwidth);

        /// <summary>
        /// Sets the radio frequency.
        /// </summary>
        void SetRfFrequency(int channel, double rfFrequency);

        /// <summary>
        /// Sets the bandwidth.
        /// </summary>
        void SetBandwidth(int channel, double bandwidth);

        /// <summary>
        /// Sets the type .
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <param name="type">Gng Type.</param>
        void SetType(int channel, GngType type);

        /// <summary>
        /// Sets the packet and sample counters.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <param name="packet">The packet to synchronize.</param>
        /// <param name="sample">The sample to synchronize.</param>
        void SetTechPeriod(int channel, int packet, int sample);

        /// <summary>
        /// Gets the packet and sample counters.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <param name="packet">The packet to synchronize.</param>
        /// <param name="sample">The sample to synchronize.</param>
        void GetTechPeriod(int channel, out int packet, out int sample);

        /// <summary>
        /// Gets the Covariance Matrix.
        /// </summary>
        /// <returns>32x32 Complex Matrix.</returns>
        Complex[,] GetCovariance();

        /// <summary>
        /// Sets the Covariance Matrix.
        /// </summary>
        void SetCovariance(Complex[,] covariance);

        /// <summary>
        /// Loads the noise to memory.
        /// </summary>
        void LoadNoiseFile(int chan, System.IO.Stream signalToLoad);

        /// <summary>
        /// Sets the noise compensated delay. Between NG Cell and NG noise signals, it is necesary to compensate how much is the time difference between cell and noise.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="cdelay">delay of the NG noise signals.</param>
        void SetNoiseCDelay(int channel, int cdelay);

        /// <summary>
        /// Gets the noise C delay.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>Compensation delay of NG noise signal.</returns>
        int GetNoiseCDelay(int channel);

        /// <summary>
        /// Sets NG noise signal period.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <param name="speriod">Period time to set on NG noise file.</param>
        void SetNoiseSPeriod(int channel, int speriod);

        /// <summary>
        /// Gets NG noise signal period.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <returns>Period of NG noise signal.</returns>
        int GetNoiseSPeriod(int channel);

        /// <summary>
        /// Gets the NG noise system time.
        /// </summary>
        long GetNoiseSystemTime(int channel);

        /// <summary>
        /// Sets the NG noise system time.
        /// </summary>
        void SetNoiseSystemTime(int channel, int systemTime);

        /// <summary>
        /// Sets NG noise signal play mode. This instrument is not going to handle NG noise triggers,
        /// it is necesary to set "noise signal play" mode in order to not being trigger every sequence time.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="packet">NG noise signal packet counter to generate periodic repeat.</param>
        /// <param name="sample">NG noise signal sample counter to generate periodic repeat.</param>
        void SetNoiseTechPacketSample(int channel, int packet, int sample);

        /// <summary>
        /// Gets the state of NG noise signal play mode.
        /// </summary>
        /// <param name="channel">Channel number.</param>
        /// <param name="packet"> NG noise signal packet counter to generate periodic repeat.</param>
        /// <param name="sample">NG noise signal sample counter to generate periodic repeat.</param>
        void GetNoiseTechPacketSample(int channel, out int packet, out int sample);
        /// <summary>
        /// Subscribes the client to power adjusted change.
        /// </summary>
        void SubscribesToPowerAdjustedChange();
        /// <summary>
        /// Unsubscribes the client to power adjusted change.
        /// </summary>
        void UnsubscribesToPowerAdjustedChange();

        event EventHandler<int> PowerChanged;
    }
}
