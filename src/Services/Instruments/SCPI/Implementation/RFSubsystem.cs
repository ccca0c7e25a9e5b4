/*
 * Maps the SCPI RF commands onto the IRF service, casting the int connector argument to
 * ConnectorId and always passing the output direction. Each attribute records the command header
 * that its method serves.
 */
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class RFSubSystem : IRFSubsystem
    {
        private readonly IRF Svc;

        public RFSubSystem(IRF service)
        {
            Svc = service ?? throw new global::System.ArgumentNullException(nameof(service));
        }

        [ScpiNodeMappingAttribute("RF:SIGNals:DISable {0}")]
        public void DisableSignals(int connector)
        {
            // An int outside the enum's defined values is passed through unchanged by the cast.
            Svc.DisableSignals((ConnectorId) connector, Direction.Output);
        }

        [ScpiNodeMappingAttribute("RF:SIGNals:RESTore {0}")]
        public void RestoreSignals(int connector)
        {
            Svc.RestoreSignals((ConnectorId) connector, Direction.Output);
        }

        [ScpiNodeMappingAttribute("SYST:RF:RES")]
        public void Reset()
        {
            Svc.Reset();
        }
    }
}
