// Stand-in for the data library data.sql.v1, which no registry serves: the request and response of
// one petition to the database, with the members that domain.client calls.
using System;
using System.Collections.Generic;

namespace data.sql.v1.DB
{
    public class DBRequest
    {
        public string token = Guid.NewGuid().ToString();
        public string table = "";
        public int type;
        public string condition = "";
        public bool transaction;
        public string UserNameSession = "";
        public string UserPwdSession = "";
        public List<ItemDBRequest> items = new List<ItemDBRequest>();
        internal List<ItemDBRequest> filters = new List<ItemDBRequest>();
        internal string sql;
        public void add_item(string _name, object _value, string _type, ItemDBAction _action)
        {
            items.Add(new ItemDBRequest() { name = _name, originalName = _name, value = _value, type = _type, action = _action });
        }
        public void add_filter(string _name, object _value, string _type)
        {
            filters.Add(new ItemDBRequest() { name = _name, originalName = _name, value = _value, type = _type });
        }
        public class ItemDBAction
        {
            public string name = "";
            public List<ItemDBRequest> args = new List<ItemDBRequest>();
        }
        public class ItemDBRequest
        {
            public string name = "";
            public string originalName = "";
            public object value;
            public string type = "value";
            internal ItemDBAction action;
        }
    }

    public class DBResponse
    {
        public string token = "";
        public DateTime startTime = DateTime.Now;
        public DateTime endTime;
        public DBResult result = new DBResult();
        public List<string> Errors = new List<string>();
        public DBRequest requestOrigin;
        public class DBResult
        {
            public List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            public Dictionary<string, object> cols = new Dictionary<string, object>();
            public int rowsCount;
        }
    }
}
