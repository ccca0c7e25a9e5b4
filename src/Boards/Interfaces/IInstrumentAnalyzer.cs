namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// IQCapture interface extension for Analysis of Complex I/Q and Frequency resp.Instruments
    /// </summary>
    public interface IInstrumentAnalyzer : IInstrumentUECal
    {
        #region Methods Interface

        /// <summary>
        /// Sets the trigger level to use
        /// </summary>
        /// <param name="level">Trigger level [dBm, 1mW]</param>
        void SetTriggerLevel(double level);

        #region Data sampling

        /// <summary>
        /// Sets the sample frequency to use
        /// </summary>
        /// <param name="fs">Sample frequency</param>
        void SetAcqSampleFrequency(SeqSamplingFrequency fs);

        #endregion

        /// <summary>
        /// Gets the IQCapture used sample frequency
        /// </summary>
        /// <returns>Sample frequency</returns>
        SeqSamplingFrequency GetIqSampleFrequency();

        /// <summary>
        /// Reads of captured data and their gains
        /// </summary>
        /// <param name="iqFtpFile">FTP address of the captured data</param>
        /// <param name="gainFile">FTP address of the captured gain of the front end</param>
        /// <param name="initStep">Index of first step of captured data in list (optional)</param>
        /// <param name="lastStep">Index of last step of captured data in list (optional)</param>
        void Fetch(string iqFtpFile, string gainFile, uint initStep = 0, uint lastStep = 0);

        /// <summary>
        /// Reads of captured power file and their gains
        /// </summary>
        /// <param name="file">FTP address of the captured power file</param>
        /// <param name="initStep">Index of first step of captured data in list (optional)</param>
        /// <param name="lastStep">Index of last step of captured data in list (optional)</param>
        void FetchPower(string file, uint initStep = 0, uint lastStep = 0);

        #endregion

        /// <summary>
        /// Configure the Trigger Level Mode
        /// </summary>
        /// <param name="mode">Trigger level mode</param>
        void SetTriggerLevelMode(TriggerLevelMode mode);

        /// <summary>
        /// Reads the Trigger Level Mode
        /// </summary>
        /// <returns>Trigger level mode</returns>
        TriggerLevelMode GetTriggerLevelMode();

        /// <summary>
        /// Configures the Power Meter parameter
        /// </summary>
        /// <param name="offset">The length in Samples of a measurement offset,
        /// relative to the triggered/current time before data acquisition starts.
        /// A positive value starts the data acquisition in the future
        /// and a negative value in the past</param>
        /// <param name="integrationTime">Power acquisition integration time in micro seconds</param>
        void SetPmParameters(uint offset, uint integrationTime);
    }
}
