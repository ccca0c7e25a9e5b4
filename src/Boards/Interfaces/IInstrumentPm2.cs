using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Second power meter contract, the one the generator and the start use. Its callers need no
    /// member beyond IInstrumentPm.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentPm2 : IInstrumentPm
    {
    }
}
