/*
 * Gathers one customer's data: e-mail, machine fingerprint, per-application records and activation
 * codes keyed by application name, with encoded accessors for the e-mail and machine code.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace Obrorio
{
	/// <summary>
	/// Incluye informacion de las aplicaciones
	/// </summary>
	public class DatosCliente
	{
		public string CorreoElectronico = "";
		public string CodigoMaquina = "";
		public SortedDictionary<string, DatosAplicacion> Aplicaciones = new SortedDictionary<string, DatosAplicacion>();
		public SortedDictionary<string,string> CodigosdeActivacion = new SortedDictionary<string,string>();
		public string LastProgramVersion = "";
		public bool IsActive = true;
		public bool IsAnonymous = true;
		public bool IsReported = true;
		private IList<string> AplicacionesCompradas = new List<string>();

		public DatosCliente()
		{
			// The machine code is taken from FingerPrint when the object is built, so it reflects
			// the machine running at that moment.
			CodigoMaquina = FingerPrint.Value();
			CorreoElectronico = "";
		}


		public string CodedMaC()
		{
			return CodigoMaquina.Code();
		}

		public string CodedAuthCode(string ApplicationName)
		{
			// The stored code is returned as it is, without passing through Code; an unknown
			// application name yields an empty string.
			if (CodigosdeActivacion.ContainsKey(ApplicationName))
			{
				return CodigosdeActivacion[ApplicationName];
			}
			return "";
		}

		public string CodedCorreoElectronico()
		{
			return CorreoElectronico.Code();
		}


	}
}
