// Stand-in for the application server, not the server: each call does its work on one in-memory
// SQLite database that all sessions share, and writes one line with its name and arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;

namespace AppServer
{
    // IncludeExceptionDetailInFaults: sin esto Mono cambia el texto de FaultException por uno genérico.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : KNmHaculBD.ServiceReference.IAppServerService
    {
        public static string Usuario;
        public static string Clave;
        static readonly SqliteConnection conexion = Conectar();

        // DATOS DE LA SESIÓN
        string usuarioSesion;
        object empresa;

        static SqliteConnection Conectar()
        {
            SqliteConnection c = new SqliteConnection("Data Source=:memory:");
            c.Open();
            return c;
        }

        /// <summary>
        /// Escribe la línea de la llamada y exige que la sesión haya iniciado.
        /// </summary>
        void Entrar(string nombre, params object[] args)
        {
            Traza(nombre, args);
            if (usuarioSesion == null)
                throw new FaultException("Sesión no iniciada");
        }

        static void Traza(string nombre, object[] args)
        {
            Console.WriteLine(nombre + "(" + string.Join(", ", (args ?? new object[0]).Select(Valor)) + ")");
        }

        // Las cadenas van entre comillas y los arreglos entre llaves, para que se vean los vacíos.
        static string Valor(object a)
        {
            if (a is object[])
                return "{" + string.Join(", ", ((object[])a).Select(Valor)) + "}";
            if (a is string)
                return "\"" + a + "\"";
            return a == null ? "null" : a.ToString();
        }

        /// <summary>
        /// Ejecuta sql con los valores como @p1, @p2, … y devuelve a lo más limite filas (-1: todas);
        /// DBNull se vuelve null. cambios queda con las filas modificadas.
        /// </summary>
        static List<object[]> Consultar(string sql, IList<object> valores, int limite, out int cambios)
        {
            List<object[]> filas = new List<object[]>();
            lock (conexion)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, conexion))
                {
                    for (int i = 0; valores != null && i < valores.Count; i++)
                        cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    using (SqliteDataReader lector = cmd.ExecuteReader())
                    {
                        while ((limite < 0 || filas.Count < limite) && lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        lector.Close();
                        cambios = lector.RecordsAffected;
                    }
                }
            }
            return filas;
        }

        static List<object[]> Consultar(string sql, params object[] valores)
        {
            int cambios;
            return Consultar(sql, valores, -1, out cambios);
        }

        static string Tabla(string nombre)
        {
            return "\"" + (nombre ?? "").Replace("\"", "\"\"") + "\"";
        }

        static string Texto(IEnumerable<object[]> filas)
        {
            return string.Join("\n", filas.Select(f => string.Join("\t", f)));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Traza("ProgramLogin", pDataIN);
            if (pDataIN != null && pDataIN.Length == 2 && Usuario.Equals(pDataIN[0]) && Clave.Equals(pDataIN[1]))
            {
                usuarioSesion = Usuario;
                pDataOUT = new object[] { Usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Entrar("EjecutarSQL", pDataIN);
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray()).SelectMany(f => f).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Entrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + Tabla(ProviderName) : CommandText;
            int cambios;
            List<object[]> filas = Consultar(sql, Params, Count, out cambios);
            RecsOut = filas.Count;
            return Texto(filas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Entrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            int cambios;
            Consultar(CommandText, new object[] { Params }, -1, out cambios);
            Params = cambios;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Entrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<string> errores = new List<string>();
            foreach (string linea in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] valores = linea.Split('\t');
                try
                {
                    Consultar("insert into " + Tabla(ProviderName) + " values (" + string.Join(", ", valores.Select((v, i) => "@p" + (i + 1))) + ")", valores);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetProviderNames()
        {
            Entrar("AS_GetProviderNames");
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table' order by name").Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Entrar("AS_GetParams", ProviderName, OwnerData);
            return string.Join("\t", Consultar("pragma table_info(" + Tabla(ProviderName) + ")").Select(f => f[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Entrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Texto(Consultar("select * from " + Tabla(ProviderName) + " where rowid = @p1", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Entrar("AS_DataRequest", ProviderName, Data);
            return string.Join("\t", Data);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Entrar("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Entrar("Generic", pDataIN);
            pDataOUT = new object[] { usuarioSesion, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Entrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Entrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Entrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Entrar("ActualizarSalidas", pStCodProg);
        }
    }
}
