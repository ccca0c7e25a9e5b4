/*
 * Puts fading emulation into effect for each numbered unit on behalf of the SCPI FADing commands,
 * sending nearly every call on to the per-unit object returned by FadingModel.FromUnitId. Two
 * dictionaries hold state across calls: the last file path loaded per unit, and the output-cell
 * stream settings captured when emulation starts, which are written back on stop. The order of use
 * that matters is load or configure a profile, then GO, then STOP. GO snapshots cell power only
 * when the unit was stopped, and STOP restores whatever was last snapshotted for every cell.
 */
namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Interfaces.SCPI;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.Common.ScpiService;
using Model.Fading;
using Model.Interface;
using Model.Sync;
using Uxm.Platform.Logging;
using ScpiUtils = SCPI.Common.SCPIUtils;

/// <summary>
/// Implementation of <see cref="IFadingSubsystem"/> launching on "FADing" node.
/// </summary>
public class FadingSubsystem : IFadingSubsystem
{
    #region Protected Class Members
    /// <summary>
    /// Main logger for all the FADING NODE.
    /// </summary>
    protected static TraceSource Logger = TraceManager.Create("Fading");

    #endregion


    #region Private Fields

    /// <summary>
    /// The Fading Model.
    /// </summary>
    private readonly FadingModel Model;

    /// <summary>
    /// The collection of the files that have been loaded for any unit (Key).
    /// </summary>
    private Dictionary<int, string> FileLoaded;

    /// <summary>
    /// The Instrument Function.
    /// </summary>
    private readonly Model.Interface.ITs TS;

    /// <summary>
    /// Used for storing the original signalling profile to restore it when fading emulation is turned off.
    /// </summary>
    private Dictionary<OutputCellId, OutputStream[]> OldPower;
    #endregion

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="FadingSubsystem"/> class.
    /// </summary>
    /// <param name="fading">The fading instance.</param>
    /// <param name="ts">The TsFunction instance.</param>
    public FadingSubsystem(FadingModel fading, Model.Interface.ITs ts)
    {
        // Both dependencies are checked here, so every method below can use Model and TS without
        // null checks.
        this.Model = fading ?? throw new System.ArgumentNullException("fading");
        this.FileLoaded = new Dictionary<int, string>();
        this.TS = ts ?? throw new System.ArgumentNullException("ts");
        this.OldPower = new Dictionary<OutputCellId, OutputStream[]>();
    }

    #endregion

    #region IFadingSubsystem Members

    /// <inheritdoc/>
    public void LoadFileCmd(int unitId, string filePath)
    {
        // The path is checked before any stream is opened, so a missing file raises
        // FileNotFoundException with the path attached.
        if (!File.Exists(filePath))
        {
            throw new System.IO.FileNotFoundException($"File {filePath} could not be found.", filePath);
        }

        // The whole file is copied into memory, so the FileStream is closed by the end of the
        // using block, before the model reads the data.
        MemoryStream stream = new MemoryStream();
        using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            file.CopyTo(stream);
        }

