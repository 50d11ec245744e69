using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KWfNhtarBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server in the test process through its own hosting code, once for the
    /// whole collection, and keeps what it prints.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Address = "localhost:18090";
        public StringWriter Printed = new StringWriter();
        ServiceHost host;

        public ServerFixture()
        {
            Console.SetOut(TextWriter.Synchronized(Printed));
            Start();
        }

        public void Start()
        {
            host = KWfNhtarWCF.Program.Host(18090, "ana", "secreto");
        }

        /// <summary>
        /// Mono's dispatcher starts waiting for a session's next message just after each reply.
        /// A host closed in that moment throws on a pool thread, which ends the test process, so
        /// the last reply is given time to settle first.
        /// </summary>
        public void Stop()
        {
            Thread.Sleep(200);
            host.Close();
        }

        /// <summary>
        /// A new host on the same port stands for a server restart: the sessions are gone, the
        /// in-memory data stays.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
