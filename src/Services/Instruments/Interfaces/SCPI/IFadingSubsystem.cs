/*
 * Declares the fading handlers. Every one takes an integer unit id except the parameterless Reset.
 * The file and Doppler queries answer as strings, while IsFadingEnabled answers as a bool.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the fading (FADing, SYSTem:FADing) SCPI commands, one method per command or query.
    /// </summary>
    public interface IFadingSubsystem
    {
        void LoadFileCmd(int unitId, string filePath);
        bool IsFadingEnabled(int unitId);
        string LoadFileQuery(int unitId);
        void StartEmulationCmd(int unitId);
        void StopEmulationCmd(int unitId);
        void PauseEmulationCmd(int unitId);
        void DopplerFrequencyCmd(int unitId, double frequency);
        string DopplerFrequencyQuery(int unitId);
        /// <summary>
        /// Sets one complex element per call, with the real and imaginary parts given separately,
        /// at the input and output passed as doubles.
        /// </summary>
        void SetStaticMatrixCmd(int unitId, double input, double output, double real, double imag);
        void Reset();
        void Reset(int unitId);
        void SetZeroMatrixCmd(int unitId);
        void SetIdentityMatrixCmd(int unitId);
        void ApplySMatrixCmd(int unitId);
        void ConfigureEmulationCmd(int unitId, string cellIds, string models, string correlation, double DopplerFreq);
        string EmulationStateQuery(int unitId);
    }
}
