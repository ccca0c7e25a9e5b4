/*
 * Simulates a DAQ instrument in memory by keeping each channel's settings in dictionaries keyed by
 * channel number. All of those dictionaries are also held in one list, so Reset clears them
 * together. EnableChannel records a channel's samples and rate and marks it enabled.
 * InitiateCapture marks channels as captured and raises OnCaptureReady for each of them on a
 * delayed task. Fetch then writes an all-zero IQ file and a one-line gain file into the platform
 * shared folder and returns the capture start time. Trigger settings are created on first read,
 * and the single-field setters change the stored object in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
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
    private Dictionary<int, TriggerConfig> trigger;
    private Dictionary<int, uint[]> timerPeriod;
    private Dictionary<int, ulong> timerEvent;
    private Dictionary<int, uint[]> timedPeriod;
    private Dictionary<int, string> link;
    /// <summary>Channels whose capture finished and was not aborted since; only these can be fetched.</summary>
    private Dictionary<int, bool> captured;
    /// <summary>
    /// The non-generic IDictionary lets one list hold dictionaries with different value types, so
    /// Reset can clear them all in one loop.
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
      trigger = new Dictionary<int, TriggerConfig>();
      timerPeriod = new Dictionary<int, uint[]>();
      timerEvent = new Dictionary<int, ulong>();
      timedPeriod = new Dictionary<int, uint[]>();
      link = new Dictionary<int, string>();
      captured = new Dictionary<int, bool>();

      // A new per-channel field must be added to this list too, or Reset will leave its entries in
      // place.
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
      dictionaries.Add(trigger);
      dictionaries.Add(timerPeriod);
      dictionaries.Add(timerEvent);
      dictionaries.Add(timedPeriod);
      dictionaries.Add(link);
      dictionaries.Add(captured);
    }

    public string Address { get; set; }
    public uint StatusOperCond => throw new NotImplementedException();
    public uint StatusQuesCond => throw new NotImplementedException();
    /// <summary>
    /// Only Connect and Disconnect change this flag, and no other member reads it, so every other
    /// call works the same while disconnected.
    /// </summary>
    public bool Connected => connected;

    public event EventHandler<int> OnCaptureReady;
    public event EventHandler BoardDisconnected;

    /// <summary>
    /// Drops the finished captures of the channels, so they can't be fetched until captured again.
    /// </summary>
    public void AbortCapture(int[] channel)
    {
      foreach (var c in channel)
      {
        // Remove returns false for a channel that has no capture, so such channels are skipped
        // without error.
        captured.Remove(c);
      }
    }

    public void AbortCapture()
    {
      // Pending OnCaptureReady events are still raised after this, but a Fetch on those channels
      // will throw.
      captured.Clear();
    }

    public object Clone()
    {
      // The returned object is this same instance, so the "clone" shares all channel state and
      // events with the original.
      return this;
    }

    public void ConfigureAllChannel(int samples, string port)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Only the EIP, offset and RF frequency are stored; the enabled state is untouched. The EIP
    /// stored here is what Fetch writes as the gain.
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

    public void DisableChannel(int[] channel)
    {
      foreach (var c in channel)
      {
        // Only the state flag is cleared; samples and rate stay stored. InitiateCapture() then
        // skips the channel, while GetChannelParameters still reports its old values.
        SetState(c, false);
      }
    }

    public void Disconnect()
    {
      connected = false;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Each call overwrites the channel's earlier samples and rate. The rate is kept as a double
    /// and only becomes a SampleRate in GetChannelParameters.
    /// </summary>
    public void EnableChannel(int channel, int samples, double rate)
    {
      this.samples[channel] = samples;
      this.rate[channel] = rate;
      SetState(channel, true);
    }

    /// <summary>
    /// Writes the capture of a channel into the platform shared folder under the names of the
    /// FTP paths: the IQ file holds one zero IQ pair (two 16-bit values) per sample, the gain file
    /// one "systemTime,gain" line with the channel's EIP as gain. The start time is the timer event
    /// counter (0 for other sources) plus the trigger delay. A channel with no capture initiated
    /// throws.
    /// </summary>
    public ulong Fetch(int channel, string iqFtpFile, string gainFile, int timeout)
    {
      if (!captured.ContainsKey(channel))
      {
        throw new InvalidOperationException($"No capture to fetch on channel {channel}");
      }

      // Reading the trigger config stores a default IMM entry for a channel that had none, so a
      // fetch can add a trigger entry.
      var config = GetTriggerCaptureConfig(channel);
      // When the channel has no single event, TryGetValue leaves start at 0.
      timerEvent.TryGetValue(channel, out ulong start);
      // For example, a TIM source with event counter 1000 and delay 25 gives 1025, while an IMM
      // source with delay 25 gives 25. In the default unchecked context a negative delay wraps
      // around, so a TIM source with counter 1000 and delay -10 still gives 990.
      start = (config.Source == TtgSource.TIM ? start : 0) + (ulong)config.Delay;
      var folder = Utils.PlatformSharedFolder;
      // The file name is the text after the last '/', or the whole string when there is none,
      // since LastIndexOf returns -1. 100 samples give 400 zero bytes; a channel never enabled
      // gives an empty file. Any existing file is overwritten.
      System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, iqFtpFile.Substring(iqFtpFile.LastIndexOf('/') + 1)), new byte[4 * (samples.TryGetValue(channel, out int n) ? n : 0)]);
      // InvariantCulture keeps '.' as the decimal separator. A start of 1025 with EIP -10.5 writes
      // "1025,-10.5\n"; a missing or NaN EIP is written as 0.
      System.IO.File.WriteAllText(System.IO.Path.Combine(folder, gainFile.Substring(gainFile.LastIndexOf('/') + 1)),
        string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}\n", start, eip.TryGetValue(channel, out double g) && !double.IsNaN(g) ? g : 0));
      // The returned value is the same timestamp written to the gain file.
      return start;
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

    /// <summary>
    /// Samples and rate of the last enable; 0 samples for a channel never enabled.
    /// </summary>
    public DaqParam GetChannelParameters(int channel)
    {
      samples.TryGetValue(channel, out int n);
      rate.TryGetValue(channel, out double r);
      // The rate is truncated to an int before the enum cast, so 2.9 becomes (SampleRate)2. A
      // channel never enabled gets (SampleRate)0.
      return new DaqParam { Samples = n, Rate = (SampleRate)(int)r };
    }

    public double GetChannelRfFrequency(int channel)
    {
      throw new NotImplementedException();
    }

    public void GetChannelTimedPeriod(int channel, out uint techPacket, out uint techSample)
    {
      // The array is stored as [packet, sample] by SetChannelTimedPeriod; a channel never set
      // returns 0 for both values.
      timedPeriod.TryGetValue(channel, out uint[] p);
      techPacket = p?[0] ?? 0;
      techSample = p?[1] ?? 0;
    }

    public string GetIDN()
    {
      throw new NotImplementedException();
    }

    public uint GetMapping(int channel)
    {
      if (!mapping.TryGetValue(channel, out int value))
      {
        throw new ArgumentException("Not configured!", nameof(channel));
      }

      return (uint)value;
    }

    /// <summary>
    /// True when the last timer setting of the channel was a single event.
    /// </summary>
    public bool GetTimerEventConfig(int channel, out ulong eventSystemCounter)
    {
      // TryGetValue sets eventSystemCounter to 0 when this returns false.
      return timerEvent.TryGetValue(channel, out eventSystemCounter);
    }

    public bool GetTimerPeriodConfig(int channel, out uint sample, out uint packetPeriod, out uint activationPeriodCounter)
    {
      // The array order [sample, packet, activation] matches SetPeriodicTriggerConfig; all three
      // outputs are 0 when nothing is stored.
      var found = timerPeriod.TryGetValue(channel, out uint[] p);
      sample = p?[0] ?? 0;
      packetPeriod = p?[1] ?? 0;
      activationPeriodCounter = p?[2] ?? 0;
      return found;
    }

    public void GetTimerTriggerConfig(out uint sample, out uint packetPeriod, out uint activationPeriorCounter, out ulong eventSystemCounter)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The channel's trigger as last set; an immediate trigger with no delays when never set.
    /// </summary>
    public TriggerConfig GetTriggerCaptureConfig(int channel)
    {
      if (!trigger.TryGetValue(channel, out TriggerConfig config))
      {
        // The default is stored rather than only returned, so the single-field setters below
        // change the saved object. Because TriggerConfig is mutated through a method's return
        // value, it must be a class.
        trigger[channel] = config = new TriggerConfig { Source = TtgSource.IMM };
      }

      return config;
    }

    public void GetTriggerCaptureConfig(out ulong armDelay, out int delay, out uint pretrigger, out TtgSource ttgSource)
    {
      throw new NotImplementedException();
    }

    public void InitiateCapture(int[] channel)
    {
      // The continuation runs whatever the delay task's outcome, and exceptions from handlers stay
      // on that task rather than reaching the caller.
      // The capture is taken at once, so it can be fetched even before the event has been raised.
      foreach (var c in channel) captured[c] = true;
      System.Threading.Tasks.Task.Delay(10).ContinueWith(t =>
      {
        // The handler list is read when the task runs, roughly 10 ms later, so handlers added
        // after InitiateCapture returns (as WaitForCaptureReady does) are still called. Channels
        // are reported in array order.
        foreach (var c in channel)
        {
          OnCaptureReady?.Invoke(this, c);
        }
      });
    }

    /// <summary>
    /// Starts a capture on every enabled channel.
    /// </summary>
    public void InitiateCapture()
    {
      var enabled = new List<int>();
      // Channels that were disabled or never enabled are left out. If none are enabled, an empty
      // array is passed, which marks nothing and raises no events.
      foreach (var pair in state)
      {
        if (pair.Value) enabled.Add(pair.Key);
      }

      InitiateCapture(enabled.ToArray());
    }

    public bool IsChannelDisabled(int channel)
    {
      // GetState throws ArgumentException for a channel that was never enabled or disabled, so
      // this does not return true for unknown channels.
      return !GetState(channel);
    }

    public void Reset()
    {
      // The connected flag and event subscribers are kept, and any pending OnCaptureReady events
      // still fire.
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
      link[channel] = tsInputCell;
    }

    public void SetChannelLink(int channel, string tsInputCell, uint stream)
    {
      // The cell and stream are stored as one string, e.g. "A1" and 3 become "A1,3".
      link[channel] = tsInputCell + "," + stream;
    }

    public void SetChannelRfFrequency(int channel, double rfFrequency)
    {
      throw new NotImplementedException();
    }

    public void SetChannelTimedPeriod(int channel, uint techPacket, uint techSample)
    {
      // Stored as [packet, sample], which is the order GetChannelTimedPeriod reads back.
      timedPeriod[channel] = new[] { techPacket, techSample };
    }

    public void SetMapping(int channel, int connector)
    {
      mapping[channel] = connector;
    }

    /// <summary>
    /// A period replaces any single event of the channel.
    /// </summary>
    public void SetPeriodicTriggerConfig(int channel, uint sample, uint packet, uint activatePeriodCounter)
    {
      timerPeriod[channel] = new[] { sample, packet, activatePeriodCounter };
      // Dropping the event makes GetTimerEventConfig return false, and Fetch then adds nothing to
      // the delay for a TIM source.
      timerEvent.Remove(channel);
    }

    public void SetPeriodicTriggerConfig(uint sample, uint packet, uint activatePeriodCounter)
    {
      throw new NotImplementedException();
    }

    public void SetSingleEventTriggerConfig(int channel, ulong systemCounter)
    {
      // Unlike the periodic setter, this keeps any stored period, so both timer getters can return
      // true for the same channel.
      timerEvent[channel] = systemCounter;
    }

    public void SetSingleEventTriggerConfig(ulong systemCounter)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureArmDelay(int channel, double armDelay)
    {
      // The cast truncates toward zero, so 2.7 becomes 2.
      GetTriggerCaptureConfig(channel).ArmDelay = (ulong)armDelay;
    }

    public void SetTriggerCaptureConfig(int channel, TtgSource source, double armDelay, double preTrigger, double delay)
    {
      // This replaces the whole config, dropping fractions: a delay of 12.9 is stored as 12.
      trigger[channel] = new TriggerConfig { Source = source, ArmDelay = (ulong)armDelay, Pretrigger = (uint)preTrigger, Delay = (int)delay };
    }

    public void SetTriggerCaptureConfig(TtgSource source, ulong armDelay, uint preTrigger, int delay)
    {
      throw new NotImplementedException();
    }

    public void SetTriggerCaptureDelay(int channel, double delay)
    {
      GetTriggerCaptureConfig(channel).Delay = (int)delay;
    }

    public void SetTriggerCapturePretrigger(int channel, double pretrigger)
    {
      GetTriggerCaptureConfig(channel).Pretrigger = (uint)pretrigger;
    }

    public void SetTriggerSource(int channel, TtgSource source)
    {
      GetTriggerCaptureConfig(channel).Source = source;
    }

    public void StartMonitoring()
    {
    }

    public void StopMonitoring()
    {
    }

    public void WaitForCaptureReady(int channel, int timeout)
    {
      // The semaphore has a maximum count of 1, and one release from a matching event ends the
      // wait.
      var waiter = new Semaphore(0, 1);
      EventHandler<int> ev = (sender, e) =>
      {
        if (e == channel)
        {
          waiter.Release();
        }
      };
      OnCaptureReady += ev;
      // The WaitOne result is ignored, so a timeout returns the same way as a ready event. A
      // timeout of -1 waits indefinitely.
      waiter.WaitOne(timeout);
      // Unsubscribing stops later events from releasing this semaphore.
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
