/*
 * Declares the compensation handlers for external and internal correction sets, which mirror each
 * other at port and set level. Only the external side has members that take no port: the overall
 * state, a reset and the lists of defined and active sets.
 */
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;

namespace Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI
{
    /// <summary>
    /// Handlers of the calibration (CALibration:EXTernal, CALibration:INTernal) SCPI commands, one method per command or query.
    /// </summary>
    public interface ICalibrationSubsystem
    {
        void ExternalStateCmd(bool state);
        void ExternalResetCmd();
        string ExternalDefinedCsetQuery();
        string ExternalACtiveCsetQuery();
        void ExternalPortResetCmd(int port);
        /// <summary>
        /// Port and set directions travel as PortDirection, the type CSetDirection converts to and
        /// from.
        /// </summary>
        void ExternalPortDirectionCmd(int port, PortDirection direction);
        PortDirection ExternalPortDirectionQuery(int port);
        string ExternalPortDefinedCsetQuery(int port);
        string ExternalPortActiveCsetQuery(int port);
        /// <summary>
        /// Correction state and set state are commands with no matching query. The defined and
        /// active set queries return their answers as strings.
        /// </summary>
        void ExternalPortCorrectionStateCmd(int port, bool state);
        void ExternalPortCsetResetCmd(int port, int cset);
        void ExternalPortCsetDirectionCmd(int port, int cset, PortDirection direction);
        PortDirection ExternalPortCsetDirectionQuery(int port, int cset);
        /// <summary>
        /// Set data is passed in and read back as a string, with the port and set numbers given as
        /// ints.
        /// </summary>
        void ExternalPortCsetDataCmd(int port, int cset, string data);
        string ExternalPortCsetDataQuery(int port, int cset);
        void ExternalPortCsetStateCmd(int port, int cset, bool state);
        /// <summary>
        /// The internal members below take the same arguments as their external twins above, in a
        /// different order for state and data.
        /// </summary>
        void InternalPortResetCmd(int port);
        void InternalPortDirectionCmd(int port, PortDirection direction);
        PortDirection InternalPortDirectionQuery(int port);
        string InternalPortDefinedCsetQuery(int port);
        string InternalPortActiveCsetQuery(int port);
        void InternalPortCorrectionStateCmd(int port, bool state);
        void InternalPortCsetResetCmd(int port, int cset);
        void InternalPortCsetDirectionCmd(int port, int cset, PortDirection direction);
        PortDirection InternalPortCsetDirectionQuery(int port, int cset);
        void InternalPortCsetStateCmd(int port, int cset, bool state);
        void InternalPortCsetDataCmd(int port, int cset, string data);
        string InternalPortCsetDataQuery(int port, int cset);
        void Reset();
    }
}
