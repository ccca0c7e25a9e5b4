using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.SystemModel;
using System;
using System.Linq;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Implementation
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true,
        IgnoreExtensionDataObject = true)]
    /// <summary>
    /// Wraps the propsim functionality
    /// </summary>
    public class Propsim : IPropsim
    {
        // Provides RFM methods
        private readonly IRfManager rfManager;

        // Provides specific Propsim related functionallity.
        private readonly IPropsimComponent propsim;

        /// <summary>
        /// The peak to average power ratio
        /// </summary>
        const int PAPR = -15;

        #region constructor

        public Propsim(IRfManager rfManager)
        {
            this.rfManager = rfManager;

            // If no emulator component is present, this is null and every member that uses it
            // throws NullReferenceException.
            propsim = rfManager.Components.OfType<IPropsimComponent>().FirstOrDefault();
        }
        #endregion

        #region IPropsim members

        /// <summary>
        /// Gets the propsim gain to be applied
        /// </summary>
        /// <param name="connector">The destination connector where the signal will be injected</param>        
        /// <returns>The Propsim gain</returns>
        public double GetPropsimGain(ConnectorId connector)
        {
            return propsim.GetGains(connector);
        }

        /// <summary>
        /// From the target frequency gets the central frequency to be used by the Remote Radio Head connectors
        /// </summary>
        /// <param name="connector">The destination connector where the signal will be injected</param>
        /// <param name="targetFreq">The target UXM Central frequency</param>
        /// <param name="direction">The Uxm connector direction</param>
        /// <returns>The Propsim central frequency</returns>
        public double GetUxmCentralFreq(ConnectorId connector, double targetFreq, Direction direction)
        {
            // The client direction is cast to the domain enum by its numeric value.
            return rfManager.GetSourceFrequency(connector, targetFreq, (Keysight.InstrumentServices.Common.Domain.Direction)direction);
        }

        /// <summary>
        /// Sets the input power for PropSim
        /// </summary>
        /// <param name="connector">The destination connector where the signal will be injected</param>
        /// <param name="power">The input power </param>        
        public void SetPropsimInputPower(ConnectorId connector, double power)
        {
            propsim.SetInputPower(connector, power);
        }

        public void SetPropsimMaximumOutputPower(ConnectorId connector, double power)
        {
            propsim.SetMaximumOutputPower(connector, power, PAPR);
        }

        /// <summary>
        /// Returns the Propsim output power
        /// </summary>
        /// <param name="connector">The destination connector where the signal will be injected</param>        
        /// <returns>Propsim's calculated output power</returns>
        public double GetPropsimOutputPower(ConnectorId connector)
        {
            return propsim.GetOutputPower(connector);
        }

        /// <summary>
        /// Sets Remote RadioHead (RRH) input power level
        /// </summary>
        /// <param name="connector">The destination connector where the signal will be injected</param>     
        /// <param name="power">Power level</param>
        public void SetRemoteRadioHeadInputPower(ConnectorId connector, PropsimPower power)
        {
            double powerLevel = 0;

            #region parameter checking

            // Each preset is a fixed level in 5-step increments: Power1 is -15, Power2 is -20 and
            // Power3 is -25. Any other value is rejected.
            switch (power)
            {
                case PropsimPower.Power1:
                    {                        
                        powerLevel = -15;                        

                        break;
                    }
                case PropsimPower.Power2:
                    {                        
                        powerLevel = -20;                        

                        break;
                    }
                case PropsimPower.Power3:
                    {                        
                        powerLevel = -25;

                        break;
                    }
                default:
                    {
                        throw new ArgumentException(string.Format("Propsim power {0} is out of valid range", power));
                    }
            }

            #endregion

            propsim.SetRemoteRadioHeadInputPower(connector, powerLevel, PAPR);
            
        }
        #endregion
    }
}
