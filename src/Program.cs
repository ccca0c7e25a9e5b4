using System;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The start (StartService) is joined here once the classes it resolves are in the build.
            Console.Error.WriteLine("The instrument service start is not built yet.");
            return 1;
        }
    }
}
