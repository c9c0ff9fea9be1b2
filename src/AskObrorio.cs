/*
 * Talks to a remote licensing service with plain HTTP GET requests built from the application
 * name, version fields and a machine code, and turns the text replies into user messages or into
 * updated DatosAplicacion state. Most methods first check NetworkInterface.GetIsNetworkAvailable
 * and return early with a message, false or null when offline. Replies are stripped of newlines,
 * and where they carry a number or JSON the first character is dropped before parsing.
 * GetandSetApplicationDataFromDataBase is the central lookup: it fetches machine, app and
 * trial-coupon lists, then for each matching app and machine fetches the assignment and copies its
 * date, activation code and coupon days onto the object passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.IO;
using Obrorio;
using System.Windows.Forms;
using System.Net;
using System.Web.Script.Serialization;

namespace Obrorio
{
    /// <summary>
    /// Calls to the licensing server to get activation state and more.
    /// </summary>
    public static class AskObrorio
    {
        /// <summary>
        /// Save application data to machine
        /// </summary>
        /// <param name="Aplicacion">The data to save</param>
        public static void SaveApplicationData(DatosAplicacion Aplicacion)
        {
            // Offline, the method does nothing; the lookup's return value is ignored, so the
            // caller sees results only through fields the lookup sets on Aplicacion.version.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }

            // This value becomes version.CodigodeMaquina whenever a matching assignment is found.
            string cpuName = FingerPrint.Value();
            GetandSetApplicationDataFromDataBase(Aplicacion, cpuName);

        }

        /// <summary>
        /// Save new license date to this machine
        /// </summary>
        /// <param name="Aplicacion">Application data</param>
        public static void SavenewFechaActivacion(DatosAplicacion Aplicacion)
        {

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return;
            }

            // Year, month and day are joined without zero padding, so month 3 and day 5 end in
            // "-3-5".
            string fechaexpiracion = Aplicacion.version.FechaExpiracion.Year + "-" + Aplicacion.version.FechaExpiracion.Month + "-" + Aplicacion.version.FechaExpiracion.Day;


            // Here the cpucode comes from a new DatosCliente's CodigoMaquina, not from
            // version.CodigodeMaquina as in the other requests.
            DatosCliente DatosdelCliente = new DatosCliente();

            WebClient client = new WebClient();
            // The reply is not inspected; a failed request throws out of this method because
            // nothing catches it.
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/setDate.php?appname=" + Aplicacion.AplicacionName + "&revitversion=" + Aplicacion.version.RevitVersion + "&version=" + Aplicacion.version.AplicacionVersion + "&cpucode=" + DatosdelCliente.CodigoMaquina + "&date=" + fechaexpiracion);
        }

        /// <summary>
        /// Ask obrorio for a code to be emailed for machine activation
        /// </summary>
        /// <param name="app">Application data</param>
        /// <param name="Email">Email destiny</param>
        /// <returns>Message comment</returns>
        public static string AskFormail(DatosAplicacion app, string Email)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return "No Internet connection, please get online!";
            }
            // The value from Obrorio.Eraseall over the name and machine code is sent as the code
            // parameter.
            string code = Obrorio.Eraseall(app.AplicacionName, app.version.CodigodeMaquina);
            WebClient client = new WebClient();
            // Only the email is URL-escaped, with null sent as an empty string; the other values
            // go into the query as they are.
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/sendMail.php?appname=" + app.AplicacionName + "&revitversion=" + app.version.RevitVersion + "&version=" + app.version.AplicacionVersion + "&cpucode=" + app.version.CodigodeMaquina + "&mail=" + Uri.EscapeDataString(Email ?? "") + "&code=" + code);

            // This reply phrase is checked before any number is parsed from the reply.
            if (downloadString.Contains("No such mail"))
            {
                return Utiles.NoMail;
            }

            string dowtring = downloadString.Replace("\n", "");
            
            // The first character is dropped and stringadouble takes the first number it finds in
            // the rest, so a reply "x3" yields 3.
            string remaining = dowtring.Substring(1);

            double licenses = Utiles.stringadouble(remaining);

            // No number at all also lands here, because stringadouble returns 0 when it finds
            // none.
            if (licenses < 1)
            {
                return Utiles.NoLicenses;
            }

            // Convert.ToInt16 rounds to the nearest even integer on halves, so 2.5 gives 2; a
            // count of 4 reads "...You still have: 4 licenses available".
            return Utiles.Licenses1 +Convert.ToInt16(licenses) + Utiles.Licenses2;


        }

        /// <summary>
        /// Asks Obrorio for a coupon code
        /// </summary>
        /// <param name="app">Application data</param>
        /// <param name="Email">Email to send coupon if correct</param>
        /// <param name="Coupon">The coupoon code</param>
        public static string ASkForCoupon(ref DatosAplicacion app, string Email, string Coupon)
        {
            // The offline message here comes from Utiles.NoInternet rather than a literal.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return Utiles.NoInternet;
            }
            WebClient client = new WebClient();
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/askForCoupon.php?appname=" + app.AplicacionName + "&revitversion=" + app.version.RevitVersion + "&version=" + app.version.AplicacionVersion + "&cpucode=" + app.version.CodigodeMaquina + "&mail=" + Uri.EscapeDataString(Email ?? "") + "&coupon=" + Coupon);

            string dowtring = downloadString.Replace("\n", "");

            // The phrases are tested in this order and the first one found is returned; any other
            // reply, including an empty one, counts as success.
            if (dowtring.Contains("Not a valid coupon"))
            {
                return "Not a valid coupon";
            }
            if (dowtring.Contains("Coupon limit exceeded"))
            {
                return "Coupon limit exceeded";
            }

            if (dowtring.Contains("This coupon has already been used"))
            {
                return "This coupon has already been used";
            }

            if (dowtring.Contains("Already assigned"))
            {
                return "Already assigned";
            }

            return "We have sent you a mail. Please check your mailbox.";
        } 

        /// <summary>
        /// Ask for activacion from Autocatalog
        /// </summary>
        /// <param name="app"></param>
        public static string ASkForActivation( DatosAplicacion app)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return "No Internet connection, please get online!";
            }
            // Same code derivation as in AskFormail, so both requests send a matching code
            // parameter for the same name and machine.
            string code = Obrorio.Eraseall(app.AplicacionName, app.version.CodigodeMaquina);
            WebClient client = new WebClient();
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/activate.php?appname=" + app.AplicacionName + "&revitversion=" + app.version.RevitVersion + "&version=" + app.version.AplicacionVersion + "&cpucode=" + app.version.CodigodeMaquina + "&code=" + code);

            // This phrase maps to Utiles.WrongCode; any other reply is parsed for a license count
            // as in AskFormail.
            if (downloadString.Contains("No mail confirmation"))
            {
                return Utiles.WrongCode;
            }
            
            string dowtring = downloadString.Replace("\n", "");
                        
            string remaining = dowtring.Substring(1);

            double licenses = Utiles.stringadouble(remaining);

            if (licenses < 1 )
            {
                return Utiles.NoLicenses;
            }

            return Utiles.Licenses1 + Convert.ToInt16(licenses) + Utiles.Licenses2;

        }

        /// <summary>
        /// Export license to obrorio - will allow activation in another computer
        /// </summary>
        /// <param name="aplicacion">Application data</param>
        public static bool ExportLicense(DatosAplicacion aplicacion)
        {
            // Only the empty string counts as unlicensed here; the user sees a dialog and the
            // method returns false.
            if (aplicacion.version.CodigodeActivacion == "")
            {
                MessageBox.Show("This application is not licensed and cannot be exported.");
                return false;
            }

            // Offline, the export returns false without showing any message.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                // No se puede exportar sin conexion
                return false;
            }
            string unregcode = Obrorio.UnRegisterinWindows(aplicacion);
            WebClient client = new WebClient();
            // UnCode turns each pair of hex digits from UnRegisterinWindows' result back into one
            // character before it is sent as actcode.
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/exportLicense.php?actcode=" + unregcode.UnCode());

            // Any reply other than "error" or an empty string is taken as a successful export.
            if (downloadString == "error")
                return false;
            if (downloadString == "")
                return false;

            return true;
        }
        
        /// <summary>
        /// Get the data from apps and CPUS given a cpuName and an application
        /// If it has enough information it completes the activation state and License Date
        /// If it has no information martk as no licensed
        /// </summary>
        /// <param name="aplicacion"></param>
        /// <param name="cpuName"></param>
        public static DatosAplicacion GetandSetApplicationDataFromDataBase(DatosAplicacion aplicacion, string cpuName)
        {
            // Callers get null when offline; SaveApplicationData ignores the return value.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }
            WebClient client = new WebClient();

            // Starting from empty strings lets a failed download leave a known value behind.
            string cpustring = "";
            string stringappsfrombd = "";
            string stringcouponsfrombd="";
            // The three downloads share one try, so an exception skips the remaining ones, leaves
            // them empty and is swallowed.
            try
            {
                cpustring = client.DownloadString(@"http://secure.vendorlicense.example/getCpus.php?cpuname=" + cpuName);
                stringappsfrombd = client.DownloadString(@"http://secure.vendorlicense.example/getApps.php?appname=" + aplicacion.AplicacionName);
                stringcouponsfrombd = client.DownloadString(@"http://secure.vendorlicense.example/getCoupons.php?couponcode=TRIAL&appname=" + aplicacion.AplicacionName + "&revitversion=" + aplicacion.version.RevitVersion);
            }
            catch
            {

            }
          
            client.Dispose();
            // An empty machine reply, from a failure or from the server, ends the lookup with
            // null.
            if (cpustring == "")
            {
                return null;
            }



            string dowtring = cpustring.Replace("\n", "");
            string remaining = dowtring.Substring(1);

            string dowtring2 = stringappsfrombd.Replace("\n", "");
            string remaining2 = dowtring2.Substring(1);

            string dowtring3 = stringcouponsfrombd.Replace("\n", "");
            string remaining3 = dowtring3.Substring(1);

            var serializer = new JavaScriptSerializer();

            var book = serializer.Deserialize<List<APPS>>(remaining2);
            var booko = serializer.Deserialize<List<COUPONS>>(remaining3);
            // Only the first coupon is used; its DAYS goes through stringadouble and
            // Convert.ToInt16, and with no coupon the day count stays 0.
            COUPONS firstCoupon = booko.FirstOrDefault();
            int coupondays = 0;
            if(firstCoupon!=null)
             coupondays = Convert.ToInt16(Utiles.stringadouble(firstCoupon.DAYS));
            var bookcpus = serializer.Deserialize<List<CPUS>>(remaining);

            // An app list that deserializes to null shows a dialog and returns null.
            if (book == null)
            {
                System.Windows.Forms.MessageBox.Show("An error has occurred, please contact www.vendorlicense.example");
                return null;
            }
            foreach (APPS App in book)
            {
                double result = 0;
                // VERSION is parsed and printed back with the current culture before a text
                // comparison, so "2.0" becomes "2" and matches an AplicacionVersion of "2" but not
                // "2.0".
                double.TryParse(App.VERSION, out result);
                if (result.ToString() == aplicacion.version.AplicacionVersion && App.REVITVERSION == aplicacion.version.RevitVersion)
                {
                    foreach (CPUS cpu in bookcpus)
                    {
                        // One extra request is made for each machine row under each matching app.
                        string assigncontent = new WebClient().DownloadString(@"http://secure.vendorlicense.example/getAssign.php?cpuid=" + cpu.ID + "&appid=" + App.ID);
                        string dowtring4 = assigncontent.Replace("\n", "");
                        string remaining4 = dowtring4.Substring(1);

                        var book2 = serializer.Deserialize<List<ASSIGN>>(remaining4);

                        // An empty assignment list leaves aplicacion unchanged for that machine.
                        if (book2.Count > 0)
                        {
                            ASSIGN assign = book2.FirstOrDefault();
                            // Today's date is the fallback when DATE has fewer than three
                            // dash-separated parts.
                            int year = DateTime.Today.Year;
                            int month = DateTime.Today.Month;
                            int day = DateTime.Today.Day;
                            var fechasplit = assign.DATE.Split(new char[] { '-' });
                            if (fechasplit.Count() > 2)
                            {

                                // Parts a-b-c become year a, month b, day c; a part that fails
                                // TryParse becomes 0, and the DateTime constructor then throws.
                                var sanno = assign.DATE.Split(new char[] { '-' })[0].ToString();
                                var sdia = assign.DATE.Split(new char[] { '-' })[1].ToString();
                                var smes = assign.DATE.Split(new char[] { '-' })[2].ToString();
                                int.TryParse(sanno, out year);
                                int.TryParse(sdia, out month);
                                int.TryParse(smes, out day);

                            }

                            DateTime fecha = new DateTime(year, month, day);

                            // The activation code is set only when ACTIVE is "1" and ACT_CODE is
                            // not empty; Code() stores it as unpadded uppercase hex, one group per
                            // character.
                            if (assign.ACTIVE == "1")
                            {
                                if (assign.ACT_CODE != "")
                                {
                                    aplicacion.version.CodigodeActivacion = assign.ACT_CODE.Code();
                                }
                            }
                            // These fields are overwritten for every matching assignment, so when
                            // several machines match, the last one wins.
                            aplicacion.version.Coupon = coupondays;
                            aplicacion.version.FechaExpiracion = fecha;
                            aplicacion.version.CodigodeMaquina = cpuName;
                        }
                    }
                }
            }
            // The same instance passed in is returned, with any changes made above.
            return aplicacion;
        }

        /// <summary>
        /// Get the data from apps and CPUS given a cpuName and an application
        /// </summary>
        /// <param name="app"></param>
        /// <param name="cpuName"></param>
        public static DatosAplicacion GetandSetApplicationDataFromDataBase(SetUp.Aplicacion app, string cpuName)
        {

            // Builds a fresh DatosAplicacion from the SetUp.Aplicacion fields and delegates to the
            // main lookup.
            DatosAplicacion va = new DatosAplicacion(app.ApplicationName);
            va.version = new VersionAplicacion(app.RevitVersion, app.Applicationversion);

            return GetandSetApplicationDataFromDataBase(va, cpuName);
        }

        /// <summary>
        /// Send error message to Obrorio
        /// </summary>
        /// <param name="app">The app with error</param>
        /// <param name="MensajeCompleto">Complete message</param>
        public static bool SendErrorMessage(SetUp.Aplicacion app, string MensajeCompleto)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                // No hay conexion
                return false;
            }
            
            string cpuName = FingerPrint.Value();

            WebClient client = new WebClient();
            // The error text is URL-escaped, with null sent as an empty string.
            string downloadString = client.DownloadString(@"http://secure.vendorlicense.example/writeerror.php?appname=" + app.ApplicationName + "&revitversion=" + app.RevitVersion + "&version=" + app.Applicationversion + "&cpucode=" + cpuName + "&errortext=" + Uri.EscapeDataString(MensajeCompleto ?? ""));
            // Success follows the same rule as ExportLicense: any reply other than "error" or an
            // empty string.
            if (downloadString == "error")
                return false;
            if (downloadString == "")
                return false;

            return true;

        }

        /// <summary>
        /// Get public IP of your machine
        /// </summary>
        public static string GetPublicIP()
        {

            // No connectivity check is made here; a network failure throws from GetResponse.
            WebRequest req = WebRequest.Create("http://checkip.dyndns.org");
            string response;
            using (WebResponse resp = req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                response = sr.ReadToEnd().Trim();
            }
            // Takes the text after the first colon, skips one character and stops at the next '<',
            // so "Address: X</body>" yields "X".
            return response.Split(':')[1].Substring(1).Split('<')[0];

        }

    }


}
