namespace Keysight.Uxm.Platform.Services.Instruments.Model.DAQ
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Interface;
    using WCF.Generators.Interfaces;
    using WCF.Signals;
    using WCF.Signals.Interfaces;

    /// <summary>
    /// Models a baseband channel
    /// </summary>
    /// <seealso cref="ChannelRx" />
    public class DaqChannel : ChannelRx
    {
        /// <summary>
        /// The signal
        /// </summary>
        private readonly DaqRxSignal signal;
        /// <summary>
        /// The generator
        /// </summary>
        private readonly IDaqGenerator generator;
        /// <summary>
        /// The pool
        /// </summary>
        private readonly ISignalPool pool;

        /// <summary>
        /// The samples
        /// </summary>
        private int samples;
        /// <summary>
        /// The rate
        /// </summary>
        private SamplingRate rate;
        /// <summary>
        /// The link
        /// </summary>
        private ChannelLink link;
        /// <summary>
        /// The counters
        /// </summary>
        private TechnologyCounters counters = null;
        /// <summary>
        /// The enabled state set while a link is configured
        /// </summary>
        private bool? linkedEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="DaqChannel"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="pool">The pool.</param>
        /// <param name="generator">The generator.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public DaqChannel(int channel, ISignalPool pool, IDaqGenerator generator) : this(pool.Find<DaqRxSignal>(channel), pool, generator)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DaqChannel"/> class.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="pool">The pool.</param>
        /// <param name="generator">The generator.</param>
        /// <exception cref="System.ArgumentNullException">
        /// pool
        /// or
        /// generator
        /// or
        /// signal
        /// </exception>
        private DaqChannel(DaqRxSignal signal, ISignalPool pool, IDaqGenerator generator) : base(signal, pool, generator)
        {
            // The base constructor has already received these arguments before the null checks
            // run.
            this.pool = pool ?? throw new ArgumentNullException(nameof(pool));
            this.generator = generator ?? throw new ArgumentNullException(nameof(generator));
            this.signal = signal ?? throw new ArgumentNullException(nameof(signal));

            // Reset fills the local fields from the signal, so the cached fields start in line
            // with the pool's signal.
            this.Reset();
        }

		/// <summary>
		/// get the target  frequency
		/// </summary>
		public override double Frequency
		{
            get
            {
                // With no link the channel's own value is used; with a link it comes from the
                // linked TS signal.
                if (this.Link is null)
                {
                    return base.Frequency;
                }

                return this.FindTsLink().TargetFrequency;
            }
        }

		///<summary>
		///Gets or sets signal frequency offset
		///</summary>
		public override double FrequencyOffset
		{
            get
            {
                if (this.Link is null)
                {
                    return base.FrequencyOffset;
                }

                return this.FindTsLink().FrequencyOffset;
            }
        }

        /// <summary>
        /// get the target power 
        /// </summary>
        public override double Power
        {
            get
            {
                if (this.Link is null)
                {
                    return base.Power;
                }

                return this.FindTsLink().TargetPower;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a specific channel is enabled
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public override bool Enabled
        {
            get => this.Link is null ? base.Enabled : this.linkedEnabled ?? base.Enabled;
            set
            {
                // When linked, only the generator is told and base.Enabled is not changed; the
                // state is kept locally for the getter.
                if (this.Link is null)
                {
                    base.Enabled = value;
                }
                else
                {
                    if (value)
                    {
                        this.generator.EnableChannel(new ChannelProperties()
                        {
                            Channel = (RxChannelId)this.Channel,
                            Rate = Rate,
                            Samples = Samples
                        });
                    }
                    else
                    {
                        this.generator.DisableChannel(this.Channel);
                    }
                    this.linkedEnabled = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the samples. This values must be a size of an UMTS symbol
        /// </summary>
        public int Samples
        {
            get => this.samples;
            set
            {
                if (this.samples != value)
                {
                    // The signal is updated before TransactionHandling and before the field, so
                    // the transaction sees the new value.
                    this.OnPropertyChanging("Samples");
                    this.signal.Samples = value;
                    this.TransactionHandling();
                    this.samples = value;
                    this.OnPropertyChanged("Samples");
                }
            }
        }

        /// <summary>
        /// Gets and sets the sampling rate used through the channel.
        /// </summary>
        public SamplingRate Rate
        {
            get => this.rate;
            set
            {
                if (this.rate != value)
                {
                    this.OnPropertyChanging("Rate");
                    this.signal.Rate = value;
                    this.TransactionHandling();
                    this.rate = value;
                    this.OnPropertyChanged("Rate");
                }
            }
        }

        /// <summary>
        /// Get and sets a link with the erimulation port
        /// </summary>
        public ChannelLink Link
        {
            get => this.link;
            set
            {
                if (!Equals(this.link, value))
                {
                    this.OnPropertyChanging("Link");
                    this.signal.Link = value;
                    // A null link disables the generator's link for this channel instead of
                    // configuring one.
                    if (!(value is null))
                    {
                        this.generator.ConfigureLink(value);                        
                    }
                    else
                    {
                        this.generator.DisableLink(this.Channel);
                    }
                    this.link = value;
                    this.OnPropertyChanged("Link");
                }
            }
        }

        /// <summary>
        /// Gets and sets the technology counters
        /// </summary>
        public TechnologyCounters Counters
        {
            // Read lazily from the generator on first access and cached afterwards.
            get => this.counters ?? (this.counters = this.generator.GetChannelTechnologyPeriod(this.Channel));
            set
            {
                if (!Equals(this.counters, value))
                {
                    this.OnPropertyChanging("Counters");
                    this.generator.SetChannelTechnologyPeriod(value);
                    this.counters = value;
                    this.OnPropertyChanged("Counters");
                }
            }
        }

        /// <summary>
        /// Captures the specified sample.
        /// </summary>
        /// <exception cref="System.TimeoutException"></exception>
        public void Initiate(int timeout)
        {
            Initiate(FormatTechnology.None, timeout);
        }

        /// <summary>
        /// Captures the specified sample.
        /// </summary>
        /// <exception cref="System.TimeoutException"></exception>
        public void Initiate(FormatTechnology technology, int timeout)
        {
            this.UpdateTimeout(timeout);

            // None means no technology, and the overload without a technology is used.
            if (technology == FormatTechnology.None)
            {
                this.generator.Initiate(this.signal.Channel);
            }
            else
            {
                this.generator.Initiate(this.signal.Channel, technology);
            }
        }

        /// <summary>
        /// Fetches acquired data from the instrument.
        /// </summary>
        public CaptureData Fetch()
        {
            return this.generator.FetchData(this.signal);
        }

        /// <summary>
        /// Aborts the sequence.
        /// </summary>
        public void Abort()
        {
            this.generator.Abort(this.Channel);
        }

        /// <summary>
        /// Gets or sets a value indicating whether trigger for capture is enabled
        /// </summary>
        public DaqTrigger Trigger
        {
            get => this.generator.GetTriggerConfig(this.Channel);
            set => this.generator.ConfigureTrigger(value);
        }

        /// <summary>
        /// Sets the trigger arm delay
        /// </summary>
        public void ConfigureTriggerArmDelay(double armdelay)
        {
            this.generator.SetTriggerCaptureArmDelay(this.Channel, armdelay);
        }

        /// <summary>
        /// Sets the trigger delay
        /// </summary>
        public void ConfigureTriggerDelay(double delay)
        {
            this.generator.SetTriggerCaptureDelay(this.Channel, delay);
        }

        /// <summary>
        /// Sets the trigger pretrigger
        /// </summary>
        public void ConfigureTriggerPretrigger(double pretrigger)
        {
            this.generator.SetTriggerCapturePretrigger(this.Channel, pretrigger);
        }

        /// <summary>
        /// Sets the periodic trigger configuration.
        /// </summary>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="activation">The activation.</param>
        public void SetPeriodicTriggerConfig(int packet, int sample, int activation)
        {
            this.generator.SetPeriodicTriggerConfig(this.Channel, packet, sample, activation);
        }

        /// <summary>
        /// Gets the periodic trigger configuration.
        /// </summary>
        /// <param name="packet">The packet.</param>
        /// <param name="sample">The sample.</param>
        /// <param name="activation">The activation.</param>
        public void GetPeriodicTriggerConfig(out int packet, out int sample, out int activation)
        {
            this.generator.GetPeriodicTriggerConfig(this.Channel, out packet, out sample, out activation);
        }

        /// <summary>
        /// Sets the single event trigger configuration.
        /// </summary>
        /// <param name="systemCounter"></param>
        public void SetSingleEventTriggerConfig(long systemCounter)
        {
            this.generator.SetSingleEventTriggerConfig(this.Channel, systemCounter);
        }

        /// <summary>
        /// Gets the single event trigger configuration.
        /// </summary>
        public long GetSingleEventTriggerConfig()
        {
            return this.generator.GetSingleEventTriggerConfig(this.Channel);
        }

        /// <summary>
        /// Sets the trigger source
        /// </summary>
        public void ConfigureTriggerSource(DaqTrigger source)
        {
            this.generator.SetTriggerSource(this.Channel, source);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            base.Reset();            
            this.samples = this.signal.Samples;
            this.rate = this.signal.Rate;
            this.link = this.signal.Link;
            this.linkedEnabled = null;
        }

        /// <summary>
        /// Called when property is going to change.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangingEventArgs" /> instance containing the event data.</param>
        protected override void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These properties come from the link while one is set, so changing them directly
                // is refused.
                case "Connector":
                case "Frequency":
                case "FrequencyOffset":
                case "Power":
                    this.ValidateDaqLink();
                    break;
            }

            base.OnPropertyChanging(e);
        }

        internal void UpdateTimeout(int timeout)
        {
            if (!this.Enabled)
            {
                throw new ArgumentException("Channel is not enabled");
            }

            if (this.Samples == 0)
            {
                throw new ArgumentException("Channel Sample is 0");
            }
            
            int SamplesCount = this.Samples + this.generator.GetTriggerConfig(this.Channel).Delay; // Adds the trigger delay to the total sample.            
            // Integer division, so the result is whole sample periods; a rate whose integer value
            // is 0 throws DivideByZeroException.
            int minimumTimeout = SamplesCount / (int)this.Rate; // Configuration blind to all signals. Only considers those necessary for DAQ.            
            if (minimumTimeout > timeout) // Correct timeout only if given timeout is low in respect to the parameters configured.
            {
                // The minimum is added to the given timeout, not used in its place: 5 given with a
                // minimum of 20 gives 25.
                timeout = timeout + minimumTimeout; // A minimum time (equally to minimumTimeout) is added
            }
            this.signal.Timeout = timeout;
        }

        /// <summary>
        /// Validates the daq link.
        /// </summary>
        /// <exception cref="ArgumentException">Channel is linked to x.. Method is invalid.</exception>
        private void ValidateDaqLink()
        {
            if (!(this.Link is null))
            {
                var config = this.link as LinkUL;
                if (config is null)
                {
                    var config2 = this.link as LinkDL;
                    // A link that is neither UL nor DL gives a message with an empty cell id.
                    throw new ArgumentException("Channel is linked to " + (config2 is null? null : config2.CellId.ToString()) + ". Method is invalid.");
                }
                throw new ArgumentException("Channel is linked to " + config.CellId.ToString() + ". Method is invalid.");
            }
        }

        /// <summary>
        /// Finds the ts link.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">There isn't a link configured.</exception>
        /// <exception cref="InvalidCastException"></exception>
        private TsSignal FindTsLink()
        {
            if (!(this.Link is null))
            {
                if (this.Link is LinkDL configDl)
                {
                    return this.pool.Find<TsTxSignal>(configDl.CellId);
                }

                if (this.Link is LinkUL configUl)
                {
                    return this.pool.Find<TsRxSignal>(configUl.CellId);
                }
                else { throw new InvalidCastException(); }                
            }

            throw new InvalidOperationException("There isn't a link configured.");
        }
    }
}
