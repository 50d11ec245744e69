// Stand-in for the host of the application server: opens the stand-in service KWfNhtarWCF
// on net.tcp so that KWfNhtar can be run for real. Usage: mono KWfNhtarWCF.exe PORT USER PASSWORD
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KWfNhtarBD.ServiceReference;

namespace KWfNhtarWCF
{
    public class Program
    {
        static void Main(string[] args)
        {
            Host(int.Parse(args[0]), args[1], args[2]);
            // Runs until the process is ended; there is no standard input to wait on in CI.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:port/KWfNhtarWCF. Only this user and password
        /// log in. The tests call this too, and close the host to stand for a server restart.
        /// </summary>
        public static ServiceHost Host(int port, string user, string password)
        {
            KWfNhtarWCF.User = user;
            KWfNhtarWCF.Password = password;
            ServiceHost host = new ServiceHost(typeof(KWfNhtarWCF), new Uri("net.tcp://localhost:" + port));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKWfNhtarWCF), new NetTcpBinding(SecurityMode.None), "KWfNhtarWCF");
            // Same reason as in the client: Mono would drop the operations' known types.
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            Console.WriteLine("KWfNhtarWCF listening on " + endpoint.Address);
            return host;
        }
    }
}
