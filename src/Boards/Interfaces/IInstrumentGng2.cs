using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Adds the RF centre frequency and the packet timer period to the noise generator contract.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentGng2 : IInstrumentGng, IInstrumentStatus
    {
        #region Noise signal

        /// <summary>
        /// Set the center frequency of the source noise
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="RfFrequency">Frequency (Hz).</param>
        void SetRfFrequency(int channel, double RfFrequency);

        /// <summary>
        /// Get the center frequency of the source noise
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz).</returns>
        double GetRfFrequency(int channel);

        /// <summary>
        /// Defines the packet and sample periodicity of the packet timer trigger
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packet">Packets (0..2^27-1)</param>
        /// <param name="sample">Sample (0..8000)</param>
        void SetTPeriod(int channel, int packet, int sample);

        /// <summary>
        /// Gets the packet and sample periodicity of the packet timer trigger
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packet">Packets (0..2^27-1)</param>
        /// <param name="sample">Sample (0..8000)</param>
        void GetTPeriod(int channel, out int packetPeriod, out int samplePeriod);
        #endregion
    }
}
