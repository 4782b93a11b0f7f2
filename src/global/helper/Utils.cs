using System;
using System.Collections.Generic;
namespace @global.helper
{
    public class Utils
    {
        public static string ReverseString(string value)
        {
            char[] chars = value.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
        // Reads back the appToken cookie's value: reversed base64 of UTF-8 JSON. The padding is put back,
        // since a cookie's value may lose its leading '=' (Mono's HttpCookie drops it).
        public static Dictionary<string, object> GetObjBase64Reverse(string value)
        {
            string base64 = ReverseString(value).TrimEnd('=');
            base64 += new string('=', (4 - base64.Length % 4) % 4);
            string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
    }
}
