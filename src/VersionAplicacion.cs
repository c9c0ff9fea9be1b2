/*
 * Holds the state of one application for one Revit version: application version, machine code,
 * activation code and expiry date, plus encoded forms of these for registry storage.
 */
using System;

using System.Windows.Forms;
using System.Globalization;

namespace Obrorio
{
	public class VersionAplicacion
	{
		
		public string RevitVersion = "2016";
		public string AplicacionVersion = "0";
		public string CodigodeMaquina = "";
		public string CodigodeActivacion = "";
		public int Coupon = 0;
		public DateTime FechaExpiracion = DateTime.Today;
		public VersionAplicacion()
		{
			// Coupon is still 0 here, so a new record expires today, which IsTrialExpired treats
			// as expired.
			FechaExpiracion = DateTime.Today.AddDays(Coupon);
		}
		public VersionAplicacion(string revitVersion, string appversion)
		{
			RevitVersion = revitVersion;
			AplicacionVersion = appversion;
			FechaExpiracion = DateTime.Today.AddDays(Coupon);
		}
		public string CodedAuthCode()
		{
			return CodigodeActivacion.Code();
		}
		public string CodedMachineCode()
		{
			return CodigodeMaquina.Code();
		}

		public string CodedFechaInstalacion()
		{
			// The format is fixed with the invariant culture; day 5 of month 3 becomes 05/03/
			// followed by the four-digit year, the layout the registry readers split and parse.
			string datecode = FechaExpiracion.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

			return datecode.Code();
		}

	}
}
