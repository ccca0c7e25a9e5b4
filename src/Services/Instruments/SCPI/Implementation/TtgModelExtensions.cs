using Keysight.Uxm.Platform.Services.Instruments.Model.TTG;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// The connector lookup the TTG blanking commands make without a DCB.
    /// </summary>
    internal static class TtgModelExtensions
    {
        /// <summary>
        /// The DCB the TTG commands address when none is given (TTGTreeBuilder's default dcb).
        /// </summary>
        internal const int DefaultDcb = 1;

        /// <summary>
        /// The trigger DCB of <paramref name="connector"/> on the default DCB.
        /// </summary>
        internal static TtgDCB FromConnectorId(this TtgModel model, ConnectorId connector)
        {
            return model.FromConnectorId(connector, DefaultDcb);
        }
    }
}
