/*
 * Exposes baseband fading control as a WCF service and passes each call to the per-unit object
 * that FadingModel.FromUnitId returns. Callers use zero-based unit ids, which every method shifts
 * by one before the lookup. Profiles are loaded from a file or a stream, or built per cell, and
 * then applied with LoadProfile. Start and Stop also set output cell power through ITs: Start
 * records the streams of each defined cell when fading starts from the stopped state, and Stop
 * writes those recorded streams back.
 */
using Keysight.Uxm.Platform.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.Model.Fading;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Services
{
    /// <summary>
    /// PerSession gives each client session its own instance, so OldPower is kept per session.
    /// Reentrant lets calls from the same session enter while this instance waits on an outgoing
    /// call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Reentrant, IgnoreExtensionDataObject = true)]
    public class Fading : IFading
    {
        #region Fields
        private readonly FadingModel Model;
        private readonly ITs TS;

        /// <summary>
        /// Streams per output cell, recorded when fading starts from Stopped and reapplied on Stop.
        /// Entries are replaced per cell and never removed, so all unit ids in the session share
        /// them.
        /// </summary>
        Dictionary<OutputCellId, OutputStream[]> OldPower;

        protected static TraceSource Logger = TraceManager.Create("Fading");
        #endregion

        #region Methods

        public Fading(FadingModel model, ITs ts)
        {
            if (model == null) throw new ArgumentNullException("model");
            Model = model;

            if (ts == null) throw new ArgumentNullException("ts");
            TS = ts;
            OldPower = new Dictionary<OutputCellId, OutputStream[]>();
        }

        /// <inheritdoc/>
        public void LoadFile(string filePath, int unitId = 0)
        {            
            // The whole file is read into memory, so LoadStream always receives a MemoryStream
            // from this path.
            if (!File.Exists(filePath))
                throw new FileNotFoundException(string.Format("File {0} could not be found.", filePath), filePath);
            MemoryStream mem = new MemoryStream();
            using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                file.CopyTo(mem);
            }
            EmulationStream emu = new EmulationStream
            {
                Stream = mem,
                UnitId = unitId
            };

            LoadStream(emu);
        }

        /// <inheritdoc/>
        public void LoadStream(EmulationStream smu)
        {
            // The stream must be a MemoryStream or the cast throws. The currently defined output
            // cells are passed with it, and LoadProfile is called after ReadFile.
            Model.FromUnitId(smu.UnitId + 1).ReadFile((MemoryStream)smu.Stream, TS.OutputCell_GetDefinedCells());
            Model.FromUnitId(smu.UnitId + 1).LoadProfile();
        }

        /// <inheritdoc/>
        public void ConfigureProfile(IEnumerable<EmulationProfile> CellId, double DopplerFrequency, int unitId = 0)
        {
            // Each profile is configured with the same Doppler frequency, and LoadProfile runs
            // once afterwards, even when the collection is empty.
            foreach (var cell in CellId)
            {
                Model.FromUnitId(unitId + 1).ConfigureChannelGroup(cell, DopplerFrequency);
            }

            Model.FromUnitId(unitId + 1).LoadProfile();
        }

        /// <inheritdoc/>
        public double GetDopplerFrequency(int unitId = 0)
        {
            return Model.FromUnitId(unitId + 1).DopplerMaxFrequency;
        }
        
        /// <inheritdoc/>
        public void Pause(int unitId = 0)
        {
            Model.FromUnitId(unitId + 1).Pause();
        }

        /// <inheritdoc/>
        public void SetDopplerFrequency(double Frequency, int unitId = 0)
        {
            Model.FromUnitId(unitId + 1).DopplerMaxFrequency = Frequency;
        }

        /// <inheritdoc/>
        public void SetIdentityMatrix(int unitId = 0)
        {
            Model.FromUnitId(unitId + 1).SetIdentityMatrix();
        }

        /// <inheritdoc/>
        public void SetZeroMatrix(int unitId = 0)
        {
            Model.FromUnitId(unitId + 1).SetZeroMatrix();
        }

        /// <inheritdoc/>
        public void Start(int unitId = 0)
        {
            // The state is read before Start, so power is reconfigured only when fading starts
            // from Stopped, not when it resumes from another state.
            var state = Model.FromUnitId(unitId + 1).State;
            Model.FromUnitId(unitId + 1).Start();
            if(state == EmulationState.Stopped)
            {
                foreach (var cell in TS.OutputCell_GetDefinedCells())
                {
                    Logger.Debug("Reconfiguring Power");
                    OldPower[cell.Id] = cell.Streams;
                    // Power is set to the current streams of the cell, and the same streams are
                    // stored for Stop to restore.
                    TS.OutputCell_SetStreamsPower(cell.Id, cell.Streams);
                }
            }
        }

        /// <inheritdoc/>
        public void Stop(int unitId = 0)
        {
            Model.FromUnitId(unitId + 1).Stop();
            // Every recorded cell is restored, whichever unitId is being stopped.
            foreach(var pair in OldPower.Keys)
            {                
                Logger.Debug("Reconfiguring Power");
                TS.OutputCell_SetStreamsPower(pair, OldPower[pair]);
            }
        }

        /// <inheritdoc/>
        public bool IsAvailable(int unitId = 0)
        {
            // Unlike most lookups, this one and Reset pass false as the second argument to
            // FromUnitId.
            return Model.FromUnitId(unitId + 1, false).BBFadingAvailable();
        }

        EmulationState IFading.GetState(int unitId)
        {
            return Model.FromUnitId(unitId + 1).State;
        }

        /// <inheritdoc/>
        public void SetCustomChannelMatrix(Complex[][] Matrix, int unitId = 0)
        {
            // The jagged matrix is converted to 2D first. Every element is written, and then
            // ApplySMatrix applies them all at once; a 2x2 matrix gives four SetStaticMatrix calls
            // and one apply.
            var mat2D = Matrix.Convert();
            for(int r = 0; r < mat2D.GetLength(0); r++)
            {
                for(int c =0; c < mat2D.GetLength(1); c++)
                {
                    Model.FromUnitId(unitId + 1).SetStaticMatrix(r, c, mat2D[r, c].Real, mat2D[r, c].Imaginary);
                }
            }
            Model.FromUnitId(unitId + 1).ApplySMatrix();
        }

        /// <inheritdoc/>
        public void Reset(int unitId = 0)
        {
            Model.FromUnitId(unitId + 1, false).Reset();
        }
        #endregion
    }
}
