/*
 * Holds external RF compensation responses in memory, one per connector, plus an on/off flag for
 * compensation. LoadExtCompensationResponse stores an entry per connector.
 * DeleteExtCompensationResponses empties that store directly, and Reset empties it through the
 * dictionaries list built in the constructor.
 */
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.InstrumentServices.Common.Domain;
using System.Collections.Generic;
using System.Collections;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// Class for Stub ExtCompensation Instrument
    /// </summary>
    class StubInstrumentExtRfCmp : IInstrumentExtRfCmp
    {
         /// <summary>
         /// One loaded response: the connector, direction and central frequency it applies to, and
         /// the response table. The table is kept by reference, so later changes the caller makes
         /// to that dictionary show up in the stored entry.
         /// </summary>
         private class CompensationResponses
        {
            public ConnectorId Connector;
            public Direction Direction;
            public double CentralFreq;
            public Dictionary<int, double> Response;

            public CompensationResponses(ConnectorId connector, Direction direction, double centralfreq, Dictionary<int, double> response)
            {
                Connector = connector;
                Direction = direction;
                CentralFreq = centralfreq;
                Response = response;
            }
        }
        
        private bool compensationEnabled;
        /// <summary>
        /// At most one response per connector. A later load for the same connector replaces the
        /// earlier one whatever its direction or central frequency.
        /// </summary>
        private Dictionary<ConnectorId, CompensationResponses> responsesDic;

        /// <summary>
        /// Every dictionary that Reset must clear. A new per-connector store has to be added to
        /// this list in the constructor, or Reset will leave it filled.
        /// </summary>
        private List<IDictionary> dictionaries;

        public StubInstrumentExtRfCmp(string address)
        {
            this.Address = address;
            this.dictionaries = new List<IDictionary> ();
            this.responsesDic = new Dictionary<ConnectorId, CompensationResponses>();

            this.dictionaries.Add(this.responsesDic);
        }

        #region IInstrumentBase

        public string Address { get; set; }
        public uint StatusOperCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public uint StatusQuesCond
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public bool Connected { get; private set; }

        public void Connect()
        {
            this.Connected = true;
        }

        public void Disconnect()
        {
            throw new System.NotImplementedException();
        }
        
        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public string GetIDN()
        {
            throw new System.NotImplementedException();
        }

        public void Reset()
        {
            foreach (var dic in this.dictionaries)
            {
                dic.Clear();
            }
        }
        #endregion // IInstrumentBase

        /// <summary>
        /// Only sets the flag. The stored responses are neither read nor changed by enabling or
        /// disabling.
        /// </summary>
        public void EnableExtCompensation()
        {
            this.compensationEnabled = true;
        }

        public void DisableExtCompensation()
        {
            this.compensationEnabled = false;
        }

        public void DeleteExtCompensationResponses()
        {
            this.responsesDic.Clear();
        }

        public void LoadExtCompensationResponse(ConnectorId connector, Direction direction, double centralfreq, Dictionary<int, double> response)
        {
            // Indexer assignment rather than Add, so loading a connector a second time overwrites
            // its entry instead of throwing.
            this.responsesDic[connector] = new CompensationResponses(connector, direction, centralfreq, response);
        }
    }
}
