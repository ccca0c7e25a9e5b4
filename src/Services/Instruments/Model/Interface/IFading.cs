/*
 * Declares the WCF contract for an emulation unit. A client loads a file or stream, configures a
 * profile with a Doppler frequency, sets an identity, zero or custom channel matrix, controls
 * running with Start, Pause and Stop, and queries availability and EmulationState. Every operation
 * except LoadStream takes a unitId with a C# default of 0. Every operation declares the same four
 * fault types.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using System.Numerics;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interface
{
    /// <summary>
    /// WCF contract served by Fading; one operation per public method it writes for this service.
    /// </summary>
    [ServiceContract]
    public interface IFading
    {
        /// <summary>
        /// WCF metadata does not carry C# default values. Clients built from service metadata must
        /// pass unitId themselves, and only callers compiled against this interface get 0 when they
        /// omit it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void LoadFile(string filePath, int unitId = 0);

        /// <summary>
        /// The only operation without a unitId, so any unit selection has to travel inside the
        /// EmulationStream.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void LoadStream(EmulationStream smu);

        /// <summary>
        /// The parameter keeps the name CellId even though it carries EmulationProfile values. It
        /// is the wire name, so renaming it changes the message. The Doppler frequency set here can
        /// also be changed later with SetDopplerFrequency and read with GetDopplerFrequency.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void ConfigureProfile(IEnumerable<EmulationProfile> CellId, double DopplerFrequency, int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        double GetDopplerFrequency(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Pause(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetDopplerFrequency(double Frequency, int unitId = 0);

        /// <summary>
        /// Identity, zero and custom matrices are separate operations. SetCustomChannelMatrix takes
        /// a jagged Complex array, so its rows are sent independently and may differ in length.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetIdentityMatrix(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetZeroMatrix(int unitId = 0);

        /// <summary>
        /// Start, Pause and Stop take only a unit number. GetState reports the resulting
        /// EmulationState for the same unit.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Start(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Stop(int unitId = 0);

        /// <summary>
        /// Returns a bool for one unit, separate from the EmulationState given by GetState.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        bool IsAvailable(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        EmulationState GetState(int unitId = 0);

        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void SetCustomChannelMatrix(Complex[][] Matrix, int unitId = 0);

        /// <summary>
        /// Resets one unit, chosen by unitId, which defaults to 0 like the other unit operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(PlatformSvcFault)), FaultContract(typeof(BoardExecutionFault)), FaultContract(typeof(BoardCommunicationFault)), FaultContract(typeof(LicenseFeatureNotFoundFault))]
        void Reset(int unitId = 0);
    }
}
