/*
 * Converts between SCPI parenthesised comma lists such as "(1,2,3)" and .NET lists, and
 * range-checks stream and cell indexes. Parsing splits on parentheses and commas and drops empty
 * pieces. A null string gives an empty list, and a null list is formatted as "()". Index checks
 * look only at the last two decimal digits of an index.
 */
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Common
{
    internal static class SCPIUtils
    {
        internal static List<int> StringToList(string str)
        {
            if (str == null) return new List<int>();
            // int.Parse throws on any piece that is not an integer. Empty pieces are dropped, so
            // "(1,,2)" gives [1, 2].
            return str.Split(new[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries).Select(c => int.Parse(c)).ToList();
        }

        internal static List<double> StringToDoubleList(string str)
        {
            if (str == null) return new List<double>();
            return str.Split(new[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries).Select(c => Utils.StringToDouble(c)).ToList();
        }

        internal static string ListToString<T>(this IEnumerable<T> list)
        {
            if (list == null)return "()";
            // Invariant culture keeps "." as the decimal separator: [1.5, 2] becomes "(1.5,2)".
            return "(" + string.Join(",", list.Select(l => Convert.ToString(l, System.Globalization.CultureInfo.InvariantCulture))) + ")";
        }

        internal static string EnumListToString<T>(IEnumerable<T> list) where T : struct, IConvertible
        {
            if (list == null) return "()";
            // Enum values are written as their numeric value, not their name.
            return "(" + string.Join(",", list.Select(l => l.ToInt32(null)))+ ")";
        }

        internal static List<T> StringToEnum<T>(string str) where T : struct, IConvertible
        {
            List<T> res = new List<T>();
            if (str == null)
                return res;

            foreach (var num in str.Split(new[] { '(', ',', ')' }, StringSplitOptions.RemoveEmptyEntries))
            {
                T val;
                // Enum.TryParse accepts names or numbers and accepts numbers outside the defined
                // values. Pieces that fail to parse are dropped without error.
                if (Enum.TryParse(num, out val))
                {
                    res.Add(val);
                }
            }

            return res;
        }

        internal static void ValidateIndexArgument(OutputStreamId index)
        {
            // Output stream indexes allow up to 32, and input streams and cells allow up to 16.
            ValidateIndexArgument((int) index, 32);
        }
        internal static void ValidateIndexArgument(InputStreamId index)
        {
            ValidateIndexArgument((int) index, 16);
        }
        internal static void ValidateIndexArgument(IEnumerable<OutputStreamId> index)
        {
            foreach (var i in index)
            {
                ValidateIndexArgument(i);
            }
        }
        internal static void ValidateIndexArgument(IEnumerable<InputStreamId> index)
        {
            foreach (var i in index)
            {
                ValidateIndexArgument(i);
            }
        }
        internal static void ValidateIndexArgument(IEnumerable<int> index, int maxValue)
        {
            foreach (var i in index)
            {
                ValidateIndexArgument(i, maxValue);
            }
        }
        internal static void ValidateCellArgument(int index)
        {
            ValidateIndexArgument(index, 16);
        }
        internal static void ValidateIndexArgument(int index, int maxValue)
        {
            // Only index % 100 is checked, and it must be in 1..maxValue. With max 32, 205 gives 5
            // and passes, 133 gives 33 and fails, and 100 gives 0 and fails. A negative index
            // gives a negative remainder and fails.
            var stream = index % 100;
            if (stream > maxValue || stream <= 0)
            {
                throw new System.IndexOutOfRangeException(string.Format("Index {0} does not match with a valid value.", index));
            }
        }
    }
}
