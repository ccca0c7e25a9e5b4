using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Boards.Interfaces;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.WCF.Signals;
using ConnectorId = Keysight.InstrumentServices.Common.Domain.ConnectorId;

namespace Keysight.Uxm.Platform.Services.Instruments.WCF.Generators.Interfaces
{
    /// <summary>
    /// ConnectorId is aliased to the Common.Domain type, while IDaqGenerator returns the
    /// Model.Interface type of the same name.
    /// </summary>
    public interface IPMGen : IRxGenerator, IGenerator
    {
        /// <summary>
        /// Read connector values of PM.
        /// </summary>
        /// <param name="channel">The channel corresponding to this measurement.</param>
        /// <returns>The connector values.</returns>
        ConnectorId GetMapping(int channel);

        double Measure(Signal rxSignal);

        void SetState(int channel, bool state);

        bool GetState(int channel);

        MeasureProperties GetMeasureConfiguration(int channel);
    }
}
