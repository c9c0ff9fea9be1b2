using System;
using System.Linq;
using System.Text;

namespace Obrorio
{
    /// <summary>
    /// ToHex encodes UTF-8, but FromHex maps each byte to one char, so the two round-trip only for
    /// ASCII text.
    /// </summary>
    public static class CodetoHEX
    {
        /// <summary>
        /// Convert from hexadecimal to string
        /// </summary>
        /// <param name="hex">Hex to convert</param>
        public static string FromHex(this string hex)
        {
            string originaltext = "";
            hex = hex.Replace("-", "");
            // With an odd digit count the last digit is ignored, so "414" gives "A".
            byte[] raw = new byte[hex.Length / 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                originaltext += Convert.ToChar(raw[i]).ToString();
            }
            return originaltext;
        }

        /// <summary>
        /// Convert from string to hexadecimal 
        /// </summary>
        /// <param name="trozo">String to convert</param>
        public static string ToHex(this string trozo)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(trozo);
            string s = BitConverter.ToString(bytes);
            s = s.Replace("-", "");
            return s;
        }

        /// <summary>
        /// Determine if a string is a number
        /// </summary>
        /// <param name="texto">The text</param>
        public static bool Isnumber(this string texto)
        {
            double a;
            // Parses with the current culture, so "1,5" may or may not count as a number.
            bool isnumeric = double.TryParse(texto, out a);
            return isnumeric;
        }
    }
}
