using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
  /// <summary>
  /// In-memory data-acquisition board: records channel setup and enable state, and raises
  /// OnCaptureReady for each channel shortly after InitiateCapture.
  /// </summary>
  internal class StubDaqInstrument : IInstrumentDaq2
  {
    private bool connected;
    private Dictionary<int, double> frequencyOffset;
    private Dictionary<int, int> mapping;
    private Dictionary<int, double> backoff;
    private Dictionary<int, double> maxFrequencyOffset;
    private Dictionary<int, double> minFrequencyOffset;
    private Dictionary<int, double> rfFrequency;
    private Dictionary<int, bool> state;
    private Dictionary<int, double> eip;
    private Dictionary<int, int> samples;
    private Dictionary<int, double> rate;
    /// <summary>
    /// Every per-channel map is listed here so Reset can clear them all at once; a new map that is
    /// left out of this list keeps its values across Reset.
    /// </summary>
    private List<IDictionary> dictionaries;

    public StubDaqInstrument(string address)
    {
      Address = address;
      dictionaries = new List<IDictionary>();
      frequencyOffset = new Dictionary<int, double>();
      mapping = new Dictionary<int, int>();
      maxFrequencyOffset = new Dictionary<int, double>();
      minFrequencyOffset = new Dictionary<int, double>();
      rfFrequency = new Dictionary<int, double>();
      state = new Dictionary<int, bool>();
      backoff = new Dictionary<int, double>();
      eip = new Dictionary<int, double>();
      samples = new Dictionary<int, int>();
      rate = new Dictionary<int, double>();

      dictionaries.Add(frequencyOffset);
      dictionaries.Add(mapping);
      dictionaries.Add(maxFrequencyOffset);
      dictionaries.Add(minFrequencyOffset);
      dictionaries.Add(rfFrequency);
      dictionaries.Add(state);
      dictionaries.Add(backoff);
      dictionaries.Add(eip);
      dictionaries.Add(samples);
      dictionaries.Add(rate);
    }

    public string Address { get; set; }
    public uint StatusOperCond => throw new NotImplementedException();
    public uint StatusQuesCond => throw new NotImplementedException();
    public bool Connected => connected;

    public event EventHandler<int> OnCaptureReady;
    public event EventHandler BoardDisconnected;

    public void AbortCapture(int[] channel)
    {
      throw new NotImplementedException();
    }

    public void AbortCapture()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns the same instance, so a "clone" shares all channel state and event subscribers with
    /// the source.
    /// </summary>
    public object Clone()
    {
      return this;
    }

    public void ConfigureAllChannel(int samples, string port)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Overwrites any earlier values for the channel; the other ConfigureChannel overloads throw.
    /// </summary>
    public void ConfigureChannel(int channel, double EIP, double freqOffset, double rfFreq)
    {
      eip[channel] = EIP;
      frequencyOffset[channel] = freqOffset;
      rfFrequency[channel] = rfFreq;
    }

    public void ConfigureChannel(int channel, int samples, SampleRate rate)
    {
      throw new NotImplementedException();
    }

    public void ConfigureChannel(int channel, int samples, InputPort port)
    {
      throw new NotImplementedException();
    }

    public void Connect()
    {
      connected = true;
    }

    /// <summary>
    /// A null array throws here. Channels that were never enabled are still recorded as disabled.
    /// </summary>
    public void DisableChannel(int[] channel)
    {
      foreach (var c in channel)
      {
        SetState(c, false);
      }
    }

    public void Disconnect()
    {
      connected = false;
    }

    /// <summary>
    /// Intentionally empty so disposal during shutdown does not throw.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Stores the sample count and rate, then marks the channel enabled so IsChannelDisabled
    /// returns false.
    /// </summary>
    public void EnableChannel(int channel, int samples, double rate)
    {
      this.samples[channel] = samples;
      this.rate[channel] = rate;
      SetState(channel, true);
    }

    /// <summary>
    /// Fixed value regardless of channel, files or timeout; no files are read or written.
    /// </summary>
    public ulong Fetch(int channel, string iqFtpFile, string gainFile, int timeout)
    {
      return 566514852;
    }

    public void FireTrigger(int[] channel)
    {
      throw new NotImplementedException();
    }

    public void FireTrigger()
    {
      throw new NotImplementedException();
    }

    public void GetChannelConfig(int channel, out double EIP, out double freqOffset, out double rfFreq)
    {
      throw new NotImplementedException();
    }

    public void GetChannelConfig(int channel, out int size, out InputPort bw)
    {
      throw new NotImplementedException();
    }

    public double GetChannelEip(int channel)
    {
      throw new NotImplementedException();
    }

    public double GetChannelFrequencyOffset(int channel)
    {
      throw new NotImplementedException();
    }

    public void GetChannelLink(int channel, out uint tsInputCell, out uint stream)
    {
      throw new NotImplementedException();
    }

    public DaqParam GetChannelParameters(int channel)
    {
      throw new NotImplementedException();
    }

    public double GetChannelRfFrequency(int channel)
    {
      throw new NotImplementedException();
    }

    public void GetChannelTimedPeriod(int channel, out uint techPacket, out uint techSample)
    {
      throw new NotImplementedException();
    }

    public string GetIDN()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The stored connector is an int and is cast to uint, so a negative connector comes back as a
    /// large unsigned value, for example -1 becomes 4294967295.
    /// </summary>
    public uint GetMapping(int channel)
    {
      if (!mapping.TryGetValue(channel, out int value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return (uint)value;
    }

    public bool GetTimerEventConfig(int channel, out ulong eventSystemCounter)
    {
      throw new NotImplementedException();
    }

    public bool GetTimerPeriodConfig(int channel, out uint sample, out uint packetPeriod, out uint activationPeriodCounter)
    {
      throw new NotImplementedException();
    }

    public void GetTimerTriggerConfig(out uint sample, out uint packetPeriod, out uint activationPeriorCounter, out ulong eventSystemCounter)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Reports an immediate trigger with no delays for every channel, configured or not.
    /// </summary>
    public TriggerConfig GetTriggerCaptureConfig(int channel)
    {
      return new TriggerConfig
      {
        Source = TtgSource.IMM,
        ArmDelay = 0,
        Delay = 0,
        Pretrigger = 0,
      };
    }

    public void GetTriggerCaptureConfig(out ulong armDelay, out int delay, out uint pretrigger, out TtgSource ttgSource)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Returns at once; after about 10 ms a thread-pool continuation raises OnCaptureReady once per
    /// array entry, so a duplicated channel is signalled twice. No check is made that the channels
    /// are enabled.
    /// </summary>
    public void InitiateCapture(int[] channel)
    {
      // The continuation runs whatever the delay task's outcome, and exceptions from handlers stay
      // on that task rather than reaching the caller.
      System.Threading.Tasks.Task.Delay(10).ContinueWith(t =>
      {
        foreach (var c in channel)
        {
          OnCaptureReady?.Invoke(this, c);
        }
      });
    }

    public void InitiateCapture()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Throws ArgumentException for a channel that was never enabled or disabled, instead of
    /// reporting it as disabled.
    /// </summary>
    public bool IsChannelDisabled(int channel)
    {
      return !GetState(channel);
    }

    /// <summary>
    /// Clears the stored channel values but leaves Connected and Address as they are.
    /// </summary>
    public void Reset()
    {
      foreach (var dictionary in dictionaries)
      {
        dictionary.Clear();
      }
    }

    public void SetChannelEip(int channel, double eip)
    {
      throw new NotImplementedException();
    }

    public void SetChannelFrequencyOffset(int channel, double frequency)
    {
      throw new NotImplementedException();
    }

    public void SetChannelLink(int channel, string tsInputCell)
    {
      throw new NotImplementedException();
    }

    public void SetChannelLink(int channel, string tsInputCell, uint stream)
    {
      throw new NotImplementedException();
    }

    public void SetChannelRfFrequency(int channel, double rfFrequency)
    {
      throw new NotImplementedException();
    }

    public void SetChannelTimedPeriod(int channel, uint techPacket, uint techSample)
    {
      throw new NotImplementedException();
    }

    public void SetMapping(int channel, int connector)
    {
      mapping[channel] = connector;
    }

    public void SetPeriodicTriggerConfig(int channel, uint sample, uint packet, uint activatePeriodCounter)
    {
      throw new NotImplementedException();
    }

    public void SetPeriodicTriggerConfig(uint sample, uint packet, uint activatePeriodCounter)
    {
      throw new NotImplementedException();
    }

    public void SetSingleEventTriggerConfig(int channel, ulong systemCounter)
    {
      throw new NotImplementedException();
    }

    public void SetSingleEventTriggerConfig(ulong systemCounter)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureArmDelay(int channel, double armDelay)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureConfig(int channel, TtgSource source, double armDelay, double preTrigger, double delay)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureConfig(TtgSource source, ulong armDelay, uint preTrigger, int delay)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureDelay(int channel, double delay)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCapturePretrigger(int channel, double pretrigger)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerSource(int channel, TtgSource source)
    {
      throw new NotImplementedException();
    }

    public void StartMonitoring()
    {
    }

    public void StopMonitoring()
    {
    }

    /// <summary>
    /// Subscribe before capture starts; events raised before this call are missed, and waiting then
    /// lasts the full timeout.
    /// </summary>
    public void WaitForCaptureReady(int channel, int timeout)
    {
      // Maximum count of 1: a second Release for the same channel before WaitOne returns would
      // throw SemaphoreFullException on the raising thread.
      var waiter = new Semaphore(0, 1);
      EventHandler<int> ev = (sender, e) =>
      {
        if (e == channel)
        {
          waiter.Release();
        }
      };
      OnCaptureReady += ev;
      // The result is ignored, so a timeout and a received event both simply return; a timeout of
      // -1 waits indefinitely.
      waiter.WaitOne(timeout);
      // Unsubscribing keeps later captures from releasing this semaphore after the wait is over.
      OnCaptureReady -= ev;
    }

    private bool GetState(int channel)
    {
      if (!state.TryGetValue(channel, out bool rt))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }
      return rt;
    }

    private void SetState(int channel, bool b)
    {
      state[channel] = b;
    }
  }
}
