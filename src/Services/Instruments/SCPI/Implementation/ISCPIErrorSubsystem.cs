/*
 * Returns the answer to the SCPI system error-all query as one string.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public interface ISCPIErrorSubsystem
    {
        string SystemErrorAllQuery();
    }
}
