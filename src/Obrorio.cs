/*
 * Decides whether a Revit add-in may open and keeps its licence state under HKCU\Software, in one
 * key per suite, application and Revit version holding four encoded-name values: date, version,
 * machine code and activation code. The registry readers create any missing keys or values, their
 * record is compared with a database record from AskObrorio, and CoordinaAplicaciones makes the
 * registry follow the database. PuedoAbrirAplicacion opens on a valid licence or an unexpired
 * trial and otherwise shows Aviso. At shutdown, CierreRevit looks online for newer versions only
 * while an XML call counter reads 0, then sets it to 1. The static firsttime flag is set by
 * GetCurrentWindowsRegistryApplication and read by PuedoAbrirAplicacion, so the read must come
 * first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using Obrorio.Control;
using Obrorio.SetUp;
using System.Net.Configuration;
using System.IO.Compression;
using System.Security.Permissions;

namespace Obrorio
{
	public static class Obrorio
	{
		public static int MeHanLLamado = 0;
		/// <summary>
		/// Set to true when GetCurrentWindowsRegistryApplication finds no stored date;
		/// PuedoAbrirAplicacion uses it to choose the first-run mode of Aviso.
		/// </summary>
		public static bool firsttime = false;

		/// <summary>
		/// Gets the database record for this CPU, reads the registry record using the database
		/// expiry (or today) as the seed for a missing date, then syncs the two: database only goes
		/// to the registry, registry only goes to the database, and both go through
		/// CoordinaAplicaciones. Returns true on every path.
		/// </summary>
		public static bool Install(Aplicacion app, string CpuName)
		{
			DatosAplicacion DatosAplicacionBase = AskObrorio.GetandSetApplicationDataFromDataBase(app, CpuName);
			// Today is the fallback because IsTrialExpired treats an expiry of today as already
			// expired.
			DateTime FechaExpiracion = DateTime.Today;
			if (DatosAplicacionBase != null)
			{
				FechaExpiracion = DatosAplicacionBase.version.FechaExpiracion;
			}
			DatosAplicacion DatosAplicacionRegistro = GetFirstWindowsRegistryApplication(app, FechaExpiracion);
			if (DatosAplicacionRegistro == null && DatosAplicacionBase == null)
			{
				DatosCliente Cliente = new DatosCliente();
				RegisterinWindows(DatosAplicacionRegistro);
				AskObrorio.SaveApplicationData(DatosAplicacionRegistro);
				return true;

			}
			if (DatosAplicacionRegistro == null && DatosAplicacionBase != null)
			{
				RegisterinWindows(DatosAplicacionBase);
			}
			else if (DatosAplicacionRegistro != null && DatosAplicacionBase == null)
			{
				AskObrorio.SaveApplicationData(DatosAplicacionRegistro);

			}
			else if (DatosAplicacionRegistro != null && DatosAplicacionBase != null)
			{
				CoordinaAplicaciones(DatosAplicacionRegistro, DatosAplicacionBase);
			}
			return true;
		}
		/// <summary>
		/// Blanks the activation value in the registry and on the object, and returns the code the
		/// object held before the clear.
		/// </summary>
		public static string UnRegisterinWindows(DatosAplicacion Aplicacion)
		{
			RegistryKey Key = GetApplicationKey(Aplicacion);
			Key.SetValue(Aplicacion.CodifiedAuthCodeName(), "");
			string CodigoRegistro = Aplicacion.version.CodigodeActivacion;
			Aplicacion.version.CodigodeActivacion = "";
			return CodigoRegistro;


		}
		/// <summary>
		/// Writes all four values; each call reopens the application key, which GetApplicationKey
		/// creates when it is missing.
		/// </summary>
		public static void RegisterinWindows(DatosAplicacion Aplicacion)
		{
			RegisterNewDate(Aplicacion);
			RegisterNewVersion(Aplicacion);
			RegisterMAC_Code(Aplicacion);
			RegisterNewAuthCode(Aplicacion);
		}
		/// <summary>
		/// Writes all four values only when the registry holds no date value; an existing non-empty
		/// date is parsed into a local and nothing is written. Returns true either way.
		/// </summary>
		public static bool RegisterOrOverrideDate(DatosAplicacion Aplicacion, DatosCliente NuevoCliente)
		{
			DateTime DateNow = DateTime.Today;
			string DateNowCoded = DateNow.ToShortTimeString().Code();
			RegistryKey Key = GetApplicationKey(Aplicacion);
			Object ObjbaseCode = Key.GetValue(Aplicacion.CodifiedTimeName());
			DateTime FechaBase = DateTime.Today;
			if (ObjbaseCode != null)
			{
				if (ObjbaseCode is string)
				{
					string baseCode = ObjbaseCode as string;
					if (baseCode != "")
						FechaBase = System.Convert.ToDateTime(baseCode.UnCode());
				}
			}
			else
			{
				RegisterNewDate(Aplicacion);
				RegisterNewVersion(Aplicacion);
				RegisterMAC_Code(Aplicacion);
				RegisterNewAuthCode(Aplicacion);
			}
			return true;
		}

		public static void RegisterNewDate(DatosAplicacion Aplicacion)
		{
			RegistryKey Key = GetApplicationKey(Aplicacion);
			// The date is written through CodedFechaInstalacion in dd/MM/yyyy form, which the
			// readers below split on '/'.
			Key.SetValue(Aplicacion.CodifiedTimeName(), Aplicacion.version.CodedFechaInstalacion());
		}
		public static void RegisterNewVersion(DatosAplicacion Aplicacion)
		{
			RegistryKey Key = GetApplicationKey(Aplicacion);
			// The version is written as plain text under an encoded value name, unlike the date.
			Key.SetValue(Aplicacion.CodifiedVersion(), Aplicacion.version.AplicacionVersion);

		}
		/// <summary>
		/// Activation and machine codes are written exactly as the object holds them, with no
		/// further encoding here.
		/// </summary>
		public static void RegisterNewAuthCode(DatosAplicacion Aplicacion)
		{
			RegistryKey Key = GetApplicationKey(Aplicacion);
			Key.SetValue(Aplicacion.CodifiedAuthCodeName(), Aplicacion.version.CodigodeActivacion);

		}
		public static void RegisterMAC_Code(DatosAplicacion Aplicacion)
		{
			RegistryKey Key = GetApplicationKey(Aplicacion);
			Key.SetValue(Aplicacion.CodifiedMachineName(), Aplicacion.version.CodigodeMaquina);

		}

		/// <summary>
		/// Walks from HKCU\Software to the suite, application and Revit-version subkeys, creating
		/// any missing level and reopening it for writing, and returns the writable Revit-version
		/// key.
		/// </summary>
		private static RegistryKey GetApplicationKey(DatosAplicacion Aplicacion)
		{
			RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
			RegistryKey obrorioKey = softwareKey.OpenSubKey(Aplicacion.CodifiedObrorioName(), true);

			if (obrorioKey == null)
			{
				obrorioKey = softwareKey.CreateSubKey(Aplicacion.CodifiedObrorioName());
				obrorioKey = softwareKey.OpenSubKey(Aplicacion.CodifiedObrorioName(), true);
			}
			RegistryKey appKey = obrorioKey.OpenSubKey(Aplicacion.CodifiedApplicationName(), true);
			if (appKey == null)
			{
				appKey = obrorioKey.CreateSubKey(Aplicacion.CodifiedApplicationName());
				appKey = obrorioKey.OpenSubKey(Aplicacion.CodifiedApplicationName(), true);
			}

			RegistryKey revitKey = appKey.OpenSubKey(Aplicacion.version.RevitVersion, true);
			if (revitKey == null)
			{
				revitKey = appKey.CreateSubKey(Aplicacion.version.RevitVersion);
				revitKey = appKey.OpenSubKey(Aplicacion.version.RevitVersion, true);
			}
			return revitKey;
		}

		/// <summary>
		/// Repeats the first level of GetApplicationKey; the record with an empty application name
		/// exists only to supply the encoded suite name.
		/// </summary>
		private static RegistryKey GetObrorioKey()
		{
			DatosAplicacion Prueba = new DatosAplicacion("");
			RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
			RegistryKey obrorioKey = softwareKey.OpenSubKey(Prueba.CodifiedObrorioName(), true);
			if (obrorioKey == null)
			{
				obrorioKey = softwareKey.CreateSubKey(Prueba.CodifiedObrorioName());
				obrorioKey = softwareKey.OpenSubKey(Prueba.CodifiedObrorioName(), true);

			}
			return obrorioKey;

		}

		/// <summary>
		/// Builds the record for app from its registry key. A missing date is seeded from
		/// expiracion and written together with the version, and a missing machine code is taken
		/// from FingerPrint and written. An existing activation code is kept in its stored, encoded
		/// form, which is the form Eraseapp compares against.
		/// </summary>
		public static DatosAplicacion GetFirstWindowsRegistryApplication(Aplicacion app, DateTime expiracion)
		{
			DatosAplicacion Aplicacion = new DatosAplicacion(app.ApplicationName);
			Aplicacion.version = new VersionAplicacion(app.RevitVersion, app.Applicationversion);
			Aplicacion.version.FechaExpiracion = DateTime.Today;
			//Actualizaregistro
			RegistryKey Key = GetApplicationKey(Aplicacion);

			Object ObjbaseTime = Key.GetValue(Aplicacion.CodifiedTimeName());
			if (ObjbaseTime == null)
			{
				Aplicacion.version.FechaExpiracion = expiracion;
				RegisterNewDate(Aplicacion);
				RegisterNewVersion(Aplicacion);
			}
			else
			{
				DateTime baseTime = DateTime.Today;
				if (ObjbaseTime is string)
				{
					string baseCode = ObjbaseTime as string;
					string baseCode2 = baseCode.UnCode();
					// The decoded text is split on '/' into day, month and year, the order
					// CodedFechaInstalacion writes; each part goes through stringadouble and
					// Convert.ToInt16.
					string[] listdates = baseCode2.Split(new char[] { '/' });
					string basedia = DateTime.Today.Day.ToString();
					string basemonth = DateTime.Today.Month.ToString();
					string baseyear = DateTime.Today.Year.ToString();
					basedia = listdates[0];
					if (listdates.Length > 0)
						basemonth = listdates[1];
					if (listdates.Length > 1)
						baseyear = listdates[2];
					int cday = System.Convert.ToInt16(basedia.stringadouble());
					int cmonth = System.Convert.ToInt16(basemonth.stringadouble());
					int cyear = System.Convert.ToInt16(baseyear.stringadouble());
					// If the pair is not a valid date the constructor throws and the pair is tried
					// swapped: text 11/25/Y gives day 11 and month 25, which fails, and the retry
					// yields month 11, day 25.
					try
					{
						baseTime = new DateTime(cyear, cmonth, cday);
					}
					catch
					{
						baseTime = new DateTime(cyear, cday, cmonth);
					}

				}
				Aplicacion.version.FechaExpiracion = baseTime;
			}

			Object ObjbaseCode = Key.GetValue(Aplicacion.CodifiedAuthCodeName());
			if (ObjbaseCode != null)
			{
				if (ObjbaseCode is string)
				{
					Aplicacion.version.CodigodeActivacion = ObjbaseCode as string;
				}
			}
			Object baseMachine = Key.GetValue(Aplicacion.CodifiedMachineName());
			if (baseMachine != null)
			{
				if (baseMachine is string)
				{
					Aplicacion.version.CodigodeMaquina = baseMachine as string;
				}
			}
			else
			{
				// A missing machine value is filled from the current fingerprint and stored at
				// once, so later reads find it.
				Aplicacion.version.CodigodeMaquina = FingerPrint.Value();
				RegisterMAC_Code(Aplicacion);
			}
			//Comprobaactivacion
			return Aplicacion;
		}

		/// <summary>
		/// Main registry read at startup and shutdown. With no stored date the machine is taken as
		/// new: firsttime is set, the database is asked for a record for this fingerprint, and the
		/// call returns null or writes that record's date and activation code. Otherwise the values
		/// are read as in GetFirstWindowsRegistryApplication and all four are written back.
		/// </summary>
		public static DatosAplicacion GetCurrentWindowsRegistryApplication(Aplicacion app)
		{
			DatosAplicacion Aplicacion = new DatosAplicacion(app.ApplicationName);
			Aplicacion.version = new VersionAplicacion(app.RevitVersion, app.Applicationversion);
			//Actualizaregistro
			RegistryKey Key = GetApplicationKey(Aplicacion);

			Object ObjbaseTime = Key.GetValue(Aplicacion.CodifiedTimeName());
			if (ObjbaseTime == null)
			{
				firsttime = true;
				string MachineCode =FingerPrint.Value();
				DatosAplicacion SQLApplication = AskObrorio.GetandSetApplicationDataFromDataBase(app, MachineCode);
				if (SQLApplication == null)
                {
					return null;
                }
                else
                {
					SQLApplication.version.CodigodeMaquina = MachineCode;
					RegisterNewDate(SQLApplication);
					RegisterNewAuthCode(SQLApplication);
					return SQLApplication;
				}
			}
			else
			{
				DateTime baseTime = DateTime.Today;
				if (ObjbaseTime is string)
				{
					if (ObjbaseTime.ToString() == "")
					{
						// An empty date value is read as yesterday, so IsTrialExpired reports the
						// trial as expired.
						baseTime = DateTime.Today.AddDays(-1);
					}
					else
					{
						string baseCode = ObjbaseTime as string;
						string baseCode2 = baseCode.UnCode();
						string[] listdates = baseCode2.Split(new char[] { '/' });
						string basedia = DateTime.Today.Day.ToString();
						string basemonth = DateTime.Today.Month.ToString();
						string baseyear = DateTime.Today.Year.ToString();
						basedia = listdates[0];
						if (listdates.Length > 0)
							basemonth = listdates[1];
						if (listdates.Length > 1)
							baseyear = listdates[2];
						int cday = System.Convert.ToInt16(basedia.stringadouble());
						int cmonth = System.Convert.ToInt16(basemonth.stringadouble());
						int cyear = System.Convert.ToInt16(baseyear.stringadouble());
						try
						{
							baseTime = new DateTime(cyear, cmonth, cday);
						}
						catch
						{
							baseTime = new DateTime(cyear, cday, cmonth);
						}
					}

				}
				Aplicacion.version.FechaExpiracion = baseTime;
				Object ObjbaseCode = Key.GetValue(Aplicacion.CodifiedAuthCodeName());
				if (ObjbaseCode != null)
				{
					if (ObjbaseCode is string)
					{
						Aplicacion.version.CodigodeMaquina = Aplicacion.version.CodigodeMaquina.Code();
						Aplicacion.version.CodigodeActivacion = ObjbaseCode as string;
					}
				}
				Object baseMachine = Key.GetValue(Aplicacion.CodifiedMachineName());
				if (baseMachine != null)
				{
					if (baseMachine is string)
					{
						Aplicacion.version.CodigodeMaquina = baseMachine as string;
					}
				}
				else
				{
					Aplicacion.version.CodigodeMaquina = FingerPrint.Value();
					RegisterMAC_Code(Aplicacion);
				}
				//Comprobaactivacion
				RegisterinWindows(Aplicacion);
				return Aplicacion;
			}
		}

		/// <summary>
		/// Builds one record for each Revit-version subkey of each application subkey under the
		/// suite key. Value names are matched against encoded labels from an empty-named record,
		/// and application names are decoded from the subkey names. Unlike the single-application
		/// readers, this one decodes the activation code.
		/// </summary>
		public static IList<DatosAplicacion> GetAllRegistryApplications()
		{
			DatosAplicacion ObrorioPrueba = new DatosAplicacion("");
			RegistryKey obrorioKey = GetObrorioKey();
			string[] AplicationsNames = obrorioKey.GetSubKeyNames();
			List<DatosAplicacion> ldatosapps = new List<DatosAplicacion>();
			//Obrorio Key

			foreach (string s1 in AplicationsNames)
			{
				RegistryKey appKey = obrorioKey.OpenSubKey(s1, true);
				DateTime baseTime = DateTime.Today;

				//Applications Keys

				foreach (string s2 in appKey.GetSubKeyNames())
				{
					RegistryKey RevitKey = appKey.OpenSubKey(s2, true);
					DatosAplicacion Aplicacion = new DatosAplicacion(s1.UnCode());
					Aplicacion.version = new VersionAplicacion();
					Aplicacion.version.RevitVersion = s2;

					foreach (string s3 in RevitKey.GetValueNames())
					{
						if (RevitKey.GetValue(s3) == null)
						{
							continue;
						}
						else
						{
							if (s3 == ObrorioPrueba.CodifiedVersion())
							{
								string valor = RevitKey.GetValue(s3).ToString();
								Aplicacion.version.AplicacionVersion = valor;
							}
							else if (s3 == ObrorioPrueba.CodifiedTimeName())
							{
								string valor = RevitKey.GetValue(s3).ToString().UnCode();
								string baseCode = valor;
								// Exact dd/MM/yyyy is tried first; any other text falls back to
								// Convert.ToDateTime under the current culture, which throws if
								// the text is not a date.
								if (!DateTime.TryParseExact(baseCode, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out baseTime))
									baseTime = System.Convert.ToDateTime(baseCode);
								Aplicacion.version.FechaExpiracion = baseTime;
							}
							else if (s3 == ObrorioPrueba.CodifiedMachineName())
							{
								string valor = RevitKey.GetValue(s3).ToString();
								Aplicacion.version.CodigodeMaquina = valor;
							}
							else if (s3 == ObrorioPrueba.CodifiedAuthCodeName())
							{
								string valor = RevitKey.GetValue(s3).ToString().UnCode();
								Aplicacion.version.CodigodeActivacion = valor;
							}
						}
					}
					ldatosapps.Add(Aplicacion);
				}
			}
			return ldatosapps;
		}

		public static bool Test()
		{
			return true;
		}

		/// <summary>
		/// Returns true when the registry record is licensed or its trial has not ended, and false
		/// when there is no record. Otherwise Aviso is built; if it reports couponrecent, a first
		/// run opens without a dialog and a later run returns false without one, and in every other
		/// case the dialog is shown modally and false is returned.
		/// </summary>
		public static bool PuedoAbrirAplicacion(Aplicacion app)
		{
			bool RecogeCupon = false;
			DatosAplicacion CurrentReistry = GetCurrentWindowsRegistryApplication(app);
            if (CurrentReistry == null)
            {
				return false;
            }
			Aviso windowsMessage;
			if (IsActive(CurrentReistry))
			{
				return true;
			}
			else
			{
				if (firsttime)
				{
					windowsMessage = new Aviso(CurrentReistry, true);
					RecogeCupon = windowsMessage.couponrecent;

					if (!RecogeCupon)
					{
						windowsMessage.ShowDialog();
					}
					else
					{
						return true;
					}
				}
				else
				{
					windowsMessage = new Aviso( CurrentReistry, false);
					RecogeCupon = windowsMessage.couponrecent;
					if (!RecogeCupon)
					{
						windowsMessage.ShowDialog();
					}
				}

				return false;
			}
		}


		/// <summary>
		/// A null record is inactive; a valid licence wins before the expiry date is checked.
		/// </summary>
		public static bool IsActive(DatosAplicacion datosapp)
		{

			if (datosapp != null)
			{
				if (IsLicensed(datosapp))
				{
					return true;
				}
				if (!IsTrialExpired(datosapp))
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsLicensed(DatosAplicacion Application)
		{
			// An empty activation code means unlicensed, without computing the expected code.
			if (Application.version.CodigodeActivacion == "")
			{
				return false;
			}
			else
			{
				return Eraseapp(Application);
			}
		}

		/// <summary>
		/// The expected value is EncriptCode.encripta of the machine code and application name,
		/// passed through Code; it must match the stored activation code exactly, with an ordinal
		/// comparison.
		/// </summary>
		public static bool Eraseapp(DatosAplicacion Application)
		{
			string EraseCode = Eraseall(Application.AplicacionName, Application.version.CodigodeMaquina).Code();
			string MyAuth = Application.version.CodigodeActivacion;
			if (string.Equals(MyAuth, EraseCode))
			{
				return true;
			}
			return false;
		}

		public static bool IsTrialExpired(DatosAplicacion Application)
		{
			// An expiry of today already counts as expired.
			if (Application.version.FechaExpiracion <= DateTime.Today)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Whole days from today to expiry: an expiry three days ahead gives 3 and a past expiry
		/// gives a negative number; more than 32767 days overflows Convert.ToInt16.
		/// </summary>
		public static int DaysLeft(DatosAplicacion Application)
		{
			return System.Convert.ToInt16((Application.version.FechaExpiracion - DateTime.Today).Days);
		}

		/// <summary>
		/// Returns false when there is no registry record. When the database has no record, the
		/// registry record is saved and judged; when both exist, they are synced and the database
		/// record is judged.
		/// </summary>
		public static bool IsAllreadyActive(Aplicacion app, string RevitVersion, double version)
		{
			string CpuId = FingerPrint.Value();
			DatosAplicacion DatosObrorio = AskObrorio.GetandSetApplicationDataFromDataBase(app ,CpuId);
			DatosAplicacion DatosWindows = GetCurrentWindowsRegistryApplication(app);
            if (DatosWindows == null)
            {
				return false;
            }
			if (DatosWindows != null && DatosObrorio == null)
			{
				AskObrorio.SaveApplicationData(DatosWindows);
				return IsActive(DatosWindows);
			}
			else if (DatosWindows != null && DatosObrorio != null)
			{
				CoordinaAplicaciones(DatosWindows, DatosObrorio);
				return IsActive(DatosObrorio);
			}
			return false;
		}


		public static bool ActivaCodigo(DatosAplicacion Application, string AuthCode)
		{
            if (Application == null)
            {
				return false;
            }
            // User input is compared raw with the derived code; on a match the encoded form is
            // stored, the form Eraseapp compares against. All four values are rewritten in both
            // cases.
            if (string.Equals(CreateAuthCode(Application.AplicacionName, Application.version.CodigodeMaquina), AuthCode))
			{
				Application.version.CodigodeActivacion = AuthCode.Code();
				RegisterinWindows(Application);
				return true;
			}
			else
			{
				RegisterinWindows(Application);
				return false;

			}
		}

		/// <summary>
		/// Computes the same value as Eraseall from the same inputs; ActivaCodigo uses it raw,
		/// while Eraseapp uses the Eraseall result encoded.
		/// </summary>
		private static string CreateAuthCode(string AplicacionName, string Codigo_MAc)
		{
			return EncriptCode.encripta(Codigo_MAc, AplicacionName);

		}
		public static string Eraseall(string AplicacionName, string Codigo_MAc)
		{
			return EncriptCode.encripta(Codigo_MAc, AplicacionName);

		}

		/// <summary>
		/// The database record wins. A different expiry writes the database date, and a different
		/// activation code is copied onto the registry-side object and written. Writes use the key
		/// named by the database record.
		/// </summary>
		public static void CoordinaAplicaciones(DatosAplicacion ApplicationWindows, DatosAplicacion ApplicationObrorio)
		{
			if (ApplicationWindows.version.FechaExpiracion
				 != ApplicationObrorio.version.FechaExpiracion)
			{
				RegisterNewDate(ApplicationObrorio);
			}
			
			if (ApplicationWindows.version.CodigodeActivacion
				!= ApplicationObrorio.version.CodigodeActivacion)
			{
				ApplicationWindows.version.CodigodeActivacion = ApplicationObrorio.version.CodigodeActivacion;
				RegisterNewAuthCode(ApplicationObrorio);
			}
		}

		/// <summary>
		/// The counter file in ruta_Obrorio_Misdocumentos that CompruebaAnteriores, BorraAnteriores
		/// and EscribeAnteriores share.
		/// </summary>
		public static string XmlName = "Configuration.xml";
		/// <summary>
		/// Returns the stored call count. A missing file is created with a fresh counter, and 0 is
		/// returned.
		/// </summary>
		public static int CompruebaAnteriores()
		{
			NumeroLLamadas Llamadas = new NumeroLLamadas();
			if (!Directory.Exists(Utiles.ruta_Obrorio_Misdocumentos()))
			{
				Directory.CreateDirectory(Utiles.ruta_Obrorio_Misdocumentos());
			}
			string fullFilePath = Utiles.ruta_Obrorio_Misdocumentos() + "\\" + XmlName;
			if (!File.Exists(fullFilePath))
			{
				Serializaciones.WriteToFile(Llamadas, fullFilePath);
				return 0;
			}

			XmlSerializer Serializador = new XmlSerializer(typeof(NumeroLLamadas));
			StreamReader Lector = new StreamReader(fullFilePath);
			Llamadas = (NumeroLLamadas)Serializador.Deserialize(Lector);
			Lector.Close();
			return Llamadas.numero;
		}
		/// <summary>
		/// Resets the count to 0, which lets the next CierreRevit or CierreRevit02 run its check
		/// again.
		/// </summary>
		public static void BorraAnteriores()
		{
			NumeroLLamadas Llamadas = new NumeroLLamadas();
			Llamadas.numero = 0;
			if (!Directory.Exists(Utiles.ruta_Obrorio_Misdocumentos()))
			{
				Directory.CreateDirectory(Utiles.ruta_Obrorio_Misdocumentos());
			}
			string fullFilePath = Utiles.ruta_Obrorio_Misdocumentos() + "\\" + XmlName;
			Serializaciones.WriteToFile(Llamadas, fullFilePath);
		}
		/// <summary>
		/// Sets the count to 1; both shutdown checks return early while the count is above 0.
		/// </summary>
		public static void EscribeAnteriores()
		{
			NumeroLLamadas Llamadas = new NumeroLLamadas();
			Llamadas.numero = 1;
			if (!Directory.Exists(Utiles.ruta_Obrorio_Misdocumentos()))
			{
				Directory.CreateDirectory(Utiles.ruta_Obrorio_Misdocumentos());
			}
			string fullFilePath = Utiles.ruta_Obrorio_Misdocumentos() + "\\" + XmlName;
			Serializaciones.WriteToFile(Llamadas, fullFilePath);
		}


		public static void EnviaError(Aplicacion app, string error)
		{
			AskObrorio.SendErrorMessage(app, error);
		}

		/// <summary>
		/// Without a network, or when the counter is already set, this returns at once; otherwise
		/// it sets the counter and compares each installed record with the newest published
		/// version. Newer versions are offered in DownloadForm. When there is nothing to download
		/// and the current application is licensed, an alerts page is shown instead.
		/// </summary>
		public static void CierreRevit(Aplicacion app)
		{
			if (!NetworkInterface.GetIsNetworkAvailable()) return;
			if (CompruebaAnteriores() > 0) return;
			EscribeAnteriores();
			SortedList<string, string> DownloadApplications = new SortedList<string, string>();
			IList<DatosAplicacion> Appsinstaladas = GetAllRegistryApplications();
			var appsactualizadas = ObtenUltimasVersiones();
			foreach (DatosAplicacion instalada in Appsinstaladas)
			{
                // Keys join the application name and Revit version with no separator, the same key
                // ObtenUltimasVersiones groups by.
                if (!appsactualizadas.ContainsKey(instalada.AplicacionName + instalada.version.RevitVersion)) continue;
                var appactualizada = appsactualizadas[instalada.AplicacionName + instalada.version.RevitVersion];
                
				// Versions are compared after stringadouble, not as text; a duplicate name and
				// version pair is added only once.
				if (appactualizada.VERSION.stringadouble() > instalada.version.AplicacionVersion.stringadouble())
				{
					if(!DownloadApplications.ContainsKey(appactualizada.APP_NAME + appactualizada.REVITVERSION))
						DownloadApplications.Add(appactualizada.APP_NAME + appactualizada.REVITVERSION, appactualizada.DOWNLOAD);
                }
				
			}
			//DescargaForm
			if (DownloadApplications.Count > 0)
			{
				DownloadForm Descargar = new DownloadForm(DownloadApplications);
				Descargar.ShowDialog();
			}
			else
			{
				DatosAplicacion actual = GetCurrentWindowsRegistryApplication(app);
				if (actual != null && IsLicensed(actual))
				{
					string uri = "https://secure.licensing.example/AppAlerts/Alerts/";
					// A HEAD request confirms the page answers 200 before the dialog opens; web
					// errors are ignored and nothing is shown.
					var request = (HttpWebRequest)WebRequest.Create(uri);
					request.Method = "HEAD";
					try
					{
						var response = (HttpWebResponse)request.GetResponse();
						bool validurl = response.StatusCode == HttpStatusCode.OK;
						response.Close();
						if (validurl)
						{
							HTML_control alerts = new HTML_control(uri);
							alerts.ShowDialog();
						}
					}
					catch (WebException)
					{
					}


				}
			}
		}
        /// <summary>
        /// Downloads the published app list as JSON, removes newlines and drops the first character
        /// before parsing. It groups entries by name plus Revit version and keeps the highest
        /// VERSION in each group, so 1.2, 1.5 and 1.3 keep 1.5, and on a tie the earlier entry
        /// stays. A web error yields an empty dictionary, and then no update is found.
        /// </summary>
        private static Dictionary<string, APPS> ObtenUltimasVersiones()
        {
			var serializer = new JavaScriptSerializer();
			string response;
			using (var client = new WebClient())
			{
				try
				{
					response = client.DownloadString("https://secure.licensing.example/getAllApps.php");
				}
				catch (WebException)
				{
					return new Dictionary<string, APPS>();
				}
			}
			var applist = serializer.Deserialize<List<APPS>>(response.Replace("\n", "").Substring(1));
			var versionesporapp = applist.GroupBy(aplicacion => aplicacion.APP_NAME + aplicacion.REVITVERSION).ToDictionary(G => G.Key, G => G.ToList());
			var appsactuales = new Dictionary<string,APPS>();

			foreach (var pareja in versionesporapp)
			{
				APPS Actual = null;
				foreach (APPS app in pareja.Value)
				{
					if (Actual == null) Actual = app;
					else if (Actual.VERSION.stringadouble() < app.VERSION.stringadouble())
					{
						Actual = app;
					}
				}
				appsactuales.Add(pareja.Key, Actual);
			}
			return appsactuales;
		}



		public static void CierreRevit02(Aplicacion app)
        {
			if (CompruebaAnteriores() > 0) return;
			EscribeAnteriores();
			SortedList<string, string> DownloadApplications = new SortedList<string, string>();
			IList<DatosAplicacion> Appsinstaladas = GetAllRegistryApplications();

			foreach (DatosAplicacion instalada in Appsinstaladas)
			{
				string PathDownload = "";
				string filepath = "https://www.licensing.example/Downloads/" + instalada.AplicacionName + "/" + instalada.version.RevitVersion + "/versions.txt";
				using (WebClient wc = new WebClient())
				{
					try
					{
						var versions = wc.DownloadString(filepath);
						if (versions != null)
						{
							int maxim = 0;
							string[] listver = versions.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
							foreach (string s in listver)
							{
								int numver = Convert.ToInt16(s);
								if (numver > maxim) maxim = numver;
							}
							if (maxim > Convert.ToInt16(instalada.version.AplicacionVersion))
							{
								PathDownload = "https://www.licensing.example/Downloads/" + instalada.AplicacionName + "/" + instalada.version.RevitVersion + "/";
								string AplName = instalada.AplicacionName + " " + instalada.version.RevitVersion + "." + maxim.ToString();
                                if (!DownloadApplications.ContainsKey(AplName))
                                {
									DownloadApplications.Add(AplName, PathDownload);
								}
								
							}
						}
					}
					catch
					{

					}

				}
			}
			//DescargaForm
			if (DownloadApplications.Count > 0)
			{
				DownloadForm Descargar = new DownloadForm(DownloadApplications);
				Descargar.ShowDialog();
			}
			else
			{
				DatosAplicacion actual = GetCurrentWindowsRegistryApplication(app);
				if (actual != null && IsLicensed(actual))
				{
					string uri = "https://secure.licensing.example/AppAlerts/Alerts/";
					var request = (HttpWebRequest)WebRequest.Create(uri);
					request.Method = "HEAD";
					try
					{
						var response = (HttpWebResponse)request.GetResponse();
						bool validurl = response.StatusCode == HttpStatusCode.OK;
						response.Close();
						if (validurl)
						{
							HTML_control alerts = new HTML_control(uri);
							alerts.ShowDialog();
						}
					}
					catch (WebException)
					{
					}
				}
			}
		}
	}
}
