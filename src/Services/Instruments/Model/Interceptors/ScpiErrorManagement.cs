using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Keysight.HiSlip.Client.Scpi;
using Keysight.Uxm.Platform.Logging;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Unity.Interception.InterceptionBehaviors;
using Unity.Interception.PolicyInjection.Pipeline;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interceptors
{
	/// <summary>
	/// Class: <c>ScpiErrorManagement</c>.
	/// </summary>
	/// <remarks>
	/// Class responsible of trapping uncapcted exceptions on the AOP layer and executing the conversion towards SCPI error codes.
	/// This class is being registered on the AOP configuration of the UNITY instance.
	/// </remarks>
	public class ScpiErrorManagement : IInterceptionBehavior
	{
		/// <summary>
		/// Performs the interception and the execution on the current commands.
		/// </summary>
		/// <param name="input">inbound methd invocation</param>
		/// <param name="getNext">execution pipeline</param>
		/// <returns> The method invocation result</returns>
		public virtual IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
		{
			// Times the whole remaining pipeline, including later behaviors and the target call.
			var swatch = Stopwatch.StartNew();
			var logger = Logger;
			logger.TraceArguments(input.Arguments, input.MethodBase.Name);
			var result = getNext()(input, getNext);
			swatch.Stop();

			// Runs before the return trace, so the caller always sees the converted exception.
			result.Exception = ManageExceptions(result.Exception);
			logger = Logger;
			logger.TraceReturnedValues(result.ReturnValue, input.MethodBase.Name, swatch);

			return result;
		}

		/// <summary>
		/// Gets interface to enforce compliance with, during AOP strategy.
		/// </summary>
		/// <returns>Returns required interface in case of configuration injection.</returns>
		public IEnumerable<Type> GetRequiredInterfaces()
		{
			return new Type[] { };
		}

		/// <summary>
		/// Gets the <see cref="ScpiErrorManagement"/> has to gather information and action.
		/// </summary>
		public bool WillExecute => true;

		protected static TraceSource Logger = TraceManager.Create("SCPI");

		/// <summary>
		/// Exceptions management to be provided back as SCPI error codes.
		/// </summary>
		/// <param name="Exception">Raw Instrument Exception</param>
		/// <returns>The expected SCPI error code</returns>
		internal static Exception ManageExceptions(Exception Exception)
		{
			// Exceptions already of type InstrumentException pass through unchanged, so conversion
			// happens only once across nested interceptors.
			if (Exception != null && !(Exception is Ccl.Api.InstrumentException))
			{
				//unwrap aggregate exceptions
				if (Exception is AggregateException agrExc && agrExc.InnerExceptions.Count > 0)
				{
					// Only the first inner exception is kept; the others are dropped.
					Exception = agrExc.InnerException;
				}
				Logger.Error(Exception.ToString());
				// Any type not matched below is reported as a system error.
				var ScpiCode = Ccl.Api.ScpiStatusNumber.SystemError;
				switch (Exception)
				{
					// ArgumentOutOfRange and ArgumentNull must come before ArgumentException,
					// which is their base type and would otherwise catch them.
					case ArgumentOutOfRangeException argumentOutOfRange:
						ScpiCode = argumentOutOfRange.ParamName == "Power" ? Ccl.Api.ScpiStatusNumber.PowerOutOfRange : Ccl.Api.ScpiStatusNumber.SettingsConflict;
						// Line breaks are stripped from the message so it fits in a single SCPI
						// error string.
						Exception = new ArgumentOutOfRangeException(Exception.Message.Replace(Environment.NewLine, ""), Exception);
						break;
					case ArgumentNullException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.ParameterNotAllowed;
						Exception = new ArgumentNullException(Exception.Message.Replace(Environment.NewLine, ""), Exception);
						break;
					case ArgumentException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.ParameterNotAllowed;
						break;
					case FileNotFoundException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.ParameterNotAllowed;
						break;
					case TimeoutException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.TimeoutError;
						break;
					// Sits after the more specific cases; derived types of
					// InvalidOperationException placed later would never be reached.
					case InvalidOperationException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.ExecutionError;
						break;
					case SCPIException scpi:
						switch (scpi.Reason)
						{
							case SCPIDriverError.LegacyConnectionError:
								ScpiCode = Ccl.Api.ScpiStatusNumber.FirmwareHardwareError;
								break;
							default:
								ScpiCode = Ccl.Api.ScpiStatusNumber.ExecutionError;
								break;
						}
						break;
					case NotImplementedException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.NotImplemented;
						break;
					case NotSupportedException _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.DeviceNotCompatible;
						break;
					case FaultException<BoardExecutionFault> _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.ExecutionError;
						break;
					case FaultException<BoardCommunicationFault> _:
						ScpiCode = Ccl.Api.ScpiStatusNumber.FirmwareHardwareError;
						break;
					case FaultException<PlatformSvcFault> svcFault:
						// WCF faults from the platform service are mapped by their inner
						// exception; an unlisted inner type keeps the system error code.
						switch (svcFault.Detail.InnerException)
						{
							case ArgumentOutOfRangeException argumentOutOfRange:
								ScpiCode = argumentOutOfRange.ParamName == "Power" ? Ccl.Api.ScpiStatusNumber.PowerOutOfRange : Ccl.Api.ScpiStatusNumber.SettingsConflict;
								Exception = new ArgumentOutOfRangeException(Exception.Message.Replace(Environment.NewLine, ""), Exception);
								break;
							case ArgumentNullException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.ParameterNotAllowed;
								Exception = new ArgumentNullException(Exception.Message.Replace(Environment.NewLine, ""), Exception);
								break;
							case ArgumentException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.ParameterNotAllowed;
								break;
							case TimeoutException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.TimeoutError;
								break;
							case InvalidOperationException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.ExecutionError;
								break;
							case NotImplementedException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.NotImplemented;
								break;
							case NotSupportedException _:
								ScpiCode = Ccl.Api.ScpiStatusNumber.DeviceNotCompatible;
								break;
						}
						break;
				}
				// Every non-null exception that reaches this point leaves wrapped with its SCPI
				// code, keeping the original as inner exception.
				Exception = new Ccl.Api.InstrumentException((Enum)ScpiCode, Exception);
			}
			return Exception;
		}
	}
}
