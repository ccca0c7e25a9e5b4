/*
 * Turns SCPI power measurement commands into reads and writes on receive channels held by a
 * PmModel. Each channel method fetches the channel with GetRxChannel(channel), then gets or sets
 * one property or runs Measure. ScpiNodeMapping gives the SCPI form, with {0} for the channel
 * number and {1} for the value. The class keeps almost no state of its own, and every setting
 * lives in the model.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
   #region Reference
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Interfaces.SCPI;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Model.Interface;
using Model.PM;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;
using Uxm.Platform.Logging;


#endregion

    public class PMSubSystem : IPMSubsystem
{
    #region Protected Class Members

    /// <summary>
    /// Main logger for all the pMNODE.
    /// </summary>
    protected static TraceSource Logger = TraceManager.Create("PM");

    #endregion

    #region Private Fields
    /// <summary>
    /// All channel state lives here; the constructor guarantees it is not null.
    /// </summary>
    private readonly PmModel model;
    private Dictionary<int, string> signalToLoad;
    #endregion

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="PMSubSystem"/> class.
    /// </summary>
    /// <param name="model">The PM model.</param>
    /// <exception cref="ArgumentNullException">occurs if modell is null.</exception>
    public PMSubSystem(PmModel model)
    {
        this.model = model ?? throw new ArgumentNullException("model");
        this.signalToLoad = new Dictionary<int, string>();
    }
    #endregion

    #region IPMSubsystem
    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:CHANnel?")]
    public string AvailableChannelsQuery()
    {
        // Each channel's internal index goes through Utils.FromInternalIndex and is cast to
        // RxChannelId, so the reply is a comma-separated list of those enum values as text; with
        // no channels it is an empty string.
        return string.Join(",", this.model.GetChannels().Select(c => (RxChannelId)Utils.FromInternalIndex(c.Channel, 4)));
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:EIP {1}")]
    public void EipCmd(int channel, double eip)
    {
        // EIP is stored in the channel's Power property.
        this.model.GetRxChannel(channel).Power = eip;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:EIP?")]
    public double EipQuery(int channel)
    {
        return this.model.GetRxChannel(channel).Power;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:FREQuency {1}")]
    public void FrequencyCmd(int channel, double frequency)
    {
        // FREQuency maps to the channel's frequency offset; the absolute RF frequency is set
        // through RFFRequency.
        this.model.GetRxChannel(channel).FrequencyOffset = frequency;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:FREQuency?")]
    public double FrequencyQuery(int channel)
    {
        return this.model.GetRxChannel(channel).FrequencyOffset;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:LENGth {1}")]
    public void LengthCmd(int channel, int length)
    {
        this.model.GetRxChannel(channel).Length = length;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:LENGth?")]
    public int LengthQuery(int channel)
    {
        return this.model.GetRxChannel(channel).Length;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:MAPping {1}")]
    public void MappingCmd(int channel, int connector)
    {
        // The integer is cast straight to ConnectorId, and MappingQuery casts it back, so the same
        // number round-trips.
        this.model.GetRxChannel(channel).Connector = (ConnectorId)connector;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:MAPping?")]
    public int MappingQuery(int channel)
    {
        return (int)this.model.GetRxChannel(channel).Connector;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}?")]
    public double MeasureQuery(int channel)
    {
        // The value comes from Measure() on the channel, not from a stored property.
        return this.model.GetRxChannel(channel).Measure();
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("SYST:PM:RES")]
    public void Reset()
    {
        // Mapped as SYST:PM:RES, which matches the SYSTem:PM:RESet entry the PM tree builder
        // registers.
        this.model.Reset();
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:RFFRequency {1}")]
    public void RfFrequencyCmd(int channel, double rffrequency)
    {
        this.model.GetRxChannel(channel).Frequency = rffrequency;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:RFFRequency?")]
    public double RfFrequencyQuery(int channel)
    {
        return this.model.GetRxChannel(channel).Frequency;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:STATe {1}")]
    public void StateCmd(int channel, bool state)
    {
        this.model.GetRxChannel(channel).Enabled = state;
    }

    /// <inheritdoc/>
    [ScpiNodeMapping("MEASure:POWer:CHANnel{0}:STATe?")]
    public bool StateQuery(int channel)
    {
        return this.model.GetRxChannel(channel).Enabled;
    }
    #endregion
}
}
