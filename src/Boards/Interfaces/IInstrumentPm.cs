/*
 * Declares a power meter board's contract: a disconnect event, a per-channel power measurement,
 * and setters with matching getters for averaging windows, expected input power, frequency, RF
 * frequency, length, state and connector mapping. Averaging count, frequency and length also have
 * board-wide setters beside the per-channel ones.
 */
using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IInstrumentPm : IInstrumentBase
    {
        /// <summary>
        /// Power Meter Receiver initiation function
        /// </summary>
        event EventHandler BoardDisconnected;
        double MeasurePower( int channel );
        void PowerAverageCount( int windows );
        void PowerChannelAverageCount( int channel, int windows );
        void PowerChannelEIP( int channel, double eip );
        double GetPowerChannelEIP( int channel );
        void PowerChannelFrequency( int channel, double freq );
        void PowerChannelLength( int channel, int length );
        /// <summary>
        /// Assigns an antenna connector to a channel, and GetMapping reads it back for the same
        /// channel.
        /// </summary>
        void SetMapping( int channel, int antennaconnector );
        int GetMapping( int channel );
        void PowerChannelRFFreq( int channel, double freq );
        double GetPowerChannelRFFreq( int channel );
        void PowerChannelState( int channel, bool state );
        bool GetPowerChannelState( int channel );
        void PowerFrequency( double freq );
        double GetPowerChannelFrequency( int channel );
        void PowerLength( double length );
        int GetPowerChannelLength( int channel );
        double GetChannelGain( int channel );
    }
}
