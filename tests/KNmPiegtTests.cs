using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPiegtBD;
using Xunit;

// Each test drives KNmPiegt as a COM client does, against the stand-in server started in-process.
public class KNmPiegtTests : IDisposable
{
    /// <summary>
    /// Static, so the port is picked once and every host in the process listens at the same
    /// address, which lets a client created before Reiniciar reach the new host.
    /// </summary>
    static readonly string Direccion = "net.tcp://localhost:" + PuertoLibre() + "/";
    /// <summary>
    /// xUnit builds one instance of the class per test, so each test starts a host here and Dispose
    /// closes it. Each start also resets the server's user list to ana=clave.
    /// </summary>
    ServiceHost host = Iniciar();
    /// <summary>
    /// Passed by ref to the AS_ calls, and the tests check that it comes back unchanged as "".
    /// </summary>
    object owner = "";

    static int PuertoLibre()
    {
        // Port 0 lets the system choose an unused port. The port is read back and the listener
        // released so that the host can bind to it.
        TcpListener oyente = new TcpListener(IPAddress.Loopback, 0);
        oyente.Start();
        int puerto = ((IPEndPoint)oyente.LocalEndpoint).Port;
        oyente.Stop();
        return puerto;
    }

    static ServiceHost Iniciar()
    {
        return AppServer.Servidor.Iniciar(Direccion, "KNmPiegtWCF", new[] { "ana=clave" });
    }

    void Reiniciar()
    {
        host.Close();
        host = Iniciar();
    }

    public void Dispose()
    {
        host.Close();
    }

    static KNmPiegt Conectado()
    {
        KNmPiegt k = new KNmPiegt();
        k.Set_Appserver(Direccion, "KNmPiegtWCF");
        object datos;
        string error;
        // The assert sits in the helper so that a failed login fails the calling test before it
        // does anything else.
        Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        return k;
    }

    // A table of its own for each test: the database is shared by every session.
    static void Tabla(KNmPiegt k, string nombre)
    {
        object datos;
        string error;
        // The primary key on codigo makes the repeated codes in the AS_ApplyUpdates test fail with
        // a UNIQUE error.
        Assert.Equal(0, k.EjecutarSQL(new object[] { "CREATE TABLE " + nombre + " (codigo TEXT PRIMARY KEY, nombre TEXT)" }, out datos, out error));
        // Four positional parameters fill two rows. The tests read these back as "1|Ana" and
        // "2|Luis", with the columns joined by '|'.
        Assert.Equal(0, k.EjecutarSQL(new object[] { "INSERT INTO " + nombre + " VALUES (?, ?), (?, ?)", "1", "Ana", "2", "Luis" }, out datos, out error));
    }

