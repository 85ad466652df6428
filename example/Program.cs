/*
 * Runs one session of KNmPiegt from the command line. It points the object at the server named by
 * the first two arguments and logs in with the other two, stopping if the login fails. It then
 * selects a company, creates and fills a table through SQL, adds two rows with AS_ApplyUpdates,
 * reads the table back with AS_GetRecords, prints the server date and disposes the object.
 */
using System;
using KNmPiegtBD;

// Does a COM client's part: example.exe <base address> <service name> <user> <password>
class Program
{
    static void Main(string[] args)
    {
        KNmPiegt servidor = new KNmPiegt();
        servidor.Set_Appserver(args[0], args[1]);

        object datos;
        string error;
        int ret = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
        Console.WriteLine("ProgramLogin: {0} {1}", ret, error);
        if (ret != 0)
            return;

        servidor.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: EMP01");

        ret = servidor.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS empleados (codigo TEXT, nombre TEXT)" }, out datos, out error);
        Console.WriteLine("EjecutarSQL CREATE: {0} {1}", ret, error);
        ret = servidor.EjecutarSQL(new object[] { "INSERT INTO empleados VALUES (?, ?)", "001", "Ana" }, out datos, out error);
        Console.WriteLine("EjecutarSQL INSERT: {0} {1}", ret, error);

        int errores;
        object owner = "";
        // The delta holds one row per line, with columns split by '|'. A MaxErrors of -1 sets no
        // limit, and DBNull coming back means every row went in.
        object fallos = servidor.AS_ApplyUpdates("empleados", "002|Luis\n003|Marta", -1, out errores, ref owner);
        Console.WriteLine("AS_ApplyUpdates: {0} errores, {1}", errores, fallos is DBNull ? "todo aplicado" : fallos);

        int filas;
        // DBNull stands for no query parameters, so the whole table comes back.
        object parametros = DBNull.Value;
        object registros = servidor.AS_GetRecords("empleados", -1, out filas, 0, null, ref parametros, ref owner);
        Console.WriteLine("AS_GetRecords: {0} filas\n{1}", filas, registros);

        Console.WriteLine("BuscarFechaServidor: {0}", servidor.BuscarFechaServidor());
        servidor.Dispose();
        Console.WriteLine("Dispose: hecho");
    }
}
