/*
 * Intercepts calls on a SCPI-backed service of type T. At construction it records which public
 * methods of T carry a ScpiNodeMappingAttribute, together with the SCPI format string each one
 * declares. Invocation goes straight to the base ScpiErrorManagement, so error handling is
 * whatever that base does.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface.Faults;
using Keysight.Uxm.Platform.Messages;
using Keysight.Uxm.Platform.Logging;
using Unity.Interception.PolicyInjection.Pipeline;
using Unity.Interception.InterceptionBehaviors;
using Keysight.InstrumentServices.Common;
using Keysight.InstrumentServices.Common.ScpiService;
using System.ServiceModel;
using Keysight.InstrumentServices.Common.Exceptions;

namespace Keysight.Uxm.Platform.Services.Instruments.Model.Interceptors
{
    public class ScpiErrorManagement<T> : ScpiErrorManagement
    {
        #region Parameters

        private readonly CommunicationCodeGenerator codeGenerator;

        /// <summary>
        /// Contains mapping between behaviour invoked and SCPI string format
        /// </summary>
        private readonly Dictionary<string, string> mapping;

        #endregion

        #region Public Methods

        public ScpiErrorManagement(CommunicationCodeGenerator codeGenerator)
        {
            // A null generator fails construction at once with ArgumentNullException instead of
            // failing later on use.
            this.codeGenerator = codeGenerator ?? throw new ArgumentNullException("codeGenerator");

            // Mapping with scpi nodes    
            mapping = new Dictionary<string, string>();
            // Type.GetMethods returns public methods only, inherited ones included, so non-public
            // members of T are never mapped.
            var methods = typeof(T).GetMethods().Where(m => Attribute.IsDefined(m, typeof(ScpiNodeMappingAttribute)));
            foreach (var method in methods)
            {
                var att = method.GetCustomAttributes(typeof(ScpiNodeMappingAttribute), false).First() as ScpiNodeMappingAttribute;
                // The key is the method name alone, so overloads that share a name overwrite one
                // another and the last one enumerated wins.
                mapping[method.Name] = att.ScpiFormat;
            }
        }

        /// <summary>
        /// Invokes the method
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="getNext">The getNext.</param>
        /// <returns>The method return.</returns>  
        public override IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            return base.Invoke(input, getNext);
        }
        #endregion
    }
}
