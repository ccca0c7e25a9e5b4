/*
 * Builds the alignment part of a SCPI command tree under a CALibration root node and binds every
 * leaf to a method on the injected IAlignmentSubsystem handler. AddCommands reuses an existing
 * CALibration node when the tree already has one, then adds an ALIGn child with three branches:
 * LF, IF and MMW. Each branch gets its own numeric suffix and the same layout: a GAIN query, a
 * LOOPback subtree (STATe command and query, plus POWer and GAIN queries), and TX, RX and TXRX
 * children, each with POWer, LEVel and MEAS queries. The same handler instance serves every leaf
 * and also receives Reset.
 */
using Keysight.InstrumentServices.Common.ScpiService;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Interfaces.SCPI;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using System;
using System.Diagnostics;
using static Keysight.InstrumentServices.Common.ScpiService.ScpiBuilder;


namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class AlignmentTreeBuilder : IScpiTreeBuilder
    {
        #region ScpiImplementation
        /// <summary>
        /// Static, so one trace source is shared by all instances of the builder.
        /// </summary>
        protected static TraceSource Logger = TraceManager.Create("Calibration");

        /// <summary>
        /// Assigned only in the constructor and never null afterwards, so AddCommands and Reset can
        /// call into it without checks.
        /// </summary>
        public readonly IAlignmentSubsystem handler;

        public AlignmentTreeBuilder(IAlignmentSubsystem h)
        {
            // A null handler fails here, at construction, instead of later when a leaf is bound or
            // Reset runs.
            this.handler = h ?? throw new ArgumentNullException($"{this} ctor arguments error");
        }

        public void AddCommands(Keysight.Ccl.Api.UI.Scpi.ScpiTree commands)
        {
            // The tree is searched first so that a CALibration node added earlier is extended
            // rather than duplicated at the root.
            var CALibration = commands.FindNode("CALibration");
            if (CALibration == null)
            {
                CALibration = commands.AddNodeToRoot("CALibration");
            }
            Logger.Debug($"{nameof(ControlTreeBuilder)}::{nameof(AddCommands)}() Adding {nameof(CALibration)} node");

            var parentNodeAlign = CALibration.AddChild("ALIGn");
            var lfParentNodeAlign = parentNodeAlign.AddChild("LF");
            // Gives LF a numeric suffix element, so commands under this node carry an index. The
            // same element object is kept in HasLfParent and passed to every LF leaf registration.
            // Each of those registrations has int as its leading type argument.
            lfParentNodeAlign.NumericSuffix = new Keysight.Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var HasLfParent = lfParentNodeAlign.NumericSuffix;

            // A null command argument makes this node query-only. Every leaf in this method except
            // STATe is registered this way.
            AddChild_Query2Args<int, PortDirection, double>(lfParentNodeAlign, "GAIN", null, handler.LfLinkGainQuery, HasLfParent);

            var LfLoopbackSubtree = lfParentNodeAlign.AddChild("LOOPback");
            // STATe is the only leaf in each branch that takes both a command and a query handler.
            // The int/bool type arguments describe the suffix index and the state value.
            AddChild<int, bool>(LfLoopbackSubtree, "STATe", handler.LfLoopbackStateCmd, handler.LfLoopbackStateQuery, HasLfParent);
            AddChild_Query3Args<int, double, double, double>(LfLoopbackSubtree, "POWer", null, handler.LfLoopbackPowerQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(LfLoopbackSubtree, "GAIN", null, handler.LfLoopbackGainQuery, HasLfParent);

            // All three direction nodes are created before any leaf is attached. The registrations
            // below are then grouped by leaf name (POWer, LEVel, MEAS) across TX, RX and TXRX.
            // Each direction calls its own handler method.
            var TxLfParentNode = lfParentNodeAlign.AddChild("TX");
            var RxLfParentNode = lfParentNodeAlign.AddChild("RX");
            var TxRxLfParentNode = lfParentNodeAlign.AddChild("TXRX");
            // POWer leaves use the three-argument query form, while LEVel and MEAS use the
            // two-argument form. This matches the LOOPback POWer and GAIN pair above.
            AddChild_Query3Args<int, double, double, double>(TxLfParentNode, "POWer", null, handler.TxLfAlignmentPowerQuery, HasLfParent);
            AddChild_Query3Args<int, double, double, double>(RxLfParentNode, "POWer", null, handler.RxLfAlignmentPowerQuery, HasLfParent);
            AddChild_Query3Args<int, double, double, double>(TxRxLfParentNode, "POWer", null, handler.TxRxLfAlignmentPowerQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(TxLfParentNode, "LEVel", null, handler.TxLfAlignmentLevelQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(RxLfParentNode, "LEVel", null, handler.RxLfAlignmentLevelQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(TxRxLfParentNode, "LEVel", null, handler.TxRxLfAlignmentLevelQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(TxLfParentNode, "MEAS", null, handler.TxLfAlignmentMeasureQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(RxLfParentNode, "MEAS", null, handler.RxLfAlignmentMeasureQuery, HasLfParent);
            AddChild_Query2Args<int, double, double>(TxRxLfParentNode, "MEAS", null, handler.TxRxLfAlignmentMeasureQuery, HasLfParent);

            // The IF branch repeats the LF layout. It has a separate suffix element, HasIfParent,
            // and If-named handler methods. Changing one branch's layout does not change the
            // others.
            var ifParentNodeAlign = parentNodeAlign.AddChild("IF");
            ifParentNodeAlign.NumericSuffix = new Keysight.Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var HasIfParent = ifParentNodeAlign.NumericSuffix;

            AddChild_Query2Args<int, PortDirection, double>(ifParentNodeAlign, "GAIN", null, handler.IfLinkGainQuery, HasIfParent);

            var IfLoopbackSubtree = ifParentNodeAlign.AddChild("LOOPback");
            AddChild<int, bool>(IfLoopbackSubtree, "STATe", handler.IfLoopbackStateCmd, handler.IfLoopbackStateQuery, HasIfParent);
            AddChild_Query3Args<int, double, double, double>(IfLoopbackSubtree, "POWer", null, handler.IfLoopbackPowerQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(IfLoopbackSubtree, "GAIN", null, handler.IfLoopbackGainQuery, HasIfParent);

            var TxIfParentNode = ifParentNodeAlign.AddChild("TX");
            var RxIfParentNode = ifParentNodeAlign.AddChild("RX");
            var TxRxIfParentNode = ifParentNodeAlign.AddChild("TXRX");
            AddChild_Query3Args<int, double, double, double>(TxIfParentNode, "POWer", null, handler.TxIfAlignmentPowerQuery, HasIfParent);
            AddChild_Query3Args<int, double, double, double>(RxIfParentNode, "POWer", null, handler.RxIfAlignmentPowerQuery, HasIfParent);
            AddChild_Query3Args<int, double, double, double>(TxRxIfParentNode, "POWer", null, handler.TxRxIfAlignmentPowerQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(TxIfParentNode, "LEVel", null, handler.TxIfAlignmentLevelQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(RxIfParentNode, "LEVel", null, handler.RxIfAlignmentLevelQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(TxRxIfParentNode, "LEVel", null, handler.TxRxIfAlignmentLevelQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(TxIfParentNode, "MEAS", null, handler.TxIfAlignmentMeasureQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(RxIfParentNode, "MEAS", null, handler.RxIfAlignmentMeasureQuery, HasIfParent);
            AddChild_Query2Args<int, double, double>(TxRxIfParentNode, "MEAS", null, handler.TxRxIfAlignmentMeasureQuery, HasIfParent);

            // The MMW branch has the same layout as LF and IF, but its leaves bind to the Rf-named
            // handler methods.
            var mmwParentNodeAlign = parentNodeAlign.AddChild("MMW");
            mmwParentNodeAlign.NumericSuffix = new Keysight.Ccl.Api.UI.Scpi.NumericSuffixDataElement(8);
            var HasMmwParent = mmwParentNodeAlign.NumericSuffix;

            // As in the other branches, the link GAIN query takes a PortDirection in addition to
            // the suffix index.
            AddChild_Query2Args<int, PortDirection, double>(mmwParentNodeAlign, "GAIN", null, handler.RfLinkGainQuery, HasMmwParent);

            var mmwLoopbackSubtree = mmwParentNodeAlign.AddChild("LOOPback");
            AddChild<int, bool>(mmwLoopbackSubtree, "STATe", handler.RfLoopbackStateCmd, handler.RfLoopbackStateQuery, HasMmwParent);
            AddChild_Query3Args<int, double, double, double>(mmwLoopbackSubtree, "POWer", null, handler.RfLoopbackPowerQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(mmwLoopbackSubtree, "GAIN", null, handler.RfLoopbackGainQuery, HasMmwParent);

            var TxMmwParentNode = mmwParentNodeAlign.AddChild("TX");
            var RxMmwParentNode = mmwParentNodeAlign.AddChild("RX");
            var TxRxMmwParentNode = mmwParentNodeAlign.AddChild("TXRX");
            AddChild_Query3Args<int, double, double, double>(TxMmwParentNode, "POWer", null, handler.TxRfAlignmentPowerQuery, HasMmwParent);
            AddChild_Query3Args<int, double, double, double>(RxMmwParentNode, "POWer", null, handler.RxRfAlignmentPowerQuery, HasMmwParent);
            AddChild_Query3Args<int, double, double, double>(TxRxMmwParentNode, "POWer", null, handler.TxRxRfAlignmentPowerQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(TxMmwParentNode, "LEVel", null, handler.TxRfAlignmentLevelQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(RxMmwParentNode, "LEVel", null, handler.RxRfAlignmentLevelQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(TxRxMmwParentNode, "LEVel", null, handler.TxRxRfAlignmentLevelQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(TxMmwParentNode, "MEAS", null, handler.TxRfAlignmentMeasureQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(RxMmwParentNode, "MEAS", null, handler.RxRfAlignmentMeasureQuery, HasMmwParent);
            AddChild_Query2Args<int, double, double>(TxRxMmwParentNode, "MEAS", null, handler.TxRxRfAlignmentMeasureQuery, HasMmwParent);
        }

        /// <summary>
        /// Forwards the reset to the handler only. Nodes already added to the SCPI tree are left as
        /// they are.
        /// </summary>
        public void Reset()
        {
            handler.Reset();
        }
        #endregion
    }
}
