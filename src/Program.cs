using System;
using System.IO;
using System.Linq;
using System.Threading;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Services.Instruments.Bootstrap;
using Keysight.Uxm.Platform.Services.TestModel.Model.Implementation.PlatformControl;
using Unity;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    /// <summary>
    /// Starts the instrument service: "--debug" runs it on the simulated instruments, an optional
    /// role name picks the unit role.
    /// </summary>
    public static class Program
    {
        private static readonly string[] FolderSettings = { "PlatformSharedFolder", "FadingFolder", "ExternalCompensation", "InternalCompensation", "UE_CAL_Repo" };

        public static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine("Instrument service running. Press Ctrl+C to stop.");
            Thread.Sleep(Timeout.Infinite);
        }

        public static IUnityContainer Start(string[] args)
        {
            bool debugMode = args.Contains("--debug");
            string roleName = args.FirstOrDefault(a => !a.StartsWith("--"));
            var role = roleName == null ? UnitRole.Standalone : (UnitRole)Enum.Parse(typeof(UnitRole), roleName, true);

            // The folders named in the settings are relative to the program's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            foreach (var folder in FolderSettings)
                Directory.CreateDirectory(AppSettings.GetString(folder));

            var container = new UnityContainer();
            container.StartService(role, debugMode);
            return container;
        }
    }
}
