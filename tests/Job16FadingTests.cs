using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Services.Instruments;
using Keysight.Uxm.Platform.Services.Instruments.Model.Fading;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Instruments.Tests
{
    [Collection("debug")]
    public class Job16FadingTests
    {
        private readonly DebugService service;

        public Job16FadingTests(DebugService service) { this.service = service; }

        private const string Smu =
            "[Channel Group 0]\nChannels = 0,1\n[Channel 0]\nInput = 1\nOutput = 1\nCirUpdateRate = 5.5\nCirControlFile = EPA5_Low/p_0_c0.sim\n" +
            "[Channel 1]\nInput = 1\nOutput = 2\nCirUpdateRate = 5.5\nCirControlFile = EPA5_Low/p_0_c3.sim\n" +
            "[Channel Group 1]\nChannels = 2\n[Channel 2]\nInput = 2\nOutput = 3\nCirUpdateRate = 7.25\nCirControlFile = STATIC.sim\n";

        private static OutputCell Cell(OutputCellId id, params int[] streams) =>
            new OutputCell { Id = id, Streams = streams.Select(s => new OutputStream { Id = (OutputStreamId)s }).ToArray() };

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
            var missing = Assert.ThrowsAny<FaultException>(() => fading.LoadFile(smu + ".none", 1));
            Assert.Contains("could not be found", missing.Message);
            Assert.Contains("BB Fading not available", Assert.ThrowsAny<FaultException>(() => fading.LoadFile(smu, 0)).Message);
            Assert.Contains("BB Fading not available", Assert.ThrowsAny<FaultException>(() => fading.ConfigureProfile(
                new[] { new EmulationProfile { CellId = OutputCellId.Cell1, Model = EmulationModel.EPA5, Correlation = Correlation.Low } }, 5, 1)).Message);

            var replies = service.Scpi("FAD1:ENAB?", "FAD2:ENAB?", $"FAD1:EMUL:LOAD \"{smu}\"", "SYST:ERR?", "SYST:ERR?");
            Assert.Equal(new[] { "0", "0" }, replies.Take(2));
            Assert.Contains("BB Fading not available", replies[2]);
            Assert.Equal("0,\"No error\"", replies[3]);
        }

        [Fact]
        public void SmuFileGivesItsChannelGroupsAndBadLinesFailAsFileFormat()
        {
            var smu = new SMUManager(new LicenseHandlerStub());
            var cells = new[] { Cell(OutputCellId.Cell1, 1, 2), Cell(OutputCellId.Cell2, 3) };
            SMUManager.ReadAndLoad(smu, new MemoryStream(Encoding.UTF8.GetBytes(Smu)), cells);
            var groups = smu.GetConfiguredChannelGroup().OrderBy(g => g.Id).ToList();
            Assert.Equal(new[] { 1, 2 }, groups.Select(g => g.Id));
            Assert.Equal(new[] { 1, 2 }, groups[0].L1Streams);
            Assert.Equal(new[] { "0:0>0 5.5 p_0_c0.sim", "1:0>1 5.5 p_0_c3.sim" },
                groups[0].Channels.Select(c => $"{c.Id}:{c.InputStream}>{c.OutputStream} {c.DopplerFrequency} {c.ProfilePath}"));
            Assert.Equal("2:1>2 7.25", groups[1].Channels.Select(c => $"{c.Id}:{c.InputStream}>{c.OutputStream} {c.DopplerFrequency}").Single());

            // A group with no defined cell, and a channel outside every group.
            foreach (var bad in new[] { "[Channel Group 2]\nChannels = 0\n", "[Channel 9]\nInput = 1\n" })
                Assert.Equal("FileFormatException", Assert.ThrowsAny<Exception>(() => SMUManager.ReadAndLoad(smu, new MemoryStream(Encoding.UTF8.GetBytes(bad)), cells)).GetType().Name);
        }

        [Fact]
        public void ProfilesComeOnlyFromInsideFadingFolderAndAreLicenceChecked()
        {
            string folder = Path.Combine(AppSettings.GetString("FadingFolder"), "J18A_Low");
            Directory.CreateDirectory(folder);
            // A profile: offset of the licence list, then (after 2 bytes) its length and the list.
            var licences = Encoding.UTF8.GetBytes("L:FADE1 L:FADE2\0");
            var sim = new byte[] { 4, 0, 0, 0, 0, 0, (byte)licences.Length, 0 }.Concat(licences).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "p_0_c0.sim"), sim);

            var smu = new SMUManager(new LicenseHandlerStub());
            smu.CreateChannelGroup(1, 1, 1);
            Assert.Throws<ArgumentException>(() => smu.ConfigureChannelGroup(1, "../J18A", "Low"));
            Assert.Throws<ArgumentException>(() => smu.ConfigureChannelGroup(1, "J18A", Correlation.XpolLow.ToString())); // X-pol needs even MxN
            Assert.Throws<ArgumentException>(() => smu.ConfigureChannelGroup(2, "J18A", "Low"));
            Directory.CreateDirectory(folder.Replace("Low", "High"));
            Assert.Throws<FileNotFoundException>(() => smu.ConfigureChannelGroup(1, "J18A", "High"));
            smu.ConfigureChannelGroup(1, "J18A", "Low");
            smu.Apply();
            Assert.Contains("CirControlFile = p_0_c0.sim", new StreamReader(smu.SMUStream).ReadToEnd());
        }

        [Fact]
        public void DestroyedChannelGroupGivesBackItsChannelsInputsAndOutputs()
        {
            var smu = new SMUManager(new LicenseHandlerStub());
            string Channels(int id) => string.Join(" ", smu.GetConfiguredChannelGroup().Single(g => g.Id == id).Channels.Select(c => $"{c.Id}:{c.InputStream}>{c.OutputStream}"));
            smu.CreateChannelGroup(1, 4, 2);
            smu.CreateChannelGroup(2, 4, 1);
            smu.CreateChannelGroup(3, 2, 1); // outputs 9 and 10: past 8, so indexes 16 and 17
            var first = Channels(1);
            var third = Channels(3);
            Assert.Equal("12:3>16 13:3>17", third);
            smu.DestroyChannelGroup(3);
            smu.DestroyChannelGroup(1);
            smu.CreateChannelGroup(1, 4, 2);
            smu.CreateChannelGroup(3, 2, 1);
            Assert.Equal(first, Channels(1));
            Assert.Equal(third, Channels(3));
        }
    }
}