    [Fact]
    public void ProgramLoginRechazaLaClaveErradaYAceptaLaCorrecta()
    {
        KNmPiegt k = new KNmPiegt();
        k.Set_Appserver(Direccion, "KNmPiegtWCF");
        object datos;
        string error;
        Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "otra" }, out datos, out error));
        Assert.Equal("Usuario o clave no válidos", error);
        Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        Assert.Equal(new object[] { "ana" }, datos);
        Assert.Equal("", error);
    }

    [Fact]
    public void AsignaEmpresaSeVeEnGenericYDBNullViajaComoCadenaVacia()
    {
        KNmPiegt k = Conectado();
        k.AsignaEmpresa(new object[] { "EMP01" });
        object datos;
        // The server returns the input's length, 2, and puts the session's user and company ahead
        // of the input.
        Assert.Equal(2, k.Generic(new object[] { "a", 7 }, out datos));
        Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, datos);
        // The DBNull input reaches the server as one empty string, so it answers 1 and appends "".
        Assert.Equal(1, k.Generic(DBNull.Value, out datos));
        Assert.Equal(new object[] { "ana", "EMP01", "" }, datos);
    }

    [Fact]
    public void BuscarFechaServidorDevuelveLaFechaDelServidor()
    {
        DateTime antes = DateTime.Now;
        DateTime fecha = Conectado().BuscarFechaServidor();
        // This works only because the server runs on the same machine and clock as the test.
        Assert.InRange(fecha, antes, DateTime.Now);
    }

    [Fact]
    public void ActualizarSalidasLlegaAlServidor()
    {
        // There is no assertion; the test passes as long as the call raises no COMException.
        Conectado().ActualizarSalidas("NM001");
    }

    [Fact]
    public void BuscarPathProgramaArregloDaUnaRutaPorPrograma()
    {
        object rutas;
        Conectado().BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "U", "ana", out rutas);
        Assert.Equal(new object[] { "NM001.exe /p", "NM002.exe /p" }, rutas);
    }

    [Fact]
    public void GenerarRMTDevuelveElNumeroDeElementos()
    {
        Assert.Equal(3, Conectado().GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQLDevuelveFilasYElErrorDelSQL()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "sql");
        object datos;
        string error;
        // Values after the SQL text are bound to its '?' marks in order.
        Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT * FROM sql WHERE codigo = ?", "2" }, out datos, out error));
        Assert.Equal(new object[] { "2|Luis" }, datos);
        // The SQLite error text comes back in error, with a return of 1 rather than an exception.
        Assert.Equal(1, k.EjecutarSQL(new object[] { "SELEC mal" }, out datos, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void AS_GetProviderNamesListaLasTablas()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "proveedores");
        // Contains rather than Equal, because tables from the other tests share the database.
        Assert.Contains("proveedores", ((string)k.AS_GetProviderNames()).Split(','));
    }

    [Fact]
    public void AS_GetRecordsAceptaParamsDBNullValorYArreglo()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "registros");
        int filas;
        object parametros = DBNull.Value;
        // Count -1 takes every row, and the DBNull parameter comes back as "".
        Assert.Equal("1|Ana\n2|Luis", k.AS_GetRecords("registros", -1, out filas, 0, null, ref parametros, ref owner));
        Assert.Equal(2, filas);
        Assert.Equal("", parametros);
        parametros = "2";
        // A single value stands in for a one-element parameter list.
        Assert.Equal("2|Luis", k.AS_GetRecords("registros", 1, out filas, 0, "SELECT * FROM registros WHERE codigo = ?", ref parametros, ref owner));
        Assert.Equal(1, filas);
        parametros = new object[] { "1", "2" };
        // Both codes match, but a Count of 1 keeps only the first row. In the same way filas
        // reports the rows returned, not the rows matched.
        Assert.Equal("1|Ana", k.AS_GetRecords("registros", 1, out filas, 0, "SELECT * FROM registros WHERE codigo IN (?, ?)", ref parametros, ref owner));
        Assert.Equal(1, filas);
        Assert.Equal("", parametros);
    }

    [Fact]
    public void AS_RowRequestAS_DataRequestYAS_GetParams()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "filas");
        // The key is compared with the first column of each row.
        Assert.Equal("2|Luis", k.AS_RowRequest("filas", "2", 0, ref owner));
        // No row has code 9, so the server's FirstOrDefault gives null.
        Assert.Null(k.AS_RowRequest("filas", "9", 0, ref owner));
        Assert.Equal("1|Ana\n2|Luis", k.AS_DataRequest("filas", new object[] { "1", "2" }));
        // DBNull as the key list matches no row, and joining no rows gives "".
        Assert.Equal("", k.AS_DataRequest("filas", DBNull.Value));
        Assert.Equal("codigo|nombre", k.AS_GetParams("filas", ref owner));
        Assert.Equal("", owner);
    }

    [Fact]
    public void AS_ApplyUpdatesDevuelveDBNullOLosFallos()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "cambios");
        int errores;
        // The server returns null when nothing failed, and the client hands that back as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("cambios", "3|Marta\n4|Juan", -1, out errores, ref owner));
        Assert.Equal(0, errores);
        // With MaxErrors 0, the first duplicate (code 1) raises ErrorCount to 1, which exceeds 0,
        // so the loop stops. "2|Otra" and "5|Eva" are never tried, as the read below confirms.
        object fallos = k.AS_ApplyUpdates("cambios", "1|Otra\n2|Otra\n5|Eva", 0, out errores, ref owner);
        Assert.Equal(1, errores);
        Assert.Contains("UNIQUE", (string)fallos);
        object parametros = DBNull.Value;
        int filas;
        Assert.Equal("1|Ana\n2|Luis\n3|Marta\n4|Juan", k.AS_GetRecords("cambios", -1, out filas, 0, null, ref parametros, ref owner));
    }

    [Fact]
    public void AS_ExecuteDevuelveLasFilasCambiadas()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "ejecutar");
        object parametros = "1";
        // The one parameter is bound to '?', the DELETE removes one row, and the changed-row count
        // replaces parametros.
        k.AS_Execute("ejecutar", "DELETE FROM ejecutar WHERE codigo = ?", ref parametros, ref owner);
        Assert.Equal(1, parametros);
        parametros = "";
        // An empty string sends no parameters. The UPDATE touches the one row left after the
        // delete, so 1 comes back.
        k.AS_Execute("ejecutar", "UPDATE ejecutar SET nombre = 'X'", ref parametros, ref owner);
        Assert.Equal(1, parametros);
    }

    [Fact]
    public void UnFalloDelServidorLlegaComoCOMExceptionConSuMensaje()
    {
        KNmPiegt k = new KNmPiegt();
        k.Set_Appserver(Direccion, "KNmPiegtWCF");
        // The server faults because no login was made, and the fault's message survives as the
        // COMException message.
        Assert.Equal("Debe iniciar sesión", Assert.Throws<COMException>(() => k.AS_GetProviderNames()).Message);
    }

    [Fact]
    public void EntradasQueNoSonArreglo()
    {
        KNmPiegt k = Conectado();
        object datos;
        string error;
        // Non-array inputs fail differently by method: ProgramLogin and GenerarRMT throw
        // COMException, while Generic and AS_DataRequest throw InvalidCastException.
        Assert.Throws<COMException>(() => k.ProgramLogin("ana", out datos, out error));
        Assert.Throws<InvalidCastException>(() => k.Generic("a", out datos));
        Assert.Throws<InvalidCastException>(() => k.AS_DataRequest("x", "1"));
        Assert.Throws<COMException>(() => k.GenerarRMT("a"));
    }

    [Fact]
    public void TrasReiniciarElServidorReconectaYVuelveAIniciarSesion()
    {
        KNmPiegt k = Conectado();
        Tabla(k, "reconexion");
        object parametros = DBNull.Value, datos;
        int filas;
        string error;
        // Each restart wipes the server-side login, so each of these three calls succeeds only by
        // reconnecting and logging in again. The table survives because the database is static.
        Reiniciar();
        Assert.Equal("1|Ana\n2|Luis", k.AS_GetRecords("reconexion", -1, out filas, 0, null, ref parametros, ref owner));
        Reiniciar();
        Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("reconexion", "3|Marta", -1, out filas, ref owner));
        Reiniciar();
        Assert.Equal(0, k.EjecutarSQL(new object[] { "SELECT * FROM reconexion" }, out datos, out error));
        // Three rows: the two from Tabla plus 3|Marta, which was added after the second restart.
        Assert.Equal(3, ((object[])datos).Length);
    }

    // Mono reports the connection that the restart dropped as a TimeoutException (.NET Framework as a
    // CommunicationException), so every call that does not reconnect on a timeout reports an expired session.
    [Fact]
    public void TrasReiniciarElServidorLasDemasLlamadasInformanSesionVencida()
    {
        // Initialized because AS_Execute passes it by ref, and the same variable also serves as
        // the out target.
        object datos = "";
        Action<KNmPiegt>[] llamadas =
        {
            k => k.Generic(new object[0], out datos),
            k => k.AS_Execute("x", "SELECT 1", ref datos, ref owner),
            k => k.AS_DataRequest("x", new object[0]),
            k => k.AS_GetProviderNames(),
            k => k.AS_GetParams("x", ref owner),
            k => k.AS_RowRequest("x", "1", 0, ref owner),
            k => k.BuscarFechaServidor(),
            k => k.ActualizarSalidas("NM001"),
            k => k.BuscarPathProgramaArreglo(new object[0], "", "", "", out datos),
            k => k.GenerarRMT(new object[0]),
            k => k.AsignaEmpresa(new object[0]),
        };
        foreach (Action<KNmPiegt> llamada in llamadas)
        {
            // A fresh logged-in client for each call, so every call meets a session that was live
            // before the restart.
            KNmPiegt k = Conectado();
            Reiniciar();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => llamada(k)).Message);
        }
    }

    [Fact]
    public void DisposeCierraElCanal()
    {
        KNmPiegt k = Conectado();
        k.Dispose();
        // The client reports the disposed channel as a COMException whose message names
        // ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message);
    }
}
