/*
 * Implements IInstrumentTs2 in memory, keeping cell settings in dictionaries keyed by cell id,
 * split into input-side (ul/UL) and output-side (dl/DL) fields. The Define calls add cells with
 * Dictionary.Add, so a duplicate id throws until the matching Delete removes it; the Set, Connect
 * and Mapping calls overwrite through the indexer. Getters that read a dictionary throw
 * ArgumentException for a cell that was never stored, several getters return fixed values whatever
 * was set, and many members throw NotSupportedException. Reset clears every registered dictionary
 * but keeps compensationDelay, the connection flag and Address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    internal class StubTsInstrument : IInstrumentTs2
    {
        bool connected;
        /// <summary>
        /// A single delay for the whole instrument, read and written only by the one-argument
        /// overloads. Reset does not clear it.
        /// </summary>
        int compensationDelay;
        Dictionary<int, double> backoff;
        Dictionary<int, double> dlFrequencyOffset;
        Dictionary<int, double> ulFrequencyOffset;
        /// <summary>
        /// Cell id to stream list, written by DefineInputCell. DLDefined is the output-side twin,
        /// written by DefineOutputCell.
        /// </summary>
        Dictionary<int, int[]> ULDefined;
        Dictionary<int, int[]> DLDefined;
        /// <summary>
        /// Input connections keep both arrays passed to ConnectInputStreams, but only the connector
        /// array is read back, by GetConnectedInputStreams.
        /// </summary>
        Dictionary<int, StreamByConnector> ULMapping;
        Dictionary<int, int[]> DLMapping;
        Dictionary<int, double> maxFrequencyOffset;
        Dictionary<int, double> minFrequencyOffset;
        Dictionary<int, double> dlRfFrequency;
        Dictionary<int, double> ulRfFrequency;
        Dictionary<int, CellState> dlState;
        Dictionary<int, CellState> ulState;
        Dictionary<int, double> eip;
        Dictionary<int, PowerStream> power;
        Dictionary<int, double> dlBw;
        Dictionary<int, double> ulBw;

        /// <summary>
        /// All seventeen dictionaries, seen as IDictionary so that Reset can clear them in one
        /// loop.
        /// </summary>
        List<IDictionary> dictionaries;

        /// <summary>
        /// Holds the caller's arrays as given, not copies, so later changes the caller makes to
        /// them show through.
        /// </summary>
        private class StreamByConnector
        {
            public int[] stream;
            public int[] connector;

            public StreamByConnector(int[] stream, int[] connector)
            {
                this.stream = stream;
                this.connector = connector;
            }
        }

        /// <summary>
        /// Holds the three arrays from SetPower side by side as given. Their lengths are not
        /// checked against each other.
        /// </summary>
        private class PowerStream
        {
            public int[] streams;
            public double[] digital;
            public double[] rfPower;

            public PowerStream(int[] streams, double[] digital, double[] rfPower)
            {
                this.streams = streams;
                this.digital = digital;
                this.rfPower = rfPower;
            }
        }

        /// <summary>
        /// Each dictionary created here must also be added to dictionaries below, or Reset leaves
        /// it untouched.
        /// </summary>
        public StubTsInstrument(string address)
        {
            Address = address;

            dictionaries = new List<IDictionary>();

            ULDefined = new Dictionary<int, int[]>();
            DLDefined = new Dictionary<int, int[]>();
            backoff = new Dictionary<int, double>();
            dlFrequencyOffset = new Dictionary<int, double>();
            ulFrequencyOffset = new Dictionary<int, double>();
            ULMapping = new Dictionary<int, StreamByConnector>();
            DLMapping = new Dictionary<int, int[]>();
            maxFrequencyOffset = new Dictionary<int, double>();
            minFrequencyOffset = new Dictionary<int, double>();
            dlRfFrequency = new Dictionary<int, double>();
            ulRfFrequency = new Dictionary<int, double>();
            dlState = new Dictionary<int, CellState>();
            ulState = new Dictionary<int, CellState>();
            power = new Dictionary<int, PowerStream>();
            eip = new Dictionary<int, double>();
            dlBw = new Dictionary<int, double>();
            ulBw = new Dictionary<int, double>();

            dictionaries.Add(backoff);
            dictionaries.Add(dlFrequencyOffset);
            dictionaries.Add(ULDefined);
            dictionaries.Add(DLDefined);
            dictionaries.Add(ulBw);
            dictionaries.Add(dlBw);
            dictionaries.Add(eip);
            dictionaries.Add(ulFrequencyOffset);
            dictionaries.Add(ULMapping);
            dictionaries.Add(DLMapping);
            dictionaries.Add(maxFrequencyOffset);
            dictionaries.Add(minFrequencyOffset);
            dictionaries.Add(dlRfFrequency);
            dictionaries.Add(ulRfFrequency);
            dictionaries.Add(dlState);
            dictionaries.Add(ulState);
            dictionaries.Add(power);
        }

        public string Address { get; set; }
        public bool Connected
        {
            get
            {
                return connected;
            }
        }

        public uint StatusOperCond
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public uint StatusQuesCond
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public event EventHandler<int> PowerAdjusted;
        public event EventHandler BoardDisconnected;

        public void Connect()
        {
            connected = true;
        }

        /// <summary>
        /// Replaces any earlier connection for the cell. The cell does not need to be defined
        /// first.
        /// </summary>
        public void ConnectInputStreams(int cell, int[] streams, int[] connector)
        {
            ULMapping[cell] = new StreamByConnector(streams, connector);
        }

        public void ConnectOutputCell(int cell, string channelName)
        {
            throw new NotSupportedException();
        }

        public void DefineInputAoA(int aoaUl, int[] connectors, double freq)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both Adds throw ArgumentException on a duplicate id. When the id is already in
        /// ULDefined, the first Add throws and ulBw is not touched.
        /// </summary>
        public void DefineInputCell(int cellId, int[] streams, double bandwidth)
        {
            ULDefined.Add(cellId, streams);
            ulBw.Add(cellId, bandwidth);
        }

        /// <summary>
        /// No bandwidth is stored, so GetInputCellBandwidth throws for a cell defined through this
        /// overload.
        /// </summary>
        public void DefineInputCell(int cellId, int[] streams)
        {
            ULDefined.Add(cellId, streams);
        }

        public void DefineOutputAoA(int aoaDl, int[] connectors, double freq)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same Add rules as the input side: duplicate ids throw.
        /// </summary>
        public void DefineOutputCell(int cellId, int[] streams, double bandwidth)
        {
            DLDefined.Add(cellId, streams);
            dlBw.Add(cellId, bandwidth);
        }

        /// <summary>
        /// No bandwidth is stored, so GetOutputCellBandwidth throws for a cell defined through this
        /// overload.
        /// </summary>
        public void DefineOutputCell(int cellId, int[] streams)
        {
            DLDefined.Add(cellId, streams);
        }

        public void DeleteInputAoA(int aoaUl)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removing an id that is not defined is a no-op; state and mapping for the cell are kept.
        /// </summary>
        public void DeleteInputCell(int cellId)
        {
            ULDefined.Remove(cellId);
            ulBw.Remove(cellId);
        }

        public void DeleteOutputAoA(int aoaDl)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Works like DeleteInputCell on the output side: an unknown id is ignored, and DLMapping
        /// and dlState are kept.
        /// </summary>
        public void DeleteOutputCell(int cellId)
        {
            DLDefined.Remove(cellId);
            dlBw.Remove(cellId);
        }

        public void Disconnect()
        {
            connected = false;
        }

        /// <summary>
        /// Removes only the stream connection. A later GetConnectedInputStreams for the cell
        /// throws.
        /// </summary>
        public void DisconnectInputCell(int cell)
        {
            ULMapping.Remove(cell);
        }

        public void DisconnectOutputCell(int cell)
        {
            DLMapping.Remove(cell);
        }

        public void Dispose()
        {
            
        }

        public double[] GetActualPower(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetActualPower(int cell, int streamId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns 0.0 for any cell, whatever SetBackoff stored.
        /// </summary>
        public double GetBackoff(int cell)
        {
            return 0.0;
        }

        public string GetChannelIdentifier(int cell)
        {
           return "";
        }

        /// <summary>
        /// Returns the value from SetCompensationDelay(int), or 0 before any call. The per-cell
        /// overloads throw.
        /// </summary>
        public int GetCompensationDelay()
        {
            return compensationDelay;
        }

        public int GetCompensationDelay(int cellId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the connector array passed to ConnectInputStreams for the cell, not the stream
        /// array, and it is the same instance the caller passed.
        /// </summary>
        public int[] GetConnectedInputStreams(int cell)
        {
            StreamByConnector streams;
            if (!ULMapping.TryGetValue(cell, out streams))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return streams.connector;
        }

        /// <summary>
        /// Fixed false for every cell; SetCorrelation throws, so this value never changes.
        /// </summary>
        public bool GetCorrelation(int cell)
        {
            return false;
        }

        public string[] GetDefinedCells()
        {
            throw new NotSupportedException();
        }

        public double GetDigitalPower(int cell, int stream)
        {
            return 0.0;
        }

        /// <summary>
        /// Fixed filter name for every cell; SetFilter throws, so this never changes.
        /// </summary>
        public string GetFilter(int cell)
        {
            return "NormalFilter";
        }

        /// <summary>
        /// 10.0 for any cell and stream. The array overload throws.
        /// </summary>
        public double GetGains(int cell, int streamId)
        {
            return 10.0;
        }

        public double[] GetGains(int cell)
        {
            throw new NotSupportedException();
        }

        public string GetIDN()
        {
            throw new NotSupportedException();
        }

        public int[] GetInputAoADefinition(int aoaUl, out double freq)
        {
            throw new NotSupportedException();
        }

        public double[] GetInputAoARelGains(int aoaUl)
        {
            throw new NotSupportedException();
        }

        public bool GetInputAoAState(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetInputCellBandwidth(int cell)
        {
            double bw;
            if (!ulBw.TryGetValue(cell, out bw))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return bw;
        }

        public int[] GetInputCellDefinition(int cell, out double bandwitch)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the value stored by either SetInputEip overload; with the multi-connector overload
        /// that is only the first value.
        /// </summary>
        public double GetInputEip(int cell)
        {
            double eipValue;
            if (!eip.TryGetValue(cell, out eipValue))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return eipValue;
        }

        /// <summary>
        /// Reads the offset stored by SetInputOffsetFrequency, not the RF frequency.
        /// </summary>
        public double GetInputFrequency(int cell)
        {
            double frequency;
            if (!ulFrequencyOffset.TryGetValue(cell, out frequency))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return frequency;
        }

        public int[] GetInputLinkAoA(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetInputRfFrequency(int cell)
        {
            double outputRanFrequency;
            if (!ulRfFrequency.TryGetValue(cell, out outputRanFrequency))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return outputRanFrequency;
        }

        /// <summary>
        /// Returns whatever int SetInputState cast to CellState, including values outside the
        /// enum's named members.
        /// </summary>
        public CellState GetInputState(int cell)
        {
            CellState state;
            if (!ulState.TryGetValue(cell, out state))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return state;
        }

        /// <summary>
        /// Fixed answers, not read from any dictionary: phase 0 here, and arrays of length one
        /// holding 0 in the next two methods.
        /// </summary>
        public double GetInputStreamPhase(int cell, int stream)
        {
            return 0;
        }

        public double[] GetInputStreamPhase(int cell)
        {
            return new double[1];
        }

        public int[] GetInputStreamsDefined(int cell)
        {
            return new int[1];
        }

        public double GetMaxPower(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetMaxPower(int cell, int streamId)
        {
            throw new NotSupportedException();
        }

        public double GetMinPower(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetMinPower(int cell, int streamId)
        {
            throw new NotSupportedException();
        }

        public int GetOpRange()
        {
            throw new NotSupportedException();
        }

        public int[] GetOutputAoADefinition(int aoaDl, out double freq)
        {
            throw new NotSupportedException();
        }

        public double[] GetOutputAoARelGains(int aoaDl)
        {
            throw new NotSupportedException();
        }

        public bool GetOutputAoAState(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetOutputCellBandwidth(int cell)
        {
            double outputCellBandwidth;
            if (!dlBw.TryGetValue(cell, out outputCellBandwidth))
            {
                throw new ArgumentException("Not configured!", "cell");
            }
            return outputCellBandwidth;
        }

        public int[] GetOutputCellDefinition(int cell, out double bandwitch)
        {
            throw new NotSupportedException();
        }

        public double GetOutputFrequency(int cell)
        {
            throw new NotSupportedException();
        }

        public int[] GetOutputLinkAoA(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetOutputRfFrequency(int cell)
        {
            throw new NotSupportedException();
        }

        public CellState GetOutputState(int cell)
        {
            throw new NotSupportedException();
        }

        public int[] GetOutputStreamsDefined(int cell)
        {
            throw new NotSupportedException();
        }

        public int[] GetOutputTechnologyPeriod(int cell)
        {
            throw new NotSupportedException();
        }

        public double[] GetPower(int cell)
        {
            throw new NotSupportedException();
        }

        public double GetPower(int cell, int streamId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks ulState, so a cell counts as defined only after SetInputState has been called for
        /// it. DefineInputCell alone leaves this false, and DeleteInputCell does not make it false.
        /// </summary>
        public bool IsInputCellDefined(int cell)
        {
            CellState state;
            if (!ulState.TryGetValue(cell, out state))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks dlState, so only SetOutputState makes this true. DefineOutputCell and
        /// DeleteOutputCell do not change it.
        /// </summary>
        public bool IsOutputCellDefined(int cell)
        {
            CellState state;
            if (!dlState.TryGetValue(cell, out state))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces any earlier connector list for the cell. DisconnectOutputCell removes it.
        /// </summary>
        public void MappingOutputCell(int cellId, int[] connectors)
        {
            DLMapping[cellId] = connectors;
        }

        public void ReconfigureInputCell(int cellId, int[] streams, double bandwidth)
        {
            throw new NotSupportedException();
        }

        public void ReconfigureInputCell(int cellId, int[] streams)
        {
            throw new NotSupportedException();
        }

        public void ReconfigureOutputCell(int cellId, int[] streams, double bandwidth)
        {
            throw new NotSupportedException();
        }

        public void ReconfigureOutputCell(int cellId, int[] streams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// After Reset, every getter that reads a dictionary throws again, and cell ids can be
        /// defined again without a duplicate-key error.
        /// </summary>
        public void Reset()
        {
            foreach (var dico in dictionaries)
            {
                dico.Clear();
            }
        }

        public void SetBackoff(int cell, double backoff)
        {
            this.backoff[cell] = backoff;
        }
        
        public void SetCompensationDelay(int delay)
        {
            compensationDelay = delay;
        }

        public void SetCompensationDelay(int cellid, int delay)
        {
            throw new NotSupportedException();
        }

        public void SetCorrelation(int cell, bool correlation)
        {
            throw new NotSupportedException();
        }

        public void SetFilter(int cell, string filter)
        {
            throw new NotSupportedException();
        }

        public void SetInputAoARelGains(int aoaUl, double[] relativeGains)
        {
            throw new NotSupportedException();
        }

        public void SetInputAoAState(int cell, bool state)
        {
            throw new NotSupportedException();
        }

        public void SetInputEip(int cell, double eipValue)
        {
            eip[cell] = eipValue;
        }

        /// <summary>
        /// Keeps only the first value, so {-10.0, -12.0} stores -10.0. The connectors array is not
        /// read, and an empty eipValues throws InvalidOperationException from First.
        /// </summary>
        public void SetInputEip(int cell, int[] connectors, double[] eipValues)
        {
            eip[cell] = eipValues.First();
        }

        public void SetInputLinkAoA(int cell, int aoaUl)
        {
            throw new NotSupportedException();
        }

        public void SetInputOffsetFrequency(int cell, double freq)
        {
            ulFrequencyOffset[cell] = freq;
        }

        public void SetInputRfFrequency(int cell, double frequency)
        {
            ulRfFrequency[cell] = frequency;
        }

        public void SetInputRfFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The cast has no range check, so any int is stored; for example, 7 reads back as
        /// (CellState)7. After this call IsInputCellDefined returns true for the cell.
        /// </summary>
        public void SetInputState(int cell, int state)
        {
            ulState[cell] = (CellState)state;
        }

        public void SetInputStreamPhase(int cell, int[] stream, double[] phase)
        {
            throw new NotSupportedException();
        }

        public void SetOutputAoARelGains(int aoaDl, double[] relativeGains)
        {
            throw new NotSupportedException();
        }

        public void SetOutputAoAState(int cell, bool state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stored in dlFrequencyOffset. GetOutputFrequency throws, so this class never returns the
        /// value.
        /// </summary>
        public void SetOutputFrequency(int cell, double freq)
        {
            dlFrequencyOffset[cell] = freq;
        }

        public void SetOutputFrequencyPacketSampleCounter(int cell, double freq, uint packetCounter, uint sampleCounter)
        {
            throw new NotSupportedException();
        }

        public void SetOutputFrequencySampleCounter(int cell, double freq, uint sampleCounter)
        {
            throw new NotSupportedException();
        }

        public void SetOutputFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            throw new NotSupportedException();
        }

        public void SetOutputLinkAoA(int cell, int aoaDl)
        {
            throw new NotSupportedException();
        }

        public void SetOutputPowerPacketSampleCounter(int cell, int[] streams, double[] digital, double[] rfPower, uint packet, uint sample)
        {
            throw new NotSupportedException();
        }

        public void SetOutputPowerSystemCounter(int cell, int[] streams, double[] digital, double[] rfPower, ulong systemCounter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stored in dlRfFrequency. GetOutputRfFrequency throws, so this class never returns the
        /// value.
        /// </summary>
        public void SetOutputRfFrequency(int cell, double frequency)
        {
            dlRfFrequency[cell] = frequency;
        }

        public void SetOutputRfFrequencySystemCounter(int cell, double freq, ulong systemCounter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The cast has no range check. After this call IsOutputCellDefined returns true for the
        /// cell.
        /// </summary>
        public void SetOutputState(int cell, int state)
        {
            dlState[cell] = (CellState)state;
        }

        public void SetOutputTechnologyPeriod(int cell, uint packet, uint sample)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces any earlier entry with the caller's three arrays. Both GetPower overloads
        /// throw, so this class never returns them.
        /// </summary>
        public void SetPower(int cell, int[] streams, double[] digital, double[] rfPower)
        {
            power[cell] = new PowerStream(streams, digital, rfPower);
        }
    }
}
