using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults
{
    /// <summary>
    /// A board answered a command with a SCPI error: the board's message and its error number.
    /// </summary>
    [DataContract]
    public class BoardExecutionFault
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Builds the fault as a WCF client receives it; the caller throws or hands on the result.
        /// </summary>
        public static FaultException<BoardExecutionFault> ThrowNew(string message, int errorCode)
        {
            return new FaultException<BoardExecutionFault>(new BoardExecutionFault { Message = message, ErrorCode = errorCode },
                new FaultReason($"{message} (error {errorCode})"));
        }
    }

    /// <summary>
    /// A board could not be reached.
    /// </summary>
    [DataContract]
    public class BoardCommunicationFault
    {
        [DataMember]
        public string Message { get; set; }

        public static FaultException<BoardCommunicationFault> ThrowNew(string message)
        {
            return new FaultException<BoardCommunicationFault>(new BoardCommunicationFault { Message = message }, new FaultReason(message));
        }
    }

    /// <summary>
    /// The call needs a licence feature that the licence service did not grant.
    /// </summary>
    [DataContract]
    public class LicenseFeatureNotFoundFault
    {
        [DataMember]
        public string Message { get; set; }

        public static FaultException<LicenseFeatureNotFoundFault> ThrowNew(string message)
        {
            return new FaultException<LicenseFeatureNotFoundFault>(new LicenseFeatureNotFoundFault { Message = message }, new FaultReason(message));
        }
    }

    /// <summary>
    /// Any other error of the service; InnerException is the exception the service raised, so a
    /// caller can tell argument, range, timeout and operation errors apart.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ArgumentException)), KnownType(typeof(ArgumentNullException)), KnownType(typeof(ArgumentOutOfRangeException))]
    [KnownType(typeof(IndexOutOfRangeException)), KnownType(typeof(InvalidOperationException)), KnownType(typeof(NotSupportedException))]
    [KnownType(typeof(NotImplementedException)), KnownType(typeof(TimeoutException)), KnownType(typeof(OperationCanceledException))]
    public class PlatformSvcFault
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public Exception InnerException { get; set; }

        public static FaultException<PlatformSvcFault> ThrowNew(Exception exception)
        {
            if (exception == null) throw new ArgumentNullException(nameof(exception));
            // An exception of a type not listed above can't be serialized: it goes as a plain Exception.
            var known = Attribute.GetCustomAttributes(typeof(PlatformSvcFault), typeof(KnownTypeAttribute)).Any(k => ((KnownTypeAttribute)k).Type == exception.GetType());
            return new FaultException<PlatformSvcFault>(new PlatformSvcFault { Message = exception.Message, InnerException = known ? exception : new Exception(exception.Message) },
                new FaultReason(exception.Message));
        }
    }
}
