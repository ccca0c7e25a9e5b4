/*
 * Selects whether BBIQ communication is Local (0) or Remote (1).
 */
namespace Keysight.Uxm.Platform.Services.Instruments.Model.BBIQ
{
    public enum BBIQCommunication
    {
        Local,
        Remote
    }
}
