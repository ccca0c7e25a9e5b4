using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System.Collections.Generic;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;
using SequenceStatus = Keysight.InstrumentServices.Common.Domain.SequenceStatus;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    /// <summary>
    /// Every state, sequence, mapping and reset call takes a Direction. The Fetch defaults
    /// (initStep and lastStep 0) are compiled into callers, so changing them needs those callers
    /// rebuilt.
    /// </summary>
    public interface IUECalGenerator : IGenerator
    {
        #region State

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        void SetState(bool state, Direction direction);

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        /// <returns>State True=On, false=Off.</returns>
        bool GetState(Direction direction);

        #endregion State

        #region Sequence Control

        /// <summary>
        /// Starts the sequence.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        void StartSequence(Direction direction);

        /// <summary>
        /// Stops the sequence.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        void StopSequence(Direction direction);

        /// <summary>
        /// Gets the status of the sequence.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        /// <param name="lastStep">The last step.</param>
        /// <returns>Sequence status.</returns>
        SequenceStatus GetStatus(Direction direction, out uint lastStep);

        #endregion Sequence Control

        #region Trigger injection

        /// <summary>
        /// Injects the trigger.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        /// <param name="trigger">Trigger source.</param>
        void SetTriggerConfiguration(Direction direction, ServiceTrigger trigger);

        #endregion Trigger injection

        #region Sequence configuration

        /// <summary>
        /// Sets the sequence configuration.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        /// <param name="sequence">The sequence.</param>
        void SetSequenceConfiguration(Direction direction, SequenceData sequence);

        #endregion Sequence configuration

        #region Mapping

        /// <summary>
        /// Sets the mapping.
        /// </summary>
        /// <param name="directin">The direction.</param>
        /// <param name="connector">The connectors.</param>
        void SetSequenceMapping(Direction directin, ConnectorId connector);

        /// <summary>
        /// Gets the sequence connectors mapping.
        /// </summary>
        /// <param name="direction">RF direction, downlink or uplink.</param>
        /// <returns>Connectors</returns>
        ConnectorId GetSequenceMapping(Direction direction);

        /// <summary>
        /// Sets the Awg file to load.
        /// </summary>
        /// <param name="signalToLoad">Signal file to load.</param>
        void SetAwgSignalConfiguration(SourceSequenceSignal signalToLoad);

        /// <summary>
        /// Sets the type of the source.
        /// </summary>
        /// <param name="type">Type source.</param>
        void SetSourceType(SourceType type);

        /// <summary>
        /// Gets the type of the source.
        /// </summary>
        /// <returns>Type source.</returns>
        SourceType GetSourceType();

        #endregion Mapping

        #region Acquisition

        /// <summary>
        /// Fetch the Normalize Gamma, path loss.
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <param name="initStep">The initial step.</param>
        /// <param name="lastStep">The last trigger step.</param>
        /// <returns>Acquisition Data.</returns>
        IqCaptureData Fetch(uint timeout, uint initStep = 0, uint lastStep = 0);

        /// <summary>
        /// Fetches the power.
        /// </summary>
        /// <param name="timeout">Timeout.</param>
        /// <param name="initStep">The initial step.</param>
        /// <param name="lastStep">The last trigger step.</param>
        /// <returns>Power sequence data.</returns>
        IEnumerable<double> FetchPower(uint timeout, uint initStep = 0, uint lastStep = 0);

        /// <summary>
        /// Sets the acquisition sampling frequency.
        /// </summary>
        /// <param name="fs">The sampling frequency.</param>
        void SetAcqSampleFrequency(ServiceSamplingFrequency fs);

        #endregion Acquisition

        /// <summary>
        /// Takes no Direction, unlike StopSequence and Reset.
        /// </summary>
        void Abort();

        /// <summary>
        /// Resets the specified direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        void Reset(Direction direction);

        /// <summary>
        /// Takes no Direction. Both values are uint, so negative values cannot be passed.
        /// </summary>
        void SetPmParameters(uint offset, uint powerIntegration);
    }
}
