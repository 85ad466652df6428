// Stand-in for the application server that KNmPiegt talks to: the real one is a whole host program
// that can't be had here. It serves IKNmPiegtWCF on net.tcp, one object a session, and hands the
// data work on to one in-memory SQLite database shared by every session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPiegtBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmPiegtWCF
    {
        static readonly SqliteConnection Base = Abrir();
        static Dictionary<string, string> Usuarios;
        string usuario, empresa;

        // AppServer.exe <base address> <service name> user=password [user=password ...]
        public static void Main(string[] args)
        {
            Iniciar(args[0], args[1], args.Skip(2).ToArray());
            Console.WriteLine("Sirviendo " + args[0] + args[1] + " hasta Ctrl+C");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(string direccion, string servicio, string[] usuarios)
        {
            Usuarios = usuarios.Select(u => u.Split('=')).ToDictionary(u => u[0], u => u[1]);
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmPiegtWCF), new NetTcpBinding(SecurityMode.None), direccion + servicio);
            host.Open();
            return host;
        }

        static SqliteConnection Abrir()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        void Registrar(string operacion, object entrada)
        {
            Console.WriteLine("{0} {1} {2}", operacion, usuario ?? "-", entrada);
            if (usuario == null)
                throw new FaultException("Debe iniciar sesión");
        }

        static SqliteCommand Comando(string sql, IEnumerable<object> parametros)
        {
            SqliteCommand comando = new SqliteCommand(sql, Base);
            foreach (object valor in parametros)
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            return comando;
        }

        // Each row read, its columns joined by '|'.
        static List<string> Filas(string sql, IEnumerable<object> parametros)
        {
            List<string> filas = new List<string>();
            lock (Base)
                using (SqliteDataReader lector = Comando(sql, parametros).ExecuteReader())
                    while (lector.Read())
                        filas.Add(string.Join("|", Enumerable.Range(0, lector.FieldCount).Select(i => Convert.ToString(lector[i]))));
            return filas;
        }

        // The provider's table, quoted for SQL; a provider that is not a table is a fault.
        static string Tabla(string proveedor)
        {
            if (!Filas("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]).Contains(proveedor))
                throw new FaultException("No existe el proveedor " + proveedor);
            return "\"" + proveedor + "\"";
        }

        static IEnumerable<string> FilasDe(string proveedor, IEnumerable<object> claves)
        {
            List<string> buscadas = claves.Select(Convert.ToString).ToList();
            return Filas("SELECT * FROM " + Tabla(proveedor), new object[0]).Where(f => buscadas.Contains(f.Split('|')[0]));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName);
            string tabla = Tabla(ProviderName);
            List<string> errores = new List<string>();
            ErrorCount = 0;
            foreach (string linea in Convert.ToString(Delta).Split('\n'))
            {
                string[] valores = linea.Split('|');
                try
                {
                    lock (Base)
                        Comando("INSERT INTO " + tabla + " VALUES (" + string.Join(", ", valores.Select(v => "?")) + ")", valores).ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                    if (++ErrorCount > MaxErrors && MaxErrors != -1)
                        break;
                }
            }
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName);
            string sql = "SELECT * FROM " + Tabla(ProviderName);
            List<string> filas = Filas(string.IsNullOrEmpty(CommandText) ? sql : CommandText, Params.Where(p => Convert.ToString(p) != ""));
            if (Count != -1)
                filas = filas.Take(Count).ToList();
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName);
            return string.Join("\n", FilasDe(ProviderName, Data));
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames", "");
            return string.Join(",", Filas("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            return string.Join("|", Filas("PRAGMA table_info(" + Tabla(ProviderName) + ")", new object[0]).Select(f => f.Split('|')[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName);
            return FilasDe(ProviderName, new[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName);
            Tabla(ProviderName);
            lock (Base)
                Params = Comando(CommandText, Convert.ToString(Params) == "" ? new object[0] : new[] { Params }).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin {0} {1}", usuario ?? "-", pDataIN[0]);
            string clave;
            if (Usuarios.TryGetValue(Convert.ToString(pDataIN[0]), out clave) && clave == Convert.ToString(pDataIN[1]))
            {
                usuario = (string)pDataIN[0];
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN.FirstOrDefault());
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma.FirstOrDefault());
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN.FirstOrDefault());
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN[0]);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN[0]);
            try
            {
                pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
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
    }
}
