/*
 * Defines the data contract for one petition inside a ClientRequest: target table, type,
 * condition, transaction flag, named items with optional actions, and filters.
 * ClientRequest.Execute reads these fields and turns items and filters into DBRequest items and
 * filters. The add_item overloads only append to items. DocumentoDynamicConfig is a separate
 * contract for document output settings whose getters supply defaults when a stored value is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace domain.client.Helper
{
    public partial class ClientRequest
    {
        [DataContract()]
        public class Petition
        {
            [DataMember()]
            public string token = System.Guid.NewGuid().ToString();
            [DataMember()]
            public int type;
            [DataMember()]
            public bool transaction;
            [DataMember()]
            public string table = "";
            [DataMember()]
            public string condition = "";
            [DataMember()]
            public List<ItemPetition> items = new List<ItemPetition>();
            /// <summary>
            /// Filters reuse GridConfig's item shape; Execute skips them entirely when this list is
            /// null.
            /// </summary>
            [DataMember()]
            public List<GridConfig.ItemGridConfig> filters = new List<GridConfig.ItemGridConfig>();
            /// <summary>
            /// Ignores empty names; unlike the dictionary overload, this one lets the caller set
            /// type and action.
            /// </summary>
            public void add_item(string _name = "", object _value = null, string _type = "value",ItemAction _action = null)
            {
                if (_name.Length != 0)
                {
                    this.items.Add(new ItemPetition() { name = _name, value = _value, type = _type,action = _action });
                }
            }
            public void add_item(ItemPetition _item)
            {
                if (this.items != null)
                {
                    this.items.Add(_item);
                }
            }
            /// <summary>
            /// Each key becomes an item name with the default type and action. A null dictionary
            /// adds nothing, which GetQueryData relies on when no parameters are passed.
            /// </summary>
            public void add_item(Dictionary<string, object> _items)
            {
                if (this.items != null && _items != null)
                {
                    foreach (var _item in _items)
                    {
                        this.items.Add(new ItemPetition() { name = _item.Key, value = _item.Value });
                    }
                }
            }
            /// <summary>
            /// Appends the given objects themselves, so later changes to them show up in this
            /// petition.
            /// </summary>
            public void add_item(List<ItemPetition> _items)
            {
                if (this.items != null)
                {
                    foreach (var _item in _items)
                    {
                        this.items.Add(_item);
                    }
                }
            }
            [DataContract()]
            public class GridConfig {
                [DataMember()]
                public List<ItemGridConfig> items = new List<ItemGridConfig>();
                [DataMember()]
                public List<ItemGridConfig> filters = new List<ItemGridConfig>();
                [DataMember()]
                public List<ItemGridConfig> sorters = new List<ItemGridConfig>();
                [DataContract()]
                public class ItemGridConfig {
                    [DataMember()]
                    public string name = "";
                    [DataMember()]
                    public object value = "";
                    [DataMember()]
                    public string type = "value";
                }
            }
            [DataContract()]
            public class ItemPetition
            {
                [DataMember()]
                public string name = "";
                [DataMember()]
                public object value = "";
                [DataMember()]
                public string type = "value";
                /// <summary>
                /// Defaults to an action with an empty name, which Execute treats as no action.
                /// </summary>
                [DataMember()]
                public ItemAction action = new ItemAction();
            }
            [DataContract()]
            public class ItemAction 
            {
                [DataMember()]
                public string name = "";
                [DataMember()]
                public List<ItemPetition> args = new List<ItemPetition>();
            }
            [DataContract()]
            public class DocumentoDynamicConfig
            {
                [DataMember()]
                public string nombre_documento
                {
                    // A null or empty stored name yields "documento_" plus the current time as
                    // ddMMyyyyHHmmss and ".pdf". It is worked out on each read, so reads in
                    // different seconds return different names.
                    get
                    {
                        if (this._nombre_documento == null)
                        {
                            return string.Format("documento_{0}.pdf", DateTime.Now.ToString("ddMMyyyyHHmmss"));
                        }
                        else if (this._nombre_documento.Length == 0)
                        {
                            return string.Format("documento_{0}.pdf", DateTime.Now.ToString("ddMMyyyyHHmmss"));
                        }
                        else {
                            return this._nombre_documento;
                        }
                    }
                    set
                    {
                        this._nombre_documento = value;
                    }
                }
                [DataMember()]
                public int copias
                {
                    // Returns the stored count as is, starting at 1; there is no range check, so
                    // zero or negative values pass through.
                    get
                    {
                       
                        return this._copias;
                    }
                    set
                    {
                        this._copias = value;
                    }
                }
                [DataMember()]
                public string papel
                {
                    // Null or empty falls back to "A4", so reading never gives an empty paper
                    // size.
                    get
                    {
                        if (this._papel == null)
                        {
                            return "A4";
                        }
                        else if (this._papel.Length == 0)
                        {
                            return "A4";
                        }
                        else
                        {
                            return this._papel;
                        }
                    }
                    set
                    {
                        this._papel = value;
                    }
                }
                [DataMember()]
                public string empresa = "";
                [DataMember()]
                public string formato = "";
                [DataMember()]
                public string impresora = "";
                /// <summary>
                /// Named queries, each an action name with arguments, in the same shape petition
                /// items use for actions.
                /// </summary>
                [DataMember()]
                public List<ItemAction> querys = new List<ItemAction>();
                [IgnoreDataMember()]
                private string _nombre_documento = "";
                [IgnoreDataMember()]
                private int _copias = 1;
                [IgnoreDataMember()]
                private string _papel = "A4";
            }
        }
    }
}
