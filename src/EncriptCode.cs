using System;
using System.Security.Cryptography;
using System.Text;

namespace Obrorio
{
	/// <summary>
	/// Activation codes
	/// </summary>
	public static class EncriptCode
	{
		/// <summary>
		/// The activation code of one application on one machine: a SHA-256 digest of both, as upper-case hex
		/// </summary>
		/// <param name="codigoMaquina">The machine code</param>
		/// <param name="aplicacionName">The application name</param>
		public static string encripta(string codigoMaquina, string aplicacionName)
		{
			using (SHA256 Resumen = SHA256.Create())
			{
				byte[] bytes = Resumen.ComputeHash(Encoding.UTF8.GetBytes(codigoMaquina + "|" + aplicacionName));
				return BitConverter.ToString(bytes).Replace("-", "");
			}
		}
	}
}
