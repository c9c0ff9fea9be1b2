using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrorio
{
    static class StringExtensions
    {
        public static IEnumerable<string> SplitInParts(this string s, int partLength)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (partLength <= 0)
                throw new ArgumentException("Part length has to be positive.", "partLength");

            // The last piece is shorter when the length is not a multiple, so "abcde" in 2s gives
            // "ab", "cd", "e". The argument checks run only when enumeration starts.
            for (int i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }
        
        /// <summary>
        /// Code to hexadecimal
        /// </summary>
        /// <param name="input">Input string</param>
        public static string Code(this string input)
        {
            char[] values = input.ToCharArray();
            string hexOutput ="";
            foreach (char letter in values)
            {
                // Get the integral value of the character. 
                int value = Convert.ToInt32(letter);
                // Convert the decimal value to a hexadecimal value in string form. 
                hexOutput += String.Format("{0:X}", value);
            }
            return hexOutput;
        }

        /// <summary>
        /// Decode hex string to normal string
        /// </summary>
        /// <param name="hexValues">A valid hex string</param>
        public static string UnCode(this string hexValues)
        {
            var hexes = SplitInParts(hexValues,2);
            string normalString = "";
            foreach (string hex in hexes)
            {
                if (hex == "")
                    continue;
               
                // A pair that is not hex throws FormatException.
                int value = Convert.ToInt32(hex, 16);
                char charValue = (char)value;
                normalString += charValue.ToString();
            }

            return normalString;
        }
    }
}
