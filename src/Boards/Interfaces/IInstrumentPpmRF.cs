using System;
using System.Reflection;

namespace Keysight.Uxm.Platform.Boards.Interfaces
{
   
    /// <summary>
    /// Automatic gain control for the downlink cells. This interface does not inherit
    /// IInstrumentBase.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public interface IInstrumentPpmRF 
    {        
        #region RF Automatic Gain Control

        /// <summary>
        /// Turn ON the RF automatic gain control for all the DL cells
        /// </summary>
        void AGC_EnableSystem();

        /// <summary>
        /// Turn OFF the RF automatic gain control for all the DL cells
        /// </summary>
        void AGC_DisableSystem();

        /// <summary>
        /// Reads the state of the RF automatic gain control for all the DL cells
        /// </summary>
        /// <returns>state of the RF automatic gain control for all the DL cells</returns>
        bool AGC_GetSystemState();

        /// <summary>
        /// Turn ON the RF automatic gain control for a specific DL cell
        /// </summary>
        /// <param name="cellId">Cell to enable [1..16]</param>
        void AGC_EnableCell(int cellId);

        /// <summary>
        /// Turn OFF the RF automatic gain control for a specific DL cell
        /// </summary>
        /// <param name="cellId">Cell to enable [1..16]</param>
        void AGC_DisableCell(int cellId);

        /// <summary>
        /// Reads the state of the RF automatic gain control for a specific DL cell
        /// </summary>
        /// <param name="cellId">Cell to enable [1..16]</param>
        /// <returns>state for a specific DL cell</returns>
        bool AGC_GetCellState(int cellId);

        /// <summary>
        /// Configures the RF connector for a specific DL cell
        /// </summary>
        /// <param name="cellId">DL cell to be used [1..16]</param>
        /// <param name="EIPMax">The Maximal value of EIP to be used in all connectors [dBm].</param>
        /// <param name="EIPMin">The Minimal value of EIP to be used in all connectors [dBm].</param>
        /// <param name="connectors">List of connectors to be assign to the used DL cell</param>
        /// <param name="EIPs">List of relevant EIPs to be assign to the used connector</param>
        /// <exception cref="Exception">Invalid Cell index</exception>
        /// <exception cref="Exception">operation failed, because of invalid configuration </exception>
        void AGC_ConfigureConnector(int cellId, double EIPMax, double EIPMin, int[] connectors, double[] EIPs);
        #endregion
    }
}
