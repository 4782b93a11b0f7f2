/*
 * Carries a batch of database petitions plus session values from a web client and runs them as one
 * call. Callers fill petitions and sessions (add_session can copy an HTTP session's keys), then
 * call Execute. Execute picks the connection name from connectTo, lets session entries set the
 * user, password and machine name, turns each Petition into a DBRequest and hands them all to a
 * single DataHelper.Execute. Results come back as one ClientResponse per DB response, and errores,
 * serverName, databaseName and userName on this object are refreshed by the same call.
 */
using data.sql.v1.Core;
using data.sql.v1.DB;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace domain.client.Helper
{
    public partial class ClientRequest
    {
        [DataMember()]
        public string token = System.Guid.NewGuid().ToString();
        [DataMember()]
        public string connectTo = "SRVSQL";
        [DataMember()]
        public string connectToLogin = "C";
        [DataMember()]
        public List<Petition.ItemPetition> sessions = new List<Petition.ItemPetition>();
        [DataMember()]
        public List<Petition.ItemPetition> browser = new List<Petition.ItemPetition>();
        [DataMember()]
        public List<Petition> petitions = new List<Petition>();
        [IgnoreDataMember()]
        public string databaseName { get; set; }
        [IgnoreDataMember()]
        public string serverName { get; set; }
        [IgnoreDataMember()]
        public string userName { get; set; }
        [IgnoreDataMember()]
        public List<ClientResponse.ErrorClientResponse> errores = new List<ClientResponse.ErrorClientResponse>();
        /// <summary>
        /// Copies every key of an HTTP session into sessions, each with the key's current value and
        /// the default type.
        /// </summary>
        public void add_session(System.Web.HttpSessionStateBase _sessions) {
            foreach (var _item in _sessions) {
                add_session(new Petition.ItemPetition() { name = _item.ToString(),value = _sessions[_item.ToString()] });
            }
        }
        public void add_session(Petition.ItemPetition _item)
        {
            if (sessions != null) { sessions.Add(_item); }
        }
        /// <summary>
        /// Entries with an empty name are dropped; kept entries get type "value".
        /// </summary>
        public void add_session(string _name= "",object _value = null)
        {
            if (_name.Length != 0)
            {
                add_session(new Petition.ItemPetition() { name = _name, value = _value, type = "value" });
            }
        }
        public List<ClientResponse> Execute()
        {

            List<ClientResponse> clientResponse = new List<ClientResponse>();
            List<data.sql.v1.DB.DBResponse> dbResponses = new List<data.sql.v1.DB.DBResponse>();
            // The user name starts at this placeholder and keeps it unless a SESSION_ID entry
            // overrides it below.
            var dataSQL = new DataHelper { UserNameSession = "<<Por Defecto>>" };
            var settings_db = new data.sql.v1.Core.DataConfig.Server("");
            if (connectTo != null && connectTo.Length != 0) {
                settings_db.name_connectionStrings = connectTo;
            }
            if (this.sessions != null)
            {
                // A later entry with the same name wins, since each match overwrites. These casts
                // run before the try, so a non-string value throws to the caller instead of
                // landing in errores.
                foreach (var itemSession in this.sessions)
                {
                    if (itemSession.name == "SESSION_ID") { dataSQL.UserNameSession = (string)itemSession.value; }
                    if (itemSession.name == "SESSION_PWD") { dataSQL.UserPwdSession = (string)itemSession.value; }
                    if (itemSession.name == "SESSION_MACHINE_ID") { settings_db._machineName = (string)itemSession.value; }
                }
            }
            this.errores = new List<ClientResponse.ErrorClientResponse>();
            // An exception while building requests or during the call is recorded with origin "CL"
            // and no token; dbResponses then stays empty, so Execute returns an empty list.
            try
            {
                foreach (var petition in this.petitions)
                {
                    var dBRequest = new data.sql.v1.DB.DBRequest();
                    dBRequest.token = petition.token;
                    dBRequest.table = petition.table;
                    dBRequest.type = petition.type;
                    dBRequest.condition = petition.condition;
                    dBRequest.transaction = petition.transaction;                    
                    dBRequest.UserNameSession = dataSQL.UserNameSession;
                    dBRequest.UserPwdSession = dataSQL.UserPwdSession;
                    foreach (Petition.ItemPetition item in petition.items)
                    {
                        data.sql.v1.DB.DBRequest.ItemDBAction itemDBAction = new data.sql.v1.DB.DBRequest.ItemDBAction();
                        // A default ItemPetition carries an ItemAction with an empty name, so only
                        // items with a named action pass its name and args along; the rest get an
                        // empty ItemDBAction.
                        if (item.action != null && item.action.name.Length != 0)
                        {
                            itemDBAction.name = item.action.name;
                            foreach (var arg in item.action.args)
                            {
                                itemDBAction.args.Add(new data.sql.v1.DB.DBRequest.ItemDBRequest() { name = arg.name, value = arg.value, type = arg.type });
                            }
                        }
                        dBRequest.add_item(item.name, item.value,item.type, itemDBAction);
                    }
                    if (petition.filters != null) {
                        foreach (var filter in petition.filters) {
                            dBRequest.add_filter(filter.name, filter.value, filter.type);
                        }
                    }
                    dataSQL.dBRequests.Add(dBRequest);
                }
                // All petitions go out in one call, in list order.
                dbResponses = dataSQL.Execute(settings_db);
            }
            catch (Exception e)
            {
                this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "CL",message=e.Message, type = "DB", token=""});
            }
            // Errors from the helper itself get no token, since they belong to no single request.
            foreach (var _msg in dataSQL.Errors) { this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = _msg, type = "DB",token="" }); }
            foreach (var dbResponse in dbResponses) {
                var _err = new List<ClientResponse.ErrorClientResponse>();
                // Each DB error is stored twice: in this response's own errors, and in errores
                // tagged with the response token.
                foreach (var _msg in dbResponse.Errors) {
                    _err.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = _msg, type = "DB", token=dbResponse.token });
                    this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = _msg, type = "DB", token=dbResponse.token });
                }
                var _tmpClientResponse = new ClientResponse() { token = dbResponse.token, startTime = dbResponse.startTime, endTime = dbResponse.endTime,result = dbResponse.result, rows = dbResponse.result.rows, cols = dbResponse.result.cols, rowsCount = dbResponse.result.rowsCount, errors = _err,serverName=dataSQL.ServerName,databaseName = dataSQL.DatabaseName,userName = dataSQL.UserName};
                // Request items are echoed back under their originalName.
                foreach (var item in dbResponse.requestOrigin.items)
                {
                    _tmpClientResponse.items.Add(new Petition.ItemPetition() { name = item.originalName, value = item.value });
                }
                clientResponse.Add(_tmpClientResponse);
            }
            // Copied after the loop, so the request object reports the helper's server, database
            // and user even when no response came back.
            this.serverName = dataSQL.ServerName;
            this.databaseName = dataSQL.DatabaseName;
            this.userName = dataSQL.UserName;
            return clientResponse;
        }
    }
}
