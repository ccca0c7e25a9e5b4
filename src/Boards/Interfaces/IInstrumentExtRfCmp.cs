using Keysight.InstrumentServices.Common.Domain;
using System.Collections.Generic;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
    /// <summary>
    /// Contract for the compensation of an external RF path.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IInstrumentExtRfCmp : IInstrumentBase
    {
        /// <summary>
        /// Enable external RF path compensation
        /// </summary>
        void EnableExtCompensation();

        /// <summary>
        /// Disable external RF path compensation
        /// </summary>
        void DisableExtCompensation();

        /// <summary>
        /// Deletes the responses of the defined external RF compensation file.
        /// </summary>
        void DeleteExtCompensationResponses();

        /// <summary>
        /// Loads an RF response for an external RF compensation file.
        /// </summary>
        /// <param name="connector">The connector to associate to the response.</param>
        /// <param name="direction">In or Out to associate to the response.</param>
        /// <param name="centralfreq">The central frequency to associate to the response.</param>
        /// <param name="response">Dictionary with frequency where the key is the frequency in Hz and the value the response in dB.</param>
        /// <exception cref="ArgumentException">Task directory file is missing.</exception>
        /// <exception cref="IxlevikException">Invalid connector is not valid.</exception>
        /// <exception cref="OperationFailedException">External compensation operation could not be executed.</exception>
        void LoadExtCompensationResponse(ConnectorId connector, Direction direction, double centralfreq, Dictionary<int, double> response);
    }
}
