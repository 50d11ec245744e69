/*
 * Runs each public call of KWfNhtar against the server that ServerFixture hosts in this process,
 * with a fresh client per test. The constructor points the client at localhost:18090 and logs in
 * as ana, and Dispose closes it, then pauses so the next test connects only after the old session
 * has closed. Provider tables live in memory and are shared by every test in the process, so each
 * test that writes rows uses a provider name of its own. The failure tests check that a server
 * fault, a timeout and a stopped host each reach the caller as COMException. Some tests read
 * server.Printed to see which calls the server actually ran.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace KWfNhtarBD.Tests
{
    /// <summary>
    /// Drives KWfNhtar as the COM host does, over net.tcp against the stand-in server.
    /// </summary>
    [Collection("Server")]
    public class KWfNhtarTests : IDisposable
    {
        /// <summary>
        /// One fixture instance is shared by the whole "Server" collection, so a Stop or Restart in
        /// one test affects every test after it.
        /// </summary>
        ServerFixture server;
        KWfNhtar client = new KWfNhtar();
        object dataOut;
        string error;
        /// <summary>
        /// Never assigned, so OwnerData is always sent as null.
        /// </summary>
        object owner;
        /// <summary>
        /// Receives ErrorCount from AS_ApplyUpdates and RecsOut from AS_GetRecords, whichever ran
        /// last.
        /// </summary>
        int count;

        public KWfNhtarTests(ServerFixture server)
        {
            this.server = server;
            client.Set_Appserver(ServerFixture.Address, "KWfNhtarWCF");
            // The result is not checked here; ProgramLoginAcceptsOnlyTheServersUserAndPassword
            // checks it. Without a successful login the server refuses every other call on the
            // session.
            client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
        }

        public void Dispose()
        {
            client.Dispose();
            // The stand-in closes its side of the session about 50 ms later. Mono's listener
            // loses a connection that comes in while it does so, and that client then waits for
            // ever, so the next test connects only once the session is closed.
            Thread.Sleep(250);
        }

        /// <summary>
        /// Adds the same two rows each time. Since tables outlive the test, a second Apply on one
        /// provider would leave 4 rows, and every count checked below would be off.
        /// </summary>
        object Apply(string provider)
        {
            object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            return client.AS_ApplyUpdates(provider, rows, 0, out count, ref owner);
        }

        /// <summary>
        /// A Count of -1 means no limit. The ref argument is a copy of the caller's value, so
        /// whatever comes back is dropped.
        /// </summary>
        object GetRecords(string provider, object parameters)
        {
            return client.AS_GetRecords(provider, -1, out count, 0, null, ref parameters, ref owner);
        }

        [Fact]
        public void ProgramLoginAcceptsOnlyTheServersUserAndPassword()
        {
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // A wrong password returns 1 with the server's text, not an exception.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "mala" }, out dataOut, out error));
            Assert.Equal("Usuario o clave no valida", error);
        }

        [Fact]
        public void AppliedRowsComeBackFromGetRecords()
        {
            // The server returns null here, yet the caller receives DBNull.Value.
            Assert.Equal(DBNull.Value, Apply("Altas"));
            // An empty string as the key matches every row.
            object parameters = new object[] { "" };
            object rows = client.AS_GetRecords("Altas", -1, out count, 0, null, ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, rows);
            Assert.Equal(2, count);
            // The one-element array comes back through ref as the bare value "".
            Assert.Equal("", parameters);
        }

        [Fact]
        public void GetProviderNamesListsAppliedProviders()
        {
            Apply("Nombres");
            // Names come as one comma-joined string that also holds other tests' providers, hence
            // Contains rather than Equal.
            Assert.Contains("Nombres", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void DataRequestReturnsTheServersAnswer()
        {
            Assert.Equal(new object[] { "dato", 7 }, client.AS_DataRequest("Datos", new object[] { "dato", 7 }));
        }

        [Fact]
        public void ExecuteKeepsParamsThatGetParamsReturns()
        {
            object parameters = new object[] { "2026-01" };
            client.AS_Execute("Cierre", "CIERRE", ref parameters, ref owner);
            // AS_Execute stores Params per provider and AS_GetParams returns them. A provider with
            // nothing stored gives an empty array.
            Assert.Equal(new object[] { "2026-01" }, client.AS_GetParams("Cierre", ref owner));
        }

        [Fact]
        public void RowRequestReturnsTheRowWithThatKey()
        {
            Apply("Filas");
            // The match is made on each row's first field: key 2 finds the second row applied.
            Assert.Equal(new object[] { 2, "Luis" }, client.AS_RowRequest("Filas", 2, 0, ref owner));
        }

        [Fact]
        public void GenericReturnsTheCountAndTheData()
        {
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersTime()
        {
            // Server and test share one clock, so a one-minute window on each side allows only for
            // slow runs.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsAPathPerProgram()
        {
            client.BuscarPathProgramaArreglo(new object[] { "NOM001" }, "", "U", "ana", out dataOut);
            // The server builds the path from its own current directory, which is this process's.
            Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "NOM001.exe") }, dataOut);
        }

        [Fact]
        public void GenerarRMTReturnsTheServersCount()
        {
            Assert.Equal(3, client.GenerarRMT(new object[] { "x", "y", "z" }));
        }

        [Fact]
        public void EjecutarSQLReturnsBothCodes()
        {
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            // Only an empty statement gives code 1; any other text is echoed back with 0.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacia", error);
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheServer()
        {
            client.ActualizarSalidas("NOM001");
            client.AsignaEmpresa(new object[] { "EMPRESA01" });
            // Both calls return nothing, so their effect is checked in the server's printed "name
            // argument" lines.
            Assert.Contains("ActualizarSalidas NOM001", server.Printed.ToString());
            Assert.Contains("AsignaEmpresa EMPRESA01", server.Printed.ToString());
        }

        [Fact]
        public void DisposeClosesTheChannelAndNeedsNoServer()
        {
            client.Dispose();
            Assert.Throws<COMException>(() => client.GenerarRMT(new object[] { "x" }));
            // A client never pointed at a server must still dispose without throwing.
            new KWfNhtar().Dispose();
        }

        [Fact]
        public void DBNullAndSingleValuesAreSentAsArrays()
        {
            Apply("Forma");
            // DBNull.Value as Params returns both rows, and the single value 2 acts as the key
            // array { 2 }, giving only the row with key 2.
            Assert.Equal(2, ((object[])GetRecords("Forma", DBNull.Value)).Length);
            Assert.Equal(new object[] { new object[] { 2, "Luis" } }, GetRecords("Forma", 2));
            // DBNull.Value as Data reaches the server as { "" }, which it echoes.
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("Forma", DBNull.Value));
            client.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ServerFaultBecomesCOMExceptionWithItsText()
        {
            // Unknown provider: the fault's text names the provider, and that text must survive
            // into the COMException message.
            COMException e = Assert.Throws<COMException>(() => GetRecords("Ninguno", ""));
            Assert.Contains("Ninguno", e.Message);
        }

        [Fact]
        public void WrongInputTypes()
        {
            // A string where object[] is expected is rejected as COMException by ProgramLogin, but
            // surfaces as InvalidCastException from AS_DataRequest.
            Assert.Throws<COMException>(() => client.ProgramLogin("ana", out dataOut, out error));
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Datos", "dato"));
        }

        /// <summary>
        /// Under Mono the first call on a dropped connection fails with TimeoutException, which
        /// AS_GetRecords retries.
        /// </summary>
        [Fact]
        public void GetRecordsRebuildsTheChannelAndLogsInAgainAfterARestart()
        {
            // The rows are applied before the restart. The static tables outlive the host, so 2
            // rows must still be there afterwards.
            Apply("Reinicio");
            server.Restart();
            // Only output printed after the restart is searched, so the login from the constructor
            // does not count.
            int start = server.Printed.ToString().Length;
            Assert.Equal(2, ((object[])GetRecords("Reinicio", "")).Length);
            Assert.Contains("ProgramLogin ana", server.Printed.ToString().Substring(start));
        }

        /// <summary>
        /// The calls time out while the stand-in is busy and run once it is free again. They must
        /// not be sent a second time, and the channel that replaces the timed-out one is logged in.
        /// </summary>
        [Fact]
        public void TimedOutWritesAreNotSentAgain()
        {
            // The write times out on the client but still runs once the server is free.
            Assert.Throws<COMException>(() => WhileServerBusy(() => Apply("Lento")));
            // 2 rows, not 4, shows that the timed-out Apply was not sent again. The read runs on
            // the replacement channel, which must be logged in.
            Assert.Equal(2, ((object[])GetRecords("Lento", "")).Length);
            Assert.Throws<COMException>(() => WhileServerBusy(() => client.EjecutarSQL(new object[] { "UPDATE lento" }, out dataOut, out error)));
            // Exactly one printed match means the SQL reached the server once.
            Assert.Single(Regex.Matches(server.Printed.ToString(), "EjecutarSQL UPDATE lento"));
        }

        /// <summary>
        /// The stand-in prints each call before it runs it, so holding the console's lock keeps it
        /// busy for a second. The client's channel is given a timeout shorter than that.
        /// </summary>
        object WhileServerBusy(Func<object> call)
        {
            // Reads the private field com by reflection. If it is renamed, GetField returns null
            // and this line throws NullReferenceException.
            FieldInfo com = typeof(KWfNhtar).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IClientChannel)com.GetValue(client)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            ManualResetEvent held = new ManualResetEvent(false);
            // The fixture made Console.Out a synchronized writer, so the server's WriteLine in
            // Enter blocks while this thread holds the lock.
            Thread busy = new Thread(() => { lock (Console.Out) { held.Set(); Thread.Sleep(1000); } });
            busy.Start();
            // The call starts only once the lock is surely held; otherwise it might print and
            // finish before the thread took the lock.
            held.WaitOne();
            try
            {
                return call();
            }
            finally
            {
                // Join runs even though call is expected to throw, so the server is free again
                // before the test goes on.
                busy.Join();
            }
        }

        [Fact]
        public void GenericWithoutServerGivesTheInactivityMessage()
        {
            server.Stop();
            try
            {
                COMException e = Assert.Throws<COMException>(() => client.Generic(new object[] { "a" }, out dataOut));
                Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            }
            finally
            {
                // Restarted in finally so the later tests in the collection still find a host on
                // the port.
                server.Start();
            }
        }
    }
}
