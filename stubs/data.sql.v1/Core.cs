// Stand-in for the data library data.sql.v1, which no registry serves: the members that domain.client
// calls, run for real on the database that a connectionStrings entry names, through System.Data.Common
// (the provider that the entry's providerName registers: SQL Server where a host has it, MariaDB here).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using data.sql.v1.DB;

namespace data.sql.v1.Core
{
    public class DataConfig
    {
        public class Server
        {
            public string name_connectionStrings = "";
            public string _machineName = "";
            public Server(string _name_connectionStrings) { name_connectionStrings = _name_connectionStrings; }
        }
    }

    public class DataHelper
    {
        public string UserNameSession = "";
        public string UserPwdSession = "";
        public List<DBRequest> dBRequests = new List<DBRequest>();
        public List<string> Errors = new List<string>();
        public string ServerName = "";
        public string DatabaseName = "";
        public string UserName = "";

        // One connection for the whole batch; each request gives one response, in order.
        public List<DBResponse> Execute(DataConfig.Server server)
        {
            var responses = new List<DBResponse>();
            var settings = ConfigurationManager.ConnectionStrings[server.name_connectionStrings];
            if (settings == null)
            {
                Errors.Add("No existe la cadena de conexión '" + server.name_connectionStrings + "'.");
                return responses;
            }
            try
            {
                var factory = DbProviderFactories.GetFactory(settings.ProviderName);
                var builder = factory.CreateConnectionStringBuilder();
                builder.ConnectionString = settings.ConnectionString;
                if (!string.IsNullOrEmpty(UserPwdSession) && UserNameSession != "<<Por Defecto>>")
                {
                    builder["User ID"] = UserNameSession;
                    builder["Password"] = UserPwdSession;
                }
                using (var connection = factory.CreateConnection())
                {
                    connection.ConnectionString = builder.ConnectionString;
                    connection.Open();
                    ServerName = connection.DataSource;
                    DatabaseName = connection.Database;
                    UserName = builder["User ID"] + "";
                    foreach (var request in dBRequests) { responses.Add(Run(connection, request)); }
                }
            }
            catch (Exception e)
            {
                Errors.Add(e.Message);
            }
            return responses;
        }

        private static DBResponse Run(DbConnection connection, DBRequest request)
        {
            var response = new DBResponse() { token = request.token, requestOrigin = request };
            DbTransaction transaction = null;
            try
            {
                if (request.transaction) { transaction = connection.BeginTransaction(); }
                foreach (var item in request.items)
                {
                    if (item.action != null && item.action.name.Length != 0)
                    {
                        item.value = Command(connection, transaction, item.action.name, item.action.args, CommandType.StoredProcedure).ExecuteScalar();
                    }
                }
                var script = request.items.Find(i => i.originalName == "script");
                var values = request.items.FindAll(i => i != script);
                DbCommand command;
                if (request.sql != null) { command = Command(connection, transaction, request.sql, values, CommandType.Text); }
                else if (script != null) { command = Command(connection, transaction, script.value + "", values, CommandType.StoredProcedure); }
                else { command = Statement(connection, transaction, request, values); }
                using (var reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++) { response.result.cols[reader.GetName(i)] = reader.GetFieldType(i).Name; }
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++) { row[reader.GetName(i)] = reader.GetValue(i); }
                        response.result.rows.Add(row);
                    }
                    response.result.rowsCount = reader.FieldCount != 0 ? response.result.rows.Count : reader.RecordsAffected;
                }
                if (transaction != null) { transaction.Commit(); }
            }
            catch (Exception e)
            {
                if (transaction != null) { transaction.Rollback(); }
                response.Errors.Add(e.Message);
            }
            response.endTime = DateTime.Now;
            return response;
        }

        // type: 0 select, 1 insert, 2 update, 3 delete; the WHERE is the condition and each filter, ANDed.
        private static DbCommand Statement(DbConnection connection, DbTransaction transaction, DBRequest request, List<DBRequest.ItemDBRequest> values)
        {
            var command = Command(connection, transaction, "", values, CommandType.Text);
            var names = values.ConvertAll(i => i.name);
            var where = new List<string>();
            if (request.condition != null && request.condition.Length != 0) { where.Add("(" + request.condition + ")"); }
            for (int i = 0; i < request.filters.Count; i++)
            {
                where.Add(request.filters[i].name + " = @filtro_" + i);
                AddParameter(command, "filtro_" + i, request.filters[i].value);
            }
            switch (request.type)
            {
                case 0: command.CommandText = "SELECT * FROM " + request.table; break;
                case 1: command.CommandText = "INSERT INTO " + request.table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", names.ConvertAll(n => "@" + n)) + ")"; return command;
                case 2: command.CommandText = "UPDATE " + request.table + " SET " + string.Join(", ", names.ConvertAll(n => n + " = @" + n)); break;
                case 3: command.CommandText = "DELETE FROM " + request.table; break;
                default: throw new Exception("Tipo de petición no válido: " + request.type);
            }
            if (where.Count != 0) { command.CommandText += " WHERE " + string.Join(" AND ", where); }
            return command;
        }

        private static DbCommand Command(DbConnection connection, DbTransaction transaction, string text, List<DBRequest.ItemDBRequest> values, CommandType commandType)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = text;
            command.CommandType = commandType;
            foreach (var item in values) { AddParameter(command, item.name, item.value); }
            return command;
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }

    public class DataSQL
    {
        private readonly DataConfig.Server server;
        public DataSQL(DataConfig.Server _server) { server = _server; }
        // Runs the SQL text as given; answers like a select.
        public DBResponse RunQuery(string query)
        {
            var helper = new DataHelper();
            helper.dBRequests.Add(new DBRequest() { sql = query });
            var responses = helper.Execute(server);
            if (responses.Count != 0) { return responses[0]; }
            var response = new DBResponse() { endTime = DateTime.Now };
            response.Errors.AddRange(helper.Errors);
            return response;
        }
    }

    public class DataUtils
    {
        public class FileDB
        {
            public byte[] content;
        }
        public static FileDB DownloadFile(string code, string name_connectionStrings, string table)
        {
            var request = new DBRequest() { table = table };
            request.add_filter("C_ARCHIVO", code, "value");
            var helper = new DataHelper();
            helper.dBRequests.Add(request);
            var file = new FileDB();
            foreach (var response in helper.Execute(new DataConfig.Server(name_connectionStrings)))
            {
                if (response.result.rows.Count != 0) { file.content = response.result.rows[0]["ARCHIVO"] as byte[]; }
            }
            return file;
        }
    }
}
