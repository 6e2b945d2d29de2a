/*
 * Drives KNmHacul once from the command line. args[0] and args[1] choose the server, and args[2]
 * and args[3] are the login. With fewer than four arguments, the array indexing throws before any
 * call is made. A nonzero ProgramLogin code prints the error text, disposes the client and exits
 * with 1. The two EjecutarSQL results are never checked, so a failed create or insert only shows
 * later in the printed row count.
 */
using KNmHaculBD;
using System;

namespace Example
{
    /// <summary>
    /// Hace el papel del cliente de escritorio: se conecta, inicia sesión, crea una tabla con dos
    /// filas y las lee. USO: Example.exe SERVIDOR PUERTO USUARIO CLAVE
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmHacul hacul = new KNmHacul();
            hacul.Set_Appserver(args[0], args[1]);
            object data_out;
            string txtError;
            int nerror = hacul.ProgramLogin(new object[] { args[2], args[3] }, out data_out, out txtError);
            Console.WriteLine("ProgramLogin: " + nerror);
            if (nerror != 0)
            {
                Console.WriteLine(txtError);
                hacul.Dispose();
                return 1;
            }

            object datos;
            hacul.EjecutarSQL(new object[] { "create table if not exists clientes (codigo integer, nombre text)" }, out datos, out txtError);
            hacul.EjecutarSQL(new object[] { "insert into clientes values (@p1, @p2), (@p3, @p4)", 1, "Ana", 2, "Luis" }, out datos, out txtError);

            int registros;
            object parametros = DBNull.Value;
            object owner = null;
            object filas = hacul.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + registros + " filas");
            Console.WriteLine(filas);
            Console.WriteLine("BuscarFechaServidor: " + hacul.BuscarFechaServidor());
            hacul.Dispose();
            return 0;
        }
    }
}
