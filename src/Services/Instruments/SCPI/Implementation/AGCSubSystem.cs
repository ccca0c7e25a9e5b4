/*
 * Turns AGC SCPI commands into calls on AGCModel at three levels: a unit picked by its 0-based
 * index through the model indexer, an uplink cell reached through FromCellId, and a connector
 * addressed on the model itself. Each EIP command wraps its two bounds in a Range as given, with
 * no check that From is below To. Cell ids and connector numbers are checked first and rejected
 * with ArgumentOutOfRangeException, so an invalid value fails before the model is touched.
 */
using System;
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.AGC;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// SCPI handlers of the AGC operations (the ones the AGC service offers), on the AGC model.
    /// </summary>
    public class AGCSubSystem : IAGCSubsystem
    {
        /// <summary>
        /// Never null, because the constructor rejects a null model, so the handlers need no null
        /// check.
        /// </summary>
        private readonly AGCModel Model;

        public AGCSubSystem(AGCModel model)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        [ScpiNodeMappingAttribute("AGC:SYSTem:ACTivate {0}")]
        public void ActivateSystemCmd(int unitId)
        {
            Model[unitId].SystemActivated = true;
        }

        [ScpiNodeMappingAttribute("AGC:SYSTem:DEACtivate {0}")]
        public void DeactivateSystemCmd(int unitId)
        {
            Model[unitId].SystemActivated = false;
        }

        [ScpiNodeMappingAttribute("AGC:SYSTem:EIP {0}, {1}, {2}")]
        public void SystemEipRangeCmd(int unitId, double from, double to)
        {
            Model[unitId].ConfigureSystemRanges(new Range { From = from, To = to });
        }

        [ScpiNodeMappingAttribute("AGC:CELL{0}:ENABle")]
        public void CellEnableCmd(int cellId)
        {
            // The same within-unit index both selects the cell's owner through FromCellId and
            // names the cell in Enable; the other CELL handlers follow this pattern.
            Model.FromCellId(CellIndex(cellId)).Enable(CellIndex(cellId));
        }

        [ScpiNodeMappingAttribute("AGC:CELL{0}:DISable")]
        public void CellDisableCmd(int cellId)
        {
            Model.FromCellId(CellIndex(cellId)).Disable(CellIndex(cellId));
        }

        [ScpiNodeMappingAttribute("AGC:CELL{0}:STATe?")]
        public bool CellStateQuery(int cellId)
        {
            return Model.FromCellId(CellIndex(cellId)).GetCellState(CellIndex(cellId));
        }

        [ScpiNodeMappingAttribute("AGC:CELL{0}:EIP {1}, {2}")]
        public void CellEipRangeCmd(int cellId, double from, double to)
        {
            Model.FromCellId(CellIndex(cellId)).ConfigureSystemRanges(CellIndex(cellId), new Range { From = from, To = to });
        }

        [ScpiNodeMappingAttribute("AGC:CONNector:ENABle {0}")]
        public void ConnectorEnableCmd(int connector)
        {
            Model.Enable(ToConnectorId(connector));
        }

        [ScpiNodeMappingAttribute("AGC:CONNector:DISable {0}")]
        public void ConnectorDisableCmd(int connector)
        {
            Model.Disable(ToConnectorId(connector));
        }

        [ScpiNodeMappingAttribute("AGC:CONNector:EIP {0}, {1}, {2}")]
        public void ConnectorEipRangeCmd(int connector, double from, double to)
        {
            Model.ConfigureSystemRanges(ToConnectorId(connector), new Range { From = from, To = to });
        }

        /// <summary>
        /// SYSTem:AGC:RESet clears one unit by its index; the parameterless overload below clears
        /// them all.
        /// </summary>
        [ScpiNodeMappingAttribute("SYSTem:AGC:RESet {0}")]
        public void Reset(int unitId)
        {
            Model[unitId].Reset();
        }

        /// <summary>
        /// Clears the AGC of every unit (the *RST of the AGC tree).
        /// </summary>
        public void Reset()
        {
            Model.Reset();
        }

        /// <summary>
        /// The cell position within its unit, as the AGC service computes it from an InputCellId.
        /// </summary>
        private static int CellIndex(int cellId)
        {
            // Enum.IsDefined rejects any number InputCellId lacks, such as 17 or 100, but accepts
            // None, hence the separate zero test; 101 passes both checks and goes to Utils for its
            // index.
            if (!Enum.IsDefined(typeof(InputCellId), cellId) || cellId == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(cellId), cellId, "not an uplink cell");
            }

            return Utils.GetInternalIndex((InputCellId)cellId);
        }

        /// <summary>
        /// ConnectorId here is the domain enum through the using alias, so a number is accepted
        /// only if the domain enum defines it, whatever the interface enum holds.
        /// </summary>
        private static ConnectorId ToConnectorId(int connector)
        {
            if (!Enum.IsDefined(typeof(ConnectorId), connector))
            {
                throw new ArgumentOutOfRangeException(nameof(connector), connector, "no such connector");
            }

            return (ConnectorId)connector;
        }
    }
}
