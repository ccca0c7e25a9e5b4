using System.Globalization;
using System.Runtime.Serialization;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// The eight correction sets of a compensation port; CSETn has the value n - 1 (the SCPI
    /// CSET suffix minus one). The name is also the name of the set's XML file.
    /// </summary>
    public enum CorrectionSet
    {
        CSET1,
        CSET2,
        CSET3,
        CSET4,
        CSET5,
        CSET6,
        CSET7,
        CSET8,
    }

    /// <summary>
    /// One point of a correction set: gain in dB and phase in degrees at a frequency in Hz.
    /// </summary>
    [DataContract]
    public class CorrectionData
    {
        [DataMember] public double Frequency { get; set; }
        [DataMember] public double Gain { get; set; }
        [DataMember] public double Phase { get; set; }

        /// <summary>
        /// "frequency,gain,phase", the form the SCPI data query answers with.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Frequency, Gain, Phase);
        }
    }
}
