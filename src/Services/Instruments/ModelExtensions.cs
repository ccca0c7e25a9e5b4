/*
 * Looks up channels in a model by public index. Transmit channels are limited to 8 and receive
 * channels to 4, and the enum overloads cast to int and reuse the same limits.
 */
using Keysight.Uxm.Platform.Services.Instruments.Model;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Keysight.Uxm.Platform.Services.Instruments.SCPI.Common;

namespace Keysight.Uxm.Platform.Services.Instruments
{
    internal static class ModelExtensions
    {
        public static T GetTxChannel<T>(this IModel<T> model, int index)
            where T : ChannelTx
        {
            return GetChannel<T>(model, index, 8);
        }

        public static T GetRxChannel<T>(this IModel<T> model, int index)
            where T : ChannelRx
        {
            return GetChannel<T>(model, index, 4);
        }

        public static T GetChannel<T>(this IModel<T> model, ChannelId index)
            where T : ChannelTx
        {
            return GetChannel(model, (int)index, 8);
        }

        public static T GetChannel<T>(this IModel<T> model, RxChannelId index)
            where T : ChannelRx
        {
            return GetChannel(model, (int)index, 4);
        }

        /// <summary>
        /// The index is validated against max before being mapped to the model's internal index, so
        /// an out-of-range index fails before any lookup.
        /// </summary>
        public static T GetChannel<T>(this IModel<T> model, int index, int max)
            where T : InstrumentChannel
        {
            SCPIUtils.ValidateIndexArgument(index, max);
            return model[Utils.GetInternalIndex(index, max)];
        }
    }
}
