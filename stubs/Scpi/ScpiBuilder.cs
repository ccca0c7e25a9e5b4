// Replaces the instrument-services SCPI helpers (Keysight.InstrumentServices.Common.ScpiService):
// IScpiTreeBuilder, the ScpiNodeMapping attribute, CommunicationCodeGenerator (exception to SCPI
// error), and ScpiBuilder, which hangs typed handler delegates on tree nodes: each argument of a
// handler is a numeric suffix of the header or a parameter of the command text, in order.
using System;
using System.Linq;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Keysight.InstrumentServices.Common.ScpiService
{
    /// <summary>Adds a subsystem's commands to the server's tree, and resets the subsystem (*RST).</summary>
    public interface IScpiTreeBuilder
    {
        void AddCommands(ScpiTree commands);

        void Reset();
    }

    /// <summary>The SCPI form of the command a handler method serves, e.g. "RF:SIGNals:DISable {0}".</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ScpiNodeMappingAttribute : Attribute
    {
        public ScpiNodeMappingAttribute(string scpiFormat)
        {
            ScpiFormat = scpiFormat;
        }

        public string ScpiFormat { get; }
    }

    /// <summary>Turns an exception from a handler into the SCPI error the error queue reports.</summary>
    public class CommunicationCodeGenerator
    {
        public InstrumentException ToInstrumentException(Exception exception)
        {
            if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count > 0)
            {
                exception = aggregate.InnerException;
            }

            switch (exception)
            {
                case InstrumentException instrument: return instrument;
                case ArgumentOutOfRangeException _: return new InstrumentException(ScpiStatusNumber.DataOutOfRange, exception);
                case ArgumentException _: return new InstrumentException(ScpiStatusNumber.IllegalParameterValue, exception);
                case IndexOutOfRangeException _: return new InstrumentException(ScpiStatusNumber.DataOutOfRange, exception);
                case FormatException _: return new InstrumentException(ScpiStatusNumber.DataTypeError, exception);
                case TimeoutException _: return new InstrumentException(ScpiStatusNumber.TimeoutError, exception);
                case NotImplementedException _: return new InstrumentException(ScpiStatusNumber.NotImplemented, exception);
                case NotSupportedException _: return new InstrumentException(ScpiStatusNumber.DeviceNotCompatible, exception);
                default: return new InstrumentException(ScpiStatusNumber.ExecutionError, exception);
            }
        }

        /// <summary>An error queue entry: <c>-113,"Undefined header;FOO"</c>.</summary>
        public string FormatError(int number, string message) =>
            number.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"" +
            (message ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\"", "\"\"") + "\"";
    }

    /// <summary>Hangs handler delegates on the command tree.</summary>
    public static class ScpiBuilder
    {
        /// <summary>
        /// Where one handler argument comes from: its data element and, for a parameter of the
        /// command text, the ScpiParameter that parses it (null for a numeric suffix).
        /// </summary>
        public class Parameter
        {
            public Parameter(DataElement element, ScpiParameter cmdParam)
            {
                Element = element ?? throw new ArgumentNullException(nameof(element));
                CmdParam = cmdParam;
            }

            /// <summary>A text parameter of <paramref name="type"/> (default value: the type's default).</summary>
            public Parameter(Type type, object defaultValue = null)
            {
                Element = new DataElement(type, defaultValue);
                CmdParam = new ScpiParameter(Element);
            }

            public DataElement Element { get; }

            public ScpiParameter CmdParam { get; }

            public static implicit operator Parameter(NumericSuffixDataElement suffix) => suffix == null ? null : new Parameter(suffix, null);

            public static implicit operator Parameter(ScpiParameter parameter) => parameter == null ? null : new Parameter(parameter.Element, parameter);
        }

        /// <summary>A command calling <paramref name="command"/>; its arguments follow <paramref name="parameters"/> (missing ones: text parameters of the argument's type).</summary>
        public static ScpiCommand CreateCommand(Delegate command, params Parameter[] parameters)
        {
            var arguments = Arguments(command, parameters);
            return new ScpiCommand(arguments.Where(p => p.CmdParam != null).Select(p => p.CmdParam),
                new CommandUIAction(command, null, arguments.Select(p => p.Element).ToArray()));
        }

        /// <summary>A query whose reply is the result of <paramref name="query"/>; the parameters beyond its arguments (the reply's) are ignored.</summary>
        public static ScpiQuery CreateParamQuery(Delegate query, params Parameter[] parameters)
        {
            var arguments = Arguments(query, parameters);
            return new ScpiQuery(arguments.Where(p => p.CmdParam != null).Select(p => p.CmdParam),
                new CommandUIAction(query, null, arguments.Select(p => p.Element).ToArray()));
        }

        private static Parameter[] Arguments(Delegate handler, Parameter[] parameters) =>
            handler.Method.GetParameters()
                .Select((p, i) => parameters != null && i < parameters.Length && parameters[i] != null ? parameters[i] : new Parameter(p.ParameterType))
                .ToArray();

        private static ScpiNode Add(ScpiNode node, string mnemonic, Delegate command, Delegate query, Parameter[] parameters) =>
            node.AddChild(mnemonic,
                command == null ? null : CreateCommand(command, parameters),
                query == null ? null : CreateParamQuery(query, parameters));

        public static ScpiNode AddChild<T1>(ScpiNode node, string mnemonic, Action<T1> command, Func<T1> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2>(ScpiNode node, string mnemonic, Action<T1, T2> command, Func<T1, T2> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2, T3>(ScpiNode node, string mnemonic, Action<T1, T2, T3> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2, T3, T4>(ScpiNode node, string mnemonic, Action<T1, T2, T3, T4> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2, T3, T4, T5>(ScpiNode node, string mnemonic, Action<T1, T2, T3, T4, T5> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        /// <summary>The query takes the first two arguments of the command and returns the third.</summary>
        public static ScpiNode AddChild_Query2Args<T1, T2, T3>(ScpiNode node, string mnemonic, Action<T1, T2, T3> command, Func<T1, T2, T3> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        /// <summary>The query takes the first three arguments of the command and returns the fourth.</summary>
        public static ScpiNode AddChild_Query3Args<T1, T2, T3, T4>(ScpiNode node, string mnemonic, Action<T1, T2, T3, T4> command, Func<T1, T2, T3, T4> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        /// <summary>The query takes the first argument (a parameter) and returns text.</summary>
        public static ScpiNode AddChild_ParamQuery<T1, T2, T3>(ScpiNode node, string mnemonic, Action<T1, T2, T3> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        /// <summary>The query takes the command's first argument and returns text.</summary>
        public static ScpiNode AddChild_DifQuery<T1>(ScpiNode node, string mnemonic, Action<T1> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild_DifQuery<T1, T2>(ScpiNode node, string mnemonic, Action<T1, T2> command, Func<T1, string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);

        /// <summary>Text parameters set, and the query takes nothing and returns text.</summary>
        public static ScpiNode AddChildString<T1, T2>(ScpiNode node, string mnemonic, Action<T1, T2> command, Func<string> query, params Parameter[] parameters) =>
            Add(node, mnemonic, command, query, parameters);
    }

    /// <summary>The ScpiBuilder methods called on a node.</summary>
    public static class ScpiNodeExtensions
    {
        public static ScpiNode AddChild<T1>(this ScpiNode node, string mnemonic, Action<T1> command, Func<T1> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChild(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2>(this ScpiNode node, string mnemonic, Action<T1, T2> command, Func<T1, T2> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChild(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChild<T1, T2, T3>(this ScpiNode node, string mnemonic, Action<T1, T2, T3> command, Func<T1, string> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChild(node, mnemonic, command, query, parameters);

        /// <summary>A handler keyed by a numeric suffix (the int) with a value of type T.</summary>
        public static ScpiNode AddChild<T>(this ScpiNode node, string mnemonic, Action<int, T> command, Func<int, T> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChild(node, mnemonic, command, query, parameters);

        /// <summary>A command keyed by a numeric suffix alone.</summary>
        public static ScpiNode AddChild(this ScpiNode node, string mnemonic, Action<int> command, Func<int> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChild(node, mnemonic, command, query, parameters);

        public static ScpiNode AddChildString<T1, T2>(this ScpiNode node, string mnemonic, Action<T1, T2> command, Func<string> query, params ScpiBuilder.Parameter[] parameters) =>
            ScpiBuilder.AddChildString(node, mnemonic, command, query, parameters);
    }
}

namespace Keysight.InstrumentServices.Common.ScpiService.Group
{
    /// <summary>The input filter of a cell group as the SCPI commands name it.</summary>
    public enum Filter
    {
        None,
        Uplink,
    }
}
