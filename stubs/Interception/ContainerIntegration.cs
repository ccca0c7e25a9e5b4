// Replaces the container side of Unity.Interception (outside library, not served by NuGet) for
// Unity 5.11: the extension, and the injection members that ask for interception in RegisterType.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Builder;
using Unity.Extension;
using Unity.Injection;
using Unity.Interception.ContainerIntegration;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.Interceptors;
using Unity.Policy;
using Unity.Registration;
using Unity.Strategies;

namespace Unity.Interception
{
    /// <summary>
    /// Container extension: an object built for a registration that carries an
    /// <see cref="Interceptor"/> is replaced by its proxy before the lifetime manager keeps it.
    /// </summary>
    public class Interception : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // PostBuildUp runs in reverse stage order: from this late stage the proxy is made
            // before the Lifetime stage stores the result, so a singleton keeps the proxy.
            Context.Strategies.Add(new InterceptionStrategy(), UnityBuildStage.PostInitialization);
        }

        private sealed class InterceptionStrategy : BuilderStrategy
        {
            public override bool RequiredToBuildType(IUnityContainer container, Type type, InternalRegistration registration, params InjectionMember[] injectionMembers)
            {
                return registration?.Get(typeof(InterceptionPolicy)) != null
                    || (injectionMembers ?? registration?.InjectionMembers)?.Any(m => m is Interceptor) == true;
            }

            public override void PostBuildUp(ref BuilderContext context)
            {
                var policy = context.Registration?.Get(typeof(InterceptionPolicy)) as InterceptionPolicy;
                var target = context.Existing;
                if (policy?.Interceptor == null || target == null)
                    return;
                var behaviors = new List<IInterceptionBehavior>();
                foreach (var type in policy.BehaviorTypes)
                    behaviors.Add((IInterceptionBehavior)context.Resolve(type, null));
                context.Existing = policy.Interceptor.CreateProxy(policy.InterfaceType, target, behaviors);
            }
        }
    }
}

namespace Unity.Interception.ContainerIntegration
{
    /// <summary>What the injection members of one registration asked for.</summary>
    internal sealed class InterceptionPolicy
    {
        public Type InterfaceType;
        public IInterceptor Interceptor;
        public readonly List<Type> BehaviorTypes = new List<Type>();

        public static InterceptionPolicy Of(IPolicySet policies, Type registeredType)
        {
            if (!(policies.Get(typeof(InterceptionPolicy)) is InterceptionPolicy policy))
                policies.Set(typeof(InterceptionPolicy), policy = new InterceptionPolicy());
            policy.InterfaceType = registeredType;
            return policy;
        }
    }

    /// <summary>Intercepts the objects of this registration with the given interceptor.</summary>
    public class Interceptor : InjectionMember
    {
        private readonly IInterceptor interceptor;

        public Interceptor(IInterceptor interceptor)
        {
            this.interceptor = interceptor ?? throw new ArgumentNullException(nameof(interceptor));
        }

        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedToType, string name, ref TPolicySet policies)
        {
            InterceptionPolicy.Of(policies, registeredType).Interceptor = interceptor;
        }
    }

    /// <summary>Intercepts the objects of this registration with a new <typeparamref name="T"/>.</summary>
    public class Interceptor<T> : Interceptor where T : IInterceptor, new()
    {
        public Interceptor() : base(new T()) { }
    }

    /// <summary>
    /// Adds a behaviour of type <typeparamref name="T"/>, built by the container (with its
    /// dependencies) for each intercepted object, to the pipeline of this registration.
    /// </summary>
    public class InterceptionBehavior<T> : InjectionMember where T : IInterceptionBehavior
    {
        public override void AddPolicies<TContext, TPolicySet>(Type registeredType, Type mappedToType, string name, ref TPolicySet policies)
        {
            InterceptionPolicy.Of(policies, registeredType).BehaviorTypes.Add(typeof(T));
        }
    }
}
