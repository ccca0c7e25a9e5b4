using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Keysight.Uxm.Platform.Logging;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interceptors
{
	/// <summary>
	/// Utility class for argument and return value traces.
	/// </summary>
	/// <example>
	/// - Stopwatch.StartNew()
	/// - TraceInvocation()
	/// - TraceReturnedValues(swatch.Elapsed)
	/// </example>
	public static class InterceptorUtils
	{
		/// <summary>
		/// Traces the returned value of the method invocation and its execution elapsed time.
		/// </summary>
		/// <param name="traceSource">Trace source.</param>
		/// <param name="returnedValues">The value returned by the method, may be of any type and null.</param>
		/// <param name="methodName">Name of the method.</param>
		public static void TraceReturnedValues(this TraceSource traceSource, object returnedValues, string methodName)
		{
			// Null return values, including void methods, are traced as just the method name.
			if (returnedValues == null)
			{
				traceSource.Stop($"{methodName}()");
				return;
			}

			var values = new List<string>();
			AddValues(values, returnedValues);
			traceSource.Stop($"{methodName}() returns :: {string.Join(",", values)}");
		}

		/// <summary>
		/// Traces the returned value of the method invocation and its execution elapsed time.
		/// </summary>
		/// <param name="traceSource">Trace source.</param>
		/// <param name="returnedValues">The value returned by the method, may be of any type and null.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="sw">The stopwatch of the method invocation.</param>
		public static void TraceReturnedValues(this TraceSource traceSource, object returnedValues, string methodName, Stopwatch sw)
		{
			TraceReturnedValues(traceSource, returnedValues, methodName, sw.ElapsedTicks);
		}

		/// <summary>
		/// Traces the returned value of the method invocation and its execution elapsed time.
		/// </summary>
		/// <param name="traceSource">Trace source.</param>
		/// <param name="returnedValues">The value returned by the method, may be of any type and null.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="elapsed">The execution elapsed time of the method.</param>
		public static void TraceReturnedValues(this TraceSource traceSource, object returnedValues, string methodName, TimeSpan elapsed)
		{
			TraceReturnedValues(traceSource, returnedValues, methodName, elapsed.Ticks);
		}

		/// <summary>
		/// Traces the returned value of the method invocation and its execution elapsed time.
		/// </summary>
		/// <param name="traceSource">Trace source.</param>
		/// <param name="returnedValues">The value returned by the method, may be of any type and null.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="elapsedTicks">The execution elapsed time of the method.</param>
		public static void TraceReturnedValues(this TraceSource traceSource, object returnedValues, string methodName, long elapsedTicks)
		{
			if (returnedValues == null)
			{
				// Ticks are converted to nanoseconds with the Stopwatch frequency: 2500 ticks at
				// 10,000,000 per second gives 250000 ns.
				traceSource.Stop($"{methodName}() [{(long)((double)elapsedTicks / Stopwatch.Frequency * 1000000000)} ns]");
				return;
			}

			var values = new List<string>();
			AddValues(values, returnedValues);
			traceSource.Stop($"{methodName}() returns :: {string.Join(",", values)} [{(long)(((double)elapsedTicks / Stopwatch.Frequency) * 1000000000)} ns]");
		}

		/// <summary>
		/// Tracess the arguments of the method invocation.
		/// </summary>
		/// <param name="traceSource">Trace source.</param>
		/// <param name="arguments">The collection wrapping all method arguments.</param>
		/// <param name="methodName">Name of the method.</param>
		public static void TraceArguments(this TraceSource traceSource, IParameterCollection arguments, string methodName)
		{
			// A null or empty argument collection is traced as an empty call.
			if (arguments != null && arguments.Count > 0)
			{
				var values = new List<string>();
				foreach (var argument in arguments)
				{
					AddValues(values, argument);
				}
				traceSource.Start($"{methodName}({string.Join(", ", values)})");
			}
			else
			{
				traceSource.Start($"{methodName}()");
			}
		}

		private static void AddValues(List<string> list, object value)
		{

			// Each dictionary entry becomes its own item labelled with the type name and key.
			if (value is IDictionary dict)
			{
				var name = value.GetType().Name.Split('.').Last();
				foreach (var key in dict.Keys)
				{
					list.Add($"{name}[{key}]: {ToString(dict[key])}");
				}
			}
			else
				list.Add(ToString(value));
		}

		private static string ToString(object obj)
		{
			return new StringBuilder().AppendItem(obj).ToString();
		}

		private static StringBuilder AppendItem(this StringBuilder sb, object obj)
		{
			// Strings are enumerable but are written whole instead of char by char.
			if (obj is IEnumerable list && !(obj is string))
				sb.AppendItem(list);
			else
				sb.Append(obj?.ToString());
			return sb;
		}

		private static StringBuilder AppendItem(this StringBuilder sb, IEnumerable list)
		{
			string name;
			if (list is Array)
			{
				name = list.GetType().Name.Split('.').Last();
				// Drops the trailing "[]" of an array type name, so Int32[] becomes Int32.
				name = name.Substring(0, name.Length - 2);
			}
			else if (list.GetType().IsGenericType)
			{
				// For generic collections the first type argument is used as the name.
				name = list.GetType().GetGenericArguments()[0].Name.Split('.').Last();
			}
			else
			{
				name = list.GetType().Name.Split('.').Last();
			}

			var start = sb.Length;
			sb.Append(name).Append(" { ");
			var i = 0;
			foreach (var item in list)
			{
				sb.AppendItem(item).Append(", ");
				i++;
			}
			// Removes the last ", " separator and inserts the count after the name, so an int
			// array {1,2} becomes "List_Int32[Count=2] { 1, 2 }"; an empty collection instead
			// loses the space and brace of the opening " { ".
			return sb.Remove(sb.Length - 2, 2).Append(" }").Insert(start + name.Length, $"[Count={i}]").Insert(start, "List_");
		}
	}
}
