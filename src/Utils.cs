/*
 * Gathers static helpers around the web app's database and session. They load stored files by
 * code, either from the W_ARCHIVO table or from blob storage when a blob URL is set, and parse the
 * first sheet of a stored Excel file into rows keyed by header. They also run a named query
 * through ClientRequest and write session data into the appToken cookie. The cookie writers
 * serialize a dictionary to JSON, Base64-encode its UTF-8 bytes and pass the result through
 * ReverseString; GetObjBase64Reverse is used to read it back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.IO;
using ClosedXML.Excel;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using data.sql.v1.Core;
using data.sql.v1.DB;
namespace domain.client
{
    public class Utils
    {
        public class InfoFile
        {
            public byte[] archivo_byte = null;
            public string nombre_archivo = "";
        }
        public static InfoFile GetFileFromBD(string CodigoArchivo)
        {
           
            // Null becomes empty and single quotes are doubled before the code is placed in the
            // query text.
            string query_archivo = "SELECT*FROM [W_ARCHIVO] WHERE C_ARCHIVO='" + (CodigoArchivo ?? "").Replace("'", "''") + "'";            
            data.sql.v1.Core.DataConfig.Server settings_db = new data.sql.v1.Core.DataConfig.Server("");
            // Files come from the connection named SRVSQL_FILE, not the SRVSQL default used by
            // ClientRequest.
            settings_db.name_connectionStrings = "SRVSQL_FILE";
            DataSQL dataSQL = new DataSQL(settings_db);
            data.sql.v1.DB.DBResponse dbResponse = dataSQL.RunQuery(query_archivo);

            byte[] archivo_byte = null;
            var response = new InfoFile();
            // Only the first matching row is used after this check.
            if (dbResponse.result.rows.Count == 0) {
                throw new Exception("El archivo solicitado no existe.");
            }
            // ARCHIVO bytes are taken only when the column's string form is non-empty.
            if (!string.IsNullOrEmpty(dbResponse.result.rows[0]["ARCHIVO"].ToString()))
            {
                archivo_byte = (byte[])dbResponse.result.rows[0]["ARCHIVO"];
            }

            // When URL_BLOB is set, the downloaded blob replaces any ARCHIVO bytes, so the blob
            // wins if both are present.
            if (!string.IsNullOrEmpty(dbResponse.result.rows[0]["URL_BLOB"].ToString()))
            {
                try
                {
                    // The storage account string comes from the serverblob app setting, while the
                    // blob address comes from the row.
                    var url = System.Configuration.ConfigurationManager.AppSettings["serverblob"];
                    MemoryStream work_stream = new MemoryStream();
                    CloudStorageAccount storageAccount = CloudStorageAccount.Parse(url);
                    CloudBlobClient cloudBlobClient = storageAccount.CreateCloudBlobClient();
                    CloudBlob cloudBlob = new CloudBlob(dbResponse.result.rows[0]["URL_BLOB"].ToString(), cloudBlobClient);
                    cloudBlob.DownloadToStream(work_stream);
                    archivo_byte = work_stream.ToArray();
                }
                catch (Exception ex)
                {
                    // Download failures are rethrown as a new Exception carrying only the message.
                    throw new Exception(ex.Message);

                }
            }
            response.archivo_byte = archivo_byte;
            response.nombre_archivo = dbResponse.result.rows[0]["NOMBRE_ARCHIVO"].ToString();
            return response;
        }
        public static byte[] GetFileBytesFromBD(string CodigoArchivo)
        {
            // Reads through DataUtils.DownloadFile on the same connection and table as
            // GetFileFromBD, keeping only the content bytes.
            var response = data.sql.v1.Core.DataUtils.DownloadFile(CodigoArchivo, "SRVSQL_FILE", "dbo.W_ARCHIVO");
            return response.content;
        }
        public static List<Dictionary<string, object>> ReadExcelFromDB(string CodigoArchivo)
        {
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
            try
            {
                using (var stream = new MemoryStream(GetFileBytesFromBD(CodigoArchivo)))
                using (var workbook = new XLWorkbook(stream))
                {
                    // Only the first worksheet is read; its first row supplies the column names,
                    // from column 1 to the row's last used cell.
                    IXLWorksheet workSheet = workbook.Worksheet(1);
                    List<string> columns = new List<string>();
                    int column_index = 0;
                    bool first = true;
                    foreach (var row in workSheet.Rows())
                    {
                        if (first)
                        {
                            foreach (var column in row.Cells(1, row.LastCellUsed().Address.ColumnNumber)) { columns.Add((column.Value + "")); }
                            first = false;
                        }
                        else {
                            var item = new Dictionary<string, object>();
                            column_index = 0;
                            // Values are matched by position: the nth header takes cell n of the
                            // row, as text. Headers are trimmed, so two headers that trim to the
                            // same text make Add throw.
                            foreach (var column in columns)
                            {
                                column_index++;
                                item.Add(column.Trim(), (row.Cell(column_index).Value + ""));
                            }
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception) {
                throw;
            }
            return items;
        }
        /// <summary>
        /// Sends one petition whose first item, "script", holds the query name, followed by the
        /// parameters as items. Any error returns an empty list instead of throwing, so a failed
        /// query looks like one with no rows.
        /// </summary>
        public static List<Dictionary<string, object> > GetQueryData(string nameOfQuery, Dictionary<string, object> paramsOfQuery = null)
        {
            Helper.ClientRequest.Petition petition = new Helper.ClientRequest.Petition();
            petition.items = new List<Helper.ClientRequest.Petition.ItemPetition>() { new Helper.ClientRequest.Petition.ItemPetition() { name = "script",value = nameOfQuery} };
            petition.add_item(paramsOfQuery);
            Helper.ClientRequest clientRequest = new Helper.ClientRequest() { petitions = { petition } };
            List<Helper.ClientResponse> clientResponse = clientRequest.Execute();
            if (clientRequest.errores.Count == 0) {
                return (clientResponse[0].rows);
            }
            else {
                return new List<Dictionary<string, object>>();
            }
        }
        public static object GetValueOfData()
        {
            return "";
        }
        /// <summary>
        /// Decodes the existing appToken cookie when there is one, sets or adds field, then
        /// re-encodes the whole dictionary; without a cookie the new one holds only this field.
        /// </summary>
        public static void SetValueOfCookieBase(string field, string new_value)
        {
            var cookie = System.Web.HttpContext.Current.Request.Cookies;
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (cookie.AllKeys.Contains("appToken"))
            {
                data = @global.helper.Utils.GetObjBase64Reverse(cookie["appToken"].Value);
            }
            if (data.ContainsKey(field)) { data[field] = new_value; }
            if (!data.ContainsKey(field)) { data.Add(field, new_value); }
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            var _sessions = new System.Web.HttpCookie("appToken")
            {
                Value = @global.helper.Utils.ReverseString(base64)
            };
            // Set is used when the request already carried the cookie, Add otherwise.
            if (cookie.AllKeys.Contains("appToken"))
            {
                System.Web.HttpContext.Current.Response.Cookies.Set(_sessions);
            }
            else
            {
                System.Web.HttpContext.Current.Response.Cookies.Add(_sessions);
            }
            return;
        }
        /// <summary>
        /// Rebuilds appToken from every session key except SESSION_PWD, so fields that were only in
        /// the old cookie are dropped.
        /// </summary>
        public static void SetValueOfCookieBase() {
            var cookie = System.Web.HttpContext.Current.Request.Cookies;
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (var key in System.Web.HttpContext.Current.Session)
            {
                if (key.ToString() == "SESSION_PWD") { continue; }
                data.Add(key.ToString(), System.Web.HttpContext.Current.Session[key.ToString()]);
            }
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            var _sessions = new System.Web.HttpCookie("appToken")
            {
                Value = @global.helper.Utils.ReverseString(base64)
            };
            if (cookie.AllKeys.Contains("appToken"))
            {
                System.Web.HttpContext.Current.Response.Cookies.Set(_sessions);
            }
            else
            {
                System.Web.HttpContext.Current.Response.Cookies.Add(_sessions);
            }
            return;
        }
    }
}
