namespace Keysight.Uxm.Platform.Boards
{
    using System.Diagnostics;
    using Keysight.HiSlip.Client.Instruments;
    using Keysight.Uxm.Platform.Boards.Interfaces;
    using Keysight.Uxm.Platform.Logging;

   /// <inheritdoc cref="IInstrumentBBIQ" />
    public partial class InstrumentBBIQ : InstrumentBase, IInstrumentBBIQ
    {
        /// <summary>
        /// The logger used by instances of this class.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("BBIQ");

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentBBIQ" /> class.
        /// </summary>
        /// <param name="instrument">
        /// The <see cref="ISynchronizedInstrument" /> that is the instrument host that is actually used
        /// to invoke the instrument.
        /// </param>
        public InstrumentBBIQ(ISynchronizedInstrument instrument)
            : base(instrument)
        {
        }

        /// <inheritdoc/>
        public int GetNumberOfAntennas()
        {
            // SYSTem:ANTennas? is read as an integer through StringToInt.
            return this.Instrument.Query("SYSTem:ANTennas?").StringToInt();
        }

        /// <inheritdoc/>
        public string GetLocalMACAddress()
        {
            return this.Instrument.Query("SYSTem:MADDress:LOCal?");
        }

        /// <inheritdoc/>
        public string GetRemoteMACAddress()
        {
            return this.Instrument.Query("SYSTem:MADDress:REMote?");
        }

        /// <inheritdoc/>
        public int GetTimingAdvance()
        {
            return this.Instrument.Query("SYSTem:TADVance?").StringToInt();
        }

        /// <inheritdoc/>
        public void SetNumberOfAntennas(int antenna)
        {
            this.Instrument.Command($"SYSTem:ANTennas {antenna}");
        }

        /// <inheritdoc/>
        public void SetLocalMACAddress(string macAddress)
        {
            // The MAC address is appended unquoted and unchecked; its format is whatever the
            // instrument accepts.
            this.Instrument.Command("SYSTem:MADDress:LOCal " + macAddress);
        }

        /// <inheritdoc/>
        public void SetRemoteMACAddress(string macAddress)
        {
            // Same format rule as the local address.
            this.Instrument.Command("SYSTem:MADDress:REMote " + macAddress);
        }

        /// <inheritdoc/>
        public void SetTimingAdvance(int timingAdvance)
        {
            this.Instrument.Command($"SYSTem:TADVance {timingAdvance}");
        }
    }
}
