namespace Keysight.Uxm.Platform.Boards
{
    using Keysight.HiSlip.Client.Instruments;
    using Keysight.InstrumentServices.Abstractions;
    using Keysight.InstrumentServices.Common;
    using Keysight.Uxm.Platform.Boards.Interfaces;
    using Keysight.Uxm.Platform.Services.Instruments;

    /// <inheritdoc cref="IInstrumentSync"/>
    public class InstrumentSync : InstrumentBase, IInstrumentSync
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentSync"/> class.
        /// </summary>
        /// <param name="instrument">
        /// The <see cref="ISynchronizedInstrument"/> that is the instrument host that is actually used to invoke the instrument.
        /// </param>
        public InstrumentSync(ISynchronizedInstrument instrument)
            : base(instrument)
        {
        }

        /// <inheritdoc/>
        public double GetSystemTime()
        {
            // System time comes back as a double; the reply is parsed by Utils.StringToDouble.
            return Utils.StringToDouble(this.Instrument.Query("SYNChro:SYSTime?"));
        }
    }
}
