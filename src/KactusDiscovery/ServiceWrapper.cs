using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the service named service on server (host:port)
    /// over net.tcp, which gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        T channel;

        public ServiceWrapper(string server, string service)
        {
            // Every construction makes a new factory and channel, because InicializaServer relies
            // on this to replace a channel whose session has dropped.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + service));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint);
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }

    /// <summary>
    /// Mono's message formatter never hands an operation's [ServiceKnownType] types to the
    /// serializer on synchronous operations, so an object[] inside an object parameter or
    /// result fails to serialize. This behavior passes the operation's own KnownTypes instead.
    /// Client and server apply it to their endpoints alike.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation)
            : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }
    }
}
