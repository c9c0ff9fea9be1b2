/*
 * Shared static helpers: the fixed user-facing messages returned by the licensing calls, a lenient
 * parser that pulls a number out of free text, and paths under the user's documents folder. The
 * parser collects candidate numbers from the text and converts the first one using the current
 * culture's decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Security.Permissions;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Management;

namespace Obrorio
{
    /// <summary>
    /// The utilities that we use very often
    /// </summary>
    static class Utiles
    {
      /// <summary>
      /// The vendor id appears twice in the folder path built by ruta_Obrorio_Misdocumentos.
      /// </summary>
      public static string ObrorioVendorId = "Obrorio";
        public  static string WrongCode = "This activation code is not valid.";
        public  static string NoMail = "This address doesn't seem to have valid licenses yet, please visit shop.vendorlicense.example";
        public static string NoLicenses = "You have no licenses available, please visit shop.vendorlicense.example";
        /// <summary>
        /// Licenses1 and Licenses2 are placed before and after a license count to form one message.
        /// </summary>
        public static string Licenses1 = "We have sent you an activation code. You still have: ";
        public static string Licenses2 = " licenses available";
        public static string NoInternet = "No Internet connection, please get online.";

       /// <summary>
       /// Convert a string to a double
       /// </summary>
        public static double stringadouble(this String valor)
        {
            // An empty string gives 0 without any regex work.
            if (valor == "")
                return 0;

            // Candidates are collected pattern by pattern: decimals first, then leading-separator
            // fractions, then integers, so in "a 3 b 4.5" the decimal "4.5" comes first even
            // though "3" appears earlier.
            IList<string> nume = new List<string>();
            // The bracket class matches '.', ',' or '|' as the separator.
            String pattern = @"(\d+[.|,]\d+)";
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
            Match m = r.Match(valor);
            while (m.Success)
            {
                // Each match has two groups, the whole match and one capture, so this loop adds
                // each match once.
                for (int i = 0; i < m.Groups.Count - 1; i++)
                {
                    string seconvierte = m.Groups[1].Value;
                    nume.Add(seconvierte);
                }
                m = m.NextMatch();
            }
            pattern = @"([.|,]\d+)";
            r = new Regex(pattern, RegexOptions.IgnoreCase);
            m = r.Match(valor);
            while (m.Success)
            {
                for (int i = 0; i < m.Groups.Count - 1; i++)
                {
                    string seconvierte = m.Groups[1].Value;
                    nume.Add(seconvierte);
                }
                m = m.NextMatch();
            }
            pattern = @"(\d+)"; 
            r = new Regex(pattern, RegexOptions.IgnoreCase);
            m = r.Match(valor);
            while (m.Success)
            {
                for (int i = 0; i < m.Groups.Count - 1; i++)
                {
                    string seconvierte = m.Groups[1].Value;
                    nume.Add(seconvierte);
                }
                m = m.NextMatch();
            }
            string primero = nume.FirstOrDefault();
            // The separator the culture does not use is swapped for the one it does, so under a
            // ',' culture "4.5" becomes "4,5".
            char separador = ',';
            char revitseparator = System.Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            
            if (revitseparator == ',')
           {
                separador = '.';
                    }
            
            if (primero == null)
            {
                return 0;
            }
            primero = primero.Replace(separador.ToString(), revitseparator.ToString());
            // Only the first two parts are kept, so "1.2.3" becomes "1.2".
            string[] primeroporseparador = primero.Split(new char[] { revitseparator });
            if (primeroporseparador.Count() > 1)
            {
                primero = primeroporseparador[0] + revitseparator.ToString() + primeroporseparador[1];
            }
            double valorconvertido = 0;
            // If parsing fails, valorconvertido stays 0.
            double.TryParse(primero, out valorconvertido);
            return valorconvertido;
        }

        /// <summary>
        /// Get the folder of the users documents
        /// </summary>
        /// <returns>My documenst path</returns>
        public static string GetMyDocumentsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Get the folder where we are working with applications
        /// </summary>
        public static string ruta_Obrorio_Misdocumentos()
        {
             // Gives the documents folder followed by \Obrorio\Obrorio.
             return GetMyDocumentsPath() + @"\" + ObrorioVendorId + @"\" + ObrorioVendorId;
        }
    }
}
