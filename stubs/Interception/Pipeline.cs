// Replaces the call pipeline types of Unity.Interception (outside library, not served by NuGet):
// what an interception behaviour sees of an intercepted call and hands back.
using System;
using System.Collections;
using System.Reflection;

namespace Unity.Interception.PolicyInjection.Pipeline
{
    /// <summary>The arguments of an intercepted call; writes go back to the call (ref/out too).</summary>
    public interface IParameterCollection : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; set; }
    }

    /// <summary>One intercepted call: the interface method, its arguments and the real object.</summary>
    public interface IMethodInvocation
    {
        MethodBase MethodBase { get; }
        IParameterCollection Arguments { get; }
        object Target { get; }
    }

    /// <summary>The outcome of a call: a return value, or the exception the caller gets.</summary>
    public interface IMethodReturn
    {
        object ReturnValue { get; set; }
        Exception Exception { get; set; }
    }

    /// <summary>Runs the rest of the pipeline from one behaviour on.</summary>
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    /// <summary>Gives the next step of the pipeline: the next behaviour, or at the end the real object.</summary>
    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    internal sealed class ParameterCollection : IParameterCollection
    {
        private readonly object[] values;
        public ParameterCollection(object[] values) { this.values = values; }
        public int Count => values.Length;
        public object this[int index] { get => values[index]; set => values[index] = value; }
        public IEnumerator GetEnumerator() => values.GetEnumerator();
    }

    internal sealed class MethodInvocation : IMethodInvocation
    {
        public MethodInvocation(MethodBase method, object[] arguments, object target)
        {
            MethodBase = method;
            Arguments = new ParameterCollection(arguments);
            Target = target;
        }
        public MethodBase MethodBase { get; }
        public IParameterCollection Arguments { get; }
        public object Target { get; }
    }

    internal sealed class MethodReturn : IMethodReturn
    {
        public object ReturnValue { get; set; }
        public Exception Exception { get; set; }
    }
}
