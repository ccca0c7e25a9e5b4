// Replaces the interceptors and behaviour contract of Unity.Interception (outside library, not
// served by NuGet). The proxy is a Castle.Core DynamicProxy interface proxy over the real object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Unity.Interception.InterceptionBehaviors
{
    /// <summary>A step of the call pipeline placed in front of an intercepted object.</summary>
    public interface IInterceptionBehavior
    {
        /// <summary>Handles the call; <c>getNext()(input, getNext)</c> runs the rest of the pipeline.</summary>
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

        /// <summary>Extra interfaces the proxy must expose (they must be implemented by the target).</summary>
        IEnumerable<Type> GetRequiredInterfaces();

        /// <summary>False leaves the behaviour out of the pipeline.</summary>
        bool WillExecute { get; }
    }
}

namespace Unity.Interception.Interceptors
{
    /// <summary>Wraps a built object into a proxy running the behaviours on each call.</summary>
    public interface IInterceptor
    {
        object CreateProxy(Type interfaceType, object target, IEnumerable<IInterceptionBehavior> behaviors);
    }
}

namespace Unity.Interception.Interceptors.InstanceInterceptors.InterfaceInterception
{
    /// <summary>
    /// Intercepts the calls made through one interface: the proxy implements that interface (and the
    /// behaviours' required interfaces) and forwards to the target after the behaviours.
    /// </summary>
    public class InterfaceInterceptor : Unity.Interception.Interceptors.IInterceptor
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public object CreateProxy(Type interfaceType, object target, IEnumerable<IInterceptionBehavior> behaviors)
        {
            if (!interfaceType.IsInterface)
                throw new ArgumentException($"InterfaceInterceptor can only intercept interfaces, not {interfaceType}.", nameof(interfaceType));
            var active = behaviors.Where(b => b.WillExecute).ToArray();
            var extra = active.SelectMany(b => b.GetRequiredInterfaces()).Distinct()
                .Where(i => i != interfaceType && i.IsInstanceOfType(target)).ToArray();
            return Generator.CreateInterfaceProxyWithTarget(interfaceType, extra, target, new BehaviorPipeline(active));
        }

        /// <summary>Castle interceptor running the behaviours in order, the real call last.</summary>
        private sealed class BehaviorPipeline : Castle.DynamicProxy.IInterceptor
        {
            private readonly IInterceptionBehavior[] behaviors;
            public BehaviorPipeline(IInterceptionBehavior[] behaviors) { this.behaviors = behaviors; }

            public void Intercept(IInvocation invocation)
            {
                var input = new MethodInvocation(invocation.Method, invocation.Arguments, invocation.InvocationTarget);
                var next = 0;
                GetNextInterceptionBehaviorDelegate getNext = null;
                getNext = () =>
                {
                    if (next < behaviors.Length)
                        return behaviors[next++].Invoke;
                    return (call, _) => CallTarget(invocation);
                };
                var result = getNext()(input, getNext);
                if (result.Exception != null)
                    ExceptionDispatchInfo.Capture(result.Exception).Throw();
                invocation.ReturnValue = result.ReturnValue;
            }

            private static IMethodReturn CallTarget(IInvocation invocation)
            {
                try
                {
                    invocation.Proceed();
                    return new MethodReturn { ReturnValue = invocation.ReturnValue };
                }
                catch (Exception ex)
                {
                    return new MethodReturn { Exception = ex };
                }
            }
        }
    }
}
