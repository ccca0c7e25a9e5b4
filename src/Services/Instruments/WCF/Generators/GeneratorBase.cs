/*
 * Provides the shared base for typed signal generators: a unit id fixed at construction, abstract
 * frequency and power ranges per channel, and a BoardDisconnected event that subclasses raise
 * through OnBoardDisconected.
 */
using System;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators
{
    /// <summary>
    /// Abstract base class implementing the signal generator functionality and logging.
    /// </summary>
    public abstract class GeneratorBase<T> : IGenerator<T> where T : Signal
    {
        protected const double MinPower = -140;

        /// <inheritdoc/>
        public int UnitId { get; }        
        public abstract Range<double> GetFrequencyRange(int channel);
        public abstract Range<double> GetPowerRange(int channel);

        #region Ctors

        public GeneratorBase(int index)
        {
            UnitId = index;
        }

        #endregion
        
        #region Interface Implementation
        /// <inheritdoc/>
        public event EventHandler BoardDisconnected;
        public abstract void SetConfiguration(T signal);
        #endregion        

        #region Methods

        /// <inheritdoc/>
        public void SetConfiguration(Signal signal)
        {
            // The untyped overload casts with as, so a signal that is not a T reaches the typed
            // overload as null rather than throwing.
            SetConfiguration(signal as T);
        }

        protected void OnBoardDisconected()
        {
            OnBoardDisconected(EventArgs.Empty);
        }

        /// <summary>
        /// Virtual so subclasses can act on a disconnection before or instead of raising the event;
        /// with no subscribers nothing happens.
        /// </summary>
        protected virtual void OnBoardDisconected(EventArgs e)
        {
            BoardDisconnected?.Invoke(this, e);
        }

        #endregion
    }
}
