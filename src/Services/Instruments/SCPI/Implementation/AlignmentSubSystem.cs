/*
 * Exposes calibration alignment commands over SCPI for three connector families: LF, IF and
 * millimetre-wave (MMW). Each public method carries a ScpiNodeMapping pattern in which {0} is the
 * port number and {1} and {2} are the command's parameters. Every method first turns the 1-based
 * port number into a ConnectorId through the family's index helper, then hands the connector to a
 * shared helper along with its arguments. Transmit, receive and combined queries pass a fixed
 * Direction value, while the link-gain queries pass the caller's PortDirection. An out-of-range
 * port throws ArgumentException in the index helper, so the shared helper is never reached for a
 * bad port.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    using System;
    using Model;
    using Model.Interface;
    using InstrumentServices.Common.ScpiService;
    using Interfaces.SCPI;
    using Platform.Logging.Utility;

    public partial class AlignmentSubSystem : IAlignmentSubsystem
    {
        /// <summary>
        /// Held from construction; the constructor rejects null, so this is never null on a
        /// constructed instance.
        /// </summary>
        private readonly IControl Svc;
        /// <summary>
        /// Alignment service reference, also guaranteed non-null by the constructor.
        /// </summary>
        private readonly IInternalAlignments SvcAlignment;
        /// <summary>
        /// Configuration service reference, non-null once construction succeeds.
        /// </summary>
        private readonly IConfiguration SvcConfiguration;

        /// <summary>
        /// All three services are required; supplying null for any one of them aborts construction.
        /// </summary>
        public AlignmentSubSystem(IControl service, IInternalAlignments serviceAlign, IConfiguration serviceConfig)
        {
            // A null argument throws ObjectDisposedException rather than ArgumentNullException.
            // Its message is this object's string form followed by "ctor arguments error". Checks
            // run in field order, so with two nulls the first failing argument decides which line
            // throws.
            this.Svc = service ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
            this.SvcAlignment = serviceAlign ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
            this.SvcConfiguration = serviceConfig ?? throw new ObjectDisposedException(string.Format("{0} ctor arguments error", this));
        }


        public void Reset()
        {
        }


        #region LF
        #region LOOPBACK
        // CALibration:ALIGn:LF<port>:LOOPback:STATe 1 | 0 | ON | OFF
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:LOOPback:STATe {1}")]
        public void LfLoopbackStateCmd(int portIndex, bool state)
        {
            // portIndex comes from the LF{0} suffix and must be 1 to 8. For example, 3 becomes
            // LF_3, while 9 throws ArgumentException before LoopbackStateCmd runs, so no loopback
            // change is attempted for an invalid port.
            LoopbackStateCmd(IndexToLFConnector(portIndex), state);
        }

        // CALibration:ALIGn:LF<port>:LOOPback:STATe?
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:LOOPback:STATe?")]
        public bool LfLoopbackStateQuery(int portIndex)
        {
            // Reads the loopback state for the mapped LF connector; the same 1 to 8 range applies
            // before the query is made.
            return LoopbackStateQuery(IndexToLFConnector(portIndex));
        }

        // CALibration:ALIGn:LF<port>:LOOPback:POWer? <Freq>, <EIP>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:LOOPback:POWer? {1}, {2}")]
        public double LfLoopbackPowerQuery(int portIndex, double freq, double eip)
        {
            // freq and eip are forwarded unchanged in the order the SCPI pattern lists them, {1}
            // then {2}.
            return LoopbackPowerQuery(IndexToLFConnector(portIndex), freq, eip);
        }
        // CALibration:ALIGn:LF<port>:LOOPback:GAIN? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:LOOPback:GAIN? {1}")]
        public double LfLoopbackGainQuery(int portIndex, double freq)
        {
            // Only a frequency is taken here; the LOOPback:GAIN node has no second parameter,
            // unlike LOOPback:POWer.
            return LoopbackGainQuery(IndexToLFConnector(portIndex), freq);
        }
        #endregion

        #region LINK
        // CALibration:ALIGn:LF<port>:GAIN? UPLink | DOWNlink
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:GAIN? {1}")]
        public double LfLinkGainQuery(int portIndex, PortDirection link)
        {
            // The UPLink or DOWNlink choice from {1} arrives as a PortDirection and is passed
            // straight to LinkGainQuery. It is the only query family here that uses PortDirection
            // instead of a fixed Direction.
            return LinkGainQuery(IndexToLFConnector(portIndex), link);
        }
        #endregion

        #region TX
        // CALibration:ALIGn:LF<port>:TX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TX:POWer? {1}, {2}")]
        public double TxLfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // Direction.Tx is fixed here. The RX and TXRX methods below differ only in the
            // Direction they pass, so a change to AlignmentPowerQuery's parameters must be made in
            // all nine POWer callers across LF, IF and MMW.
            return AlignmentPowerQuery(IndexToLFConnector(portIndex), Direction.Tx, freq, papr);
        }
        // CALibration:ALIGn:LF<port>:TX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TX:LEVel? {1}")]
        public double TxLfAlignmentLevelQuery(int portIndex, double freq)
        {
            // LEVel takes a frequency but no PAPR, so AlignmentLevelQuery receives one fewer
            // argument than the POWer path.
            return AlignmentLevelQuery(IndexToLFConnector(portIndex), Direction.Tx, freq);
        }
        // CALibration:ALIGn:LF<port>:TX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TX:MEAS? {1}")]
        public double TxLfAlignmentMeasureQuery(int portIndex, double freq)
        {
            // MEAS mirrors LEVel in its arguments; the two differ only in which shared helper
            // receives the connector.
            return AlignmentMeasureQuery(IndexToLFConnector(portIndex), Direction.Tx, freq);
        }
        #endregion

        #region RX
        // CALibration:ALIGn:LF<port>:RX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:RX:POWer? {1}, {2}")]
        public double RxLfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // Same mapping as the TX power query, but with Direction.Rx.
            return AlignmentPowerQuery(IndexToLFConnector(portIndex), Direction.Rx, freq, papr);
        }
        // CALibration:ALIGn:LF<port>:RX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:RX:LEVel? {1}")]
        public double RxLfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToLFConnector(portIndex), Direction.Rx, freq);
        }
        // CALibration:ALIGn:LF<port>:RX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:RX:MEAS? {1}")]
        public double RxLfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToLFConnector(portIndex), Direction.Rx, freq);
        }
        #endregion

        #region TXRX
        // CALibration:ALIGn:LF<port>:TXRX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TXRX:POWer? {1}, {2}")]
        public double TxRxLfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // Direction.TxRx is passed for the combined TXRX node.
            return AlignmentPowerQuery(IndexToLFConnector(portIndex), Direction.TxRx, freq, papr);
        }
        // CALibration:ALIGn:LF<port>:TXRX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TXRX:LEVel? {1}")]
        public double TxRxLfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToLFConnector(portIndex), Direction.TxRx, freq);
        }
        // CALibration:ALIGn:LF<port>:TXRX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:LF{0}:TXRX:MEAS? {1}")]
        public double TxRxLfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToLFConnector(portIndex), Direction.TxRx, freq);
        }

        #endregion
        #endregion

        #region IF
        #region LOOPBACK
        // CALibration:ALIGn:IF<port>:LOOPback:STATe 1 | 0 | ON | OFF
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:LOOPback:STATe {1}")]
        public void IfLoopbackStateCmd(int portIndex, bool state)
        {
            // IF ports accept only 1 to 4. A port number of 5 is valid on LF and MMW but throws
            // ArgumentException here.
            LoopbackStateCmd(IndexToIFConnector(portIndex), state);
        }

        // CALibration:ALIGn:IF<port>:LOOPback:STATe?
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:LOOPback:STATe?")]
        public bool IfLoopbackStateQuery(int portIndex)
        {
            // Uses the IF mapping, so the same 1 to 4 limit applies before LoopbackStateQuery is
            // called.
            return LoopbackStateQuery(IndexToIFConnector(portIndex));
        }

        // CALibration:ALIGn:IF<port>:LOOPback:POWer? <Freq>, <EIP>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:LOOPback:POWer? {1}, {2}")]
        public double IfLoopbackPowerQuery(int portIndex, double freq, double eip)
        {
            return LoopbackPowerQuery(IndexToIFConnector(portIndex), freq, eip);
        }
        // CALibration:ALIGn:IF<port>:LOOPback:GAIN? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:LOOPback:GAIN? {1}")]
        public double IfLoopbackGainQuery(int portIndex, double freq)
        {
            return LoopbackGainQuery(IndexToIFConnector(portIndex), freq);
        }
        #endregion
        #region LINK
        // CALibration:ALIGn:IF<port>:GAIN? UPLink | DOWNlink
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:GAIN? {1}")]
        public double IfLinkGainQuery(int portIndex, PortDirection link)
        {
            // Same link-gain path as LF, with an IF connector in place of the LF one.
            return LinkGainQuery(IndexToIFConnector(portIndex), link);
        }
        #endregion

        #region TX
        // CALibration:ALIGn:IF<port>:TX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TX:POWer? {1}, {2}")]
        public double TxIfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // From here the IF methods repeat the LF pattern exactly. Only the index helper
            // differs, and with it the accepted port range.
            return AlignmentPowerQuery(IndexToIFConnector(portIndex), Direction.Tx, freq, papr);
        }
        // CALibration:ALIGn:IF<port>:TX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TX:LEVel? {1}")]
        public double TxIfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToIFConnector(portIndex), Direction.Tx, freq);
        }
        // CALibration:ALIGn:IF<port>:TX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TX:MEAS? {1}")]
        public double TxIfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToIFConnector(portIndex), Direction.Tx, freq);
        }
        #endregion

        #region RX
        // CALibration:ALIGn:IF<port>:RX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:RX:POWer? {1}, {2}")]
        public double RxIfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            return AlignmentPowerQuery(IndexToIFConnector(portIndex), Direction.Rx, freq, papr);
        }
        // CALibration:ALIGn:IF<port>:RX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:RX:LEVel? {1}")]
        public double RxIfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToIFConnector(portIndex), Direction.Rx, freq);
        }
        // CALibration:ALIGn:IF<port>:RX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:RX:MEAS? {1}")]
        public double RxIfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToIFConnector(portIndex), Direction.Rx, freq);
        }
        #endregion

        #region TXRX
        // CALibration:ALIGn:IF<port>:TXRX:POWer? <freq><, PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TXRX:POWer? {1}, {2}")]
        public double TxRxIfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // The SCPI comment above shows "<freq><, PAPR>", but the mapped pattern still expects
            // both {1} and {2}, and papr is always passed on.
            return AlignmentPowerQuery(IndexToIFConnector(portIndex), Direction.TxRx, freq, papr);
        }
        // CALibration:ALIGn:IF<port>:TXRX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TXRX:LEVel? {1}")]
        public double TxRxIfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToIFConnector(portIndex), Direction.TxRx, freq);
        }
        // CALibration:ALIGn:IF<port>:TXRX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:IF{0}:TXRX:MEAS? {1}")]
        public double TxRxIfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToIFConnector(portIndex), Direction.TxRx, freq);
        }

        #endregion
        #endregion

        #region RF
        #region LOOPBACK
        // CALibration:ALIGn:MMW<port>:LOOPback:STATe 1 | 0 | ON | OFF
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:LOOPback:STATe {1}")]
        public void RfLoopbackStateCmd(int portIndex, bool state)
        {
            // Methods named Rf bind to MMW nodes and MMW connectors; the Rf prefix appears only in
            // the C# names, never in the SCPI text.
            LoopbackStateCmd(IndexToMMWConnector(portIndex), state);
        }

        // CALibration:ALIGn:MMW<port>:LOOPback:STATe?
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:LOOPback:STATe?")]
        public bool RfLoopbackStateQuery(int portIndex)
        {
            // MMW ports accept 1 to 8, the same range as LF.
            return LoopbackStateQuery(IndexToMMWConnector(portIndex));
        }

        // CALibration:ALIGn:MMW<port>:LOOPback:POWer? <Freq>, <EIP>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:LOOPback:POWer? {1}, {2}")]
        public double RfLoopbackPowerQuery(int portIndex, double freq, double eip)
        {
            return LoopbackPowerQuery(IndexToMMWConnector(portIndex), freq, eip);
        }
        // CALibration:ALIGn:MMW<port>:LOOPback:GAIN? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:LOOPback:GAIN? {1}")]
        public double RfLoopbackGainQuery(int portIndex, double freq)
        {
            return LoopbackGainQuery(IndexToMMWConnector(portIndex), freq);
        }
        #endregion

        #region LINK
        // CALibration:ALIGn:MMW<port>:GAIN? UPLink | DOWNlink
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:GAIN? {1}")]
        public double RfLinkGainQuery(int portIndex, PortDirection link)
        {
            // Link gain for an MMW connector follows the same path as the LF and IF versions.
            return LinkGainQuery(IndexToMMWConnector(portIndex), link);
        }
        #endregion

        #region TX
        // CALibration:ALIGn:MMW<port>:TX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TX:POWer? {1}, {2}")]
        public double TxRfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // Tx power for an MMW port. The RX and TXRX variants below change only the Direction
            // argument.
            return AlignmentPowerQuery(IndexToMMWConnector(portIndex), Direction.Tx, freq, papr);
        }
        // CALibration:ALIGn:MMW<port>:TX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TX:LEVel? {1}")]
        public double TxRfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToMMWConnector(portIndex), Direction.Tx, freq);
        }
        // CALibration:ALIGn:MMW<port>:TX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TX:MEAS? {1}")]
        public double TxRfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToMMWConnector(portIndex), Direction.Tx, freq);
        }
        #endregion

        #region RX
        // CALibration:ALIGn:MMW<port>:RX:POWer? <freq><, PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:RX:POWer? {1}, {2}")]
        public double RxRfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            // The PAPR argument is forwarded here even though the comment above marks it as
            // optional.
            return AlignmentPowerQuery(IndexToMMWConnector(portIndex), Direction.Rx, freq, papr);
        }
        // CALibration:ALIGn:MMW<port>:RX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:RX:LEVel? {1}")]
        public double RxRfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToMMWConnector(portIndex), Direction.Rx, freq);
        }
        // CALibration:ALIGn:MMW<port>:RX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:RX:MEAS? {1}")]
        public double RxRfAlignmentMeasureQuery(int portIndex, double freq)
        {
            return AlignmentMeasureQuery(IndexToMMWConnector(portIndex), Direction.Rx, freq);
        }

        #endregion

        #region TXRX
        // CALibration:ALIGn:MMW<port>:TXRX:POWer? <freq>, <PAPR>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TXRX:POWer? {1}, {2}")]
        public double TxRxRfAlignmentPowerQuery(int portIndex, double freq, double papr)
        {
            return AlignmentPowerQuery(IndexToMMWConnector(portIndex), Direction.TxRx, freq, papr);
        }
        // CALibration:ALIGn:MMW<port>:TXRX:LEVel? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TXRX:LEVel? {1}")]
        public double TxRxRfAlignmentLevelQuery(int portIndex, double freq)
        {
            return AlignmentLevelQuery(IndexToMMWConnector(portIndex), Direction.TxRx, freq);
        }
        // CALibration:ALIGn:MMW<port>:TXRX:MEAS? <freq>
        [ScpiNodeMapping("CALibration:ALIGn:MMW{0}:TXRX:MEAS? {1}")]
        public double TxRxRfAlignmentMeasureQuery(int portIndex, double freq)
        {
            // This is the last delegating method; each of the three families exposes the same set
            // of nodes over its own connector type.
            return AlignmentMeasureQuery(IndexToMMWConnector(portIndex), Direction.TxRx, freq);
        }

        #endregion
        #endregion

        #region Utility Function
        /// <summary>
        /// Maps an MMW port number to its ConnectorId, with 1 giving MMW_1 and 8 giving MMW_8. Each
        /// value from 1 to 8 has its own case, so the mapping does not depend on how the enum
        /// members are numbered.
        /// </summary>
        private static ConnectorId IndexToMMWConnector(int mmwIndex)
        {
            // This starting value is overwritten on every path that returns, because the default
            // case throws instead of falling back to it.
            ConnectorId connector = ConnectorId.MMW_1;

            switch (mmwIndex)
            {
                case 1:
                    connector = ConnectorId.MMW_1;
                    break;
                case 2:
                    connector = ConnectorId.MMW_2;
                    break;
                case 3:
                    connector = ConnectorId.MMW_3;
                    break;
                case 4:
                    connector = ConnectorId.MMW_4;
                    break;
                case 5:
                    connector = ConnectorId.MMW_5;
                    break;
                case 6:
                    connector = ConnectorId.MMW_6;
                    break;
                case 7:
                    connector = ConnectorId.MMW_7;
                    break;
                case 8:
                    connector = ConnectorId.MMW_8;
                    break;

                // Any value outside 1 to 8 throws, including 0 and negatives. A zero-based caller
                // would therefore fail on port 0 and be off by one on every other port.
                default:
                    throw new ArgumentException(string.Format("Connector {0} not supported", mmwIndex));
            }

            return connector;
        }

        /// <summary>
        /// Maps IF ports 1 to 4 to IF_1 through IF_4. The narrower range here is the only
        /// behavioural difference between the IF methods and the LF or MMW ones.
        /// </summary>
        private static ConnectorId IndexToIFConnector(int ifIndex)
        {
            // This initial value is never returned unchanged, since every accepted index reassigns
            // it.
            ConnectorId connector = ConnectorId.IF_1;

            switch (ifIndex)
            {
                case 1:
                    connector = ConnectorId.IF_1;
                    break;
                case 2:
                    connector = ConnectorId.IF_2;
                    break;
                case 3:
                    connector = ConnectorId.IF_3;
                    break;
                case 4:
                    connector = ConnectorId.IF_4;
                    break;

                // For example, a port number of 5 produces "Connector 5 not supported".
                default:
                    throw new ArgumentException(string.Format("Connector {0} not supported", ifIndex));
            }

            return connector;
        }

        /// <summary>
        /// Maps LF ports 1 to 8 to LF_1 through LF_8 using the same explicit-case approach as the
        /// MMW mapping.
        /// </summary>
        private static ConnectorId IndexToLFConnector(int lfIndex)
        {
            var connector = ConnectorId.LF_1;

            // Every accepted case assigns explicitly, so adding a ninth LF port needs a new case
            // here as well as a matching enum member.
            switch (lfIndex)
            {
                case 1:
                    connector = ConnectorId.LF_1;
                    break;
                case 2:
                    connector = ConnectorId.LF_2;
                    break;
                case 3:
                    connector = ConnectorId.LF_3;
                    break;
                case 4:
                    connector = ConnectorId.LF_4;
                    break;
                case 5:
                    connector = ConnectorId.LF_5;
                    break;
                case 6:
                    connector = ConnectorId.LF_6;
                    break;
                case 7:
                    connector = ConnectorId.LF_7;
                    break;
                case 8:
                    connector = ConnectorId.LF_8;
                    break;

                // The exception is thrown before any service call, so callers see
                // ArgumentException and not an error from the alignment helpers.
                default:
                    throw new ArgumentException(string.Format("Connector {0} not supported", lfIndex));
            }

            // Reached only for indexes 1 to 8, so the returned value is always one of the eight LF
            // connectors.
            return connector;

        }
        #endregion
    }

}
