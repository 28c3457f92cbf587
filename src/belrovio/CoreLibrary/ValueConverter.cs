using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Provides conversion routines for value data types.
    /// </summary>
    public static class ValueConverter
    {
        #region HEX CONVERSION

        /// <summary>
        /// Converts a byte array to a hexidecimal string.
        /// </summary>
        /// <param name="data">Byte array which should be converted.</param>
        /// <returns>Hexidecimal string starting with prefix "0x".</returns>
        public static string ByteArrayToHexStr(byte[] data)
        {
            // Null returns null; an empty array returns "0x".
            if (data == null)
                return null;
            char[] hexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

            int index = 0;
            int pos = 2;
            int byteLen = data.Length;

            // Two characters per byte plus the "0x" prefix, e.g. {0x0A, 0xFF} gives "0x0AFF".
            char[] result = new char[(byteLen * 2) + 2];
            result[0] = '0';
            result[1] = 'x';
            while (index < byteLen)
            {
                byte val = data[index++];
                result[pos++] = hexChars[val / 16];
                result[pos++] = hexChars[val % 16];
            }
            return new string(result, 0, result.Length);
        }

        /// <summary>
        /// Converts a hexidecimal string to a byte array.
        /// </summary>
        /// <param name="hexStr">Hexidecimal string which should be converted.</param>
        /// <returns>Byte array representing the hex string value.</returns>
        public static byte[] HexStrToByteArray(string hexStr)
        {
            if (hexStr == null)
                return null;
            // Only lowercase "0x" is stripped, because StartsWith is case-sensitive.
            bool skip2Chars = hexStr.StartsWith("0x");
            int index = 0;
            if (skip2Chars)
                index = 2;
            int strLen = hexStr.Length - index;
            // "0x" alone gives an empty array. Non-hex characters throw FormatException from
            // Convert.ToByte.
            if ((strLen % 2) == 1)
                throw new ArgumentException("Hex string cannot have an odd number of characters.");
            byte[] arrB = new byte[strLen / 2];
            for (int i = 0; i < strLen; i += 2)
                arrB[i / 2] = Convert.ToByte(hexStr.Substring(i + index, 2), 16);
            return arrB;
        }
        #endregion

        #region TYPE CONVERSION

        /// <summary>
        /// Accepts a hex string or a byte[]. Anything else, including DBNull and System.Guid,
        /// throws FormatException.
        /// </summary>
        public static byte[] ToByteArrayGuid(object value)
        {
            if (value == null)
                return null;
            if (value is string)
                return HexStrToByteArray(value as string);
            if (value.GetType() == typeof(byte[]))
                return (byte[])value;
            throw new FormatException(string.Format("Value of type {0} is not supported for Guid conversion.", value.GetType().Name));
        }

        public static int ToInt32Def(object value, int defaultValue)
        {
            // Convert.ToInt32 rounds half to even (2.5 gives 2). It throws on non-numeric strings
            // and OverflowException on values out of range.
            if (value == null || value == DBNull.Value)
                return defaultValue;
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Converts the given value to a string suitable for SQL statements.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Converted value.</returns>
        public static string ToSqlString(object value)
        {
            // Unquoted NULL, so it can be placed straight into SQL text.
            if (value == null || value == DBNull.Value)
                return "NULL";
            Type t = value.GetType();
            if (t.Equals(typeof(Byte[])))
                return ByteArrayToHexStr((Byte[])value);
            if (t.Equals(typeof(String)))
            {
                // Doubling quotes keeps them inside the literal, e.g. O'Brien becomes 'O''Brien'.
                value = ((string)value).Replace("'", "''"); // Maskieren des Hochkommas
                return "'" + value.ToString() + "'";
            }
            // No return here: value becomes the quoted string, and since t stays Char it passes
            // through to the final Convert.ToString unchanged.
            if (t.Equals(typeof(Char)))
                value = "'" + value.ToString().Replace("'", "''") + "'"; // Hostvariablen, wie sie von gw verwendet werden
            if (t.Equals(typeof(DateTime)))
            {
                DateTime dt = (DateTime)value;
                // ODBC timestamp escape with second precision; milliseconds are dropped.
                return "{ts '" + dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'}";
            }
            if (t.Equals(typeof(bool)))
                return ((bool)value ? "1" : "0");
            // Invariant culture keeps '.' as the decimal separator whatever the thread culture.
            if (t.Equals(typeof(decimal)))
                return ((decimal)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            if (t.Equals(typeof(double)))
                return ((double)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            if (t.Equals(typeof(float)))
                return ((float)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToString(value);
        }

        /// <summary>
        /// Konvertiert das angegebene Objekt angemessen zu einem String.
        /// </summary>
        /// <param name="value">Das Objekt, das konvertiert werden soll.</param>
        /// <returns>Konvertiertes Objekt</returns>
        public static string ObjectToString(object value)
        {
            // DBNull also ends as "" through Convert.ToString at the end.
            if (value == null) return "";
            Type t = value.GetType();
            if (t.Equals(typeof(Byte[])))
                return ByteArrayToHexStr((Byte[])value);
            if (t.Equals(typeof(DateTime)))
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            if (t.Equals(typeof(decimal)))
                return ((decimal)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            if (t.Equals(typeof(double)))
                return ((double)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            if (t.Equals(typeof(float)))
                return ((float)value).ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToString(value);
        }

        /// <summary>
        /// Gibt eine String-Repräsentation eines Werts zurück. Letzterer muss nicht DBNull sein.
        /// </summary>
        /// <param name="value">Datenbank-Wert</param>
        /// <returns>String-Repräsentation</returns>
        public static string GetValueInfoString(object value)
        {
            if (value == null)
                return "null";
            if (value == DBNull.Value)
                return "DBNull";
            // E.g. 5 gives "System.Int32 -> 5".
            return value.GetType().ToString() + " -> " + Convert.ToString(value);
        }

        /// <summary>
        /// Gibt ein String-Array zurück, ausgehend von der Annahme, dass value in Wahrheit ein einzelner String ist, der durch die Separatoren in viele Strings unterteilt werden kann,
        /// z.B. "BETAA;BETAB" würde "[BETAA], [BETAB]" ergeben.
        /// </summary>
        /// <param name="value">Der Wert, der aufgeteilt werden soll</param>
        /// <param name="separator">Das Trennzeichen</param>
        /// <returns>Die getrimmten, nicht leeren Teil-Strings</returns>
        public static string[] SeparatedStringToStringArray(object value, string separator)
        {
            // A null value yields an empty array. "A;;B" with ";" gives ["A", "B"].
            string[] values = ObjectToString(value).Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Trim();
            return values;
        }
        #endregion
    }
}
