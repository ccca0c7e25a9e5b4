// Replaces the platform system model library (Keysight.Uxm.Platform.SystemModel): the preset
// input power levels of a remote radio head fed by the channel emulator (Propsim). The service
// maps each preset to its level (Power1 -15, Power2 -20, Power3 -25).
namespace Keysight.Uxm.Platform.SystemModel
{
    public enum PropsimPower
    {
        Power1,
        Power2,
        Power3
    }
}
