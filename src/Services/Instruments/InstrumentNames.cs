/*
 * Holds the fixed endpoint names for each instrument as shared constants, so every caller uses one
 * spelling. Each name is "hislip" followed by a suffix.
 */
using Keysight.Uxm.Platform.ExceptionManagement;
using System;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    public static class InstrumentNames
    {
        /// <summary>
        /// These are compile-time constants, so changing a value requires rebuilding every assembly
        /// that uses it.
        /// </summary>
        public const String InstrumentMngName = "hislipMng";
        public const String InstrumentDebug = "hislipDBG";
        public const String InstrumentCw = "hislipCW";
        public const String InstrumentRf = "hislipRF";
        public const String InstrumentTs = "hislipTS";
        public const String InstrumentTtg = "hislipTtg";
        public const String InstrumentDaq = "hislipDaq";
        public const String InstrumentSync = "hislipSync";
        public const String InstrumentGng = "hislipGng";
        public const String InstrumentBsc = "hislipBsc";
        public const String InstrumentAlign = "hislipAlign";
        public const String InstrumentAWG = "hislipAWG";
        public const String InstrumentPM = "hislipPM";
        public const String InstrumentTST = "hislipTST";
        public const String InstrumentExtRfCmp = "hislipExtRfCmp";
        public const String InstrumentL1 = "hislipNRL1";
        public const String InstrumentSource = "hislipSource";
        public const String InstrumentAnalyzer = "hislipAnalyzer";
        public const String InstrumentBBIQ = "hislipBBIQ";
        /// <summary>
        /// Unlike the other members, this one starts with a lowercase letter, so references must
        /// spell it instrumentFading.
        /// </summary>
        public const String instrumentFading = "hislipFading";
    }
}
