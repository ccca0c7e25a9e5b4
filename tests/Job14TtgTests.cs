using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class Job14TtgTests
    {
        private readonly DebugService service;

        public Job14TtgTests(DebugService service) { this.service = service; }

        [Fact]
        public void TriggersSwitchAndConnectorBlankingOverWcf()
        {
            var ttg = service.Wcf<ITtg>();
            ttg.SwitchOn(new[] { TrigConnector.TrigA5, TrigConnector.TrigA6 }, 1, 1);
            ttg.SwitchOff(new[] { TrigConnector.TrigA5 }, 1, 1);
            Assert.False(ttg.GetState(TrigConnector.TrigA5, 1, 1));
            Assert.True(ttg.GetState(TrigConnector.TrigA6, 1, 1));
            // Blanking is looked up from the connector (unit 1 for connector 10).
            ttg.SetConnectorBlankingState(ConnectorId.Connector10, true);
        }

        [Fact]
        public void ConnectorNumberingAndDcbRules()
        {
            var ttg = service.Wcf<ITtg>();
            // B connectors fold onto the same six TTG triggers as the A connectors.
            ttg.SwitchOn(new[] { TrigConnector.TrigB4 }, 1, 2);
            Assert.True(ttg.GetState(TrigConnector.TrigA4, 1, 2));
            ttg.SwitchOff(new[] { TrigConnector.TrigA4 }, 1, 2);
            Assert.False(ttg.GetState(TrigConnector.TrigB4, 1, 2));
            // Measurement triggers only on DCB 1.
            Assert.ThrowsAny<FaultException>(() => ttg.Configure(new Trigger[] { new MeasurementInTrigger { Connector = TrigConnector.TrigA1, UnitId = 1, DCB = 2 } }));
        }
    }
}
