using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.PathCorrectionData
{
    /// <summary>
    /// One measured point of a path correction: gain in dB and phase in degrees at a frequency.
    /// The member names match CorrectionData, which AutoMapper maps onto this type and back.
    /// </summary>
    public class PathCorrectionElement
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public double Phase { get; set; }

        public override string ToString()
        {
            return string.Format("{0},{1},{2}", Frequency, Gain, Phase);
        }
    }

    /// <summary>
    /// A path correction curve; between measured points the gain is interpolated linearly.
    /// </summary>
    public class PathCorrection
    {
        public List<PathCorrectionElement> Measures { get; set; } = new List<PathCorrectionElement>();

        /// <summary>
        /// Gain in dB at the frequency. Outside the measured range it throws
        /// ArgumentOutOfRangeException unless extrapolate is set, in which case the nearest two
        /// points are extended (one point gives a flat curve).
        /// </summary>
        public double InterpolateGain(double frequency, bool extrapolate)
        {
            return Interpolate(frequency, extrapolate, m => m.Gain);
        }

        private double Interpolate(double frequency, bool extrapolate, Func<PathCorrectionElement, double> value)
        {
            var points = Measures.OrderBy(m => m.Frequency).ToList();
            if (points.Count == 0 || (!extrapolate && (frequency < points[0].Frequency || frequency > points[points.Count - 1].Frequency)))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), frequency, points.Count == 0
                    ? "There is no correction data"
                    : string.Format("Frequency is out of the correction data range [{0}, {1}]", points[0].Frequency, points[points.Count - 1].Frequency));
            }
            if (points.Count == 1)
            {
                return value(points[0]);
            }
            // The segment holding the frequency, or the first/last one when extrapolating.
            int i = 1;
            while (i < points.Count - 1 && points[i].Frequency < frequency)
            {
                i++;
            }
            var a = points[i - 1];
            var b = points[i];
            if (b.Frequency == a.Frequency)
            {
                return value(b);
            }
            return value(a) + (value(b) - value(a)) * (frequency - a.Frequency) / (b.Frequency - a.Frequency);
        }

        /// <summary>
        /// The sum of several curves (gains and phases add up), defined where all of them are:
        /// over the common frequency range, at every measured frequency of any of them. Curves
        /// without points add nothing.
        /// </summary>
        public static PathCorrection Sum(IEnumerable<PathCorrection> corrections)
        {
            var curves = corrections.Where(c => c.Measures.Count > 0).ToList();
            var result = new PathCorrection();
            if (curves.Count == 0)
            {
                return result;
            }
            double from = curves.Max(c => c.Measures.Min(m => m.Frequency));
            double to = curves.Min(c => c.Measures.Max(m => m.Frequency));
            var frequencies = curves.SelectMany(c => c.Measures).Select(m => m.Frequency)
                .Where(f => f >= from && f <= to).Distinct().OrderBy(f => f);
            foreach (var f in frequencies)
            {
                result.Measures.Add(new PathCorrectionElement
                {
                    Frequency = f,
                    Gain = curves.Sum(c => c.Interpolate(f, false, m => m.Gain)),
                    Phase = curves.Sum(c => c.Interpolate(f, false, m => m.Phase))
                });
            }
            return result;
        }
    }

    /// <summary>
    /// Direction of a correction set. It holds a PortDirection, so that Input and Output share
    /// the port's values, and converts to and from PortDirection (the SCPI side speaks of set
    /// directions as port directions).
    /// </summary>
    [DataContract]
    public struct CSetDirection : IEquatable<CSetDirection>
    {
        public static readonly CSetDirection Input = new CSetDirection(PortDirection.Input);
        public static readonly CSetDirection Output = new CSetDirection(PortDirection.Output);
        public static readonly CSetDirection Both = new CSetDirection(PortDirection.Both);

        public CSetDirection(PortDirection direction)
        {
            Value = direction;
        }

        [DataMember]
        public PortDirection Value { get; set; }

        public static implicit operator PortDirection(CSetDirection direction) => direction.Value;
        public static implicit operator CSetDirection(PortDirection direction) => new CSetDirection(direction);
        public static explicit operator int(CSetDirection direction) => (int)direction.Value;
        public static bool operator ==(CSetDirection a, CSetDirection b) => a.Value == b.Value;
        public static bool operator !=(CSetDirection a, CSetDirection b) => a.Value != b.Value;

        public bool Equals(CSetDirection other) => Value == other.Value;
        public override bool Equals(object obj) => obj is CSetDirection other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
