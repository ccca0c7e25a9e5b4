// Replaces the platform control part of the test model library
// (Keysight.Uxm.Platform.Services.TestModel.Model.Implementation.PlatformControl): the role of
// the unit that StartService is given.
namespace Keysight.Uxm.Platform.Services.TestModel.Model.Implementation.PlatformControl
{
    public enum UnitRole
    {
        /// <summary>
        /// A unit that drives two boards (indexed 0 and 1).
        /// </summary>
        Standalone,

        /// <summary>
        /// A unit that drives one board.
        /// </summary>
        PropsimRECore
    }
}
