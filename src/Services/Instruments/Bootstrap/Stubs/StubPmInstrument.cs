using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
  /// <summary>
  /// In-memory power-meter board: setters store per-channel values that the matching getters
  /// return, and members it does not model throw NotImplementedException.
  /// </summary>
  internal class StubPmInstrument : IInstrumentPm2
  {
    private bool connected;
    private Dictionary<int, double> frequencyOffset;
    private Dictionary<int, int> mapping;
    private Dictionary<int, double> maxFrequencyOffset;
    private Dictionary<int, double> minFrequencyOffset;
    private Dictionary<int, double> rfFrequency;
    private Dictionary<int, bool> state;
    private Dictionary<int, double> power;
    private Dictionary<int, int> channelLenght;
    /// <summary>
    /// Every per-channel map is listed here so Reset can clear them all at once; a new map that is
    /// left out of this list keeps its values across Reset.
    /// </summary>
    private List<IDictionary> dictionaries;

    public StubPmInstrument(string address)
    {
      Address = address;
      dictionaries = new List<IDictionary>();
      frequencyOffset = new Dictionary<int, double>();
      mapping = new Dictionary<int, int>();
      maxFrequencyOffset = new Dictionary<int, double>();
      minFrequencyOffset = new Dictionary<int, double>();
      rfFrequency = new Dictionary<int, double>();
      state = new Dictionary<int, bool>();
      power = new Dictionary<int, double>();
      channelLenght = new Dictionary<int, int>();

      // Order does not matter; only membership does, since Reset clears each entry.
      dictionaries.Add(frequencyOffset);
      dictionaries.Add(mapping);
      dictionaries.Add(maxFrequencyOffset);
      dictionaries.Add(minFrequencyOffset);
      dictionaries.Add(rfFrequency);
      dictionaries.Add(state);
      dictionaries.Add(power);
      dictionaries.Add(channelLenght);
    }

    public string Address { get; set; }
    public uint StatusOperCond => throw new NotImplementedException();
    public uint StatusQuesCond => throw new NotImplementedException();

    public event EventHandler<int> PowerAdjusted;
    public event EventHandler BoardDisconnected;

    public bool Connected => connected;

    public void Connect()
    {
      connected = true;
    }

    public void Disconnect()
    {
      connected = false;
    }

    public void Dispose()
    {
      throw new NotImplementedException();
    }

    public int GetAdjustPowerQuestRegCond()
    {
      throw new NotImplementedException();
    }

    public int GetAdjustPowerQuestRegEnable()
    {
      throw new NotImplementedException();
    }

    public int GetAdjustPowerQuestRegEvent()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Fixed gain for every channel, including channels never configured.
    /// </summary>
    public double GetChannelGain(int channel)
    {
      return 10.0;
    }

    public string GetIDN()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Reading a channel that was never set throws ArgumentException rather than returning a
    /// default, so callers must set the value before reading it back.
    /// </summary>
    public int GetMapping(int channel)
    {
      if (!mapping.TryGetValue(channel, out int value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return value;
    }

    public double GetPowerChannelEIP(int channel)
    {
      if (!power.TryGetValue(channel, out double value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return value;
    }

    public double GetPowerChannelFrequency(int channel)
    {
      if (!frequencyOffset.TryGetValue(channel, out double value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return value;
    }

    public int GetPowerChannelLength(int channel)
    {
      if (!channelLenght.TryGetValue(channel, out int value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return value;
    }

    public double GetPowerChannelRFFreq(int channel)
    {
      if (!rfFrequency.TryGetValue(channel, out double value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return value;
    }

    public bool GetPowerChannelState(int channel)
    {
      if (!state.TryGetValue(channel, out bool value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }
      return value;
    }

    /// <summary>
    /// Fixed reading that ignores channel, state and configured power.
    /// </summary>
    public double MeasurePower(int channel)
    {
      return -24.8;
    }

    public void PowerAverageCount(int windows)
    {
      throw new NotImplementedException();
    }

    public void PowerChannelAverageCount(int channel, int windows)
    {
      throw new NotImplementedException();
    }

    public void PowerChannelEIP(int channel, double eip)
    {
      power[channel] = eip;
    }

    public void PowerChannelFrequency(int channel, double freq)
    {
      frequencyOffset[channel] = freq;
    }

    public void PowerChannelLength(int channel, int length)
    {
      channelLenght[channel] = length;
    }

    public void SetMapping(int channel, int antennaConnector)
    {
      mapping[channel] = antennaConnector;
    }

    public void PowerChannelRFFreq(int channel, double freq)
    {
      rfFrequency[channel] = freq;
    }

    public void PowerChannelState(int channel, bool state)
    {
      this.state[channel] = state;
    }

    public void PowerFrequency(double freq)
    {
      throw new NotImplementedException();
    }

    public void PowerLength(double length)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Clears the stored channel values but leaves Connected and Address as they are; afterwards
    /// every getter throws until its channel is set again.
    /// </summary>
    public void Reset()
    {
      foreach (var dictionary in dictionaries)
      {
        dictionary.Clear();
      }
    }

    public void SetAdjustPowerQuestRegEnable(int mask)
    {
      throw new NotImplementedException();
    }
  }
}
