using Keysight.InstrumentServices.Common.ScpiService;
using System;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.BBIQ;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    /// <summary>
    /// Maps the SYSTem{n} BBIQ commands onto per-unit state held in BBIQModel, with the unit index
    /// n as unitId.
    /// </summary>
    public class BBIQSubsystem : IBBIQSubsystem
    {
        #region Fields

        /// <summary>
        /// Model containing BBIQ States
        /// </summary>
        private readonly BBIQModel Model;

        #endregion

        public BBIQSubsystem(BBIQModel model)
        {
            // A null model is rejected at construction, so no handler below checks Model for null.
            this.Model = model ?? throw new ObjectDisposedException($"{this} ctor arguments error");
        }

        #region SCPI API

        /// <summary>
        /// Commands the set to an existing unit BBIQ the number of antennas implemented in the 5G link.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <param name="antenna">int. An int.antenna</param>
        [ScpiNodeMapping("SYSTem{0}:ANTennas {1}")]
        public void AntennasCmd(int unitId, int antenna)
        {
            // Every setter and getter here passes true to FromUnitId; IsBBIQAvailable alone passes
            // false.
            var unit = Model.FromUnitId(unitId, true);
            unit.NumberAntennas = antenna;
        }

        /// <summary>
        /// Retrieves the number of antennas implemented in the 5G link.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <returns>An int.</returns>
        [ScpiNodeMapping("SYSTem{0}:ANTennas?")]
        public int AntennasQuery(int unitId)
        {
            var unit = Model.FromUnitId(unitId, true);
            return unit.NumberAntennas;
        }

        /// <summary>
        /// Commands the set to an existing unit BBIQ the local MAC address connected.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <param name="macAddress">string. The mac address.</param>
        [ScpiNodeMapping("SYSTem{0}:MADDress:LOCal {1}")]
        public void LocalMACAddressCmd(int unitId, string macAddress)
        {
            var unit = Model.FromUnitId(unitId, true);
            // The same setter serves both endpoints; the BBIQCommunication value chooses whether
            // the local or remote address is stored.
            unit.SetMacAddress(macAddress, BBIQCommunication.Local);
        }

        /// <summary>
        /// Retrieves the local MAC address connected.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <returns>A string.</returns>
        [ScpiNodeMapping("SYSTem{0}:MADDress:LOCal?")]
        public string LocalMACAddressQuery(int unitId)
        {
            var unit = Model.FromUnitId(unitId, true);
            return unit.GetMacAddress(BBIQCommunication.Local);
        }

        /// <summary>
        /// Commands the set to an existing unit BBIQ the remote MAC address  connected.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <param name="macAddress">string. The mac address.</param>
        [ScpiNodeMapping("SYSTem{0}:MADDress:REMote {1}")]
        public void RemoteMACAddressCmd(int unitId, string macAddress)
        {
            var unit = Model.FromUnitId(unitId, true);
            unit.SetMacAddress(macAddress, BBIQCommunication.Remote);
        }

        /// <summary>
        /// Retrieves the remote MAC address connected.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <returns>A string.</returns>
        [ScpiNodeMapping("SYSTem{0}:MADDress:REMote?")]
        public string RemoteMACAddressQuery(int unitId)
        {
            var unit = Model.FromUnitId(unitId, true);
            return unit.GetMacAddress(BBIQCommunication.Remote);
        }

        /// <summary>
        /// Commands the set to an existing unit BBIQ the timing.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <param name="timingAdvance">int. An int.timingAdvance</param>
        [ScpiNodeMapping("SYSTem{0}:TADVance {1}")]
        public void TimingAdvanceCmd(int unitId, int timingAdvance)
        {
            var unit = Model.FromUnitId(unitId, true);
            unit.TimingAdvance = timingAdvance;
        }

        /// <summary>
        /// Retrieves the timing.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <returns>An int.</returns>
        [ScpiNodeMapping("SYSTem{0}:TADVance?")]
        public int TimingAdvanceQuery(int unitId)
        {
            var unit = Model.FromUnitId(unitId, true);
            return unit.TimingAdvance;
        }

        /// <summary>
        /// Determines whether the BBIQ of the unit is loaded.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        /// <returns>A bool.</returns>
        [ScpiNodeMapping("SYSTem{0}:BBIQ?")]
        public bool IsBBIQAvailable(int unitId)
        {
            // This is the only call that passes false to FromUnitId, so a query on BBIQ
            // availability is resolved differently from the setters and getters.
            var unit = Model.FromUnitId(unitId, false);
            return unit.BBIQLoaded;
        }

        /// <summary>
        /// Commands the set to an existing unit BBIQ to reset value.
        /// </summary>
        /// <param name="unitId">int. The unit identifier.</param>
        [ScpiNodeMapping("SYSTem{0}:BBIQ:RESet")]
        public void Reset(int unitId)
        {
            // Only the addressed unit is reset here; the parameterless Reset below resets the
            // whole model.
            var unit = Model.FromUnitId(unitId, true);
            unit.Reset();
        }
        #endregion

        /// <summary>
        /// Resets this object.
        /// </summary>
        public void Reset()
        {
            this.Model.Reset();
        }
    }
}
