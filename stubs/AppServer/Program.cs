// Stand-in for the application server, not the server: it hosts the contract of
// src/ServiceReference/IAppServerService.cs on this machine only, over an in-memory SQLite database.
using System;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    public class Program
    {
        /// <summary>
        /// Abre el servicio en net.tcp://127.0.0.1:puerto/ (solo esta máquina) con el usuario y la clave que acepta
        /// ProgramLogin. Quien lo llama lo cierra con Close.
        /// </summary>
        public static ServiceHost Abrir(int puerto, string usuario, string clave)
        {
            AppServerService.Usuario = usuario;
            AppServerService.Clave = clave;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(KNmHaculBD.ServiceReference.IAppServerService),
                new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/");
            host.Open();
            return host;
        }

        // USO: AppServer.exe PUERTO USUARIO:CLAVE
        static int Main(string[] args)
        {
            int separador = args.Length == 2 ? args[1].IndexOf(':') : -1;
            if (separador < 0)
            {
                Console.Error.WriteLine("Uso: AppServer.exe PUERTO USUARIO:CLAVE");
                return 2;
            }
            ServiceHost host = Abrir(int.Parse(args[0]), args[1].Substring(0, separador), args[1].Substring(separador + 1));
            Console.WriteLine("AppServer (stand-in) escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
