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
        public void add_session(System.Web.HttpSessionStateBase _sessions) {
            foreach (var _item in _sessions) {
                add_session(new Petition.ItemPetition() { name = _item.ToString(),value = _sessions[_item.ToString()] });
            }
        }
        public void add_session(Petition.ItemPetition _item)
        {
            if (sessions != null) { sessions.Add(_item); }
        }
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
            var dataSQL = new DataHelper { UserNameSession = "<<Por Defecto>>" };
            var settings_db = new data.sql.v1.Core.DataConfig.Server("");
            if (connectTo != null && connectTo.Length != 0) {
                settings_db.name_connectionStrings = connectTo;
            }
            if (this.sessions != null)
            {
                foreach (var itemSession in this.sessions)
                {
                    if (itemSession.name == "SESSION_ID") { dataSQL.UserNameSession = (string)itemSession.value; }
                    if (itemSession.name == "SESSION_PWD") { dataSQL.UserPwdSession = (string)itemSession.value; }
                    if (itemSession.name == "SESSION_MACHINE_ID") { settings_db._machineName = (string)itemSession.value; }
                }
            }
            this.errores = new List<ClientResponse.ErrorClientResponse>();
            try
            {
                foreach (var it in this.petitions)
                {
                    var dBRequest = new data.sql.v1.DB.DBRequest();
                    dBRequest.token = it.token;
                    dBRequest.table = it.table;
                    dBRequest.type = it.type;
                    dBRequest.condition = it.condition;
                    dBRequest.transaction = it.transaction;                    
                    dBRequest.UserNameSession = dataSQL.UserNameSession;
                    dBRequest.UserPwdSession = dataSQL.UserPwdSession;
                    foreach (Petition.ItemPetition ip in it.items)
                    {
                        data.sql.v1.DB.DBRequest.ItemDBAction itemDBAction = new data.sql.v1.DB.DBRequest.ItemDBAction();
                        if (ip.action != null && ip.action.name.Length != 0)
                        {
                            itemDBAction.name = ip.action.name;
                            foreach (var eip in ip.action.args)
                            {
                                itemDBAction.args.Add(new data.sql.v1.DB.DBRequest.ItemDBRequest() { name = eip.name, value = eip.value, type = eip.type });
                            }
                        }
                        dBRequest.add_item(ip.name, ip.value,ip.type, itemDBAction);
                    }
                    if (it.filters != null) {
                        foreach (var it_grid in it.filters) {
                            dBRequest.add_filter(it_grid.name, it_grid.value, it_grid.type);
                        }
                    }
                    dataSQL.dBRequests.Add(dBRequest);
                }
                dbResponses = dataSQL.Execute(settings_db);
            }
            catch (Exception e)
            {
                this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "CL",message=e.Message, type = "DB", token=""});
            }
            foreach (var e in dataSQL.Errors) { this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = e, type = "DB",token="" }); }
            foreach (var rerquest in dbResponses) {
                var _err = new List<ClientResponse.ErrorClientResponse>();
                var _tmpClientResponse = new ClientResponse();
                foreach (var _msg in rerquest.Errors) {
                    _err.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = _msg, type = "DB", token=rerquest.token });
                    this.errores.Add(new ClientResponse.ErrorClientResponse() { origin = "DB", message = _msg, type = "DB", token=rerquest.token });
                }
                _tmpClientResponse = new ClientResponse() { token = rerquest.token, startTime = rerquest.startTime, endTime = rerquest.endTime,result = rerquest.result, rows = rerquest.result.rows, cols = rerquest.result.cols, rowsCount = rerquest.result.rowsCount, errors = _err,serverName=dataSQL.ServerName,databaseName = dataSQL.DatabaseName,userName = dataSQL.UserName};
                foreach (var ipd in rerquest.requestOrigin.items)
                {
                    _tmpClientResponse.items.Add(new Petition.ItemPetition() { name = ipd.originalName, value = ipd.value });
                }
                clientResponse.Add(_tmpClientResponse);
            }
            this.serverName = dataSQL.ServerName;
            this.databaseName = dataSQL.DatabaseName;
            this.userName = dataSQL.UserName;
            return clientResponse;
        }
    }
}
