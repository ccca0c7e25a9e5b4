/*
 * Holds an optional system counter, sample and packet, each starting at 0, with a text form and
 * value equality; TsTxSignal uses Equals to tell when its timer counter really changed.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TimeBasedCounter
    {

        public ulong? SystemCounter { get; set; } = 0;

        public uint? Sample { get; set; } = 0;

        public uint? Packet { get; set; } = 0;

        public override string ToString()
        {
            List<string> parameters = new List<string>();
            // Only the parts that have a value are listed, joined by a bare comma: with Sample
            // null the text is "SystemCounter: 0,Packet: 0".
            if (SystemCounter.HasValue)
            {
                parameters.Add(String.Format("SystemCounter: {0}", SystemCounter.Value));
            }

            if (Sample.HasValue)
            {
                parameters.Add(String.Format("Sample: {0}", Sample.Value));
            }

            if (Packet.HasValue)
            {
                parameters.Add(String.Format("Packet: {0}", Packet.Value));
            }

            return String.Join(",", parameters);
        }

        public override bool Equals(Object obj)
        {
            TimeBasedCounter that = obj as TimeBasedCounter;
            if (that != null)
            {
                // Uses nullable comparison, so two nulls are equal but null and 0 are not; a null
                // obj or another type gives false.
                return (this.SystemCounter == that.SystemCounter) &&
                       (this.Sample == that.Sample) &&
                       (this.Packet == that.Packet);
            }

            return false;
        }
    }
}
