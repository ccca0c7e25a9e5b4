using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Members every board instrument shares: the board address, the connection and the common
    /// SCPI identity and reset.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentBase
    {
        /// <summary>
        /// Address of the board the instrument lives on.
        /// </summary>
        String Address { get; }

        Boolean Connected { get; }

        void Connect();

        String GetIDN();

        void Reset();
    }
}
