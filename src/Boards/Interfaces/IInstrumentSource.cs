using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Signal source contract that adds AWG file loading and playback to IInstrumentUECal.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentSource : IInstrumentUECal
    {
        #region AWG

        /// <summary>
        /// Load the .awg file
        /// </summary>
        /// <param name="fileName">Complete path of the file</param>
        void LoadAwgFile(string fileName);

        /// <summary>
        /// Set the sample frequency for the AWG
        /// </summary>
        /// <param name="awgSamplingFreq">Sample frenquency</param>
        void SetAwgSampleFrequency(SeqSamplingFrequency awgSamplingFreq);

        /// <summary>
        /// Set the play mode for the AWG
        /// </summary>
        /// <param name="mode"><see cref="SequencePlayMode"/></param>
        void SetAwgPlayMode(SequencePlayMode mode);
        #endregion
    }
}
