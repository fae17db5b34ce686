/*
 * STAND-IN for a part of .NET's WCF runtime that Mono's lacks. On .NET a service that throws a
 * FaultException sends that fault (its code, reason and detail) to the client; Mono's dispatcher
 * sends only faults whose detail type an operation declares and turns every other FaultException
 * into an "InternalServiceFault". This service behavior gives each channel dispatcher an error
 * handler that builds the fault from the FaultException itself, as .NET does (a fault without a
 * code gets Sender); other exceptions are left to the runtime. It is named in the service's .config as the behavior extension
 * <faultPassing />.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ServiceModelFaults
{
    public class FaultPassingBehavior : IServiceBehavior, IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            FaultException faultException = error as FaultException;
            if (fault == null && faultException != null)
            {
                // Mono gives a FaultException made from a reason alone an empty code, which cannot
                // be written; .NET gives it the Sender code.
                MessageFault messageFault = string.IsNullOrEmpty(faultException.Code.Name)
                    ? MessageFault.CreateFault(new FaultCode("Sender"), faultException.Reason)
                    : faultException.CreateMessageFault();
                fault = Message.CreateMessage(version, messageFault, faultException.Action);
            }
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcher in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)dispatcher).ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    /// <summary>
    /// The .config element &lt;faultPassing /&gt; that adds FaultPassingBehavior to a service.
    /// </summary>
    public class FaultPassingElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(FaultPassingBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new FaultPassingBehavior();
        }
    }
}
