/*
 * Exposes AGC control as a per-session WCF service and passes every call on to the injected
 * AGCModel, which holds all the state. Unit-level calls index the model by unit id. Cell-level
 * calls convert the client's cell id to an internal index, let the model pick the owning unit from
 * that index, and then pass the same index to that unit. Connector-level calls go to the model as
 * a whole.
 */
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.AGC;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    /// <summary>
    /// A new instance is created for each client session. Reentrant concurrency lets a call come
    /// back into the service while this instance is waiting on an outgoing call.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]

    public class AGC : IAGC
    {
        #region Attributes

        private const string AgcCompensation = "AGC";
        private readonly AGCModel model;

        protected static TraceSource Logger = TraceManager.Create(AgcCompensation);

        #endregion

        #region constructors

        public AGC(AGCModel model)
        {
            // A null model is rejected here, so none of the methods below check it again.
            this.model = model ?? throw new ArgumentNullException("model");
        }

        #endregion constructors

        #region IAGC members

        public void Reset(int UnitId)
        {
            model[UnitId].Reset();
        }

        public void ActivateSystem(int UnitId)
        {
            var agcModel = model[UnitId];

            // Activation sets a flag on the unit's model and does no further work here.
            agcModel.SystemActivated = true;
        }

        public void DeactivateSystem(int UnitId)
        {
            var agcModel = model[UnitId];

            agcModel.SystemActivated = false;
        }

        public void EnableCell(InputCellId cellId)
        {
            // GetInternalIndex turns the global cell id into the internal one (16 per unit), which
            // picks the unit and names the cell within it, as the uplink cells do.
            var localId = Utils.GetInternalIndex(cellId);
            var unit = model.FromCellId(localId);
            unit.Enable(localId);
        }

        public void DisableCell(InputCellId cellId)
        {
            var localId = Utils.GetInternalIndex(cellId);
            var unit = model.FromCellId(localId);
            unit.Disable(localId);
        }

        public Boolean GetCellState(InputCellId cellId)
        {
            var localId = Utils.GetInternalIndex(cellId);
            var unit = model.FromCellId(localId);
            return unit.GetCellState(localId);
        }

        public void EnableConnector(ConnectorId connectorId)
        {
            // A cast between the two ConnectorId enums maps by numeric value, not by member name,
            // so both enums must give the same number to each connector.
            model.Enable((Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId);
        }

        public void DisableConnector(ConnectorId connectorId)
        {
            model.Disable((Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId);
        }

        public void ConfigureSystemEIPRange(int UnitId, Range EIP)
        {
            // This is the unit-wide range. The by-cell and by-connector variants below call
            // overloads of the same model method, scoped to one cell index or one connector.
            model[UnitId].ConfigureSystemRanges(EIP);
        }

        public void ConfigureEIPRangeByCell(InputCellId cellId, Range EIP)
        {
            var localId = Utils.GetInternalIndex(cellId);
            var unit = model.FromCellId(localId);
            unit.ConfigureSystemRanges(localId, EIP);
        }

        public void ConfigureEIPRangeByConnector(ConnectorId connectorId, Range EIP)
        {
            model.ConfigureSystemRanges((Keysight.InstrumentServices.Common.Domain.ConnectorId)connectorId, EIP);
        }
        #endregion
    }
}