        // The path is recorded per unit, overwriting any earlier load for that unit; LoadFileQuery
        // reports it back.
        this.FileLoaded[unitId] = filePath;
        // The model parses the data against the output cells currently defined on TS, and only
        // then is the profile loaded.
        this.Model.FromUnitId(unitId).ReadFile(stream, this.TS.OutputCell_GetDefinedCells());
        this.Model.FromUnitId(unitId).LoadProfile();
    }

    public bool IsFadingEnabled(int unitId)
    {
        // Unlike most calls here, this passes false as FromUnitId's second argument.
        return this.Model.FromUnitId(unitId, false).BBFadingAvailable();
    }

    public string LoadFileQuery(int unitId)
    {
        string filePath = string.Empty;
        // When the unit has never loaded a file, TryGetValue sets filePath to null, so the query
        // returns null rather than the empty string it started with.
        this.FileLoaded.TryGetValue(unitId, out filePath);
        return filePath;
    }

    ///<inheritdoc/>
    public void StartEmulationCmd(int unitId)
    {
        // The state is read before Start changes it, so the power snapshot below runs only on a
        // move out of Stopped, not when resuming from Pause.
        EmulationState currentState = this.Model.FromUnitId(unitId).State;
        this.Model.FromUnitId(unitId).Start();

        if (currentState == EmulationState.Stopped)
        {
            // Every defined cell's current streams are stored by cell id, not by unit, and then
            // applied again as stream power.
            foreach (OutputCell cell in this.TS.OutputCell_GetDefinedCells())
            {
                Logger.Debug($"Reconfiguring Power");
                this.OldPower[cell.Id] = cell.Streams;
                this.TS.OutputCell_SetStreamsPower(cell.Id, cell.Streams);
            }
        }
    }

    ///<inheritdoc/>
    public void StopEmulationCmd(int unitId)
    {
        this.Model.FromUnitId(unitId).Stop();

        // Every cell saved by any earlier GO is restored, whichever unit is being stopped; entries
        // are overwritten by later snapshots but are never removed here.
        foreach (OutputCellId cell in this.OldPower.Keys)
        {
            Logger.Debug($"Reconfiguring Power");
            this.TS.OutputCell_SetStreamsPower(cell, this.OldPower[cell]);
        }
    }

    ///<inheritdoc/>
    public void PauseEmulationCmd(int unitId)
    {
        this.Model.FromUnitId(unitId).Pause();
    }

    ///<inheritdoc/>
    public void DopplerFrequencyCmd(int unitId, double frequency)
    {
        this.Model.FromUnitId(unitId).DopplerMaxFrequency = frequency;
    }

    ///<inheritdoc/>
    public string DopplerFrequencyQuery(int unitId)
    {
        // The stored Doppler value is returned as text, passing 3 to Utils.DoubleToString.
        return Utils.DoubleToString(this.Model.FromUnitId(unitId).DopplerMaxFrequency, 3);
    }

    ///<inheritdoc/>
    public void SetStaticMatrixCmd(int unitId, double input, double output, double real, double imag)
    {
        this.Model.FromUnitId(unitId).SetStaticMatrix(input, output, real, imag);
    }

    ///<inheritdoc/>
    public void Reset()
    {
        // Resets the configuration of the whole model, for every unit; the overload below resets a
        // single unit.
        this.Model.ResetConfiguration();
    }

    /// <inheritdoc/>
    public void Reset(int unitId)
    {
        this.Model.FromUnitId(unitId, false).ResetConfiguration();
    }

    ///<inheritdoc/>
    public void SetZeroMatrixCmd(int unitId)
    {
        this.Model.FromUnitId(unitId).SetZeroMatrix();
    }

    ///<inheritdoc/>
    public void SetIdentityMatrixCmd(int unitId)
    {
        this.Model.FromUnitId(unitId).SetIdentityMatrix();
    }

    ///<inheritdoc/>
    public void ApplySMatrixCmd(int unitId)
    {
        this.Model.FromUnitId(unitId).ApplySMatrix();
    }

    ///<inheritdoc/>
    public void ConfigureEmulationCmd(int unitId, string cellIds, string models, string correlation, double DopplerFreq)
    {
        // The three argument strings are parsed into enum lists that are matched up by position.
        List<OutputCellId> cellId = ScpiUtils.StringToEnum<OutputCellId>(cellIds);
        List<EmulationModel> model = ScpiUtils.StringToEnum<EmulationModel>(models);
        List<Correlation> corr = ScpiUtils.StringToEnum<Correlation>(correlation);

        // If, say, two cells, two models and one correlation are given, this throws before any
        // channel group is touched.
        if (cellId.Count != model.Count || cellId.Count != corr.Count)
        {
            throw new ArgumentException("Lists must have same lenght");
        }

        for (int i = 0; i < cellId.Count; i++)
        {
            // Entry i of each list forms one profile; all of them share the same Doppler
            // frequency.
            this.Model.FromUnitId(unitId).ConfigureChannelGroup(new EmulationProfile() { CellId = cellId[i], Model = model[i], Correlation = corr[i] }, DopplerFreq);
        }

        // The profile is loaded once, after all channel groups are configured.
        this.Model.FromUnitId(unitId).LoadProfile();
    }

    ///<inheritdoc/>
    public string EmulationStateQuery(int unitId)
    {
        return this.Model.FromUnitId(unitId).State.ToString();
    }
    #endregion
}
}
