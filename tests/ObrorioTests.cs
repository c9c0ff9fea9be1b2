/*
 * xUnit tests that drive the add-in through the Windows registry and a stub server. The tests read
 * the server's logs and expect it to refuse mail, codes and coupons. Parallel runs are off because
 * tests share the registry, the count that CompruebaAnteriores reads and the default web proxy.
 * Closing inspects and closes each dialog a call opens so the test does not block, and SinServidor
 * cuts off the network for one call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Obrorio.Control;
using Obrorio.SetUp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrorio.Tests
{
	public class ObrorioTests
	{
		/// <summary>
		/// Joined to the clock ticks so two apps made within the same tick still get different
		/// names: Prueba, then the ticks, then 0, then 1 on the next call.
		/// </summary>
		static int Contador = 0;

		/// <summary>A new application each test, so that each starts with nothing in the registry</summary>
		static Aplicacion Nueva(string nombre = null, string revit = "2020", string version = "1")
		{
			return new Aplicacion { ApplicationName = nombre ?? "Prueba" + DateTime.Now.Ticks + Contador++, RevitVersion = revit, Applicationversion = version };
		}

		/// <summary>Runs act while a timer hands each form that it opens to look, then closes it; returns those forms</summary>
		static List<Form> Closing(Action act, Action<Form> look = null)
		{
			var shown = new List<Form>();
			// A Windows Forms timer ticks on the UI thread's message loop, which a modal dialog
			// keeps pumping, so it still fires while act is blocked in ShowDialog.
			var timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// ToList copies the open forms so that closing one does not change the collection
				// being walked; forms already in shown are skipped.
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !shown.Contains(f)).ToList())
				{
					shown.Add(form);
					// look runs before Close so it can still read and click the form's controls.
					look?.Invoke(form);
					form.Close();
				}
			};
			timer.Start();
			// The timer is disposed even when act throws, so it cannot close the forms of a later
			// test.
			try { act(); } finally { timer.Dispose(); }
			return shown;
		}

		static string Texto(Form form)
		{
			// When the form's type has a private instance field named msgbox_text, its value is
			// taken as the message text; otherwise the caption is returned.
			var field = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return field == null ? form.Text : (string)field.GetValue(form);
		}

		/// <summary>Runs act while no server can be reached: every request goes to a port where nothing listens</summary>
		static void SinServidor(Action act)
		{
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			// Port 1 on loopback has no listener, so every request that uses the default proxy
			// fails to connect; the old proxy comes back in finally.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
			try { act(); } finally { WebRequest.DefaultWebProxy = proxy; }
		}

		static string StubLog(string name)
		{
			// The folder comes from OBRORIO_STUB_LOGS; with that variable unset, Path.Combine gets
			// null and throws.
			return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("OBRORIO_STUB_LOGS"), name));
		}

		[Fact]
		public void FirstRun_AsksTheServer_RecordsTheApp_AndOpensTheNotice()
		{
			Aplicacion app = Nueva();
			// Starting at true makes Assert.False prove that the call itself returned false.
			bool puede = true;
			List<Form> shown = Closing(() => puede = Obrorio.PuedoAbrirAplicacion(app));
			Assert.False(puede);
			Assert.IsType<Aviso>(Assert.Single(shown));
			Assert.Contains(Obrorio.GetAllRegistryApplications(), a => a.AplicacionName == app.ApplicationName && a.version.RevitVersion == "2020");
		}

		[Fact]
		public void FirstRun_GivesThisMachinesCode()
		{
			DatosAplicacion datos = Obrorio.GetCurrentWindowsRegistryApplication(Nueva());
			Assert.Equal(FingerPrint.Value(), datos.version.CodigodeMaquina);
		}

		[Fact]
		public void Install_ThenTheNoticeShowsEachAnswerOfTheRefusingServer()
		{
			Aplicacion app = Nueva(version: "7");
			// Install must return true and record the given version and this machine's code.
			Assert.True(Obrorio.Install(app, FingerPrint.Value()));
			DatosAplicacion registrada = Obrorio.GetAllRegistryApplications().Single(a => a.AplicacionName == app.ApplicationName);
			Assert.Equal("7", registrada.version.AplicacionVersion);
			Assert.Equal(FingerPrint.Value(), registrada.version.CodigodeMaquina);

			var answers = new List<string>();
			bool puede = true;
			List<Form> shown = Closing(() => puede = Obrorio.PuedoAbrirAplicacion(app), form =>
			{
				var aviso = (Aviso)form;
				answers.Add(form.Controls.OfType<Label>().First().Text);
				aviso.Correo.Text = "user@mail.example";
				aviso.PedirCodigo.PerformClick();
				answers.Add(aviso.Respuesta.Text);
				aviso.Codigo.Text = "NOTACODE";
				aviso.Activar.PerformClick();
				answers.Add(aviso.Respuesta.Text);
				aviso.Cupon.Text = "NOTACOUPON";
				aviso.Canjear.PerformClick();
				answers.Add(aviso.Respuesta.Text);
			});
			Assert.False(puede);
			Assert.Single(shown);
			// The order follows the clicks: first the notice's opening label, then the answers to
			// mail, code and coupon.
			Assert.Equal(new[] { app.ApplicationName + " for Revit 2020 is not active.", Utiles.NoMail, Utiles.WrongCode, "Not a valid coupon" }, answers);
		}

		[Fact]
		public void IsAllreadyActive_IsFalseWithTheRefusingServer()
		{
			Aplicacion app = Nueva();
			Assert.False(Obrorio.IsAllreadyActive(app, app.RevitVersion, 1));
		}

		[Fact]
		public void ActivaCodigo_RefusesAWrongCodeAndNoApp_AndLicensesNothing()
		{
			Aplicacion app = Nueva();
			DatosAplicacion datos = Obrorio.GetCurrentWindowsRegistryApplication(app);
			Assert.False(Obrorio.ActivaCodigo(datos, "NOTACODE"));
			Assert.False(Obrorio.ActivaCodigo(null, "NOTACODE"));
			Assert.False(Obrorio.IsLicensed(datos));
			Assert.Equal("", Obrorio.GetAllRegistryApplications().Single(a => a.AplicacionName == app.ApplicationName).version.CodigodeActivacion);
		}

		[Fact]
		public void LicenceRules_AnUnlicensedAppWhoseTrialEndsTodayIsNotActive()
		{
			// One object is tested against all the rules. A trial ending today is already expired
			// and leaves 0 days. An activation code that is only the encoded text NOTACODE is no
			// licence, and three days past expiry gives -3.
			DatosAplicacion datos = new DatosAplicacion("Reglas");
			datos.version.FechaExpiracion = DateTime.Today;
			Assert.True(Obrorio.IsTrialExpired(datos));
			Assert.False(Obrorio.IsLicensed(datos));
			Assert.False(Obrorio.IsActive(datos));
			Assert.Equal(0, Obrorio.DaysLeft(datos));
			datos.version.CodigodeActivacion = "NOTACODE".Code();
			datos.version.FechaExpiracion = DateTime.Today.AddDays(-3);
			Assert.False(Obrorio.IsLicensed(datos));
			Assert.False(Obrorio.IsActive(datos));
			Assert.Equal(-3, Obrorio.DaysLeft(datos));
			Assert.False(Obrorio.IsActive(null));
		}

		[Fact]
		public void GetAllRegistryApplications_ListsEachAppAndRevitVersionDecoded()
		{
			Aplicacion app = Nueva(version: "2");
			Obrorio.Install(app, FingerPrint.Value());
			// The same name under a second Revit version makes a second entry, so two lines are
			// expected, each dated today.
			Obrorio.Install(Nueva(app.ApplicationName, "2021", "3"), FingerPrint.Value());
			var instaladas = Obrorio.GetAllRegistryApplications().Where(a => a.AplicacionName == app.ApplicationName)
				.Select(a => a.version.RevitVersion + " " + a.version.AplicacionVersion + " " + a.version.FechaExpiracion.ToString("d"));
			string hoy = DateTime.Today.ToString("d");
			// Sorted first, since the order of the listing is not part of what is checked.
			Assert.Equal(new[] { "2020 2 " + hoy, "2021 3 " + hoy }, instaladas.OrderBy(s => s));
		}

		[Fact]
		public void Anteriores_CountsOneCallUntilCleared()
		{
			// Other tests share this count, so it is cleared before counting from 0.
			Obrorio.BorraAnteriores();
			Assert.Equal(0, Obrorio.CompruebaAnteriores());
			Obrorio.EscribeAnteriores();
			Assert.Equal(1, Obrorio.CompruebaAnteriores());
			Obrorio.BorraAnteriores();
			Assert.Equal(0, Obrorio.CompruebaAnteriores());
		}

		[Fact]
		public void ExportLicense_OfAnUnlicensedApp_SaysSoAndIsFalse()
		{
			bool exportada = true;
			List<Form> shown = Closing(() => exportada = AskObrorio.ExportLicense(new DatosAplicacion("Sinlicencia")));
			Assert.False(exportada);
			Assert.Equal("This application is not licensed and cannot be exported.", Texto(Assert.Single(shown)));
		}

		[Fact]
		public void RefusingServer_AnswersMailCouponAndActivation()
		{
			DatosAplicacion datos = Obrorio.GetCurrentWindowsRegistryApplication(Nueva());
			Assert.Equal(Utiles.NoMail, AskObrorio.AskFormail(datos, "user@mail.example"));
			Assert.Equal("Not a valid coupon", AskObrorio.ASkForCoupon(ref datos, "user@mail.example", "NOTACOUPON"));
			Assert.Equal(Utiles.WrongCode, AskObrorio.ASkForActivation(datos));
		}

		[Fact]
		public void SendErrorMessage_IsRecordedByTheServer()
		{
			Aplicacion app = Nueva();
			// The ampersand and percent sign check that the text reaches the server log unchanged.
			Assert.True(AskObrorio.SendErrorMessage(app, "Fallo & 100% roto"));
			Obrorio.EnviaError(app, "Segundo fallo");
			string log = StubLog("errors.log");
			Assert.Contains(app.ApplicationName + " 2020 1 " + FingerPrint.Value() + ": Fallo & 100% roto\n", log);
			Assert.Contains(app.ApplicationName + " 2020 1 " + FingerPrint.Value() + ": Segundo fallo\n", log);
		}

		[Fact]
		public void SaveToTheServer_SendsThisMachinesCodeAndTheDate()
		{
			DatosAplicacion datos = new DatosAplicacion("Guardada" + DateTime.Now.Ticks);
			datos.version.FechaExpiracion = new DateTime(2026, 3, 4);
			AskObrorio.SaveApplicationData(datos);
			AskObrorio.SavenewFechaActivacion(datos);
			string log = StubLog("access.log");
			Assert.Contains("/getCpus.php?cpuname=" + FingerPrint.Value() + " ", log);
			// An application built from a name alone is expected to send Revit version 2016 and
			// version 0, with the month and day of the date unpadded.
			Assert.Contains("/setDate.php?appname=" + datos.AplicacionName + "&revitversion=2016&version=0&cpucode=" + FingerPrint.Value() + "&date=2026-3-4 ", log);
		}

		[Fact]
		public void CierreRevit_ListsNewerCatalogueVersionsOnceUntilCleared()
		{
			Aplicacion app = Nueva("Tablas", "2020", "1");
			Obrorio.Install(app, FingerPrint.Value());
			Obrorio.Install(Nueva("Tablas", "2021", "2"), FingerPrint.Value());
			Obrorio.Install(Nueva("Planos", "2020", "9"), FingerPrint.Value());
			Obrorio.BorraAnteriores();
			// Each entry is the name and Revit version run together; the stub catalogue is
			// expected to offer Tablas and Planos for 2020 but not Tablas for 2021.
			List<Form> shown = Closing(() => Obrorio.CierreRevit(app));
			var lista = ((DownloadForm)Assert.Single(shown)).Lista.Items.Cast<string>();
			Assert.Contains("Tablas2020", lista);
			Assert.Contains("Planos2020", lista);
			Assert.DoesNotContain("Tablas2021", lista);
			// A second call lists nothing until BorraAnteriores clears the count, and with no
			// server no form opens.
			Assert.Empty(Closing(() => Obrorio.CierreRevit(app)));
			Obrorio.BorraAnteriores();
			Assert.Single(Closing(() => Obrorio.CierreRevit(app)));
			Obrorio.BorraAnteriores();
			SinServidor(() => Assert.Empty(Closing(() => Obrorio.CierreRevit(Nueva()))));
		}

		[Fact]
		public void CierreRevit02_ListsTheNewestVersionOfVersionsTxt()
		{
			Aplicacion app = Nueva("Planos", "2021", "2");
			Obrorio.Install(app, FingerPrint.Value());
			Obrorio.Install(Nueva("Tablas", "2021", "2"), FingerPrint.Value());
			Obrorio.BorraAnteriores();
			List<Form> shown = Closing(() => Obrorio.CierreRevit02(app));
			var lista = ((DownloadForm)Assert.Single(shown)).Lista.Items.Cast<string>();
			// Here each entry is a name, a space and a version; only Planos is expected to have a
			// newer one.
			Assert.Contains("Planos 2021.4", lista);
			Assert.DoesNotContain("Tablas 2021.2", lista);
			Obrorio.BorraAnteriores();
			SinServidor(() => Assert.Empty(Closing(() => Obrorio.CierreRevit02(Nueva()))));
		}

		[Fact]
		public void GetPublicIP_IsTheAddressTheServiceSaw()
		{
			// The stub answers with the address it saw, which is loopback for a local run.
			Assert.Equal("127.0.0.1", AskObrorio.GetPublicIP());
		}

		[Fact]
		public void Codes_HexAndNumbers()
		{
			Assert.Equal("4F62726F72696F", "Obrorio".Code());
			Assert.Equal("Obrorio", "4F62726F72696F".UnCode());
			// Code and ToHex give two hex digits per UTF-8 byte, so ñ becomes C3B1; FromHex also
			// accepts dashes between pairs.
			Assert.Equal("41C3B16F", "Año".ToHex());
			Assert.Equal("AB", "41-42".FromHex());
			Assert.True("12".Isnumber());
			Assert.False("doce".Isnumber());
			// stringadouble pulls the number out of the text and yields 0 when there is none.
			Assert.Equal(2.5, "Version 2.5".stringadouble());
			Assert.Equal(7, "v7".stringadouble());
			Assert.Equal(0, "".stringadouble());
			Assert.Equal(0, "none".stringadouble());
		}

		[Fact]
		public void Serializaciones_ReadsBackWhatItWrites_AndSaysWhenItCannot()
		{
			string xml = new NumeroLLamadas { numero = 3 }.XmlSerializeToString();
			Assert.Equal(3, Serializaciones.XmlDeserializeFromString<NumeroLLamadas>(xml).numero);
			NumeroLLamadas mala = new NumeroLLamadas();
			// Malformed XML yields null and a message box, which Closing catches.
			List<Form> shown = Closing(() => mala = Serializaciones.XmlDeserializeFromString<NumeroLLamadas>("<no"));
			Assert.Null(mala);
			Assert.Contains("Probably you have updated", Texto(Assert.Single(shown)));
		}
	}
}
