/*
 * Maps a fading correlation name and MxN port counts onto positions 0 to 3 of a 4x4 correlation
 * grid, exposing the chosen input and output indices. Names containing "Xpol" use a paired layout;
 * others use a simple one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Fading
{
    internal class CorrelationMatrix
    {

        /// <summary>
        /// Grid indices, each 0 to 3, used for the M inputs; set only by the constructor.
        /// </summary>
        public List<int> Inputs { get; }
        public List<int> Outputs { get; }

        public CorrelationMatrix(string correlation, int M, int N)
        {
            //
            // Maximum MxN supported is 4x4. And because is stablished in the platform like this, just check it.
            //
            if (M > 4 || N > 4) throw new ArgumentException($"Maximum MxN supported is 4x4. M = {M}, N = {N}");

            // Matching is by substring, so any name containing "Xpol" takes this branch and
            // returns before the simple mapping.
            if (correlation.Contains("Xpol"))
            {
                if (M % 2 != 0 || N % 2 != 0) throw new ArgumentException($"In a X-pol correlation, M and N must be pair. M = {M}, N = {N}");
                switch (M)
                {
                    // Two X-pol inputs take indices 0 and 2, so M=2 gives {0, 2}.
                    case 2: Inputs = new List<int> { 0, 2 }; break;
                    case 4: Inputs = new List<int> { 0, 1, 2, 3 }; break;
                }
                switch (N)
                {
                    case 2: Outputs = new List<int> { 0, 2 }; break;
                    case 4: Outputs = new List<int> { 0, 1, 2, 3 }; break;
                }
                return;
            }

            // Simple 4x4 correlation map
            switch (M)
            {
                case 1: Inputs = new List<int> { 0 }; break;
                // Outside X-pol, two ports take the outer grid positions 0 and 3.
                case 2: Inputs = new List<int> { 0, 3 }; break;
                case 4: Inputs = new List<int> { 0, 1, 2, 3 }; break;
                // Any other M, such as 3, leaves Inputs unset.
                default: break;
            }
            switch (N)
            {
                case 1: Outputs = new List<int> { 0 }; break;
                case 2: Outputs = new List<int> { 0, 3 }; break;
                case 4: Outputs = new List<int> { 0, 1, 2, 3 }; break;
                default: break;
            }

        }
    }
}
