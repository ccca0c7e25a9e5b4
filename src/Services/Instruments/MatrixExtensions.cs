/*
 * Converts between jagged and rectangular arrays in both directions by copying element by element.
 */
using System;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    public static class MatrixExtensions
    {
        public static T[,] Convert<T>(this T[][] matrix)
        {
            // The column count comes from row 0, so an empty outer array throws. A longer row
            // throws on write, and a shorter row leaves default values.
            T[,] result = new T[matrix.Length, matrix[0].Length];

            for (int x = 0; x < matrix.Length; x++)
            {
                for (int y = 0; y < matrix[x].Length; y++)
                {
                    result[x, y] = matrix[x][y];
                }
            }

            return result;
        }

        public static T[][] Convert<T>(this T[,] matrix)
        {
            // Each result row is a new array, so the result shares no storage with the source.
            T[][] result = new T[matrix.GetLength(0)][];

            for (int x = 0; x < result.Length; x++)
            {
                result[x] = new T[matrix.GetLength(1)];

                for (int y = 0; y < result[x].Length; y++)
                {
                    result[x][y] = matrix[x, y];
                }
            }

            return result;
        }
    }
}
