namespace Keysight.Uxm.Platform.Services.Instruments
{
    /// <summary>
    /// Per-unit sizes of one UXM unit's TS controller: ids above these belong to the next unit
    /// and are folded back by Utils.GetUXMCompensatedIndex. They match the sizes Utils uses for
    /// cells (16), downlink source streams (32), uplink sink streams (16) and connectors (8).
    /// </summary>
    internal static class UxMValues
    {
        internal const int MAX_CELL = 16;
        internal const int MAX_CONTROLLER_STREAM_SOURCE = 32;
        internal const int MAX_CONTROLLER_STREAM_SINK = 16;
        internal const int MAX_CONTROLLER_CONNECTOR = 8;
    }
}
