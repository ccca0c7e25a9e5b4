using Keysight.Uxm.Platform.Boards.Interfaces;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Contract for the channel emulator. The file must be loaded with LoadFile before the Doppler,
    /// gain and matrix calls can be used.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentFading : IInstrumentBase
	{
        #region Fading

        #region File/Task control

        /// <summary>
        /// Loads the fading file into the channel emulator.
        /// </summary>
        /// <param name="ftpFile">The FTP server address to the fading profile file which is written in XML syntax</param>
        /// <exception cref="CCLAPICode.DirectoryNotFound">FTP file not found</exception>
        /// <exception cref="OperationFailedException">File not supported</exception>
        void LoadFile( string ftpFile );

        /// <summary>
        /// Starts the fading emulation.
        /// </summary>
        void StartEmulation();

        /// <summary>
        /// Stops the fading emulation.
        /// </summary>
        void StopEmulation();

        /// <summary>
        /// Pause the fading emulation.
        /// </summary>
        void PauseEmulation();

        /// <summary>
        /// Return the emulation state ( Stop. Start and Pause )
        /// </summary>
        string GetEmulationState();

        #endregion

        #region Doppler
        /// <summary>
        /// Defines the frequency of Doppler 
        /// </summary>
        /// <param name="frequency">The Doppler frequency [Hz] </param>
        /// <exception cref="OperationFailedException">Operation is no supported</exception>
        /// <exception cref="IxlevikException">The instrument is not ready to work with the fading profile</exception>
        void SetDopplerFrequency( double frequency );

        /// <summary>
        /// Reads the frequency of Doppler
        /// </summary>
        /// <returns>The frequency value of Doppler </returns>
        /// <exception cref="IxlevikException">The instrument is not ready to work with the fading profile</exception>
        double GetDopplerFrequency();
        #endregion

        #region Static 
        /// <summary>
        /// Sets one entry of the static matrix as a complex value, given as its real and imaginary
        /// parts, for a pair of input and output streams.
        /// </summary>
        void SetStaticMatrix( double input, double output, double real, double imag );

        /// <summary>
        /// Gets the emulation gain in the pipe between input and output signals
        /// </summary>
        /// <param name="inputStream">The input signal</param>
        /// <param name="outputStream">The output signal</param>
        /// <returns>The value of emulation gain</returns>
        /// <exception cref="OperationFailedException">Invalid input mapping</exception>
        /// <exception cref="IxlevikException">The instrument is not ready to work with the fading profile</exception>
        double GetEmulationGains( int inputStream, int outputStream );

        /// <summary>
        /// Gets the maximum gain in the pipe between input and output signals
        /// </summary>
        /// <param name="inputStream">The input signal</param>
        /// <param name="outputStream">The output signal</param>
        /// <returns>The value of the maximum emulation gain</returns>
        /// <exception cref="OperationFailedException">Invalid input mapping</exception>
        /// <exception cref="IxlevikException">The instrument is not ready to work with the fading profile</exception>
        double GetEmulationMaxGains( int inputStream, int outputStream );

        #endregion

        #region Mapping

        /// <summary>
        /// Defines the inputEmulation that will be used with the given inputL1Stream
        /// </summary>
        /// <param name="inputL1Stream">L1 input streams: 0..15</param>
        /// <param name="inputEmulation">Emulation input streams: 0..15</param>
        void SetInputMapping( int inputL1Stream, int inputEmulation );

        /// <summary>
        /// Returns the input Emulation associated with given input L1 stream
        /// </summary>
        /// <param name="inputL1Stream">L1 input stream: 0..15</param>
        /// <returns>Emulation Input Stream: 0..15</returns>
        int GetInputMapping( int inputL1Stream );

        /// <summary>
        /// Returns the L1 output streams associated with the given input L1 stream
        /// </summary>
        /// <param name="inputL1Stream">Input L1 stream: 0..15</param>
        /// <returns>List of output streams from where L1 inputL1Stream is connected</returns>
        int[] GetOutputMapping( int inputL1Stream );

        /// <summary>
        /// Clears the MIMO matrix
        /// </summary>
        void SetZeroMatrix();

        /// <summary>
        /// Initialize the MIMO matrix for a 1-1 connection
        /// </summary>
        void SetIdentityMatrix();

        /// <summary>
        /// The MIMO matrix will be updated. The new configurations will
        /// be applied in the RFIC.
        /// </summary>
        void ApplyMatrix();

        #endregion

        #endregion
    }
}
