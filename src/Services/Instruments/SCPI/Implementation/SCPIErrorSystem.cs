/*
 * A tree builder that adds no commands and whose Reset does nothing, so registering it leaves the
 * tree unchanged.
 */
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.InstrumentServices.Common.ScpiService;

namespace Keysight.Uxm.Platform.Services.Instruments.SCPI.Implementation
{
    public class SCPIErrorSystem : IScpiTreeBuilder
    {
        public void AddCommands(ScpiTree commands)
        {
        }

        public void Reset()
        {
        }
    }
}
