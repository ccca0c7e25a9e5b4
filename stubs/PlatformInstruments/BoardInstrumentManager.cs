// Replaces the platform's board instrument manager (Keysight.Uxm.Boards, Keysight.Uxm.Platform.Instruments
// and its Bootstrap): one manager per board, keeping one HiSLIP session per device of that board,
// the accessor that reaches one device through its board's manager, and the container extension
// the start calls first. The sessions go to the board stand-in; nothing is dialled.
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.HiSlip.Client.Instruments;
using Keysight.InstrumentServices.Abstractions;
using Keysight.Uxm.Boards;
using Unity;

namespace Keysight.Uxm.Boards
{
    public interface IBoardInstrumentManager
    {
        string BoardName { get; }
        string Address { get; }
        /// <summary>The session to the named device of this board (one per device).</summary>
        ISynchronizedInstrument GetInstrument(string device);
    }

    public class BoardInstrumentManager : IBoardInstrumentManager
    {
        public const int HiSlipPort = 4880;
        private readonly Dictionary<string, ISynchronizedInstrument> instruments = new Dictionary<string, ISynchronizedInstrument>(StringComparer.OrdinalIgnoreCase);

        public BoardInstrumentManager(string boardName, string address)
        {
            BoardName = boardName;
            Address = address;
        }

        public string BoardName { get; }
        public string Address { get; }

        public ISynchronizedInstrument GetInstrument(string device)
        {
            lock (instruments)
            {
                if (!instruments.TryGetValue(device, out var instrument))
                {
                    instruments[device] = instrument = Platform.Instruments.HiSlipInstrument.HiSlipInstrumentFactory.CreateSyncInstrument(Address, HiSlipPort, device);
                }
                return instrument;
            }
        }
    }
}

namespace Keysight.Uxm.Platform.Instruments
{
    /// <summary>One device of a board, reached through the board's manager.</summary>
    public class InstrumentAccessor
    {
        public InstrumentAccessor(string instrument, IBoardInstrumentManager manager)
        {
            Name = instrument;
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        public string Name { get; }
        public IBoardInstrumentManager Manager { get; }
        public ISynchronizedInstrument Instrument => Manager.GetInstrument(Name);
    }
}

namespace Keysight.Uxm.Platform.Instruments.Bootstrap
{
    public static class InstrumentManagerExtensions
    {
        /// <summary>
        /// Registers one IBoardInstrumentManager per board under the board's name (board names and
        /// addresses come in pairs), and the common library's ISystemConfiguration and IRfManager.
        /// </summary>
        public static IUnityContainer LoadInstrumentManager(this IUnityContainer container, string boardName, string address, params string[] moreBoardsAndAddresses)
        {
            if (moreBoardsAndAddresses.Length % 2 != 0)
            {
                throw new ArgumentException("Board names and addresses must come in pairs", nameof(moreBoardsAndAddresses));
            }
            var pairs = new[] { boardName, address }.Concat(moreBoardsAndAddresses).ToArray();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                container.RegisterInstance<IBoardInstrumentManager>(pairs[i], new BoardInstrumentManager(pairs[i], pairs[i + 1]));
            }
            container.RegisterSingleton<ISystemConfiguration, Keysight.InstrumentServices.Common.SystemConfiguration>();
            container.RegisterSingleton<IRfManager, Keysight.InstrumentServices.Common.RfManager>();
            return container;
        }
    }
}
