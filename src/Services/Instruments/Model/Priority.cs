namespace Keysight.Uxm.Platform.Services.Instruments.Model
{
    /// <summary>
    /// The real Priority is defined inside other project so this enumerator is only for compatibility
    /// </summary>
    public enum Priority
    {
        /// <summary>
        /// Very Low.
        /// </summary>
        VeryLow = 0,
        /// <summary>
        /// Low.
        /// </summary>
        Low = 1,
        /// <summary>
        /// Normal.
        /// </summary>
        Normal = 2,
        /// <summary>
        /// High.
        /// </summary>
        High = 3,
        /// <summary>
        /// Very high.
        /// </summary>
        VeryHigh = 4
    }
}
