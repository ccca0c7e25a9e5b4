/*
 * Simulates a PPM trigger board that records a blanking flag and an extra trigger width per
 * connector. Repeated calls for a connector overwrite its entry, and neither the connector number
 * nor the width is checked.
 */
using System;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    class StubPpmTtgInstrument : IInstrumentPpmTtg
    {
        Dictionary<int, bool> blankingState;
        Dictionary<int, int> extrawidth;
        private List<System.Collections.IDictionary> dictionaries;

        public StubPpmTtgInstrument(int unitId)
        {
            // Address follows the same unit-id pattern as the LTE PPM stub, so equal ids give
            // equal addresses.
            this.Address = "10.168." + unitId + ".2";

            dictionaries = new List<System.Collections.IDictionary>();
            blankingState = new Dictionary<int, bool>();
            extrawidth = new Dictionary<int, int>();
            dictionaries.Add(blankingState);
            dictionaries.Add(extrawidth);
        }

        #region IInstrumentPpmTtg Members

        public string Address { get; set; }

        public event Action<int> PowerAdjusted;

        public event Action BoardDisconnected;

        public event Action<int> TriggerGenerated;

        public void SetConnectorBlankingState(int connector, bool enabled)
        {
            this.blankingState[connector] = enabled;
        }

        public void SetTriggerExtraWidth(int connector, int extraWidth)
        {
            this.extrawidth[connector] = extraWidth;
        }

        #endregion
    }
}
