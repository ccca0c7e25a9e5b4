// Replaces the SCPI parser library's UI layer (Keysight.Ccl.Api.UI and .UIAdapters): data elements
// (the typed values that header suffixes and parameters are parsed into, with their defaults),
// the accuracy a frequency is rounded to, and CommandUIAction, the handler delegate bound to the
// data elements whose values become its arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Keysight.CCL.API.Common.Enums;

namespace Keysight.Ccl.Api.UI
{
    /// <summary>Priority of a UI command (kept for the builders' alias; commands run in order).</summary>
    public enum CommandPriority
    {
        Normal,
        High,
    }

    /// <summary>A typed value slot: a header suffix or a parameter is parsed into it.</summary>
    public class DataElement
    {
        public DataElement(Type valueType, object defaultValue)
        {
            ValueType = valueType ?? throw new ArgumentNullException(nameof(valueType));
            DefaultValue = defaultValue ?? (valueType.IsValueType ? Activator.CreateInstance(valueType) : null);
        }

        public Type ValueType { get; }

        /// <summary>The value used when the command text gives none.</summary>
        public object DefaultValue { get; set; }
    }

    public class StringDataElement : DataElement
    {
        public StringDataElement(string defaultValue) : base(typeof(string), defaultValue)
        {
        }
    }

    public class IntDataElement : DataElement
    {
        public IntDataElement(int defaultValue) : base(typeof(int), defaultValue)
        {
        }
    }

    /// <summary>A frequency in Hz; the text may carry HZ, KHZ, MHZ (or MAHZ), GHZ units.</summary>
    public class FrequencyDataElement : DataElement
    {
        public FrequencyDataElement(double defaultValue, Accuracy accuracy) : base(typeof(double), defaultValue)
        {
            Accuracy = accuracy;
        }

        public Accuracy Accuracy { get; }

        /// <summary>Unit multipliers, upper case.</summary>
        public virtual IDictionary<string, double> Units { get; } = new Dictionary<string, double>
        {
            ["HZ"] = 1, ["KHZ"] = 1e3, ["MHZ"] = 1e6, ["MAHZ"] = 1e6, ["GHZ"] = 1e9,
        };
    }

    /// <summary>How a parsed number is rounded.</summary>
    public class Accuracy
    {
        public Accuracy(AccuracyType type, double value)
        {
            Type = type;
            Value = value;
        }

        public AccuracyType Type { get; }

        public double Value { get; }

        /// <summary>Rounds to Value significant digits (Relative) or to a multiple of Value (Absolute).</summary>
        public double Apply(double x)
        {
            if (x == 0 || double.IsNaN(x) || double.IsInfinity(x) || Value <= 0)
            {
                return x;
            }

            if (Type == AccuracyType.Absolute)
            {
                return Math.Round(x / Value) * Value;
            }

            var digits = (int)Math.Min(17, Value);
            return double.Parse(x.ToString("E" + (digits - 1), System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class AccuracyFactory
    {
        /// <summary>Accuracy of <paramref name="digits"/> significant digits.</summary>
        public static Accuracy Relative(double digits) => new Accuracy(AccuracyType.Relative, digits);
    }
}

namespace Keysight.Ccl.Api.UI.UIAdapters
{
    /// <summary>
    /// A handler delegate and the data elements whose current values are its arguments, in order.
    /// </summary>
    public class CommandUIAction
    {
        private readonly Func<bool> canExecute;

        public CommandUIAction(Delegate action, Func<bool> canExecute = null, params DataElement[] arguments)
        {
            Action = action ?? throw new ArgumentNullException(nameof(action));
            this.canExecute = canExecute;
            Arguments = arguments ?? new DataElement[0];
            var count = action.Method.GetParameters().Length;
            if (Arguments.Count != count)
            {
                throw new ArgumentException($"{action.Method.Name} takes {count} arguments, {Arguments.Count} data elements given");
            }
        }

        public Delegate Action { get; }

        public IReadOnlyList<DataElement> Arguments { get; }

        /// <summary>
        /// Calls the delegate with the values of its data elements (from <paramref name="values"/>,
        /// else their defaults) and returns its result (null for a command).
        /// </summary>
        public object Execute(IDictionary<DataElement, object> values)
        {
            if (canExecute != null && !canExecute())
            {
                throw new InstrumentException(ScpiStatusNumber.SettingsConflict, Action.Method.Name + " is not available now");
            }

            var types = Action.Method.GetParameters().Select(p => p.ParameterType).ToArray();
            var args = new object[types.Length];
            for (var i = 0; i < args.Length; i++)
            {
                var element = Arguments[i];
                var value = values != null && values.TryGetValue(element, out var v) ? v : element.DefaultValue;
                args[i] = value == null || types[i].IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, types[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            try
            {
                return Action.DynamicInvoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
