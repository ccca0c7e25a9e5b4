// Replaces the numeric helpers of the instrument-services common library
// (Keysight.InstrumentServices.Common.Domain.MathUtils), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.InstrumentServices.Common.Domain
{
    public static class MathUtils
    {
        public const double Tolerance = 1e-9;

        public static bool Equals(double a, double b) =>
            a.Equals(b) || !double.IsInfinity(a - b) && Math.Abs(a - b) <= Tolerance * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));

        /// <summary>Sum in dB terms (gains and losses add); NaN propagates.</summary>
        public static double Add(params double[] values) => values.Sum();

        public static double Substract(double a, double b) => a - b;

        /// <summary>Power (dBm) of a flat spectral density (dBm/Hz) over a bandwidth (MHz, as the noise channels hold it).</summary>
        public static double PsdToDbm(double psd, double bandwidth) => psd + 10 * Math.Log10(bandwidth * 1e6);

        /// <summary>Flat spectral density (dBm/Hz) of a power (dBm) spread over a bandwidth (MHz, as the noise channels hold it).</summary>
        public static double DbmToPsd(double power, double bandwidth) => power - 10 * Math.Log10(bandwidth * 1e6);

        /// <summary>Average of powers in dBm, taken in linear units (mW).</summary>
        public static double PowerAverage(this IEnumerable<double> powers)
        {
            var list = powers.ToList();
            if (list.Count == 0)
            {
                return double.NaN;
            }

            return 10 * Math.Log10(list.Average(p => Math.Pow(10, p / 10)));
        }
    }
}
