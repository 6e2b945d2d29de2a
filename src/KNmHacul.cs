/*
 * Exposes a COM-visible object whose methods forward each call to a WCF channel typed by
 * IAppServerService. Along the way it turns loose COM arguments (object, DBNull) into the object[]
 * shapes the contract expects, and turns most WCF exceptions into COMException. Set_Appserver must
 * run first: it stores the server and port and builds the channel. ProgramLogin then records its
 * input in g_data_in. Some methods catch a lost connection, call InicializaServer to replay
 * Set_Appserver and ProgramLogin from those stored fields, and retry the call once. Dispose closes
 * or aborts whichever channel is current.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmHaculBD
{
    /// <summary>
    /// COM clients bind to this interface through this fixed GUID, so changing it breaks clients
    /// already registered against it.
    /// </summary>
    [Guid("C99D7009-2C93-4694-B391-CE0BC4C4FDE4")]
    [ComVisible(true)]
    public interface IKNmHacul
    {
        /// <summary>
        /// Stores the endpoint and creates the channel; every other member uses that channel, so
        /// this must be called first.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// p_data_in must hold an object[] at runtime, because the implementation casts it before
        /// calling the service.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// The ProgId lets late-bound COM clients create the class by name, and AutoDual builds a dual
    /// class interface from its public members.
    /// </summary>
    [ComVisible(true)]
    [Guid("8A3B257C-4D46-431A-8273-49DDA104688D")]
    [ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmHaculBD.KNmHacul")]
    public class KNmHacul : IKNmHacul, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced with a new channel on each reconnect. Calls
        /// made while it is null fail inside the try blocks and reach the caller as COMException.
        /// </summary>
        KNmHaculBD.ServiceReference.IAppServerService com;
        /// <summary>
        /// Inactivity text reported in place of the exception's own message when a timeout, or in
        /// some methods a communication error, is not retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        //UTILIZADAS PARA EVITAR PERDER CONEXIÓN AL SERVIDOR
        object g_data_in;
        /// <summary>
        /// Receives the output of the login that InicializaServer replays; nothing in this class
        /// reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text of the replayed login; InicializaServer uses it as the COMException message
        /// when that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port kept so InicializaServer can rebuild the channel without the caller's
        /// help.
        /// </summary>
        string g_servidor;
        string g_puerto;


        #region ReconexionServidor
        /// <summary>
        /// This rebuilds the channel and logs in again with the stored credentials. ProgramLogin
        /// returns 1 both for a server-reported login failure and for communication or timeout
        /// errors, so either throws here.
        /// </summary>
        void InicializaServer()
        {
            // Builds a new channel instead of reusing the failed one. The contract requires a
            // session, so the new channel also needs the login below.
            Set_Appserver(g_servidor, g_puerto);
            int nerror = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only 1 counts as failure here; any other return code lets the caller go on to its
            // retry.
            if (nerror == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            //ESTA VARIABLES SE UTILIZAN PARA VOLVER A LLAMAR A LA CONEXIÓN 
            //EN CASO DE CAERSE EL SERVIDOR
            g_servidor = servidor;
            g_puerto = puerto;

            // Only the wrapper's Channel is kept; the ServiceWrapper object itself is not stored.
            com = new ServiceWrapper<KNmHaculBD.ServiceReference.IAppServerService>(servidor, puerto).Channel;
        }
        #endregion

        #region AppServer
        /// <summary>
        /// Retries once after either a communication error or a timeout; ErrorCount and OwnerData
        /// then come from the retried call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object vDatos;
            try
            {
                vDatos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Both a null reference and DBNull come back as DBNull.Value, so the COM caller
                // gets a null variant rather than an empty reference.
                if (vDatos is DBNull || vDatos == null)
                    return DBNull.Value;
                return vDatos;
            }
            catch (FaultException fa)
            {
                // A FaultException is an error reported by the service, so its message is passed
                // on unchanged and no reconnect is tried.
                throw new COMException(fa.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call with the same arguments. If the reconnect fails,
                // InicializaServer's COMException propagates instead.
                InicializaServer();
                vDatos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vDatos is DBNull || vDatos == null)
                    return DBNull.Value;
                return vDatos;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vDatos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (vDatos is DBNull || vDatos == null)
                    return DBNull.Value;
                return vDatos;
            }
            catch (Exception ex)
            {
                // The exception's full type name is joined to its message with no separator, for
                // example "System.InvalidCastException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike AS_ApplyUpdates, the result is returned as it comes, with no DBNull
        /// normalisation.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null command is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // Example: DBNull becomes "" here, and is then wrapped below into the one-element
            // array [""].
            if (Params is DBNull)
                Params = "";
            object[] newParams;
            // An object[] is passed through as it is. Any other value, such as 5, becomes the
            // single element of a new array, giving [5].
            if (Params is object[] && !(Params is DBNull))
                newParams = (object[])Params;
            else
            {
                newParams = new object[1];
                newParams[0] = Params;
            }
            object vDatos;
            try
            {
                vDatos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                // The values the service returns by ref in newParams go back to the caller.
                Params = newParams;
                return vDatos;
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry sends the same newParams array the first attempt used.
                vDatos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                Params = newParams;
                return vDatos;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                vDatos = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref newParams, ref OwnerData);
                Params = newParams;
                return vDatos;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects only after a communication error; a timeout is reported without a retry.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Datos;
            // A non-DBNull value must be an object[]. This cast is outside the try, so another
            // type surfaces as InvalidCastException rather than COMException.
            if (!(Data is DBNull))
                Datos = (object[])Data;
            else
            {
                // DBNull is sent as the one-element array [""].
                Datos = new object[1];
                Datos[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Datos);
            }
            catch (TimeoutException ex)
            {
                // Reported as the exception type name followed directly by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one retry after a communication error, no
        /// retry after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData travels by ref to the service and back unchanged by this method.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed through as it is, without the array conversion other methods
                // apply.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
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
        /// The only AS_ method that never reconnects; every failure becomes a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                // A communication error keeps its own message here rather than the inactivity
                // text.
                throw new COMException(cex.Message);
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

        #region KactusBM



        /// <summary>
        /// Only ProgramLogin answers transport errors with a return code (1, with the text in
        /// p_txtError) instead of an exception. InicializaServer depends on that.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                //ESTA VARIABLE SE UTILIZA PARA VOLVER A LLAMAR LA CONEXIÓN 
                //EN CASO DE CAERSE EL SERVIDOR
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input lands in the final catch and
                // reports only the message, without the type name.
                object[] newData_in = (object[])p_data_in;
                object[] newData_out;
                // The service's return code is passed back as it comes; only transport failures
                // below are turned into 1.
                int nerror = com.ProgramLogin(newData_in, out newData_out, out p_txtError);
                p_data_out = newData_out;
                return nerror;
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                // The output becomes a boxed 0, not an array, so callers must check the return
                // code before reading p_data_out.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 1;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] newDatosIn;
            // DBNull is sent as [""], the same convention AS_DataRequest uses.
            if (pDataIN is DBNull)
            {
                newDatosIn = new object[1];
                newDatosIn[0] = "";
            }
            else
            {
                // This cast is outside the try, so a non-array, non-DBNull input escapes as
                // InvalidCastException.
                newDatosIn = (object[])pDataIN;
            }

            try
            {
                object[] newDatosOut;
                int nerror = com.Generic(newDatosIn, out newDatosOut);
                pDataOUT = newDatosOut;
                return nerror;
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                // No reconnect here; communication errors and timeouts both report the type name
                // plus the inactivity text.
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the date supplied by the service.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                // Unlike the AS_ methods, this and the methods below put two spaces between the
                // type name and the message.
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Has no result; failures come back only as COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a non-array argument becomes a COMException
                // prefixed with the InvalidCastException type name.
                object[] newpArrPrograma = (object[])pArrPrograma;
                object[] newpDatOUT;
                // The array result is handed back through the object out parameter.
                com.BuscarPathProgramaArreglo(newpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out newpDatOUT);
                pDataOUT = newpDatOUT;
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] newpdataIN = (object[])pDataIN;
                // Returns the service's integer result unchanged.
                return com.GenerarRMT(newpdataIN);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                // Requires an object[]; other types fail the cast and are reported as
                // COMException.
                object[] newpdataIN = (object[])pDataIN;
                com.AsignaEmpresa(newpdataIN);
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after either a communication error or a timeout, as AS_ApplyUpdates does;
        /// pStError then comes from the retried call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDatos = (object[])pDataIN;
                object[] newDatOUT;
                int nerror = com.EjecutarSQL(pDatos, out newDatOUT, out pStError);
                pDataOUT = newDatOUT;
                return nerror;
            }
            catch (FaultException fa)
            {
                throw new COMException(fa.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The input is cast again because locals declared in the try block are out of
                // scope in the catch.
                object[] pDatos = (object[])pDataIN;
                object[] newDatOUT;
                int nerror = com.EjecutarSQL(pDatos, out newDatOUT, out pStError);
                pDataOUT = newDatOUT;
                return nerror;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDatos = (object[])pDataIN;
                object[] newDatOUT;
                int nerror = com.EjecutarSQL(pDatos, out newDatOUT, out pStError);
                pDataOUT = newDatOUT;
                return nerror;
            }
            catch (Exception ex)
            {
                // Errors other than transport ones are never retried and keep their type name in
                // the message.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #region EVENTOS IDISPOSABLE
        /// <summary>
        /// Does nothing when Set_Appserver was never called. A faulted channel is aborted, because
        /// WCF's Close throws on a channel in the Faulted state; any other channel is closed
        /// normally.
        /// </summary>
        public void Dispose()
        {

            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
        }
        #endregion
    }
}
