/*
 * Holds one application's name and version record and derives the encoded names under which its
 * values are kept in the Windows registry. Each Codified method passes a fixed label or a name
 * field through the Code extension, and path joins the encoded suite and application names with a
 * Revit version below a current-user software root.
 */
using System;
using System.Windows.Forms;

namespace Obrorio
{
	public class DatosAplicacion
	{

		public string ObrorioName = "Obrorio";
		public string AplicacionName = "";
		public VersionAplicacion version = new VersionAplicacion();

		private static string Version = "Version";
		private static string Time = "Fecha";
		private static string Machine = "Maquina";
		private static string AuthCode = "Activacion";
		private static string Root = "HKEY_CURRENT_USER\\SOFTWARE\\";

		public string CodifiedVersion()
		{
			return Version.Code();
		}
		public string CodifiedTimeName()
		{
			return Time.Code();
		}
		public string CodifiedMachineName()
		{
			return Machine.Code();
		}
		public string CodifiedAuthCodeName()
		{
			return AuthCode.Code();
		}

		public string CodifiedApplicationName()
		{
			return AplicacionName.Code();
		}

		public string CodifiedObrorioName()
		{
			return ObrorioName.Code();
		}

		public string path(string RevitVersion)
		{
			// The result always ends with a backslash; for Revit version 2020 it is the root, the
			// encoded suite name, the encoded application name and 2020, each followed by a
			// backslash.
			return Root + CodifiedObrorioName() + "\\" + CodifiedApplicationName() + "\\" + RevitVersion + "\\";
		}

		public DatosAplicacion(string aplicacion)
		{
			AplicacionName = aplicacion;
		}


	}
}
