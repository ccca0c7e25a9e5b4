using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;
using System;
using System.Collections.Generic;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces
{
    #region Event arguments
    public delegate void ConnectorStateEventHandler(object sender, ConnectorStateEventArgs e);
    #endregion

    #region Interfaces
    /// <summary>
    /// This interface forces the base classes to have a Cell member in order to be in a dictionary.
    /// </summary>
    public interface ICellDependent
    {
        Int32 Cell { get; }
    }

    /// <summary>
    /// This interface forces the base classes to have a Stream member in order to be in a dictionary.
    /// </summary>
    public interface IStreamDependent
    {
        Int32 Stream { get; }
    }

    public interface ISignalPool
    {
        event ConnectorStateEventHandler ConnectorStateChanged;

        IEnumerable<Signal> GetAll();

        Signal Find(Func<Signal, Boolean> predicate);


        IEnumerable<Signal> FindAll(Func<Signal, Boolean> predicate);

        /// <summary>
        /// The predicate is typed on T, so it only needs to handle signals of that type.
        /// </summary>
        T Find<T>(Func<T, Boolean> predicate) where T : Signal;

        IEnumerable<T> FindAll<T>() where T : Signal;

        IEnumerable<T> FindAll<T>(Func<T, Boolean> predicate) where T : Signal;

        void Add(Signal signal, IGenerator generator);

        void Remove(Signal signal);

        void ReconfigureSignals(IEnumerable<Connector> connectors);

        void SetUpMappingConnectors(Signal signal, ConnectorId connector, Int32 maxChannels);

        void ClearSignals<T>() where T : Signal;

        void ClearSignals<T>(Func<T, Boolean> predicate) where T : Signal;
    }

    public interface ISignalPoolContainer : ISignalPool
    {
        /// <summary>
        /// The container is itself a pool and also hands out one pool per Direction.
        /// </summary>
        ISignalPool this[Direction key] { get; }
    }
    #endregion
}
