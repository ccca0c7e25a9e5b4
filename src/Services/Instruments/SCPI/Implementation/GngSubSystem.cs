/*
 * Exposes SCPI commands and queries that read and write noise-generator settings held in a shared
 * GngModel. Most handlers take the channel index bound to {0} in the mapping pattern, look up that
 * channel with GetTxChannel, and get or set one property on it. The covariance matrix is the
 * exception: it is model-wide and travels as two text lists, one of real parts and one of
 * imaginary parts, which CovarianceCmd parses and CovarianceQuery writes back in the same layout.
 * The only state held here besides the model is the record of noise file paths. NoiseLoad fills
 * that record, so NoiseLoadQuery returns an empty string for a channel until a load on it
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.GNG;
using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;
using NoiseType = Keysight.Uxm.Platform.Boards.Interfaces.GngType;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class GngSubSystem : IGNGSubsystem
    {
        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        protected static System.Diagnostics.TraceSource Logger = TraceManager.Create("GNG");
        /// <summary>
        /// Maps a channel index to the last file path given to NoiseLoad for it. It is filled only
        /// after the file has been read into memory, so a missing or unreadable file leaves the old
        /// entry in place.
        /// </summary>
        private Dictionary<int, string> noiseToLoad;
        private readonly GngModel model;
        /// <summary>
        /// Parentheses count as separators along with commas, so a bracketed list such as
        /// "(1,0,0,1)" splits into bare numbers.
        /// </summary>
        private static readonly char[] separators = new char[] { ',', '(', ')' };

        public GngSubSystem(GngModel gng)
        {
            // A null model fails here at construction, so the handlers can use the model without
            // checking it.
            this.model = gng ?? throw new ArgumentNullException(nameof(gng));
            this.noiseToLoad = new Dictionary<int, string>();
        }

        // Sets the bw of TX
        [ScpiNodeMapping("SOURce:GNG{0}:BWIDth {1}")]
        public void BandwidthCmd(int gngIndex, double bandwidth)
        {
            this.model.GetTxChannel(gngIndex).Bandwidth = bandwidth;
        }

        // Queries the min bw of TX
        [ScpiNodeMapping("SOURce:GNG{0}:BWIDth:MIN?")]
        public double BandwidthhMinQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MinBandwidth;
        }

        // Queries the max bw of TX
        [ScpiNodeMapping("SOURce:GNG{0}:BWIDth:MAX?")]
        public double BandwidthMaxQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MaxBandwidth;
        }

        // Queries the bw of TX
        [ScpiNodeMapping("SOURce:GNG{0}:BWIDth?")]
        public double BandwidthQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).Bandwidth;
        }

        // Sets the Covariance Matrix 
        [ScpiNodeMapping("SOURce:GNG{0}:COVMatrix {1}, {2}")]
        public void CovarianceCmd(string realMatrix, string imagMatrix)
        {
            // RemoveEmptyEntries drops the empty pieces left by the leading "(" and trailing ")".
            // With fewer than four numbers in either list, the indexing below throws
            // IndexOutOfRangeException. Entries beyond the fourth are ignored.
            var realValues = realMatrix.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var imagValues = imagMatrix.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Values fill the 2x2 matrix row by row. For example, real "(1,0,0,1)" and imaginary
            // "(0,0.5,-0.5,0)" give [[1, 0.5i], [-0.5i, 1]]. Invariant-culture parsing means a
            // decimal comma is not accepted, and an unparsable entry throws FormatException before
            // the model is changed.
            this.model.CovarianceMatrix = new Complex[,]
            {
                { new Complex(double.Parse(realValues[0], CultureInfo.InvariantCulture), double.Parse(imagValues[0], CultureInfo.InvariantCulture)), new Complex(double.Parse(realValues[1], CultureInfo.InvariantCulture), double.Parse(imagValues[1], CultureInfo.InvariantCulture))},
                { new Complex(double.Parse(realValues[2], CultureInfo.InvariantCulture), double.Parse(imagValues[2], CultureInfo.InvariantCulture)), new Complex(double.Parse(realValues[3], CultureInfo.InvariantCulture), double.Parse(imagValues[3], CultureInfo.InvariantCulture))}
            };
        }

        // Queries the Covariance Matrix
        [ScpiNodeMapping("SOURce:GNG{0}:COVMatrix?")]
        public string CovarianceQuery()
        {
            var matrix = this.model.CovarianceMatrix;
            string realMatrix = string.Empty;
            string imagMatrix = string.Empty;
            // Walks the matrix row by row for any size, which matches the order CovarianceCmd
            // reads, so a 2x2 result can be sent straight back.
            for (int i = 0; i < matrix.GetLength(0); i++)
            {
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    realMatrix = realMatrix + matrix[i, j].Real.ToString(CultureInfo.InvariantCulture) + ",";
                    imagMatrix = imagMatrix + matrix[i, j].Imaginary.ToString(CultureInfo.InvariantCulture) + ",";
                }
            }

            // Removes the trailing comma from each list. For the identity-like example above, the
            // result is "(1,0,0,1),(0,0.5,-0.5,0)".
            return "(" + realMatrix.TrimEnd(',') + "),(" + imagMatrix.TrimEnd(',') + ")";
        }

        // Sets GNG State
        [ScpiNodeMapping("OUTPut:GNG{0}:STATe {1}")]
        public void GngStateCmd(int gngIndex, int state)
        {
            // Values other than 0 and 1 are logged and dropped without an exception, so the
            // channel keeps its previous state.
            if (state > 1 || state < 0)
            {
                Logger.Warning($"Invalid state value {state}");
                return;
            }

            // After the range check, only 0 (false) or 1 (true) can reach this conversion.
            this.model.GetTxChannel(gngIndex).Enabled = Convert.ToBoolean(state);
        }

        // Queries GNG State
        [ScpiNodeMapping("OUTPut:GNG{0}:STATe?")]
        public int GngStateQuery(int gngIndex)
        {
            // Reports the boolean as the same 0/1 form the command accepts.
            if (this.model.GetTxChannel(gngIndex).Enabled)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        // Sets freq offset of TX
        [ScpiNodeMapping("SOURce:GNG{0}:FREQuency {1}")]
        public void FreqOffsetCmd(int gngIndex, double freqOffset)
        {
            this.model.GetTxChannel(gngIndex).FrequencyOffset = freqOffset;
        }

        // Queries the max freq offset
        [ScpiNodeMapping("SOURce:GNG{0}:FREQuency:MAX?")]
        public double FreqOffsetMaxQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MaxFrequencyOffset;
        }

        // Queries the min freq offset
        [ScpiNodeMapping("SOURce:GNG{0}:FREQuency:MIN?")]
        public double FreqOffsetMinQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MinFrequencyOffset;
        }

        // Queries the freq offset
        [ScpiNodeMapping("SOURce:GNG{0}:FREQuency?")]
        public double FreqOffsetQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).FrequencyOffset;
        }

        // Sets mapping of TX
        [ScpiNodeMapping("OUTPut:GNG{0}:MAPping {1}")]
        public void MappingCmd(int gngIndex, int connector)
        {
            // The enum cast does not check the value, so any integer is stored as a ConnectorId,
            // even one that matches no named member.
            this.model.GetTxChannel(gngIndex).Connector = (ConnectorId)connector;
        }

        // Queries mapping of TX
        [ScpiNodeMapping("OUTPut:GNG{0}:MAPping?")]
        public int MappingQuery(int gngIndex)
        {
            return (int)this.model.GetTxChannel(gngIndex).Connector;
        }

        // Sets Noise CDelay
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:CDELay {1}")]
        public void NoiseCDelay(int gngIndex, int cdelay)
        {
            this.model.GetTxChannel(gngIndex).NoiseCDelay = cdelay;
        }

        // Queries the Noise CDelay
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:CDELay?")]
        public int NoiseCDelayQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).NoiseCDelay;
        }

        // Sets TX Noise File
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:LOAD {1}")]
        public void NoiseLoad(int gngIndex, string filename)
        {
            // Only the two noise-load handlers check the index here. The other handlers rely on
            // whatever GetTxChannel does with the index.
            SCPIUtils.ValidateIndexArgument(gngIndex, 8);

            // Checked before any state changes, so a bad path leaves both the record and the
            // channel unchanged.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException($"File {filename} containing the samples could not be found", filename);
            }

            // The file is copied fully into memory and its handle is closed before the model sees
            // the data.
            var memoryStream = new MemoryStream();
            using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.CopyTo(memoryStream);
            }

            // The path is recorded before LoadPattern runs.
            this.noiseToLoad[gngIndex] = filename;

            this.model.GetTxChannel(gngIndex).LoadPattern(memoryStream);
        }

        // Queries TX Noise File
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:LOAD?")]
        public string NoiseLoadQuery(int gngIndex)
        {
            SCPIUtils.ValidateIndexArgument(gngIndex, 8);

            // Returns an empty string for a channel that has had no successful NoiseLoad.
            if (!this.noiseToLoad.TryGetValue(gngIndex, out string value))
            {
                return string.Empty;
            }

            return this.noiseToLoad[gngIndex];
        }

        // Sets Noise SPeriod
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:SPERiod {1}")]
        public void NoiseSPeriod(int gngIndex, int speriod)
        {
            this.model.GetTxChannel(gngIndex).NoiseRestartPeriod = speriod;
        }

        // Queries the Noise SPeriod
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:SPERiod?")]
        public int NoiseSPeriodQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).NoiseRestartPeriod;
        }

        // Sets Noise Time
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:TIME {1}")]
        public void NoiseSystemTime(int gngIndex, int systemTime)
        {
            this.model.GetTxChannel(gngIndex).NoiseSystemTime = systemTime;
        }

        // Queries the Noise Time
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:TIME?")]
        public int NoiseSystemTimeQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).NoiseSystemTime;
        }

        // Sets Noise TechSamplePacket
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:TECHnology {1}, {2}")]
        public void NoiseTechSamplePacket(int gngIndex, int sample, int packet)
        {
            // The command receives sample before packet, but the model method takes packet first,
            // so the two arguments are passed in swapped order.
            this.model.GetTxChannel(gngIndex).SetNoiseTechSamplePacket(packet, sample);
        }

        // Queries the Noise TechSamplePacket
        [ScpiNodeMapping("SOURce:GNG{0}:PNOise:TECHnology?")]
        public string NoiseTechSamplePacketQuery(int gngIndex)
        {
            // The model returns packet first. The query reorders the values so the reply lists
            // sample then packet, matching the command's argument order.
            var (packet, sample) = this.model.GetTxChannel(gngIndex).GetNoiseTechSamplePacket();
            return $"{sample},{packet}";
        }

        // Queries Actual PSD of TX
        [ScpiNodeMapping("SOURce:GNG{0}:PSD:ACTual?")]
        public double PsdActualQuery(int gngIndex)
        {
            // Reads the same model property as PsdQuery.
            return this.model.GetTxChannel(gngIndex).Psd;
        }

        // Sets PSD of TX
        [ScpiNodeMapping("SOURce:GNG{0}:PSD {1}")]
        public void PsdCmd(int gngIndex, double psd)
        {
            this.model.GetTxChannel(gngIndex).Psd = psd;
        }

        // Queries the Min PSD of TX
        [ScpiNodeMapping("SOURce:GNG{0}:PSD:MIN?")]
        public double PsdMinQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MinPsd;
        }

        // Queries the Max PSD of TX
        [ScpiNodeMapping("SOURce:GNG{0}:PSD:MAX?")]
        public double PsdMaxQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).MaxPsd;
        }

        // Queries the PSD of TX
        [ScpiNodeMapping("SOURce:GNG{0}:PSD?")]
        public double PsdQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).Psd;
        }

        // Sets Periodic Noise RF Frequency of TX
        [ScpiNodeMapping("SOURce:GNG{0}:RFFRequency {1}")]
        public void RFFRequencyCmd(int gngIndex, double frequency)
        {
            this.model.GetTxChannel(gngIndex).Frequency = frequency;
        }

        // Queries Periodic Noise RF Frequency of TX
        [ScpiNodeMapping("SOURce:GNG{0}:RFFRequency?")]
        public double RFFRequencyQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).Frequency;
        }

        // Sets global noise period
        [ScpiNodeMapping("SOURce:GNG{0}:TPERiod {1}, {2}")]
        public void TPeriodCmd(int gngIndex, int packet, int sample)
        {
            // Arguments pass straight through in the command's packet, sample order.
            this.model.GetTxChannel(gngIndex).SetTechnologyPeriod(packet, sample);
        }

        // Queries global noise period
        [ScpiNodeMapping("SOURce:GNG{0}:TPERiod?")]
        public string TPeriodQuery(int gngIndex)
        {
            // Deconstruction is positional, so the reply keeps the element order in which
            // GetTechnologyPeriod returns its values.
            var (sample, packet) = this.model.GetTxChannel(gngIndex).GetTechnologyPeriod();
            return $"{sample},{packet}";
        }

        // Sets the type of noise
        [ScpiNodeMapping("SOURce:GNG{0}:TYPE {1}")]
        public void TypeCmd(int gngIndex, NoiseType type)
        {
            this.model.GetTxChannel(gngIndex).NoiseType = type;
        }

        // Queries the type of noise
        [ScpiNodeMapping("SOURce:GNG{0}:TYPE?")]
        public NoiseType TypeQuery(int gngIndex)
        {
            return this.model.GetTxChannel(gngIndex).NoiseType;
        }

        // Resets the Noise Generator Block
        [ScpiNodeMapping("SYST:GNG:RES")]
        public void Reset()
        {
            // Delegates entirely to the model; the handler does nothing else.
            this.model.Reset();
        }
    }
}
