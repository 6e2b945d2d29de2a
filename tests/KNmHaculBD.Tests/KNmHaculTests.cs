using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmHaculBD.Tests
{
    /// <summary>
    /// Cada prueba abre el servidor de aplicaciones de reemplazo (stubs/AppServer) en un puerto libre
    /// y llama a KNmHacul como lo hace el cliente. Lo que el servidor escribe queda en salida.
    /// </summary>
    public class KNmHaculTests : IDisposable
    {
        /// <summary>
        /// Text that a failed reconnection is expected to end with; only the final assertion of the
        /// reconnection test uses it.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int puerto = PuertoLibre();
        readonly TextWriter consola = Console.Out;
        readonly StringWriter salida = new StringWriter();
        ServiceHost host;
        object owner = null;

        public KNmHaculTests()
        {
            // The server runs in this process, so its Console.WriteLine calls go through the
            // redirected writer, starting with the first login.
            Console.SetOut(salida);
            host = AppServer.Program.Abrir(puerto, "ana", "clave");
        }

        public void Dispose()
        {
            // Abort does not wait for open sessions, and it also tolerates a host that a test has
            // already closed.
            host.Abort();
            Console.SetOut(consola);
        }

        static int PuertoLibre()
        {
            // Binding port 0 lets the system choose an unused loopback port, and stopping the
            // listener right away frees that port for Abrir.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        KNmHacul Conectar()
        {
            KNmHacul hacul = new KNmHacul();
            hacul.Set_Appserver("localhost", puerto.ToString());
            object data_out;
            string txtError;
            Assert.Equal(0, hacul.ProgramLogin(new object[] { "ana", "clave" }, out data_out, out txtError));
            return hacul;
        }

        static object[] Sql(KNmHacul hacul, params object[] datos)
        {
            object datosOut;
            string error;
            Assert.Equal(0, hacul.EjecutarSQL(datos, out datosOut, out error));
            // For a select, the server flattens all rows into one array in order, so one row (7,
            // Ana) comes back as {7L, "Ana"}.
            return (object[])datosOut;
        }

        void Reabrir()
        {
            // Reopening on the same port gives a new host whose sessions have no logged-in user,
            // while the client keeps its KNmHacul. Tables survive because the database connection
            // is static.
            host.Close();
            host = AppServer.Program.Abrir(puerto, "ana", "clave");
        }

        [Fact]
        public void ProgramLogin_ClaveCorrectaIncorrectaYSinServidor()
        {
            KNmHacul hacul = new KNmHacul();
            hacul.Set_Appserver("localhost", puerto.ToString());
            object data_out;
            string txtError;
            Assert.Equal(0, hacul.ProgramLogin(new object[] { "ana", "clave" }, out data_out, out txtError));
            Assert.Equal(new object[] { "ana" }, data_out);
            Assert.Equal(1, hacul.ProgramLogin(new object[] { "ana", "otra" }, out data_out, out txtError));
            Assert.Equal("Usuario o clave no válidos", txtError);

            host.Close();
            // With the host closed, the login is expected to return 1 with some error text rather
            // than throw.
            Assert.Equal(1, hacul.ProgramLogin(new object[] { "ana", "clave" }, out data_out, out txtError));
            Assert.NotEmpty(txtError);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasYElErrorDelSQL()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table sql1 (codigo integer, nombre text)");
            Sql(hacul, "insert into sql1 values (@p1, @p2)", 7, "Ana");
            // SQLite returns integers as 64-bit values, hence 7L rather than 7.
            Assert.Equal(new object[] { 7L, "Ana" }, Sql(hacul, "select codigo, nombre from sql1"));

            object datos;
            string error;
            Assert.Equal(1, hacul.EjecutarSQL(new object[] { "selec mal" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_PorCommandTextOPorLaTabla()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table rec (codigo integer, nombre text)");
            Sql(hacul, "insert into rec values (1, 'Ana'), (2, 'Luis')");
            int registros;
            object parametros = 2;
            // The single value 2 is expected to reach the server as the array {2}, as the trace
            // assertion shows, so @p1 matches codigo 2 and only Luis is returned.
            Assert.Equal("Luis", hacul.AS_GetRecords("rec", -1, out registros, 0, "select nombre from rec where codigo = @p1", ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal(new object[] { 2 }, parametros);
            Assert.Contains("AS_GetRecords(\"rec\", -1, 0, \"select nombre from rec where codigo = @p1\", {2}, null)", salida.ToString());

            parametros = DBNull.Value;
            Assert.Equal("1\tAna\n2\tLuis", hacul.AS_GetRecords("rec", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(2, registros);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaYCuentaLosErrores()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table upd (codigo integer primary key, nombre text)");
            int errores;
            Assert.Equal(DBNull.Value, hacul.AS_ApplyUpdates("upd", "1\tAna\n2\tLuis", -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { 2L }, Sql(hacul, "select count(*) from upd"));

            // Key 1 already exists from the first batch, so the insert breaks the primary key and
            // the SQLite message contains UNIQUE.
            Assert.Contains("UNIQUE", (string)hacul.AS_ApplyUpdates("upd", "1\tRepetido", -1, out errores, ref owner));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadasEnParams()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table eje (n integer)");
            Sql(hacul, "insert into eje values (1), (2)");
            object parametros = 5;
            hacul.AS_Execute("eje", "update eje set n = @p1", ref parametros, ref owner);
            Assert.Equal(2, parametros);
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_TablasYColumnas()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table nom (codigo integer, nombre text)");
            Assert.Contains("nom", ((string)hacul.AS_GetProviderNames()).Split(','));
            Assert.Equal("codigo\tnombre", hacul.AS_GetParams("nom", ref owner));
        }

        [Fact]
        public void AS_RowRequest_LaFilaPorSuRowid()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table fil (codigo integer, nombre text)");
            Sql(hacul, "insert into fil values (1, 'Ana'), (2, 'Luis')");
            // Rowid 2 is the second inserted row, so the tab-joined result is 2 and Luis.
            Assert.Equal("2\tLuis", hacul.AS_RowRequest("fil", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_DBNullLlegaComoUnaCadenaVacia()
        {
            KNmHacul hacul = Conectar();
            Assert.Equal("", hacul.AS_DataRequest("dat", DBNull.Value));
            // The trace shows that DBNull reached the server as a one-element array holding an
            // empty string, which AS_DataRequest joins back into "".
            Assert.Contains("AS_DataRequest(\"dat\", {\"\"})", salida.ToString());
        }

        [Fact]
        public void AsignaEmpresaYGeneric_UsuarioEmpresaYDatos()
        {
            KNmHacul hacul = Conectar();
            hacul.AsignaEmpresa(new object[] { "01" });
            object datos;
            Assert.Equal(0, hacul.Generic(new object[] { "a", 3 }, out datos));
            Assert.Equal(new object[] { "ana", "01", "a", 3 }, datos);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveProgramaYParametros()
        {
            object datos;
            Conectar().BuscarPathProgramaArreglo(new object[] { "P01" }, "prm", "A", "007", out datos);
            Assert.Equal(new object[] { "P01", "prm", "A", "007" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLoDelServidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void BuscarFechaServidor_LaHoraDelServidor()
        {
            KNmHacul hacul = Conectar();
            DateTime antes = DateTime.Now;
            // Server and test share one process and clock, so the returned time must fall between
            // antes and the moment of the check.
            Assert.InRange(hacul.BuscarFechaServidor(), antes, DateTime.Now);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Conectar().ActualizarSalidas("P01");
            Assert.Contains("ActualizarSalidas(\"P01\")", salida.ToString());
        }

        [Fact]
        public void ErrorDelServidor_EsCOMExceptionConSuMensaje()
        {
            KNmHacul hacul = new KNmHacul();
            hacul.Set_Appserver("localhost", puerto.ToString());
            COMException ex = Assert.Throws<COMException>(() => hacul.GenerarRMT(new object[0]));
            Assert.Equal("Sesión no iniciada", ex.Message);
        }

        [Fact]
        public void Reconexion_SoloAS_GetRecordsYEjecutarSQLVuelvenAIniciarSesion()
        {
            KNmHacul hacul = Conectar();
            Sql(hacul, "create table rc (n integer)");
            int registros;
            object parametros = DBNull.Value;
            Reabrir();
            Assert.Equal("", hacul.AS_GetRecords("rc", -1, out registros, 0, null, ref parametros, ref owner));
            Reabrir();
            Assert.Equal(new object[] { 5L }, Sql(hacul, "select 5"));
            // Counts one explicit login plus one automatic relogin each for AS_GetRecords and
            // EjecutarSQL after the two reopenings: three in all.
            Assert.Equal(3, salida.ToString().Split('\n').Count(l => l.StartsWith("ProgramLogin(\"ana\", \"clave\")")));

            KNmHacul otro = Conectar();
            parametros = 0;
            Reabrir();
            // After another reopening, AS_Execute and Generic are expected not to log in again.
            // Both throw, and the Generic message must end with Inactividad.
            Assert.Throws<COMException>(() => hacul.AS_Execute("rc", "delete from rc", ref parametros, ref owner));
            object datos;
            COMException ex = Assert.Throws<COMException>(() => otro.Generic(new object[] { "x" }, out datos));
            Assert.EndsWith(Inactividad, ex.Message);
        }

        [Fact]
        public void Dispose_SinServidorNoFalla()
        {
            KNmHacul hacul = Conectar();
            host.Close();
            Assert.Throws<COMException>(() => hacul.GenerarRMT(new object[0]));
            // Dispose comes after the host is gone and after a failed call; the test passes only
            // if it does not throw.
            hacul.Dispose();
        }
    }
}
