using System;
using System.Numerics;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Noise generator contract. StubGngInstrument implements it through IInstrumentGng2.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentGng : IInstrumentBase
    {
        #region Events

        /// <summary>
        /// StubGngInstrument declares this event but never raises it.
        /// </summary>
        event EventHandler<int> PowerAdjusted;

        event EventHandler BoardDisconnected;

        #endregion

        #region Noise signal
        /// <summary>
        /// Set mapping between channel and connector.
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <param name="channel">Channel ID</param>
        void SetMapping(int channel, int antennaConnector);

        /// <summary>
        /// Get mapping between channel and connector.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Connector ID</returns>
        int GetMapping(int channel);

        /// <summary>
        /// Turn the noise on/off.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="b">true-on,false-off</param>
        void SetState(int channel, bool b);

        /// <summary>
        /// Get on/off state for the noise.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>real-on,false-off</returns>
        bool GetState(int channel);

        /// <summary>
        /// Set the covariance matrix
        /// </summary>
        /// <param name="correlation">A matrix of 2*N*N (double) where N number of connectors.</param>
        void SetCovarianceMatrix(Complex[,] correlation);

        /// <summary>
        /// Get the actual covariance matrix.
        /// </summary>
        /// <returns>A matrix of 2*N*N (double) where N number of connectors.</returns>
        Complex[,] GetCovarianceMatrix();

        /// <summary>
        /// Set the bandwidth
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="bandwidth">Bandwidth(Hz).</param>
        void SetBandwidth(int channel, double bandwidth);

        /// <summary>
        /// Gets the current bandwidth.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Bandwidth(Hz)</returns>
        double GetCurrentBandwidth(int channel);

        /// <summary>
        /// Get the maximum bandwidth that channel supports
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Bandwidth(Hz).</returns>
        double GetMaxBandwidth(int channel);

        /// <summary>
        /// Get the minimum bandwidth that channel supports
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Bandwidth(Hz).</returns>
        double GetMinBandwidth(int channel);

        /// <summary>
        /// Set the noise frequency offset.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="freq">Frequency offset(Hz).</param>
        void SetFrequencyOffset(int channel, double freq);

        /// <summary>
        /// Get the noise frequency offset.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency offset(Hz).</returns>
        double GetFrequencyOffset(int channel);

        /// <summary>
        /// Get the maximum frequency offset.
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns> Frequency offset(Hz).</returns>
        double GetMaxFrequencyOffset(int channel);

        /// <summary>
        /// Get the minimum frequency offset. 
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns> Frequency offset(Hz).</returns>
        double GetMinFrequencyOffset(int channel);

        /// <summary>
        /// Set the cycle delay for a certain channel
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="cDelay">Cycle delay (PCG samples)</param>
        void SetPNoiseCDelay(int channel, int cDelay);

        /// <summary>
        /// Get the cycle delay for a certain channel
        /// </summary>
        /// <param name="channel">CHannel ID</param>
        /// <returns>Cycle delay(PCG samples)</returns>
        int GetPNoiseCDelay(int channel);

        /// <summary>
        /// Load PNoise Data
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="uri">FTP File location where the packet data is stored</param>
        void LoadPNoiseTextFile(int channel, string uri);

        /// <summary>
        /// Set the restart period of the pnoise file
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="restartPeriod">Restart period for the PNoise (UE Cal algorithm sample PCG).</param>
        void SetPNoiseRestartPeriod(int channel, int restartPeriod);

        /// <summary>
        /// Get the restart period of the pnoise file
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Restart period in samples</returns>
        int GetRestartPeriod(int channel);

        /// <summary>
        /// Set the starting point of pnoise file
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="systemTime">System counter (500MHz PCG samples)</param>
        void SetPNoiseSystemCounter(int channel, long systemTime);

        /// <summary>
        /// Get the starting point of pnoise file
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>System counter.</returns>
        long GetPNoiseSystemTime(int channel);

        /// <summary>
        /// Set the technology specific timer for PNoise streamer
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packet">Number of packets between two consecutive trigger events</param>
        /// <param name="sample">Number of samples between two consecutive trigger events</param>
        /// <returns>The fame count from the starting time of the IQ</returns>
        void SetPNoiseTechnologyTimer(int channel, int packet, int sample);

        /// <summary>
        ///  Get the technology specific timer for PNoise streamer
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="packet">Number of packets between two consecutive trigger events</param>
        /// <param name="sample">Number of samples between two consecutive trigger events</param>
        /// <returns>The fame count from the starting time of the IQ</returns>
        void GetPNoiseTechnologyTimer(int channel, out int packet, out int sample);

        #endregion

        #region Noise power
        //Set the power spectral density of the desired impairment power
        /// <summary>
        /// Set the noise PSD
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="PsdDbm">PSD(dBm/Hz)</param>
        void SetRfPsd(int channel, double PsdDbm);

        /// <summary>
        /// Get the configured noise PSD
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>The PSD Configured (dBm/Hz)</returns>
        double GetRfPsd(int channel);

        /// <summary>
        /// Get the actual noise PSD
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>The PSD programmed (dBm/Hz)</returns>
        double GetActualRfPsd(int channel);

        /// <summary>
        /// Get the maximum noise PSD
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>The Maximum PSD</returns>
        double GetMaxRfPsd(int channel);

        /// <summary>
        /// Get the minimum noise PSD
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>The Minimum PSD</returns>
        double GetMinRfPsd(int channel);

        /// <summary>
        /// Set the chanel type and source signal
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="type"><see cref="GngType"/></param>
        void SetGngChannelType(int channel, GngType type);

        /// <summary>
        /// Read the used source signal
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns><see cref="GngType"/></returns>
        GngType GetGngChannelType(int channel);
        #endregion
    }
}
