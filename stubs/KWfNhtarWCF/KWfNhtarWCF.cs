// Stand-in for the application server behind IKWfNhtarWCF. There is no database: each provider
// is a table of rows kept in memory for the life of the process, shared by all sessions, and
// every answer is computed from the input. Each call prints its name and main argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using KWfNhtarBD.ServiceReference;

namespace KWfNhtarWCF
{
    // Mono's dispatcher replaces every exception, FaultException too, with a generic internal
    // error unless exception details are included, so the client would never see the fault's text.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KWfNhtarWCF : IKWfNhtarWCF
    {
        public static string User;
        public static string Password;

        // Each row is an object[] whose first field is its key.
        static Dictionary<string, List<object[]>> tables = new Dictionary<string, List<object[]>>();
        static Dictionary<string, object> parameters = new Dictionary<string, object>();

        bool loggedIn;

        /// <summary>
        /// Prints the call and refuses it until this session has logged in, which is why KWfNhtar
        /// logs in again after it rebuilds its channel.
        /// </summary>
        void Enter(string operation, object argument)
        {
            Console.WriteLine(operation + " " + argument);
            if (!loggedIn)
                throw new FaultException("Debe ingresar primero");
        }

        List<object[]> Table(string ProviderName)
        {
            List<object[]> rows;
            if (!tables.TryGetValue(ProviderName, out rows))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Enter("AS_ApplyUpdates", ProviderName);
            lock (tables)
            {
                if (!tables.ContainsKey(ProviderName))
                    tables[ProviderName] = new List<object[]>();
                foreach (object row in (object[])Delta)
                    tables[ProviderName].Add((object[])row);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Enter("AS_GetRecords", ProviderName);
            List<object> found = new List<object>();
            lock (tables)
            {
                foreach (object[] row in Table(ProviderName))
                {
                    if (Count != -1 && found.Count == Count)
                        break;
                    if ("".Equals(Params[0]) || row[0].Equals(Params[0]))
                        found.Add(row);
                }
            }
            RecsOut = found.Count;
            return found.ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Enter("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Enter("AS_GetProviderNames", "");
            lock (tables)
                return string.Join(",", tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Enter("AS_GetParams", ProviderName);
            object found;
            lock (tables)
                return parameters.TryGetValue(ProviderName, out found) ? found : new object[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Enter("AS_RowRequest", ProviderName);
            lock (tables)
            {
                return Table(ProviderName).Find(row => row[0].Equals(Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Enter("AS_Execute", ProviderName);
            lock (tables)
                parameters[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + pDataIN[0]);
            loggedIn = User.Equals(pDataIN[0]) && Password.Equals(pDataIN[1]);
            if (!loggedIn)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no valida";
                return 1;
            }
            pDataOUT = new object[] { User };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Enter("Generic", pDataIN.Length);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Enter("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Enter("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Enter("BuscarPathProgramaArreglo", pArrPrograma.Length);
            pDataOUT = Array.ConvertAll(pArrPrograma, code => (object)Path.Combine(Environment.CurrentDirectory, code + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Enter("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Enter("AsignaEmpresa", pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Enter("EjecutarSQL", pDataIN[0]);
            if ("".Equals(pDataIN[0]))
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
