/*
 * Answers the all-errors query with an empty string every time.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class SCPIErrorSubSystem : ISCPIErrorSubsystem
    {
        public string SystemErrorAllQuery()
        {
            return string.Empty;
        }
    }
}
