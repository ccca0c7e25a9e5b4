/*
 * Controls the NR layer-1 board's capture and external-trigger settings over SCPI. Configuration
 * methods turn their arguments into command strings, and getters send queries and parse the
 * replies; Technology is always "NR". Capture thresholds, trigger masks, delay and channel are
 * sent as separate commands, alongside the capture initiate and abort commands.
 * PowControl_SetConfiguration sends per-cell uplink gains and logs a warning with the instrument
 * address when the instrument rejects them.
 */
using Keysight.HiSlip.Client.Instruments;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards
{
    [Obfuscation(Exclude = true)]
    public class InstrumentPpmL1_NR : InstrumentBase, IInstrumentPpmL1
    {
        /// <summary>
        /// Used here only for the warning about a rejected gain command.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("PpmL1_NR");
        public string Technology { get; }
        public InstrumentPpmL1_NR(ISynchronizedInstrument instrument) : base(instrument)
        {
            Technology = "NR";
        }

        public void Abort()
        {
            Instrument.Command("CAPTure:ABORt");
        }

        public void ConfigureEVMBasedCapture(uint EVM)
        {
            Instrument.Command($"CAPTure:EVM:THOLd {EVM}");
        }

        public void ConfigurePowerBasedCapture(double power)
        {
            Instrument.Command(FormattableString.Invariant($"CAPTure:POWer:THOLd {power}"));
        }

        public void ConfigureCaptureTrigger(int triggerMask, int cellMask)
        {
            // The masks are sent in the reverse of the parameter order: triggerMask 3 with
            // cellMask 1 sends "CAPTure:CONFigure 1,3".
            Instrument.Command($"CAPTure:CONFigure {cellMask},{triggerMask}");
        }

        public uint GetEVMBasedCaptureConfiguration()
        {
            return uint.Parse(Instrument.Query("CAPTure:EVM:THOLd?"));
        }

        public double GetPowerBasedCaptureConfiguration()
        {
            return Utils.StringToDouble(Instrument.Query("CAPTure:POWer:THOLd?"));
        }

        public string GetCaptureTriggerConfiguration()
        {
            return Instrument.Query("CAPTure:CONFigure?");
        }

        /// <summary>
        /// The reply is split on commas, spaces and parentheses and must yield exactly two fields.
        /// A nonzero second field means configured, so "(1,3)" returns true. Any other field count
        /// throws IndexOutOfRangeException naming the query and its reply.
        /// </summary>
        public bool IsExternalTriggerConfigured(int id)
        {
            var sep = new char[] { ',', ' ', '(', ')' };
            var inQuery = $"EXTernal:TRIGger{id}:CONFigure?";
            var query = Instrument.Query(inQuery);
            var parsed = query.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (parsed.Length != 2)
                throw new IndexOutOfRangeException($"Query {inQuery} returns {query}");
            if (int.Parse(parsed[1]) != 0)
            {
                return true;
            }
            return false;
        }

        public void Initiate()
        {
            Instrument.Command("CAPTure:INITiate");
        }

        public void ConfigureCaptureDelay(uint delay)
        {
            Instrument.Command($"CAPTure:DELay {delay}");
        }

        public uint GetCaptureDelay()
        {
            var sep = new char[] { '(', ' ', ')' };
            // Only the first field is parsed once parentheses and spaces are stripped, so "(100)"
            // gives 100.
            var date = Instrument.Query("CAPTure:DELay?").Split(sep, StringSplitOptions.RemoveEmptyEntries);
            return uint.Parse(date[0]);
        }

        public void ConfigureCaptureChannel(string channel)
        {
            // The channel text is appended unquoted and unchecked.
            Instrument.Command($"CAPTURE:CHANNel " + channel);
        }

        public string GetCaptureChannel()
        {
            return Instrument.Query("CAPTURE:CHANNel?");
        }
        #region OutputPower 
        public void PowControl_SetConfiguration(int cellId, double[] gains)
        {
            var command = string.Empty;
        
            // Gains are formatted by Utils.DoubleToString(gains, 3) and wrapped in parentheses.
            // For cell 1 the header becomes "RF:UL1:GAIN".
            command = $"RF:UL{cellId}:GAIN ({Utils.DoubleToString(gains, 3)})";
           
            try
            {
                Instrument.Command(command);
            }
            catch (Keysight.HiSlip.Client.Scpi.SCPIException)
            {
                // Logs the instrument address and the full command, then rethrows the
                // SCPIException with its original stack.
                Logger.Warning($"Instrument {Address} rejected command {command}");
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion OutputPower
        #region Triggers
        public void ConfigureExternalTrigger(int id, int triggerMask, int cellMask)
        {
            // The masks are reversed here too: cellMask is sent first and triggerMask second.
            Instrument.Command($"EXTernal:TRIGger{id}:CONFigure {cellMask},{triggerMask}");
        }
        public void SetModeExternalTrigger(int id, TriggerMode TriggerMode)
        {
            // Sends the TriggerMode member's name as text.
            Instrument.Command($"EXTernal:TRIGger{id}:MODe {TriggerMode}");
        }

        public void SetDelayExternalTrigger(int id, int delay)
        {
            Instrument.Command($"EXTernal:TRIGger{id}:DELay {delay}");
        }
        public void SetWidthExternalTrigger(int id, int width)
        {
            Instrument.Command($"EXTernal:TRIGger{id}:WIDth {width}");
        }
        public void SetStateExternalTrigger(int id, bool state)
        {
            // Convert.ToInt32 turns true into 1 and false into 0.
            Instrument.Command($"EXTernal:TRIGger{id}:STAte {Convert.ToInt32(state)}");
        }
        public void ConfigurePowerBasedExternalTrigger(int id, double power)
        {
            Instrument.Command(FormattableString.Invariant($"EXTernal:TRIGger{id}:POWer:THOLd {power}"));
        }
        public void ConfigureEVMBasedExternalTrigger(int id, double evm)
        {
            Instrument.Command(FormattableString.Invariant($"EXTernal:TRIGger{id}:EVM:THOLd {evm}"));
        }
        public void ConfigureChannelExternalTrigger(int id, string channel)
        {
            Instrument.Command($"EXTernal:TRIGger{id}:CHANNel {channel}");
        }

        public void ResetExternalTrigger(int id)
        {
            Instrument.Command($"EXTernal:TRIGger{id}:RESet");
        }
        public string GetInfoExternalTrigger(int id)
        {
            // Returns the raw reply text, unparsed.
            return Instrument.Query($"EXTernal:TRIGger{id}:INFo?");
        }
        #endregion Triggers
    }
}
