/*
 * Exposes a remote sessionful WCF service to COM clients as both IKNmPiegt and the Midas
 * IAppServer interface, forwarding each call to the channel held in com and converting variant
 * arguments to object[] where the contract needs arrays. Set_Appserver must run first to build the
 * channel, and ProgramLogin keeps its input so that InicializaServer can rebuild the channel and
 * log in again. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL reconnect and retry once after a
 * communication error or a timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest retry only after a communication error. The remaining calls report such failures
 * as a COMException, and Dispose releases the channel.
 */
using System;
using Midas;
using System.ServiceModel;
using KNmPiegtBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmPiegtBD
{
    /// <summary>
    /// AutoDual generates a dual class interface, so every public member here, Dispose included,
    /// can be called by both early- and late-bound COM clients. The ProgId is the name COM callers
    /// use to create the object.
    /// </summary>
    [ComVisible(true)]
    [Guid("9c28f56d-04db-40dc-93c4-11c52c7757af"),
    ProgId("KNmPiegtBD.KNmPiegt"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmPiegt : KNmPiegtBD.IKNmPiegt, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service; it is null until Set_Appserver runs, so a call made
        /// before then fails with a NullReferenceException that is reported as a COMException.
        /// </summary>
        IKNmPiegtWCF com;

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer, so a reconnection
        /// logs in with the data the client last supplied.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login; only its type is checked, to spot the boxed 0 that a
        /// failed connection leaves.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when reconnection
        /// fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint saved by Set_Appserver, together with the service name below; InicializaServer
        /// passes both back in to build a fresh channel.
        /// </summary>
        private string g_baseAddress;
        private string g_serviceName;
        /// <summary>
        /// Appended to the exception type name when a communication error or timeout is reported
        /// instead of retried; it tells the user the inactivity time ran out and asks them to log
        /// in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null; a COM client creates the object and then calls Set_Appserver before any
        /// other member.
        /// </summary>
        public KNmPiegt()
        { }

        //Implementacion IApplication
        #region IAppServer Members

        #region Funciones a ser redirigidas

        private void InicializaServer()
        {
            // Rebuilds the channel from the saved endpoint and then replays the saved login on it.
            // The contract requires a session, and a new channel starts without one.
            Set_Appserver(g_baseAddress ,g_serviceName);
            // ProgramLogin returns 1 when the server refuses the login, and 0 with p_data_out set
            // to 0 when the login hits a communication error or timeout; neither may be retried.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror)== 1 || g_data_out is int)
            {
                // A failed reconnect surfaces here, so the caller's retry line never runs. For
                // example, a timeout during the replayed login leaves g_data_out as 0 and
                // g_Txterror as the timeout text, which becomes this exception's message.
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string baseAddress, string serviceName)
        {
            // Saving the endpoint first lets InicializaServer reconnect to the same service later.
            g_baseAddress = baseAddress;
            g_serviceName = serviceName;
            // The channel being replaced is aborted, as after a dropped session it can't be closed.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Set_Appserver and Dispose both cast the new proxy to IClientChannel, so the
            // wrapper's Channel must implement it.
            com = new KactusDiscovery.ServiceWrapper<IKNmPiegtWCF>(baseAddress, serviceName).Channel;
        }

        /// <summary>
        /// Sends a change delta to the provider; ErrorCount and OwnerData are filled by whichever
        /// call succeeds, the first one or the retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //Cuando el registro temporal devuelve null en lugar de DBnull, via COM, este no es igual a nulo entonces se conven
                //en una cadena vacia, esta funcionalidad es utilizada en programas como Otorgamiento de vacaciones y 
                //Ganancias y Perdidas
                if (ret == null)
                    return DBNull.Value;

                return ret;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one; if it were moved below it, a server-side fault would
                // trigger a reconnect and a second attempt. Only the server's message is kept.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once. An exception from this second call leaves
                // the method unwrapped, because sibling catch clauses don't handle exceptions
                // thrown inside a catch.
                InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //Cuando el registro temporal devuelve null en lugar de DBnull, via COM, este no es igual a nulo entonces se conven
                //en una cadena vacia, esta funcionalidad es utilizada en programas como Otorgamiento de vacaciones y 
                //Ganancias y Perdidas
                if (ret == null)
                    return DBNull.Value;

                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                //Cuando el registro temporal devuelve null en lugar de DBnull, via COM, este no es igual a nulo entonces se conven
                //en una cadena vacia, esta funcionalidad es utilizada en programas como Otorgamiento de vacaciones y 
                //Ganancias y Perdidas
                if (ret == null)
                    return DBNull.Value;

                return ret;
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, for example
                // System.InvalidCastException followed directly by the text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Normalizes the COM arguments into the object[] the contract needs, then retries once
        /// after a communication error or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text becomes empty, so a string is always sent.
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter becomes an empty string, which the next step wraps as the
            // single-element array { "" }.
            if (Params is DBNull)
                Params = "";

            object[] arrParams;
            // An array is passed on as it is; any other value is wrapped, so Params = 5 is sent as
            // { 5 }.
            if (Params is object[] && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            object ret;

            try
            {

                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After each successful call the caller's Params is reset to an empty string, so
                // values the service returns through arrParams don't reach the COM caller.
                Params = "";
                return ret;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A DBNull argument is wrapped as { "" }, and any other value is cast to object[] before
        /// the try, so a non-array raises InvalidCastException directly rather than as a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            if (!(Data is DBNull))
                arrData = (object[])Data;
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Only communication errors reconnect and retry here; a timeout is reported with
                // the inactivity message.
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException( ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one retry after a communication error, and the
        /// inactivity message after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed through by reference; the call retries once, and only after a
        /// communication error.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is sent as given, with no DBNull or array conversion; the call retries once, and
        /// only after a communication error.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error is reported with its own message, and a timeout
        /// with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #endregion



        #region Funciones Puntuales

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast below, so InicializaServer later replays this input even
                // if this login fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, and the last catch reports
                // it as a COMException.
                object[] PdataIN = (object[])p_data_in;
                object[] PdataOUT;
                int ret = com.ProgramLogin(PdataIN, out PdataOUT, out p_txtError);
                p_data_out = PdataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The boxed int 0 placed here instead of an array is what the is int test in
                // InicializaServer treats as a failed connection.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Only the message is kept here, without the exception type name that most other
                // methods prepend.
                throw new COMException(ex.Message);
            }
        }


        #endregion

        #region Generic Function

        /// <summary>
        /// Wraps DBNull as { "" } and otherwise casts to object[] outside the try. It never
        /// reconnects, so communication errors and timeouts both report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] InData;
            if (pDataIN is DBNull)
            {
                InData = new object[1];
                InData[0] = "";
            }
            else
                InData = (object[])pDataIN;

            try
            {
                object[] OutData;
                int ret = com.Generic(InData, out OutData);
                pDataOUT = OutData;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        #endregion

        #region Funciones Genericas
        /// <summary>
        /// This method and the ones after it, except EjecutarSQL, never reconnect. Each reports a
        /// failure as the type name, two spaces, and then either the inactivity message or the
        /// exception's own message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException by the last catch; the same holds in GenerarRMT, AsignaEmpresa and
                // EjecutarSQL.
                object[] InData = (object[])pArrPrograma;
                object[] OutData;
                com.BuscarPathProgramaArreglo(InData, pStParams, pStTipUsua, pStCodUsua, out OutData);
                pDataOUT = OutData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input and calls the service. After a communication error or a timeout it
        /// reconnects and repeats both steps once, and exceptions from that repeat propagate
        /// unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                object[] OutData;
                int ret = com.EjecutarSQL(arrData, out OutData, out pStError);
                pDataOUT = OutData;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because variables declared in the try block aren't in
                // scope in this catch.
                object[] arrData = (object[])pDataIN;
                object[] OutData;
                int ret = com.EjecutarSQL(arrData, out OutData, out pStError);
                pDataOUT = OutData;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                object[] OutData;
                int ret = com.EjecutarSQL(arrData, out OutData, out pStError);
                pDataOUT = OutData;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }
        #endregion



        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; any other
        /// channel is closed normally, which ends the session.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

    }
}
