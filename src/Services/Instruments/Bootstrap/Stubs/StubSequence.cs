using System;
using System.IO;
using System.Linq;
using Keysight.InstrumentServices.Common;
using Keysight.Uxm.Platform.Boards.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.Bootstrap.Stubs
{
    /// <summary>
    /// The UE calibration sequence of a simulated source or analyzer: its settings, and a run that
    /// goes through the steps in time (each step lasts its duration plus the transition, in
    /// microseconds) once started. Only an immediate trigger starts the run; any other trigger
    /// condition waits, as no trigger event reaches a simulated instrument.
    /// </summary>
    internal class StubSequence
    {
        public SequenceType Type;
        public uint Size;
        public double[] Powers = new double[0];
        public double[] Frequencies = new double[0];
        public uint[] Times = new uint[0];
        public uint[] StepDurations = new uint[0];
        public uint StepDuration;
        public uint Transition;
        public TriggerCondition Trigger = TriggerCondition.IMM;
        public uint TriggerDelay;

        private DateTime? started;
        private double stoppedAt = -1;

        public void Start() { started = DateTime.UtcNow; stoppedAt = -1; }

        public void Stop()
        {
            if (started.HasValue && stoppedAt < 0) stoppedAt = (DateTime.UtcNow - started.Value).TotalMilliseconds * 1000;
        }

        /// <summary>The sequence status; returns the number of steps done.</summary>
        public uint Status(out SequenceStatus status)
        {
            status = SequenceStatus.STOPPED;
            if (!started.HasValue) return 0;
            double elapsed = stoppedAt >= 0 ? stoppedAt : (DateTime.UtcNow - started.Value).TotalMilliseconds * 1000;
            if (Trigger != TriggerCondition.IMM)
            {
                status = stoppedAt >= 0 ? SequenceStatus.STOPPED : SequenceStatus.WAITING;
                return 0;
            }
            elapsed -= TriggerDelay;
            uint done = 0;
            while (done < Size && elapsed >= StepTime(done)) elapsed -= StepTime(done++);
            if (done == Size) status = SequenceStatus.EXECUTED;
            else if (stoppedAt >= 0) status = SequenceStatus.STOPPED;
            else status = elapsed < 0 ? SequenceStatus.WAITING : SequenceStatus.RUNNING;
            return done;
        }

        private double StepTime(uint step) => (step < StepDurations.Length ? StepDurations[step] : StepDuration) + Transition;

        /// <summary>
        /// The measured power of steps initStep to lastStep (all steps done when both are 0): a
        /// simulated UE sends each step at its power. Steps not yet done can't be fetched.
        /// </summary>
        public double[] Measured(uint initStep, uint lastStep)
        {
            uint done = Status(out _);
            var powers = Enumerable.Range(0, (int)done).Select(i => i < Powers.Length ? Powers[i] : 0).ToArray();
            if (initStep == 0 && lastStep == 0) return powers;
            if (lastStep >= done) throw new ArgumentOutOfRangeException(nameof(lastStep), $"Step {lastStep} is out of the {done} steps measured");
            return powers.Skip((int)initStep).Take((int)(lastStep - initStep + 1)).ToArray();
        }

        /// <summary>Writes one value a line to the file an ftp address names in the shared folder.</summary>
        public static void Write(string ftpFile, System.Collections.Generic.IEnumerable<double> values)
        {
            var path = Path.Combine(AppSettings.GetString("PlatformSharedFolder"), ftpFile.Substring(ftpFile.LastIndexOf('/') + 1));
            File.WriteAllLines(path, values.Select(v => v.ToString("R")));
        }
    }
}
