using System;
using System.Security.Cryptography;
using System.Text;

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Verschlüsselungstools.
    /// </summary>
    public static class HashingTools
    {
        /// <summary>
        /// Base-33 digit set. I, J and O are not among the letters.
        /// </summary>
        private static char[] SerialChars = new char[]
        {'0','1','2','3','4','5','6','7','8','9',
         'A','B','C','D','E','F','G','H','K','L','M','N','P','Q','R','S','T','U','V','W','X','Y','Z'}; 

        /// <summary>
        /// Converts an integer value to the specified output format based on an array of basic characters.
        /// IntToString is highly suitable for converting an integer to any other base, for example,
        /// writing numbers in binary, octal, hexadecimal, or writing a long integer value to a short
        /// alphanumeric string, such as converting an integer to a password.
        /// The result is padded with leading '0' characters to a length of at least 13.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="baseChars">Array with the characters you want in the output</param>
        /// <param name="sum">Returns the sum of all digits</param>
        /// <returns>Returned string</returns>
        /// <example>To get a binary representation of any integer:
        /// string binary = IntToString(unchecked((uint) obj.GetHashCode()), new char[] { '0', '1' }, out sum);
        /// To get a password-like string:
        /// string password = IntToString(unchecked((ulong) obj.GetHashCode()), 
        /// new char[] { '0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F','G','H' }, out sum);
        /// </example>
        public static string IntToString(ulong value, char[] baseChars, out ulong sum)
        {
            // 64 is the worst case buffer size for base 2 and ulong.MaxValue
            int i = 64;
            // baseChars needs at least two characters. With none, the modulo divides by zero. With
            // one, value never shrinks and the buffer index runs below zero.
            var buffer = new char[i];
            ulong targetBase = (ulong)baseChars.Length;
            sum = 0;

            // do-while yields one digit even for value 0, which pads to thirteen '0's.
            do
            {
                buffer[--i] = baseChars[value % targetBase] ;
                // Sum of digit values, e.g. 35 in base 10 gives "35" and sum 8.
                sum += (value % targetBase);
                value = value / targetBase;
            }
            while (value > 0);

            // Create a char array without the unused leading buffer elements.
            char[] result = new char[64 - i];
            Array.Copy(buffer, i, result, 0, 64 - i);

            string ret = new string(result);
            // Example: 255 with 16 hex characters gives "FF", padded to "00000000000FF". Longer
            // results are kept whole.
            if (ret.Length < 13) ret = new string('0', 13 - ret.Length) + ret;
            return ret;
        }

        /// <summary>
        /// Generiert anhand des gegebenen Texts ein Hash-Wert zurück
        /// </summary>
        /// <param name="text">ein String mit beliebiger Länge</param>
        /// <returns>ein Hash-Wert aus 13 Zeichen und einem Mittel-Strich</returns>
        public static string GenerateHash(string text)
        {
            // Characters outside ASCII become '?' before hashing. A null text throws
            // ArgumentNullException.
            byte[] data = Encoding.ASCII.GetBytes(text);
            
            MD5 alg = MD5.Create();
            byte[] hash = alg.ComputeHash(data);
            // Only the first 8 of the 16 MD5 bytes are used. ulong.MaxValue has 13 digits in base
            // 33, so the string is always exactly 13 characters.
            ulong value = BitConverter.ToUInt64(hash, 0);
            ulong sum;

            string result = IntToString(value, SerialChars, out sum);
            // Result is six characters, a dash, then seven.
            result = result.Insert(6, "-");

            return result;
        }
    }
}
