/*
 * The answer to one OID request of ObjectRequest. RequestPattern.handlePattern sets value, status
 * and type by name from the printer's answer rows. status: 0 ok, -1 no answer or error, 2 end of
 * table. type 4 is an octet string sent as hex digits, which getString decodes.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DravoTia.definition
{
    public class ObjectRequestResult
    {
        public object value;
        public int status;
        public int type;

        public int getInt()
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : Globals.unsetValue;
        }

        public long getLong()
        {
            long result;
            return value != null && long.TryParse(value.ToString(), out result) ? result : Globals.unsetValue;
        }

        public string getString()
        {
            if (value == null) return "";
            if (type != 4) return value.ToString();

            string hex = Regex.Replace(value.ToString(), "[^0-9A-Fa-f]", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
        }
    }
}
