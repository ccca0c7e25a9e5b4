using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments;
using System.Linq;

namespace Keysight.Uxm.Platform.Boards
{
    /// <summary>
    /// Wraps the fading emulator board. Every member sends exactly one SCPI command or query and
    /// keeps no local state, so each value read reflects the instrument at the moment of the call.
    /// </summary>
    public class InstrumentFading : InstrumentBase, IInstrumentFading
    {
        /// <summary>
        ///     The associated instrument
        /// </summary>
        public InstrumentFading(ISynchronizedInstrument instrument) : base(instrument)
        {
        }

        /// <summary>
        /// Gets the Doppler frequency in hertz.
        /// </summary>
        /// <returns>Returns the value of the variable.</returns>
        public double GetDopplerFrequency()
        {
            // The reply is parsed as a bare number. A reply with units or several fields would not
            // parse.
            return Utils.StringToDouble(Instrument.Query("EMUL:DOPPler?"));
        }

        /// <summary>
        /// Gets the gain in dB for a specific input and/or output. This value squared is power (in dBm).
        /// </summary>
        /// <param name="inputStream">Input stream number.</param>
        /// <param name="outputStream">Output stream number.</param>
        /// <returns>Returns the value of the variable.</returns>
        public double GetEmulationGains(int inputStream, int outputStream)
        {
            return Utils.StringToDouble(Instrument.Query($"EMUL:GAIN? {inputStream},{outputStream}"));
        }

        /// <summary>
        /// Gets the maximum gain in dB for a specific input and/or output. This value squared is power (in dBm).
        /// </summary>
        /// <param name="inputStream">Input stream number.</param>
        /// <param name="outputStream">Output stream number.</param>
        /// <returns>Returns the value of the variable.</returns>
        public double GetEmulationMaxGains(int inputStream, int outputStream)
        {
            return Utils.StringToDouble(Instrument.Query($"EMUL:GAIN:MAX? {inputStream},{outputStream}"));
        }

        /// <summary>
        /// Gets the route output mapping.
        /// </summary>
        /// <param name="input">Queries the mapping to an output connector for any given input connector.</param>
        /// <returns>Returns the mapping as SCPI reported.</returns>
        public int[] GetOutputMapping(int input)
        {
            // The reply is a comma-separated list, so one input can map to several output
            // connectors. An empty list gives an empty array.
            return Utils.StringToArray(Instrument.Query($"OUTPut:MAPping? {input}"), Utils.StringToInt).ToArray();
        }

        /// <summary>
        /// Sets the L1 stream to input 1 mapping.
        /// </summary>
        /// <param name="inputL1Stream">Input Layer 1 stream.</param>
        /// <param name="inputEmulation">Input Emulation stream.</param>
        public void SetInputMapping(int inputL1Stream, int inputEmulation)
        {
            Instrument.Command($"INPut:MAPping {inputL1Stream},{inputEmulation}");
        }

        /// <summary>
        /// Loads one of the files appearing in the list returned by the [:SOURce<HW>]:GNG<Chan>:FILE:CATalog? query
        /// </summary>
        /// <param name="ftpFile">Selected file from available catalog of emulation (.fad) files</param>
        public void LoadFile(string ftpFile)
        {
            // The name is wrapped in double quotes and sent as it is, with no escaping. A name
            // that itself contains a quote ends the string early.
            Instrument.Command($"EMUL:LOAD \"{ftpFile}\"");
        }

        /// <summary>
        /// Stops emulation. Use the EMUL:GO command to start the emulation process again
        /// </summary>
        public void PauseEmulation()
        {
            Instrument.Command("EMUL:PAUSe");
        }

        /// <summary>
        /// Sets the Doppler frequency.
        /// </summary>
        /// <param name="frequency">The Doppler frequency in hertz.</param>
        public void SetDopplerFrequency(double frequency)
        {
            // The double is formatted with the invariant culture, so 1.5 is always sent as "1.5"
            // whatever the decimal separator of the current culture.
            Instrument.Command(System.FormattableString.Invariant($"EMUL:DOPPler {frequency}"));
        }

        /// <summary>
        /// Applies the static matrix
        /// </summary>
        public void ApplyMatrix()
        {
            // The static matrix entries set through SetStaticMatrix, SetIdentityMatrix or
            // SetZeroMatrix take effect only after this apply command.
            Instrument.Command("EMUL:SMATrix:APPLy");
        }

        /// <summary>
        /// Sets identity static matrix
        /// </summary>
        public void SetIdentityMatrix()
        {
            Instrument.Command("EMUL:SMATrix:IDENtity");
        }

        /// <summary>
        /// Sets static matrix.
        /// </summary>
        /// <param name="input">Current input stream number [1..16].</param>
        /// <param name="output">Current output stream number [1..16].</param>
        /// <param name="real">Real value of <input, output> matrix.</param>
        /// <param name="imag">Imaginary value of <input, output> matrix.</param>
        public void SetStaticMatrix(double input, double output, double real, double imag)
        {
            // Input and output are typed as double, so they are sent as whatever the double
            // formats to. Whole values such as 3 print as "3".
            Instrument.Command(System.FormattableString.Invariant($"EMUL:SMATrix {input},{output},{real},{imag}"));
        }

        /// <summary>
        /// Sets zero static matrix
        /// </summary>
        public void SetZeroMatrix()
        {
            Instrument.Command("EMUL:SMATrix:ZERo");
        }

        /// <summary>
        /// Starts emulation. 
        /// </summary>
        public void StartEmulation()
        {
            Instrument.Command("EMUL:GO");
        }

        /// <summary>
        /// Stops emulation. 
        /// </summary>
        public void StopEmulation()
        {
            Instrument.Command("EMUL:STOP");
        }

        /// <summary>
        /// Gets the L1 stream to input 1 mapping.
        /// </summary>
        /// <returns>Returns the mapping as SCPI reported.</returns>
        public int GetInputMapping(int inputL1Stream)
        {
            return Utils.StringToInt(Instrument.Query($"INPut:MAPping? {inputL1Stream}"));
        }

        /// <summary>
        /// Gets emulation status
        /// </summary>
        /// <returns>String containing status information</returns>
        public string GetEmulationState()
        {
            // The raw reply string is returned unparsed, so callers must handle its format
            // themselves.
            return Instrument.Query("EMUL:STATe?");
        }
    }
}
