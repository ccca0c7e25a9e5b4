/*
 * Fixed index sizes for SCPI addressing. UL_INDEX and DL_INDEX both evaluate to 116,
 * TX_CHANNEL_INDEX to 108 and RX_CHANNEL_INDEX to 104.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Common
{
    internal static class Constants
    {
        internal const int UL_INDEX = 100 + 16;
        internal const int DL_INDEX = 100 + 16;
        internal const int TX_CHANNEL_INDEX = 100 + 8;
        internal const int RX_CHANNEL_INDEX = 100 + 4;
        internal const int CSET_INDEX = 8;
        internal const int PORT_INDEX = 8;
        internal const int RRH_INDEX = 8;
        internal const int CIU_INDEX = 1;
        internal const int CIU_CHANNEL_CARD_INDEX = 4;
    }
}
