// Replaces the capture gain entry of the instrument-services common library
// (Keysight.InstrumentServices.Common.Domain.GainEntry), written from DaqGenerator in src/.
using System.Runtime.Serialization;

namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>One line of a capture's gain file: from this system time on, the IQ samples carry this gain (dB).</summary>
    [DataContract]
    public class GainEntry
    {
        [DataMember]
        public ulong SystemTime { get; set; }

        [DataMember]
        public double Gain { get; set; }

        public override string ToString() => $"{SystemTime}: {Gain} dB";
    }
}
