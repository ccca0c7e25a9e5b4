/*
 * Unity interception behaviour that wraps each call on a service, traces its arguments and return
 * value, and replaces any exception the target reports with one of the platform's fault types
 * before it returns to the caller. The call goes down the pipeline through getNext. Afterwards the
 * returned IMethodReturn's Exception is unwrapped from an AggregateException if needed, matched by
 * type, logged and replaced. Each subclass only names the trace source, so all of them share this
 * mapping. Calls whose names match IsNameFiltered skip argument and return tracing but still get
 * the exception mapping.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Keysight.Uxm.Platform.Messages;
using Keysight.Uxm.Platform.Logging;
using System.ComponentModel;
using Unity.Interception.PolicyInjection.Pipeline;
using Unity.Interception.InterceptionBehaviors;
using System.Diagnostics;
using Keysight.InstrumentServices.Common.Exceptions;
using Keysight.HiSlip.Client.Scpi;
using System.Threading;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interceptors
{
    public class WcfErrorManagement : IInterceptionBehavior
    {
        protected TraceSource Logger;
        private SynchronizationContext syncCtx;

        #region Public members

        /// <summary>
        /// Each instance gets its own trace source, named by the subclass, which labels every log
        /// line from that service area; the current SynchronizationContext is captured when the
        /// behaviour is built.
        /// </summary>
        public WcfErrorManagement(string name)
        {
            Logger = TraceManager.Create(name);
            syncCtx = SynchronizationContext.Current;
        }

        /// <summary>
        /// Invokes the method
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="getNext">The getNext.</param>
        /// <returns>The method return.</returns>  
        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            try
            {
                // The timer starts before argument tracing and stops right after the inner call
                // returns, so the reported time includes argument tracing but not the exception
                // mapping below.
                var timer = Stopwatch.StartNew();
                
                // Debug
                if (!IsNameFiltered(input.MethodBase.Name))
                    InterceptorUtils.TraceArguments(Logger, input.Arguments, input.MethodBase.Name);

                // Invoking
                var methodInvocationResult = getNext()(input, getNext);

                // Timer 
                timer.Stop();

                // Any exception
                if (methodInvocationResult.Exception != null)
                {
                    // Only the first inner exception is kept, because
                    // AggregateException.InnerException is the first entry of InnerExceptions; any
                    // further inner exceptions are dropped from the result.
                    var aggregatedException = methodInvocationResult.Exception as AggregateException;
                    if (aggregatedException != null && aggregatedException.InnerExceptions.Count > 0)
                        methodInvocationResult.Exception = aggregatedException.InnerException;
                    // SCPI errors split by reason: a communication error becomes a
                    // BoardCommunicationFault, and any other reason becomes a BoardExecutionFault
                    // that also carries the instrument's error code. The cast on the second arm
                    // gives both arms of the conditional a common type.
                    if (methodInvocationResult.Exception is SCPIException exception)
                    {
                        methodInvocationResult.Exception = (exception.Reason != SCPIDriverError.CommunicationError)
                            ? BoardExecutionFault.ThrowNew(exception.Message, exception.ErrorCode) 
                            : (Exception)BoardCommunicationFault.ThrowNew(exception.Message);
                        // This is logged after replacement, so the message shows the new fault,
                        // prefixed with the SCPI reason and the method name.
                        Logger.Error($"{exception.Reason.ToString()}:: {input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                    }
                    else if (methodInvocationResult.Exception is LicenseException)
                    {
                        // This is logged before replacement, so the original exception is written
                        // here; license problems are logged only as warnings.
                        Logger.Warning($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = LicenseFeatureNotFoundFault.ThrowNew(methodInvocationResult.Exception.Message);
                    }
                    else if (methodInvocationResult.Exception is IndexOutOfRangeException)
                    {
                        Logger.Error($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                    else if (methodInvocationResult.Exception is NotSupportedException)
                    {
                        Logger.Warning($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                    else if (methodInvocationResult.Exception is ArgumentOutOfRangeException)
                    {
                        // ArgumentOutOfRangeException derives from ArgumentException, so this test
                        // must stay ahead of the ArgumentException branch; both branches currently
                        // map to the same fault.
                        Logger.Error($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                    else if (methodInvocationResult.Exception is ArgumentException)
                    {
                        Logger.Error($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                    else if (methodInvocationResult.Exception is OperationCanceledException)
                    {
                        // Cancellation is logged as a warning rather than an error, and this
                        // includes TaskCanceledException, which derives from
                        // OperationCanceledException.
                        Logger.Warning($"{input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                    else
                    {
                        // Any exception type not listed above still reaches the caller as a
                        // PlatformSvcFault and is logged at both debug and error level.
                        Logger.Debug("Unhandled exception raised. Instrument Services bad behaviour");
                        Logger.Error($"Instrument Services Exception: {input.MethodBase.Name}:: {methodInvocationResult.Exception}");
                        methodInvocationResult.Exception = PlatformSvcFault.ThrowNew(methodInvocationResult.Exception);
                    }
                }

                // Return tracing runs whether or not an exception was mapped, and it receives the
                // stopped timer for the elapsed time.
                if (!IsNameFiltered(input.MethodBase.Name))
                    InterceptorUtils.TraceReturnedValues(Logger, methodInvocationResult.ReturnValue, input.MethodBase.Name, timer);

                return methodInvocationResult;
            }
            catch (Exception ex)
            {
                // Reached when tracing, the pipeline call or the mapping throws directly instead
                // of reporting through the IMethodReturn; the bare throw keeps the original stack
                // trace.
                Logger.Error(ex.ToString());
                throw;
            }
        }

        private bool IsNameFiltered(string name)
        {
            // These are substring tests, not prefix tests. Any method whose name contains get_ or
            // set_ anywhere, which covers property accessors, or contains one of the three listed
            // names, is kept out of argument and return traces.
            return name.Contains("get_") || name.Contains("set_") || name.Contains("GetProfileData") || name.Contains("PortActiveCSetsGet") || name.Contains("SetSpectrumInversion");
        }

        /// <summary>
        /// Always true, so Unity runs this behaviour on every intercepted call.
        /// </summary>
        public bool WillExecute => true;

        public IEnumerable<Type> GetRequiredInterfaces()
        {
            // No extra interfaces are added to the proxy.
            return new Type[0];
        }
        #endregion
    }
    
    /// <summary>
    /// Each subclass differs only in the trace source name it passes to the base; all exception
    /// mapping is inherited unchanged.
    /// </summary>
    public class RfErrorManagement : WcfErrorManagement
    {
        #region ctor

        public RfErrorManagement() : base("RF") { }

        #endregion
    }

    public class AGCErrorManagement : WcfErrorManagement
    {
        #region ctor

        public AGCErrorManagement() : base("AGC") { }

        #endregion

        // Currently no custom error management
    }

    public class FadingErrorManagement : WcfErrorManagement
    {
        public FadingErrorManagement() : base("Fading") { }

    }

    public class CwErrorManagement : WcfErrorManagement
    {
        public CwErrorManagement() : base("CW") { }
    }

    public class PmErrorManagement : WcfErrorManagement
    {
        public PmErrorManagement() : base("PM") { }

    }

    public class AwgErrorManagement : WcfErrorManagement
    {
        public AwgErrorManagement() : base("AWG") { }
    }

    public class DaqErrorManagement : WcfErrorManagement
    {
        public DaqErrorManagement() : base("DAQ") { }
    }

    public class TtgErrorManagement : WcfErrorManagement
    {
        public TtgErrorManagement() : base("TTG") { }
    }

    public class TsErrorManagement : WcfErrorManagement
    {
        public TsErrorManagement() : base("TS") { }
    }

    public class BscErrorManagement : WcfErrorManagement
    {
        public BscErrorManagement() : base("BSC") { }
    }

    public class ConfigurationErrorManagement : WcfErrorManagement
    {
        public ConfigurationErrorManagement() : base("Configuration") { }
    }

    public class ControlErrorManagement : WcfErrorManagement
    {
        public ControlErrorManagement() : base("Control") { }
    }

    public class PropsimErrorManagement : WcfErrorManagement
    {
        public PropsimErrorManagement() : base("Propsim") { }
    }

    public class CompensationErrorManagement : WcfErrorManagement
    {
        public CompensationErrorManagement() : base("Compensation") { }
    }

    public class InternalAlignmentsErrorManagement : WcfErrorManagement
    {
        public InternalAlignmentsErrorManagement() : base("InternalAlignments") { }
    }

    public class GngErrorManagement : WcfErrorManagement
    {
        public GngErrorManagement() : base("GNG") { }
    }

    public class SyncErrorManagement : WcfErrorManagement
    {
        public SyncErrorManagement() : base("Sync") { }
    }

    public class FormatCaptureErrorManagement : WcfErrorManagement
    {
        public FormatCaptureErrorManagement() : base("FormatCapture") { }
    }

    public class SourceErrorManagement : WcfErrorManagement
    {
        /// <summary>
        /// The trace source name passed here is UECal, not one derived from the class name.
        /// </summary>
        public SourceErrorManagement() : base("UECal") { }
    }
}
