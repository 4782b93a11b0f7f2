/*
 * Runs one job end to end inside a simulated web request. It stores the file named by the first
 * argument as a new W_ARCHIVO row under a fresh code, prints the insert's row count and errors,
 * and reads the row back by that code, listing the rows of an .xlsx sheet. Last, it writes the
 * appToken cookie and prints it from the response.
 */
using System;
using System.IO;
using domain.client;
using domain.client.Helper;

// Stores a file in W_ARCHIVO, reads it back and writes the appToken cookie.
// Usage: mono example/bin/Debug/net48/example.exe FILE
public static class Program
{
    public static void Main(string[] args)
    {
        var context = Host.NewRequest();
        context.Session["SESSION_ID"] = Environment.UserName;
        string code = Guid.NewGuid().ToString("N");
        var petition = new ClientRequest.Petition() { type = 1, table = "W_ARCHIVO" };
        petition.add_item("C_ARCHIVO", code);
        petition.add_item("NOMBRE_ARCHIVO", Path.GetFileName(args[0]));
        petition.add_item("ARCHIVO", File.ReadAllBytes(args[0]));
        var request = new ClientRequest() { petitions = { petition } };
        var response = request.Execute();
        // Execute can give no responses, as when the connection fails, so index 0 is read only
        // when one exists.
        Console.WriteLine("rowsCount: {0}", response.Count == 0 ? 0 : response[0].rowsCount);
        foreach (var error in request.errores) { Console.WriteLine("error: {0} {1}", error.origin, error.message); }

        var file = Utils.GetFileFromBD(code);
        Console.WriteLine("archivo: {0}, {1} bytes", file.nombre_archivo, file.archivo_byte.Length);
        if (args[0].EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var row in Utils.ReadExcelFromDB(code)) { Console.WriteLine(string.Join(", ", row)); }
        }

        Utils.SetValueOfCookieBase();
        Console.WriteLine("cookie: {0}={1}", context.Response.Cookies["appToken"].Name, context.Response.Cookies["appToken"].Value);
    }
}
