/*
 * Exposes a remote WCF service to COM clients: each public method forwards its arguments over one
 * session channel held in com and turns failures into COMExceptions. Set_Appserver must run first
 * to build that channel, and ProgramLogin should follow, since it records the login input that
 * InicializaServer replays after a dropped connection. Server faults are rethrown with their own
 * text. On communication errors, some data operations reconnect, log in again and repeat the call
 * once, while timeouts mostly end with the inactivity message. COM Variant arguments arrive as
 * object and are cast to object arrays, because the service contract expects arrays.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KWfNhtarBD.ServiceReference;
using Midas;

namespace KWfNhtarBD
{
    /// <summary>
    /// AutoDual builds a class interface that exposes every public member to both early- and
    /// late-bound COM callers, including the AS_ methods and Dispose that IWorkflowClient does not
    /// declare; the ProgId is the name those callers use to create the object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KWfNhtarBD.KWfNhtar")]
    [Guid("F5DF1DEB-8584-4ABF-B0EC-2CDACAD1C44D")]
    [ComVisible(true)]    
    public class KWfNhtar : IWorkflowClient, Midas.IAppServer, IDisposable

    {
        /// <summary>
        /// Appended after the exception type name, in place of the transport's own text, when a
        /// call ends with a timeout or a communication error that is not retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Session channel built by Set_Appserver and null until then, so a call made earlier fails
        /// with a NullReferenceException that the final catch clause wraps as a COMException.
        /// </summary>
        IKWfNhtarWCF com;

        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again with the
        /// same data after rebuilding the channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Outputs of that replayed login; g_Txterror supplies the exception text when the replay
        /// returns 1.
        /// </summary>
        object g_data_out;
        String g_Txterror;
        /// <summary>
        /// Endpoint pair from the last Set_Appserver call, reused by InicializaServer to build an
        /// equivalent channel.
        /// </summary>
        String g_server;
        String g_service;

        /// <summary>
        /// COM activation needs this public parameterless constructor; no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KWfNhtar()
        {
        }

        #region IAppServer Members


        /// <summary>
        /// Rebuilds the channel from the last values given to Set_Appserver, then repeats the login
        /// with the last input given to ProgramLogin. A login result of 1 becomes a COMException
        /// carrying the server's error text. A transport failure during this login returns 0, so it
        /// does not throw here; the retried call that follows meets the error instead, or, in the
        /// timeout branches that do not retry, the caller gets the inactivity message.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {

                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            // The old channel is aborted, not closed, because its session may already have
            // dropped; otherwise its connection would stay open.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The casts to IClientChannel here and in Dispose rely on this Channel implementing
            // that interface.
            com = new ServiceWrapper<IKWfNhtarWCF>(server, service).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        { }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object retornar;

            try
            {
                retornar = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value because COM interop marshals it as a Null
                // Variant rather than an Empty one, which the caller can test for.
                if (retornar == null)
                    return DBNull.Value;
                else
                    return retornar;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above that one; if it were moved below, a server-side error would be treated as
                // a dropped connection and the call repeated.
                throw new COMException(e.Message);

            }
            catch (CommunicationException ex)
            {
                // The reconnect and retry run inside the catch clause, so if either fails, that
                // exception leaves the method unwrapped rather than as a COMException.
                InicializaServer();
                object retorno;
                retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                    return DBNull.Value;
                else
                    return retorno;
            }

            catch (TimeoutException ex)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own reconnect branch. The server may already have applied the delta, so it is
                // not sent again; the caller gets the inactivity message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator; for example, a call before
                // Set_Appserver yields the NullReferenceException type name run straight into its
                // text.
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // Example: a DBNull Params becomes "" here and then the one-element array {""} below;
            // an object[] passes through unchanged, and any other value, such as the int 5, is
            // wrapped as {5}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] lsParams;
            if (Params is object[] && !(Params is DBNull))
            {

                lsParams = (object[])Params;
            }
            else
            {
                lsParams = new object[1];
                lsParams[0] = Params;

            }

            try
            {
                object retornar;
                retornar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lsParams, ref OwnerData);
                // On success the caller's Params is always replaced by an empty string; whatever
                // the server hands back in lsParams is not copied out.
                Params = "";
                return retornar;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object retorno;

                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lsParams, ref OwnerData);
                Params = "";
                return retorno;
            }

            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the request
                // once, with the same lsParams.
                InicializaServer();
                object retorno;

                retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lsParams, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] lsData;
            // Data must be DBNull or an object array. This cast runs before the try, so any other
            // type escapes as an InvalidCastException instead of a COMException. DBNull is sent as
            // {""}.
            if (!(Data is DBNull))
            {
                lsData = (object[])Data;
            }
            else
            {
                lsData = new object[1];
                lsData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lsData);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lsData);

            }
            catch (TimeoutException exTimeOut)
            {
                // A timeout here does not reconnect; the channel is kept and the caller gets only
                // the inactivity message.
                throw new COMException(exTimeOut.GetType().FullName + Message);
            }

            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Same reconnect-and-retry-once pattern as AS_ApplyUpdates; the second call's
                // result is returned as it is.
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // After re-login, OwnerData is sent again with whatever value it holds at this
                // point.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the other AS_ methods, a communication error here does not reconnect; it
                // is rethrown with the transport's own message.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IProgramasBASE Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even a failing login replaces the input
                // that InicializaServer will replay.
                g_data_in = p_data_in;

                // p_data_in must be an object array; any other type raises an
                // InvalidCastException, which the final clause wraps as a COMException.
                object[] lsDataIN = (object[])(p_data_in);
                object[] lsDataOUT;

                int iRet = com.ProgramLogin(lsDataIN, out lsDataOUT, out p_txtError);

                p_data_out = lsDataOUT;
                return iRet;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Here p_data_out is a boxed int 0, not an array, and the transport text becomes
                // p_txtError, so callers cannot rely on the output being an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

        
            object[] lsDataIn;
            // DBNull input is replaced with {""}. This step and the cast below sit outside the
            // try, so a value that is not an array escapes as an InvalidCastException.
            if(pDataIN is System.DBNull)
                pDataIN= new object[1] { "" };

            lsDataIn = (object[])pDataIN;

      
            
            try
            {
                object[] lsDataOut;
                int iRet = com.Generic(lsDataIn, out lsDataOut);


                pDataOUT = lsDataOut;
                return iRet;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect on a communication error; it reports the inactivity
                // message instead.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        #endregion

        #region IWorkflowClient Members

        /// <summary>
        /// The workflow methods share one pattern: they never reconnect, and the type name and text
        /// are separated by two spaces, e.g. the TimeoutException type name, two spaces, then the
        /// inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                // Program code is passed through unchanged; a null string goes to the service as
                // null.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a pArrPrograma that is not an array surfaces as a
                // COMException that carries the InvalidCastException type name.
                object[] lsDataIn = (object[])pArrPrograma;
                object[] lsDataOut;
                com.BuscarPathProgramaArreglo(lsDataIn, pStParams, pStTipUsua, pStCodUsua, out  lsDataOut);

                pDataOUT = lsDataOut;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; failures never produce a return value,
        /// only a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                object[] lsDataIn = (object[])pDataIN;

                return com.GenerarRMT(lsDataIn);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // Same array precondition as GenerarRMT; a wrong type becomes a COMException and
                // not a raw cast error.
                object[] lsDataIn = (object[])pDataIN;

                com.AsignaEmpresa(lsDataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {

            try
            {
                object[] lsDataIN = (object[])pDataIN;

                object[] lsDataOUT;

                //Ejecutar el objeto
                int iRet = com.EjecutarSQL(lsDataIN, out lsDataOUT, out pStError);

                pDataOUT = lsDataOUT;

                return iRet;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A dropped connection leads to a re-login and one repeat of the statement; the
                // array is cast again because the variable from the try block is out of scope
                // here.
                InicializaServer();
                object[] lsDataIN = (object[])pDataIN;

                object[] lsDataOUT;

                //Ejecutar el objeto
                int iRet = com.EjecutarSQL(lsDataIN, out lsDataOUT, out pStError);

                pDataOUT = lsDataOUT;

                return iRet;

            }
            catch (TimeoutException e)
            {
                // The server may still be running the statement or have run it, so it is not
                // sent again after the reconnect.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion
        /// <summary>
        /// A faulted channel is aborted instead of closed, because Close on a faulted WCF channel
        /// throws; com is left set, so a later Set_Appserver aborts it again before building a new
        /// one.
        /// </summary>
        public void Dispose()
        {
  
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }
                ((IClientChannel)com).Close();
            }
        }
    }


    /// <summary>
    /// COM-visible interface with its own Guid, declaring the setup, login, generic and workflow
    /// calls; the AS_ methods and Dispose reach COM only through the class interface.
    /// </summary>
    [Guid("3D9C8A2D-855B-4A5A-8805-B65652610D93")]
    [ComVisible(true)]
    public interface IWorkflowClient
    {
        /// <summary>
        /// Declaring Set_Appserver here lets clients bound only to this interface build the channel
        /// before any other call.
        /// </summary>
        void Set_Appserver(string server, string service);      


        #region IProgramasBASE Members
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        #endregion

        #region IWorkflowClient Members

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);

        #endregion
    }
}
