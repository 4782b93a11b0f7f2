/*
 * Holds the outcome of one database request as built by ClientRequest.Execute: timing, the raw
 * result with its rows, columns and row count split out, per-response errors and the echoed
 * request items. Rows, cols, errors, rowsCount and userName are marked to stay out of
 * serialization, while token, times, result, items and the server and database names are marked
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace domain.client.Helper
{
    public class ClientResponse
    {
        [DataMember()]
        public string token = System.Guid.NewGuid().ToString();
        [DataMember()]
        public object result;
        [DataMember()]
        public System.DateTime endTime;
        [IgnoreDataMember()]
        public List<ErrorClientResponse> errors = new List<ErrorClientResponse>();
        /// <summary>
        /// Set at construction; Execute overwrites it with the DB response's start time.
        /// </summary>
        [DataMember()]
        public DateTime startTime = System.DateTime.Now;
        [IgnoreDataMember()]
        public int rowsCount;
        [IgnoreDataMember()]
        public List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        [IgnoreDataMember()]
        public Dictionary<string, object> cols = new Dictionary<string, object>();
        [DataMember()]
        public List<ClientRequest.Petition.ItemPetition> items = new List<ClientRequest.Petition.ItemPetition>();
        [DataMember()]
        public string databaseName { get; set; }
        [DataMember()]
        public string serverName { get; set; }
        [IgnoreDataMember()]
        public string userName { get; set; }
        /// <summary>
        /// Adds an error only when type, origin and message are all non-empty, so a call with only
        /// default arguments adds nothing.
        /// </summary>
        public void add_error(string _type = "API", string _origin = "API", string _message ="",int _number = 0) {
            if (_type.Length != 0 && _origin.Length != 0 && _message.Length !=0)
            {
                this.errors.Add(new ErrorClientResponse() { type = _type,origin=_origin,message=_message,number=_number});
            }
        }
        /// <summary>
        /// One error entry; token ties it to the response that reported it and is empty for errors
        /// not tied to one.
        /// </summary>
        public class ErrorClientResponse
        {
            [DataMember()]
            public int number;
            [DataMember()]
            public string token = "";
            [DataMember()]
            public string type = "";
            [DataMember()]
            public string origin = "";
            [DataMember()]
            public string message = "";
        }
    }
}
