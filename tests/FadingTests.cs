/*
 * Writes a small fading configuration file into the service folder and checks the fading units
 * over WCF and SCPI. Both units report unavailable, a missing file is refused as not found, and an
 * existing file is refused because baseband fading is not available.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class FadingTests
    {
        private readonly DebugService service;

        public FadingTests(DebugService service) { this.service = service; }

        /// <summary>
        /// Two channel groups: group 0 sends input 1 to outputs 1 and 2 with the EPA5_Low files at
        /// update rate 5.5, and group 1 sends input 2 to output 3 with STATIC.sim at 7.25.
        /// </summary>
        private const string Smu =
            "[Channel Group 0]\nChannels = 0,1\n[Channel 0]\nInput = 1\nOutput = 1\nCirUpdateRate = 5.5\nCirControlFile = EPA5_Low/p_0_c0.sim\n" +
            "[Channel 1]\nInput = 1\nOutput = 2\nCirUpdateRate = 5.5\nCirControlFile = EPA5_Low/p_0_c3.sim\n" +
            "[Channel Group 1]\nChannels = 2\n[Channel 2]\nInput = 2\nOutput = 3\nCirUpdateRate = 7.25\nCirControlFile = STATIC.sim\n";

        // The start's system configuration has a propsim and baseband fading is never loaded
        // (FadingUnit.IsBBFadingLoaded), so both units refuse emulation after the file checks.
        [Fact]
        public void FadingUnitsOfTheStartRefuseBasebandEmulation()
        {
            string smu = Path.Combine(service.Folder, "Fading", "j18.smu");
            File.WriteAllText(smu, Smu);
            var fading = service.Wcf<IFading>();
            Assert.False(fading.IsAvailable(0));
            Assert.False(fading.IsAvailable(1));
            // The ".none" suffix names a file that does not exist; this is refused as not found
            // rather than as unavailable.
            var missing = Assert.ThrowsAny<FaultException>(() => fading.LoadFile(smu + ".none", 1));
            Assert.Contains("could not be found", missing.Message);
            Assert.Contains("BB Fading not available", Assert.ThrowsAny<FaultException>(() => fading.LoadFile(smu, 0)).Message);
            Assert.Contains("BB Fading not available", Assert.ThrowsAny<FaultException>(() => fading.ConfigureProfile(
                new[] { new EmulationProfile { CellId = OutputCellId.Cell1, Model = EmulationModel.EPA5, Correlation = Correlation.Low } }, 5, 1)).Message);

            var replies = service.Scpi("FAD1:ENAB?", "FAD2:ENAB?", $"FAD1:EMUL:LOAD \"{smu}\"", "SYST:ERR?", "SYST:ERR?");
            // Both units answer the enable queries with 0.
            Assert.Equal(new[] { "0", "0" }, replies.Take(2));
            Assert.Contains("BB Fading not available", replies[2]);
            // The load refusal was read at replies[2], which leaves the queue empty.
            Assert.Equal("0,\"No error\"", replies[3]);
        }
    }
}
