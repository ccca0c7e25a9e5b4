/*
 * Checks, against the shared debug program, that IConfiguration serves connectors and that the
 * SCPI error queue and *RST behave as expected.
 */
using System.Linq;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class StartTests
    {
        private readonly DebugService service;

        public StartTests(DebugService service) { this.service = service; }

        [Fact]
        public void StartedProgramServesConnectorsOverWcfAndErrorsOverScpi()
        {
            var connectors = service.Wcf<IConfiguration>().GetAvailableConnectors().ToList();
            Assert.Contains(connectors, c => c.Id == ConnectorId.Connector1);
            Assert.True(connectors.Count > 1);

            // FOO:BAR gets no reply; its error is read once, and the next read is already clean.
            Assert.Equal(new[] { "0,\"No error\"", "-113,\"Undefined header;FOO:BAR\"", "0,\"No error\"" },
                service.Scpi("SYST:ERR?", "FOO:BAR", "SYST:ERR?", "SYST:ERR?"));
        }

        [Fact]
        public void ResetRaisesNoErrorAndForgetsWhatWasSet()
        {
            // 2e9 reads back as 2000000000; after *RST the same query gives NaN.
            Assert.Equal(new[] { "2000000000", "0,\"No error\"", "NaN" },
                service.Scpi("SOUR:AWG8:RFFR 2e9", "SOUR:AWG8:RFFR?", "*RST", "SYST:ERR?", "SOUR:AWG8:RFFR?"));
        }
    }
}
