// Replaces the SCPI parser library's command tree (Keysight.Ccl.Api.UI.Scpi): the tree of nodes
// (mnemonics in SCPI long/short form, numeric suffixes, optional nodes), the commands and queries
// hung on them, and the parameters that convert the text of a command into typed values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Keysight.Ccl.Api.UI.Scpi
{
    /// <summary>The command tree: a root node whose children are the top-level mnemonics.</summary>
    public class ScpiTree
    {
        public ScpiNode Root { get; } = new ScpiNode(null, "");

        public ScpiNode AddNodeToRoot(string mnemonic) => Root.AddChild(mnemonic);

        /// <summary>Finds a node by its path from the root ("SYSTem" or "SYST:ERR"), null if none.</summary>
        public ScpiNode FindNode(string path)
        {
            var node = Root;
            foreach (var token in path.TrimStart(':').Split(':'))
            {
                node = node?.Children.FirstOrDefault(c => c.Matches(token));
            }

            return node == Root ? null : node;
        }
    }

    /// <summary>
    /// A mnemonic such as "FREQuency": upper-case part is the short form (FREQ), the whole word the
    /// long form (FREQUENCY); either matches, in any case.
    /// </summary>
    public class ScpiNode
    {
        private readonly List<ScpiNode> children = new List<ScpiNode>();

        public ScpiNode(ScpiNode parent, string mnemonic)
        {
            Parent = parent;
            Mnemonic = mnemonic ?? throw new ArgumentNullException(nameof(mnemonic));
            ShortForm = new string(mnemonic.Where(c => !char.IsLower(c)).ToArray()).ToUpperInvariant();
            LongForm = mnemonic.ToUpperInvariant();
        }

        public ScpiNode Parent { get; }

        public string Mnemonic { get; }

        public string ShortForm { get; }

        public string LongForm { get; }

        public IReadOnlyList<ScpiNode> Children => children;

        /// <summary>The node's numeric suffix (e.g. DL3); its value is handed to the handlers.</summary>
        public NumericSuffixDataElement NumericSuffix { get; set; }

        /// <summary>An optional node ([:NEXT]) may be left out of a header.</summary>
        public bool IsOptional { get; set; }

        public ScpiCommand Command { get; set; }

        public ScpiQuery Query { get; set; }

        /// <summary>The path from the root, e.g. "SYSTem:ERRor".</summary>
        public string Path => Parent == null || Parent.Parent == null ? Mnemonic : Parent.Path + ":" + Mnemonic;

        public ScpiNode AddChild(string mnemonic)
        {
            var node = new ScpiNode(this, mnemonic);
            children.Add(node);
            return node;
        }

        public ScpiNode AddChild(string mnemonic, ScpiCommand command, ScpiQuery query = null)
        {
            var node = AddChild(mnemonic);
            node.Command = command;
            node.Query = query;
            return node;
        }

        /// <summary>True when the header token (without a suffix) is this node's short or long form.</summary>
        public bool Matches(string token)
        {
            var upper = token.ToUpperInvariant();
            return upper == ShortForm || upper == LongForm;
        }

        public override string ToString() => Path;
    }

    /// <summary>A numeric suffix of a node, from 1 to Maximum; 1 when the header gives none.</summary>
    public class NumericSuffixDataElement : DataElement
    {
        public NumericSuffixDataElement(int maximum) : base(typeof(int), 1)
        {
            Maximum = maximum;
        }

        public int Minimum { get; set; } = 1;

        public int Maximum { get; }
    }

    /// <summary>A parameter of a command or query: parses its text into its data element's type.</summary>
    public class ScpiParameter
    {
        public ScpiParameter(DataElement element)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
        }

        public DataElement Element { get; }

        /// <summary>An optional parameter may be left out; its element's default is used.</summary>
        public bool IsOptional { get; set; }

        /// <summary>The type the text is converted to.</summary>
        public virtual Type ValueType => Element.ValueType;

        public virtual object Parse(string text) => ScpiValues.Parse(text, ValueType);
    }

    /// <summary>A text parameter handed over as written, e.g. a list "(1,2,3)" (a quoted string loses its quotes).</summary>
    public class ExpressionParameter : ScpiParameter
    {
        public ExpressionParameter(DataElement element) : base(element)
        {
        }

        public override Type ValueType => typeof(string);

        public override object Parse(string text) => ScpiValues.IsQuoted(text) ? ScpiValues.Unquote(text) : text;
    }

    /// <summary>A number with an optional unit (the units of a FrequencyDataElement), rounded to its accuracy.</summary>
    public class QuantityParameter : ScpiParameter
    {
        private static readonly Regex Quantity = new Regex(@"^([+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)\s*([A-Za-z]*)$");

        public QuantityParameter(DataElement element) : base(element)
        {
        }

        public override Type ValueType => typeof(double);

        public override object Parse(string text)
        {
            var match = Quantity.Match(text.Trim());
            if (!match.Success)
            {
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, "not a number: " + text);
            }

            var value = double.Parse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            var unit = match.Groups[2].Value.ToUpperInvariant();
            var frequency = Element as FrequencyDataElement;
            if (unit.Length > 0)
            {
                if (frequency == null || !frequency.Units.TryGetValue(unit, out var multiplier))
                {
                    throw new InstrumentException(ScpiStatusNumber.InvalidSuffix, "unit " + match.Groups[2].Value);
                }

                value *= multiplier;
            }

            return frequency?.Accuracy != null ? frequency.Accuracy.Apply(value) : value;
        }
    }

    /// <summary>A plain number of type T.</summary>
    public class ScpiNumericParameter<T> : ScpiParameter
    {
        public ScpiNumericParameter(DataElement element) : base(element)
        {
        }

        public override Type ValueType => typeof(T);
    }

    /// <summary>A settable header: its parameters, in order, and the action they feed.</summary>
    public class ScpiCommand
    {
        public ScpiCommand(IEnumerable<ScpiParameter> parameters = null, CommandUIAction action = null)
        {
            Parameters = (parameters ?? Enumerable.Empty<ScpiParameter>()).ToList();
            Action = action;
        }

        public IReadOnlyList<ScpiParameter> Parameters { get; }

        public CommandUIAction Action { get; }
    }

    /// <summary>A query header: its parameters and the action whose result is the reply.</summary>
    public class ScpiQuery : ScpiCommand
    {
        public ScpiQuery(IEnumerable<ScpiParameter> parameters = null, CommandUIAction action = null)
            : base(parameters, action)
        {
        }
    }

    /// <summary>Conversion of SCPI text to values and of values to reply text.</summary>
    internal static class ScpiValues
    {
        public static bool IsQuoted(string text) =>
            text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0];

        public static string Unquote(string text)
        {
            var quote = text[0].ToString();
            return text.Substring(1, text.Length - 2).Replace(quote + quote, quote);
        }

        /// <summary>
        /// Converts a parameter to <paramref name="type"/>: strings (quoted or not), ON/OFF/1/0,
        /// integers and reals, enum names (any case) or values, else the type's TypeConverter.
        /// </summary>
        public static object Parse(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(string))
            {
                return IsQuoted(text) ? Unquote(text) : text;
            }

            if (type == typeof(bool))
            {
                switch (text.ToUpperInvariant())
                {
                    case "ON": case "TRUE": case "1": return true;
                    case "OFF": case "FALSE": case "0": return false;
                }

                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                {
                    return Math.Round(d) != 0;
                }

                throw new InstrumentException(ScpiStatusNumber.DataTypeError, "not a boolean: " + text);
            }

            if (type.IsEnum)
            {
                var name = Enum.GetNames(type).FirstOrDefault(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase));
                if (name != null)
                {
                    return Enum.Parse(type, name);
                }

                // A SCPI short form: an unambiguous leading part (3 characters or more), e.g. UPL for Uplink.
                var values = Enum.GetNames(type).Where(n => text.Length >= 3 && n.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    .Select(n => Enum.Parse(type, n)).Distinct().ToList();
                if (values.Count == 1)
                {
                    return values[0];
                }

                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                {
                    var value = Enum.ToObject(type, number);
                    if (Enum.IsDefined(type, value))
                    {
                        return value;
                    }
                }

                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, text);
            }

            var code = Type.GetTypeCode(type);
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                {
                    throw new InstrumentException(ScpiStatusNumber.DataTypeError, "not a number: " + text);
                }

                if (code == TypeCode.Double || code == TypeCode.Single || code == TypeCode.Decimal)
                {
                    return Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                }

                try
                {
                    // Integers: exact text first (keeps full 64-bit precision), else a rounded real.
                    return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var m)
                        ? Convert.ChangeType(Math.Round(m), type, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(Math.Round(d), type, CultureInfo.InvariantCulture);
                }
                catch (OverflowException)
                {
                    throw new InstrumentException(ScpiStatusNumber.DataOutOfRange, text);
                }
            }

            try
            {
                return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            }
            catch (Exception e) when (!(e is InstrumentException))
            {
                throw new InstrumentException(ScpiStatusNumber.DataTypeError, text);
            }
        }

        /// <summary>Reply text: 1/0 for booleans, invariant numbers, enum names, strings as they are.</summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "1" : "0";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case Enum e: return Enum.GetNames(e.GetType()).FirstOrDefault(n => Enum.Parse(e.GetType(), n).Equals(e)) ?? Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
