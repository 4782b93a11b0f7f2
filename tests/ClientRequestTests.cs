/*
 * Tests ClientRequest and Utils.GetQueryData against the live database of the SRVSQL connection,
 * on a table T_PRUEBA and two procedures that the static constructor recreates once per run. Each
 * test builds petitions with Petition, runs them with Run, which fails the test on any request
 * error, and checks the responses or reads rows back through Ids. Each test keeps to its own IDs
 * (1, 10 to 12, 20 to 21, 101), so the conditions it reads back with match only its own rows in
 * the shared table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using data.sql.v1.Core;
using domain.client;
using domain.client.Helper;
using Xunit;

public class ClientRequestTests
{
    /// <summary>
    /// Runs once, before the first test; the SQL is in MariaDB/MySQL syntax. P_SIGUIENTE gives the
    /// larger of its argument and the highest ID, plus one: with every ID below 100 and desde = 100
    /// it gives 101.
    /// </summary>
    static ClientRequestTests()
    {
        // Must come first: per Host, web.config, which holds the SRVSQL entry, is read only in an
        // AppDomain set up as a hosted web app.
        Host.NewRequest();
        var sql = new DataSQL(new DataConfig.Server("SRVSQL"));
        foreach (var query in new[] {
            "DROP TABLE IF EXISTS T_PRUEBA",
            "CREATE TABLE T_PRUEBA (ID INT PRIMARY KEY, NOMBRE VARCHAR(50), GRUPO VARCHAR(10))",
            "DROP PROCEDURE IF EXISTS P_SIGUIENTE",
            "CREATE PROCEDURE P_SIGUIENTE(IN desde INT) SELECT GREATEST(desde, COALESCE(MAX(ID), 0)) + 1 FROM T_PRUEBA",
            "DROP PROCEDURE IF EXISTS P_GRUPO",
            "CREATE PROCEDURE P_GRUPO(IN grupo VARCHAR(10)) SELECT ID, NOMBRE FROM T_PRUEBA WHERE T_PRUEBA.GRUPO = grupo ORDER BY ID" })
        {
            // A failed statement makes the class setup throw, so every test in the class fails.
            Assert.Empty(sql.RunQuery(query).Errors);
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each one starts with a fresh request and an
    /// empty session.
    /// </summary>
    public ClientRequestTests() { Host.NewRequest(); }

    /// <summary>
    /// items alternate name and value; an odd count throws on the missing value, and a name that is
    /// not a string throws on the cast.
    /// </summary>
    private static ClientRequest.Petition Petition(int type, string condition = "", params object[] items)
    {
        var petition = new ClientRequest.Petition() { type = type, table = "T_PRUEBA", condition = condition };
        for (int i = 0; i < items.Length; i += 2) { petition.add_item((string)items[i], items[i + 1]); }
        return petition;
    }

    /// <summary>
    /// Gives one response per petition, in order, and fails the test on any request-level error, so
    /// it suits only petitions expected to succeed.
    /// </summary>
    private static List<ClientResponse> Run(params ClientRequest.Petition[] petitions)
    {
        var request = new ClientRequest();
        request.petitions.AddRange(petitions);
        var responses = request.Execute();
        Assert.Empty(request.errores);
        return responses;
    }

    /// <summary>
    /// IDs of the rows that the condition selects, in the order the database returns them.
    /// </summary>
    private static List<object> Ids(string condition)
    {
        return Run(Petition(0, condition))[0].rows.Select(r => r["ID"]).ToList();
    }

    [Fact]
    public void Execute_InsertsAndSelectsInOneBatch()
    {
        var insert = Petition(1, "", "ID", 1, "NOMBRE", "Ana", "GRUPO", "A");
        insert.transaction = true;
        var select = Petition(0);
        // The filter is ANDed into the select's WHERE as ID = 1; the select runs after the insert
        // in the same batch, so it sees the new row.
        select.filters.Add(new ClientRequest.Petition.GridConfig.ItemGridConfig() { name = "ID", value = 1 });
        var responses = Run(insert, select);
        // For the insert the count is the rows affected, 1; for the select it is the rows read.
        Assert.Equal(1, responses[0].rowsCount);
        // The response carries the petition's items back, names and values in the order they were
        // added.
        Assert.Equal(new object[] { "ID", 1, "NOMBRE", "Ana", "GRUPO", "A" }, responses[0].items.SelectMany(i => new[] { i.name, i.value }));
        var row = Assert.Single(responses[1].rows);
        Assert.Equal("Ana", row["NOMBRE"]);
        Assert.Equal(1, responses[1].rowsCount);
        Assert.Equal(new[] { "ID", "NOMBRE", "GRUPO" }, responses[1].cols.Keys);
        // The expected values are the server, database and user that the SRVSQL connection
        // reports.
        Assert.Equal(new[] { "localhost", "dbo", "app" }, new[] { responses[1].serverName, responses[1].databaseName, responses[1].userName });
        Assert.Equal(new object[] { 1 }, Ids("ID = 1"));
    }

    [Fact]
    public void Execute_UpdatesAndDeletesWhereTheConditionAndTheFiltersHold()
    {
        Run(Petition(1, "", "ID", 10, "GRUPO", "U"), Petition(1, "", "ID", 11, "GRUPO", "U"), Petition(1, "", "ID", 12, "GRUPO", "V"));
        // Of IDs 10, 11 and 12, ID > 10 keeps 11 and 12 and the filter GRUPO = 'U' keeps only 11,
        // so one row changes.
        var update = Petition(2, "ID > 10", "NOMBRE", "cambiado");
        update.filters.Add(new ClientRequest.Petition.GridConfig.ItemGridConfig() { name = "GRUPO", value = "U" });
        Assert.Equal(1, Run(update)[0].rowsCount);
        Assert.Equal(new object[] { 11 }, Ids("NOMBRE = 'cambiado'"));
        // ID BETWEEN 10 AND 19 together with GRUPO = 'V' matches only 12, which leaves 10 and 11.
        var delete = Petition(3, "ID BETWEEN 10 AND 19");
        delete.filters.Add(new ClientRequest.Petition.GridConfig.ItemGridConfig() { name = "GRUPO", value = "V" });
        Assert.Equal(1, Run(delete)[0].rowsCount);
        Assert.Equal(new object[] { 10, 11 }, Ids("ID BETWEEN 10 AND 19"));
    }

    [Fact]
    public void Execute_ReportsAFailingPetitionWithItsToken_AndRunsTheNext()
    {
        // Type defaults to 0, a select, here on a table that doesn't exist; the error names the
        // table and carries this petition's token, and the second petition still runs.
        var missing = new ClientRequest.Petition() { table = "T_NO_EXISTE" };
        var request = new ClientRequest() { petitions = { missing, Petition(0) } };
        var responses = request.Execute();
        var error = Assert.Single(request.errores);
        Assert.Equal(missing.token, error.token);
        Assert.Contains("T_NO_EXISTE", error.message);
        Assert.Single(responses[0].errors);
        Assert.Empty(responses[1].errors);
    }

    [Fact]
    public void Execute_WithAWrongSessionPassword_GivesADatabaseError()
    {
        var session = HttpContext.Current.Session;
        session["SESSION_ID"] = "app";
        // With a session password set, the connection logs in as the session user; a wrong
        // password fails the connection itself, so Execute gives no responses and one error from
        // origin DB.
        session["SESSION_PWD"] = "no es la clave";
        var request = new ClientRequest() { petitions = { Petition(0) } };
        request.add_session(new HttpSessionStateWrapper(session));
        Assert.Empty(request.Execute());
        Assert.Equal("DB", Assert.Single(request.errores).origin);
    }

    [Fact]
    public void Execute_TakesAnItemValueFromItsAction()
    {
        var insert = Petition(1, "", "NOMBRE", "por accion");
        // ID starts as null; before the insert, its action runs P_SIGUIENTE with desde = 100, and
        // the scalar result, 101, becomes the value inserted.
        insert.add_item("ID", null, "value", new ClientRequest.Petition.ItemAction() { name = "P_SIGUIENTE",
            args = { new ClientRequest.Petition.ItemPetition() { name = "desde", value = 100 } } });
        var id = Run(insert)[0].items.Single(i => i.name == "ID").value;
        // The scalar's numeric type comes from the provider, so it is compared as a long.
        Assert.Equal(101L, Convert.ToInt64(id));
        Assert.Equal(new object[] { 101 }, Ids("NOMBRE = 'por accion'"));
    }

    [Fact]
    public void GetQueryData_RunsTheNamedQuery_AndGivesNoRowsForAnUnknownOne()
    {
        Run(Petition(1, "", "ID", 20, "NOMBRE", "Eva", "GRUPO", "Q"), Petition(1, "", "ID", 21, "NOMBRE", "Luz", "GRUPO", "Q"));
        // P_GRUPO orders by ID, so Eva (20) comes before Luz (21).
        var rows = Utils.GetQueryData("P_GRUPO", new Dictionary<string, object>() { { "grupo", "Q" } });
        Assert.Equal(new object[] { "Eva", "Luz" }, rows.Select(r => r["NOMBRE"]));
        // An unknown procedure gives an empty list, not an exception.
        Assert.Empty(Utils.GetQueryData("P_NO_EXISTE"));
    }
}
