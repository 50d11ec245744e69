// Does the desktop COM host's part: creates KWfNhtar, points it at the server, logs in, calls
// each public call once and prints what came back. Usage: mono Example.exe SERVER SERVICE USER PASSWORD
using System;
using System.Linq;
using KWfNhtarBD;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            KWfNhtar client = new KWfNhtar();
            // Reading args[0] to args[3] throws IndexOutOfRangeException when fewer than four
            // arguments are given.
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // A return of 1 means the login was refused; error then holds the text to show, and
            // the program exits with 1.
            if (client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Show(dataOut));

            // OwnerData is not used by the server; null goes over the wire as it is.
            object owner = null;
            int count;
            // Each row is itself an object[], so the delta is an array of arrays.
            object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Console.WriteLine("AS_ApplyUpdates: " + Show(client.AS_ApplyUpdates("EMPLEADOS", rows, 0, out count, ref owner)) + ", errors " + count);
            // DBNull.Value goes out as a one-element array holding "", as the tests show.
            object parameters = DBNull.Value;
            Console.WriteLine("AS_GetRecords: " + Show(client.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref parameters, ref owner)) + ", " + count + " rows");
            Console.WriteLine("AS_GetProviderNames: " + Show(client.AS_GetProviderNames()));
            Console.WriteLine("AS_DataRequest: " + Show(client.AS_DataRequest("EMPLEADOS", new object[] { "dato", 7 })));
            // AS_Execute takes its params by ref, so the variable is given a new array before the
            // call.
            parameters = new object[] { "2026-01" };
            client.AS_Execute("EMPLEADOS", "CIERRE", ref parameters, ref owner);
            Console.WriteLine("AS_Execute, then AS_GetParams: " + Show(client.AS_GetParams("EMPLEADOS", ref owner)));
            Console.WriteLine("AS_RowRequest: " + Show(client.AS_RowRequest("EMPLEADOS", 2, 0, ref owner)));
            Console.WriteLine("Generic: " + client.Generic(new object[] { "a", "b" }, out dataOut) + ", " + Show(dataOut));
            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
            client.ActualizarSalidas("NOM001");
            Console.WriteLine("ActualizarSalidas: done");
            client.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "U", args[2], out dataOut);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
            Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "x", "y", "z" }));
            client.AsignaEmpresa(new object[] { "EMPRESA01" });
            Console.WriteLine("AsignaEmpresa: done");
            Console.WriteLine("EjecutarSQL: " + client.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error) + ", " + Show(dataOut) + " '" + error + "'");
            // Once disposed, any further call on client throws COMException.
            client.Dispose();
            return 0;
        }

        /// <summary>
        /// Recurses into nested arrays: { 1, "Ana" } inside an array prints as "{ { 1, Ana } }".
        /// </summary>
        static string Show(object value)
        {
            object[] items = value as object[];
            if (items != null)
                return "{ " + string.Join(", ", items.Select(Show)) + " }";
            return value == null ? "null" : value.ToString();
        }
    }
}
