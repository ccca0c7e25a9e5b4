using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Extends IInstrumentRF with per-connector control of frequency, gain and front end.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentRf2 : IInstrumentRF, IInstrumentBase
    {
        /// <summary>
        /// Sets the spectrum inversion
        /// </summary>
        /// <param name="connId"></param>
        /// <param name="inversion"></param>
        void SetSpectrumInversion( int connId, bool inversion );

        /// <summary>
        /// Returns the spectrum inversion
        /// </summary>
        /// <param name="connId">The connctor ID</param>
        /// <returns></returns>
        bool GetSpectrumInversion( int connId );

        /// <summary>
        /// Sets the output frequency in Hz, based on the selected path
        /// </summary>
        /// <param name="connId">The connctor ID</param>
        /// <param name="freq">The frequency</param>
        /// <param name="path">The freqeuncy path that is used for the connector</param>
        void SetOuputFreqRaw( uint connId, double Freq, FrequencyPath path );
        /// <summary>
        /// Returns the frequency through an out parameter.
        /// </summary>
        void GetOutputFreq( uint connId, out double freq );
        /// <summary>
        /// Reads the output gain of a connector. SetOutputGain sets it.
        /// </summary>
        double GetOutputGain( uint connId );

        /// <summary>
        /// Defines the output gain 
        /// </summary>
        /// <param name="connId">The connctor ID</param>
        /// <param name="value">The output gain</param>
        void SetOutputGain( uint connId, double value );
        /// <summary>
        /// Returns, through out parameters, the same three values that SetInputRfbConfig sets.
        /// </summary>
        void GetInputRfbConfig( uint connId, out double att, out Bandwidth bw, out FrequencyPath path );

        /// <summary>
        /// Sets the input configuration
        /// </summary>
        /// <param name="connId">The connector ID</param>
        /// <param name="att">The relative attenuation for the input</param>
        /// <param name="bw">The input bandwidth</param>
        /// <param name="path">The frequency path used for the connector</param>
        void SetInputRfbConfig( uint connId, double att, Bandwidth bw, FrequencyPath path );
        /// <summary>
        /// Sets the input frequency for a connector on the given frequency path.
        /// </summary>
        void SetInputFreqRaw( uint connId, double freq, FrequencyPath path );
        /// <summary>
        /// Reads the expected input power that SetExpectedInputPower sets.
        /// </summary>
        double GetExpectedInputPower( uint adcId );

        /// <summary>
        /// Defines the expected input power 
        /// </summary>
        /// <param name="adcId">The connector ID</param>
        /// <param name="value">The expected input power value</param>
        void SetExpectedInputPower( uint adcId, double value );
        /// <summary>
        /// Chooses how a downlink connector is used, as loopback, RF port or Atc.
        /// </summary>
        void SetOutputRfioAntennaDlConfig( uint connectorId, AntennaMode mode );
        AntennaMode GetOutputRfioAntennaDlConfig( uint connectorId );
        /// <summary>
        /// Sets the output mode and two power paths of a front end. GetOutputRfioFeConfig reads
        /// them back.
        /// </summary>
        void SetOutputRfioFeConfig( uint frontEndId, TxFrontEndOutputMode mode, PowerPath p1, PowerPath p2 );
        void GetOutputRfioFeConfig( uint frontEndId, out TxFrontEndOutputMode mode, out PowerPath p1, out PowerPath p2 );

        /// <summary>
        /// Returns external oscillator status
        /// </summary>
        bool OscillatorStatus { get; }


        /// <summary>
        /// Performs a full configuration of the path between a DAC and the RF connector
        /// </summary>
        /// <param name="rxFrontEndId">The front end ID</param>
        /// <param name="path">The frequency path to be used</param>
        /// <param name="att1">The attenuation of the attenuator 1</param>
        /// <param name="att2">The attenuation of the attenuator 2</param>
        /// <param name="att3">The attenuation of the attenuator 3</param>
        void SetInputRfioFrontEndConfig( uint rxFrontEndId, PowerPath path, double att1, double att2, double att3 = 0 );

        /// <summary>
        /// Reads the Input Rfio configuration
        /// </summary>
        /// <param name="rxFrontEndId">The front end ID</param>
        /// <param name="path">The frequency path to be returned</param>
        /// <param name="att1">The attenuation of the attenuator 1 to be returned</param>
        /// <param name="att2">The attenuation of the attenuator 2 to be returned</param>
        /// <param name="att3">The attenuation of the attenuator 3 to be returned</param>
        void GetInputRfioFrontEndConfig( uint rxFrontEndId, out PowerPath path, out double att1, out double att2, out double att3 );

        /// <summary>
        /// Configures the Output Rfio connector to operate on Rx or Tx.
        /// </summary>
        /// <param name="connectorId">The connector Id [[0..6]</param>
        /// <param name="b">If <c>True</c> the connector operates in receive mode, otherwise in transmit mode.</param>
        void SetInputRfioConnectorConfig( uint connectorId, bool b );

        /// <summary>
        /// Reads the Rx/Tx state of a Rfio connector
        /// </summary>
        /// <param name="connectorId"></param>
        /// <returns></returns>
        bool GetInputRfioConnectorConfig( uint connectorId );

        #region RFB
        /// <summary>
        /// Reads the amplifier status for a DAC.
        /// </summary>
        bool GetOuputRfbAmplifierStatus( uint dacId );
        void SetOutputRfbConfig( uint dacId, double att1, double att2, double att3, FrequencyPath path );
        void GetOutputRfbConfig( uint dacId, out double att1, out double att2, out double att3, out FrequencyPath path );
        /// <summary>
        /// Reads the input frequency of an ADC through an out parameter.
        /// </summary>
        void GetInputFrequency( uint adcId, out double freq );
        void SetInputFrequencyRaw( uint adcId, double freq, FrequencyPath path );
        double GetOutputDigitalGain( uint dacId );
        void SetOutputDigitalGain( uint dacId, double value );
        #endregion

        /// <summary>
        /// Reads the value set by SetInputRfioConnectorMode.
        /// </summary>
        bool GetInputRfioConnectorMode( uint connectorId );
        void SetInputRfioConnectorMode( uint connectorId, bool value );

        /// <summary>
        /// Hardware version of the RF module.
        /// </summary>
        RfmHardwareVersion RfVersion { get; }

        /// <summary>
        /// Turns the PLLs on or off. The getter returns a frequency together with the state.
        /// </summary>
        void SetPllsPowerState( bool state );
        void GetPllsPowerState( out uint frequency, out bool state );
    }
}
