using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using System;
using System.Collections.Generic;
using Direction = Keysight.InstrumentServices.Common.Domain.Direction;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    /// <summary>
    /// Extends IGenerator directly, neither ITxGenerator nor IRxGenerator. Cells are addressed by
    /// id together with a Direction.
    /// </summary>
    public interface ITsGen : IGenerator
    {
        #region AoA

        void SetAoAState(int cellId, bool state, Direction direction);

        bool GetAoAState(int cellId, Direction direction);

        void LinkAoA(int cellId, int objAoAId, Direction direction);

        void DefineAoA(int objAoAId, int[] connectors, double freq, Direction direction);

        double GetAoAFrequency(int objAoAId, Direction direction);

        void DeleteAoA(int objAoAId, Direction direction);

        #endregion AoA

        /// <summary>
        /// Configures the signals of the TS
        /// </summary>
        /// <param name="signal">signals to configure</param>
        void SetConfiguration(IEnumerable<TsSignal> signal);

        /// <summary>
        /// One call with a Direction replaces the separate input and output calls of IInstrumentTs.
        /// </summary>
        void Define(int cellId, int[] streamId, double bw, Direction direction);

        void Reconfigure(int cellId, int[] streamId, double bw, Direction direction);

        /// <summary>
        /// Delete a cell in the TS
        /// </summary>
        /// <param name="cellId">cell to (un)populate.</param>
        void Delete(int cellId, Direction direction);

        void Disconnect(int cellId, Direction direction);

        double GetBandwidth(int cellId, Direction direction);

        /// <summary>
        /// Timed with a TimeCounter, while SetPowerTimer and SetFrequencyOffsetTimer take a
        /// TimeBasedCounter.
        /// </summary>
        void SetRfFreqTimer(int cellId, double frequency, TimeCounter timeCounters, Direction direction);

        #region Compensation Delay

        /// <summary>Set a compensation delay.</summary>
        /// <param name="CDelay">delay in ns</param>
        void SetCompensationDelay(int CDelay);

        /// <summary>
        /// Set a compensation delay.
        /// </summary>
        /// <param name="cellId">CDelay for particular cellid</param>
        void SetCompensationDelay(int cellId, int CDelay);

        String[] GetDefinedCells();

        int GetCompensationDelay();

        int GetCompensationDelay(int cellId);

        #endregion Compensation Delay

        /// <summary>
        /// Reset the board
        /// </summary>
        void Reset();

        /// <summary>
        /// Connect the connectors to output cell.
        /// </summary>
        /// <param name="cellId">cell to connect the connectors.</param>
        /// <param name="connectors">the connectors array</param>
        void Mapping(int cellId, int[] connectors);

        double GetBackoff(int cellId);

        void SetBackoff(int cellId, double backoff);

        bool GetCorrelation(int cellId);

        void SetCorrelation(int cellId, bool correlation);

        void SetPowerTimer(int cellId, IEnumerable<int> streams, Double[] digitalPower, Double[] rfPower, TimeBasedCounter timeCounters);

        void SetFrequencyOffsetTimer(int cellId, double frequency, TimeBasedCounter timeCounters);

        IEnumerable<StreamPower> GetStreamPower(int cellId);

        IEnumerable<StreamPower> GetStreamPower(int cellId, int[] streams);

        #region Input

        /// <summary>
        /// Connect streams of a cell to the specified connectors
        /// </summary>
        /// <param name="cellId">cell to connect the streams.</param>
        /// <param name="streamsId">streams to connect</param>
        /// <param name="connectorsId">connectors to connect the streams</param>
        // This function only creates the connection between the cell and the connectors.
        void Connect(int cellId, int[] streamsId, int[] connectorsId);

        double[] GetPhase(int cellId, int[] streamsId);

        void SetPhase(int cellId, int[] streamsId, double[] phase);

        double GetStreamPhase(int cellId, int streamId);

        InputFilter GetFilter(int cellId);

        void SetFilter(int cellId, InputFilter filter);

        double GetGain(int cellId, int streamId);

        double[] GetGain(int cellId);

        #endregion Input

        /// <summary>
        /// Unlike the other generators, subscribing takes an IPlatformServiceEvents client
        /// argument.
        /// </summary>
        void SubscribesToPowerAdjustedChange(IPlatformServiceEvents client);

        void UnsubscribesToPowerAdjustedChange(IPlatformServiceEvents client);
    }
}
