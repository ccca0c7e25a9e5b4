using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Per-connector trigger width and blanking. This interface does not inherit IInstrumentBase.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentPpmTtg
    {
        /// <summary>
        /// Set connector's extra width
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <param name="extraWidth">ExtraWidth(1024x3250 ns) (Range:0~1023).</param>
        void SetTriggerExtraWidth(int connector, int extraWidth);

        /// <summary>
        /// Set the connector blanking state
        /// </summary>
        /// <param name="connector">Connector ID</param>
        /// <param name="enabled">TRUE-enabled blanking.</param>
        void SetConnectorBlankingState(int connector, bool enabled);
    }
}
