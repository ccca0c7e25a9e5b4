namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System.Linq;
    using Interfaces.SCPI;
    using Common;
    using InstrumentServices.Common.ScpiService;

    /// <summary>
    /// The two INSTrument queries TSTreeBuilder registers beside their commands.
    /// </summary>
    public partial class TSSubSystem
    {
        /// <summary>
        /// The order set by INSTrument:ORDer, "m,n", of a defined DL cell; empty for an undefined
        /// or uplink cell (the order applies to DL cells only).
        /// </summary>
        [ScpiNodeMapping("INSTrument:ORDer? {0}")]
        public string InstrumentOrderQuery(InstrumentCellId cellId)
        {
            if (IsUplink(cellId))
            {
                return "";
            }

            var id = Utils.GetInternalIndex(ConvertToDL(cellId));
            return DLModel.IsCellDefined(id) ? $"{DLModel[id].M_Order},{DLModel[id].N_Order}" : "";
        }

        /// <summary>
        /// The connectors and RF frequency an AoA object was defined with, "(c1,c2),freq"; empty
        /// when it is not defined.
        /// </summary>
        [ScpiNodeMapping("INSTrument:AOA:DEFine? {0}")]
        public string InstrumentDefineAoAObjectQuery(InstrumentAoAObjectId objectAoAId)
        {
            var uplink = IsUplink(objectAoAId);
            var id = uplink ? (int)objectAoAId - 100 : (int)objectAoAId;
            var aoa = (uplink ? ULModel.AoADatas : DLModel.AoADatas).FirstOrDefault(a => a.Id == id);
            return aoa == null ? "" : $"{SCPIUtils.EnumListToString(aoa.Connectors)},{aoa.RfFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        }
    }
}
