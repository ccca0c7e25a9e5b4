using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Dispatcher;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.RF;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Domain = Keysight.InstrumentServices.Common.Domain;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant,
        IgnoreExtensionDataObject = true)]
    public class RF : IRF
    {
        #region Attributes
        
        /// <summary>
        ///  Trace
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("RF");
       
        /// <summary>
        /// It represents the AGC Component name used in PersistentData managment
        /// </summary>
        private const string AgcCompensation = "AGC";

        /// <summary>
        /// This attribute contains the RF domain model
        /// </summary>
        private readonly RFModel Model;

        /// <summary>
        /// Provides connector configuration API
        /// </summary>
        private readonly ISystemConfiguration Connectors;

        /// <summary>
        /// Provides the RF configuration API
        /// </summary>
        private readonly IRfManager RfManager;

        /// <summary>
        /// container of signals
        /// </summary>
        private readonly ISignalPoolContainer signalPool;

        /// <summary>
        /// this bag keeps the power of the stream signals
        /// </summary>
        private readonly Dictionary<TsSignal, double> streamPowers;

        /// <summary>
        /// This is created per instance, so connector state events reach only the clients that
        /// subscribed through this session.
        /// </summary>
        private readonly RfEventDispatcher eventDispatcher;
        #endregion

        #region constructors

        public RF(RFModel rFModel, ISystemConfiguration connectors, IRfManager rFManager, ISignalPoolContainer signalPool)
        {
            Model = rFModel ?? throw new ArgumentNullException("rFModel");
            Connectors = connectors ?? throw new ArgumentNullException("connectors");
            RfManager = rFManager ?? throw new ArgumentNullException("rFManager");
            this.signalPool = signalPool ?? throw new ArgumentNullException("signalPool");
            this.eventDispatcher = new RfEventDispatcher();
            this.streamPowers = new Dictionary<TsSignal, double>();
        }

        #endregion

        #region IRF members

        /// <summary>
        /// This method resets the RF API
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// Gets the sum of power of all Signals (internal and external) routed to this input connector
        /// </summary>
        /// <param name="connector">UXM connector from which power is read back</param>
        /// <returns>Analog equivalent power of connected channels</returns>
        /// <exception cref="NotSupportedException">This method does not applies to Analog-IF or Andromeda input connectors</exception>
        public double GetConnectorEIP(ConnectorId connector)
        {
            // Andromeda connectors are rejected before the pool lookup; all other connectors read
            // the summed input-direction power.
            if (Utils.IsAndromedaConnector((Domain.ConnectorId)connector))
            {
                throw new NotSupportedException("Connector not supported. Only IF or MMW are supported by this command");
            }

            return signalPool.GetPower((Domain.ConnectorId)connector, Domain.Direction.In);        
        }

        /// <summary>
        /// This method disables the spectral flatness compensation
        /// </summary>
        /// <param name="connector">It specifies the connector to disable the spectral flatness compensation</param>
        public void DisableSpectralFlatness(ConnectorId connector)
        {
            // The tables are deleted before the state is turned off, so a later enable starts from
            // an empty table set.
            Model.FromConnectorId((Domain.ConnectorId)connector).DeleteFlatnessCompensationTables();
            Model.FromConnectorId((Domain.ConnectorId)connector).SetFlatnessCompensationState(false);
        }

        /// <summary>
        /// This method enables the spectral flatness compensation
        /// </summary>
        /// <param name="connector">It specifies the connector to enable the spectral flatness compensation</param>
        public void EnableSpectralFlatness(ConnectorId connector)
        {
            // The stored frequency is reset to 0 before enabling, so the next
            // ApplySpectralFlatness sets it fresh.
            Model.FromConnectorId((Domain.ConnectorId)connector).FlatnessCompensationFrequency = 0;
            Model.FromConnectorId((Domain.ConnectorId)connector).SetFlatnessCompensationState(true);
        }

        /// <summary>
        /// This method applies the Spectral Flatness Compensation for a destination connector
        /// </summary>
        /// <param name="connector">The connector</param>
        /// <param name="frequency">The Local Oscillator frequency</param>
        /// <param name="bw">The desired bandwidth</param>
        /// <param name="step">The frequency Resolution</param>
        /// <param name="direction">The connector direction</param>
        public void ApplySpectralFlatness(ConnectorId connector, double frequency, double bw, double step, Direction direction)
        {
            // The connector's enum name must also exist in the domain ConnectorId enum; the match
            // is by name, not by numeric value.
            if (!Enum.TryParse(connector.ToString(), out Domain.ConnectorId unitConnector))
            {
                throw new ArgumentException(string.Format("Invalid RRH connector {0}", connector));
            }

            // Only connectors numbered 200 or higher get a flatness response; for lower ids the
            // call returns without doing anything.
            if ((int)connector >= 200)
            {
                double CentralFrequency;

                Domain.Direction dir = (Domain.Direction)direction;
                CentralFrequency = RfManager.GetSourceFrequency(unitConnector, frequency, dir);

                Dictionary<int, double> shaps = RfManager.GetSpectralFlatness(unitConnector, frequency, bw, step, dir);

                // The first source connector for this direction is taken as the response source;
                // First throws if there is none.
                Model.FromConnectorId((Domain.ConnectorId)connector).SetFlatnessCompensationResponses(Connectors.GetSourceConnectors(unitConnector, dir).First().Id, dir, CentralFrequency, shaps);
            }
        }

        /// <summary>
        /// This method applies the spectrum inversion
        /// </summary>
        /// <param name="connector">The configurable connector</param>
        public void ApplySpectrumInversion(ConnectorId connector)
        {
            Model.FromConnectorId((Domain.ConnectorId)connector).SetSpectrumInversion((Domain.ConnectorId)connector, true);
        }

        /// <summary>
        /// Disables the spectrum inversion
        /// </summary>
        /// <param name="connector">The connector to disable the spectrum inversion</param>
        public void DeactivateSpectrumInversion(ConnectorId connector)
        {
            Model.FromConnectorId((Domain.ConnectorId)connector).SetSpectrumInversion((Domain.ConnectorId)connector, false);
        }
       
        /// <summary>
        /// Returns the flatness compensation vector
        /// </summary>
        /// <param name="connector">The connector from which the flatness is get</param>
        /// <param name="centralFreq">The central frequency</param>
        /// <param name="bandwidth">The band width</param>
        /// <param name="FreqStep">The step between freqencies</param>
        /// <param name="direction">The direction in which the flatness might be get</param>
        /// <returns>The vector with the flatness compensation</returns>
        public Dictionary<int, double> GetSpectralFlatness(ConnectorId connector, double centralFreq, double bandwidth, double FreqStep, Direction direction)
        {
            Domain.Direction dir = (Domain.Direction)direction;

            return RfManager.GetSpectralFlatness((Domain.ConnectorId)connector, centralFreq, bandwidth, FreqStep, dir);
        }

        /// <summary>
        /// Disables the signal for a specific connector
        /// </summary>
        /// <param name="connector">The connector to disable the signal that is being played</param>
        /// <param name="direction">the direction of the connector to disable the signal</param>
        public void DisableSignals(ConnectorId connector, Direction direction)
        {
            // The client direction is cast to the domain enum by its numeric value, so both enums
            // must keep the same values.
            DisableSignals(connector, signalPool[(Domain.Direction)direction]);
        }
 
        /// <summary>
        /// Restores the signal for the specific connector
        /// </summary>
        /// <param name="connector">It specifies the connector</param>
        /// <param name="direction">It specifies the connector direction to restore the signal</param>
        public void RestoreSignals(ConnectorId connector, Direction direction)
        {
            RestoreSignals(connector, signalPool[(Domain.Direction)direction]);
        }

        /// <summary>
        /// It checks if the connector is enabled
        /// </summary>
        /// <param name="connector">The connector to be checked</param>
        /// <param name="direction">It specifies wether the check is for "In" or "Out" direction or "Both"</param>
        /// <returns>Return true when the connector is enabled.Return false when the connector is disabled</returns>
        public bool IsConnectorEnabled(ConnectorId connector, Direction direction)
        {
            bool connState = false;

            // With Both the result is true if either direction has an active signal. Any other
            // value returns false.
            switch (direction)
            {
                case Direction.In:
                    {
                        connState = this.GetConnectorState(connector, this.signalPool[Domain.Direction.In]);

                        break;
                    }
                case Direction.Out:
                    {
                        connState = this.GetConnectorState(connector, this.signalPool[Domain.Direction.Out]);

                        break;
                    }
                case Direction.Both:
                    {
                        connState = this.GetConnectorState(connector, this.signalPool[Domain.Direction.In]);
                        connState |= this.GetConnectorState(connector, this.signalPool[Domain.Direction.Out]);

                        break;
                    }
            }

            return connState;
        }

        /// <summary>
        /// It checks if a signal is enabled in the pool
        /// </summary>
        /// <param name="connector">It specifies the connector</param>
        /// <param name="signalPool">it sepecifies the signal pool</param>
        /// <returns>return true when the signal is enabled, otherwise return false</returns>
        private bool GetConnectorState(ConnectorId connector, ISignalPool signalPool)
        {
            // Connector ids are compared as integers because the signal's connector id and the
            // client connector are different enum types.
            return signalPool.FindAll(s => (s.State == true) && (s.TargetConnector != null) && ((int)s.TargetConnector.Id == (int)connector)).Any();
        }
        
        /// <summary>
        /// Disables the signal for a specific connector
        /// </summary>
        /// <param name="connector">The connector from which the signal will be disabled</param>
        /// <param name="signalPool">The pool of signals</param>
        private void DisableSignals(ConnectorId connector, ISignalPool signalPool)
        {
            Domain.Connector destinationConnector = null;

            // Streaming signals stay enabled but are muted to negative infinity, with their power
            // saved first. Other signals are switched off. A stream that is already muted keeps
            // its previously saved power.
            foreach (var signal in signalPool.FindAll(s => (s.State == true) && (s.TargetConnector?.Id == (Domain.ConnectorId)connector)))
            {
                destinationConnector = signal.TargetConnector;
              
                if (signal is TsSignal stream)
                {
                    // save stream psd power and then disable it
                    if (!double.IsNegativeInfinity(stream.TargetPower))
                    {
                        streamPowers[stream] = stream.TargetPower;
                    }
                    stream.TargetPower = double.NegativeInfinity;
                }
                else
                {                  
                    signal.State = false;
                }
            }
            
            // Reconfiguring happens once, for the connector of the last matched signal, and only
            // if at least one signal matched.
            if (destinationConnector != null)
            {
                // RFM reconfiguration is needed after renegociating the frequency.
                // As we are disabling an signal we need to free its profile from the RFM
                signalPool.ReconfigureSignals(destinationConnector);
            }
        }

        /// <summary>
        /// It restores the signals previously disabled
        /// </summary>
        /// <param name="connector">It specifies the connector where the signal will be restored</param>
        /// <param name="signalPool">It specifies the signal pool</param>
        private void RestoreSignals(ConnectorId connector, ISignalPool signalPool)
        {
            Domain.Connector destinationConnector = null;

            // enable all disabled signals
            foreach (var signal in signalPool.FindAll(s => (s.State == false) && (s.TargetConnector?.Id == (Domain.ConnectorId)connector)))
            {
                destinationConnector = signal.TargetConnector;

                signal.State = true;
            }

            // for TSSignals recover its power values
            foreach (var signal in signalPool.FindAll<TsSignal>(s => (s.State == true) && (s.TargetConnector?.Id == (Domain.ConnectorId)connector)))
            {
                destinationConnector = signal.TargetConnector;

                // Only streams with a saved power get it back. The entry is then removed, so a
                // second restore leaves their power unchanged.
                if (this.streamPowers.TryGetValue(signal, out double power))
                {
                    signal.TargetPower = power;

                    this.streamPowers.Remove(signal);
                }
            }

            // RFM reconfiguration is needed after renegociating the frequency.
            // We already freed the profiles, but we want to retrive them
            if (destinationConnector != null)
            {
                signalPool.ReconfigureSignals(destinationConnector);
            }
        }

        public void SubscribesToConnectorStateChange()
        {
            var connection = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            // Each call adds the handler again, so subscribing twice sends every event twice until
            // a matching unsubscribe.
            this.signalPool.ConnectorStateChanged += ConnectorStateChange;
            this.eventDispatcher.SubscribeClient(connection);
        }

        public void UnsubscribeToConnectorStateChange()
        {
            var connection = OperationContext.Current.GetCallbackChannel<IPlatformServiceEvents>();
            this.signalPool.ConnectorStateChanged -= ConnectorStateChange;
            this.eventDispatcher.UnsubscribeClient(connection);
        }
       
        /// <summary>
        /// This runs on the pool's thread and forwards every connector change to all clients
        /// subscribed in this session.
        /// </summary>
        private void ConnectorStateChange(object sender, ConnectorStateEventArgs e)
        {
            this.eventDispatcher.DispatchOnConnectorStateChange(e.Connector, e.Direction);
        }
        #endregion
    }
}
