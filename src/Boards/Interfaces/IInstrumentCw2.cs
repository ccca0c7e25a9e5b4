using Keysight.CCL.API.Common.Enums;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Feature of the UXM BOARD_1052 (Generation of CW signals)
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentCw2 : IInstrumentCw, IInstrumentStatus
    {
        #region CW mode

        /// <summary>
        /// Configure RF frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <param name="RfFrequency">Frequency (Hz)</param>
        void SetRfFrequency(int channel, double RfFrequency);

        /// <summary>
        /// Get RF frequency
        /// </summary>
        /// <param name="channel">Channel ID</param>
        /// <returns>Frequency (Hz)</returns>
        double GetRfFrequency(int channel);

        #endregion
    }
}
