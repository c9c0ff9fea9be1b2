/*
 * Dialog for an application that is not active, with three rows of box and button. When the caller
 * passes firsttime and the version has coupon days, the constructor first moves the expiry date to
 * today plus those days, passes the data to Obrorio.RegisterNewDate and
 * AskObrorio.SavenewFechaActivacion, and sets couponrecent. Each button handler puts its answer in
 * Respuesta. Only a code that ActivaCodigo accepts sets DialogResult to OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obrorio.Control
{
	/// <summary>
	/// Tells the user that the application is not active, and lets him ask for a code, activate it or redeem a coupon
	/// </summary>
	public class Aviso : Form
	{
		/// <summary>
		/// Callers read this after construction; it is true only when the constructor applied
		/// coupon days.
		/// </summary>
		public bool couponrecent = false;
		private DatosAplicacion Aplicacion;
		internal TextBox Correo = new TextBox();
		internal TextBox Codigo = new TextBox();
		internal TextBox Cupon = new TextBox();
		internal Button PedirCodigo;
		internal Button Activar;
		internal Button Canjear;
		internal Label Respuesta = new Label();

		public Aviso(DatosAplicacion app, bool firsttime)
		{
			Aplicacion = app;
			// With Coupon 30 the new expiry is today plus 30 days; zero or negative coupon days
			// leave the dates alone.
			if (firsttime && app.version.Coupon > 0)
			{
				app.version.FechaExpiracion = DateTime.Today.AddDays(app.version.Coupon);
				Obrorio.RegisterNewDate(app);
				AskObrorio.SavenewFechaActivacion(app);
				couponrecent = true;
			}

			Text = app.AplicacionName;
			ClientSize = new Size(420, 250);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			Label Mensaje = new Label();
			Mensaje.Text = app.AplicacionName + " for Revit " + app.version.RevitVersion + " is not active.";
			Mensaje.SetBounds(10, 10, 400, 40);
			Controls.Add(Mensaje);
			PedirCodigo = Fila("E-mail", Correo, "Ask for a code", 60, PideCodigo);
			Activar = Fila("Code", Codigo, "Activate", 100, Activa);
			Canjear = Fila("Coupon", Cupon, "Redeem coupon", 140, Canjea);
			Respuesta.SetBounds(10, 180, 400, 60);
			Controls.Add(Respuesta);
		}

		/// <summary>
		/// Builds one row at height Y and returns its button, so handlers and tests can reach it;
		/// rows at 60, 100 and 140 stay 40 pixels apart.
		/// </summary>
		private Button Fila(string Nombre, TextBox Caja, string Accion, int Y, EventHandler Click)
		{
			Label Etiqueta = new Label();
			Etiqueta.Text = Nombre;
			Etiqueta.SetBounds(10, Y + 3, 60, 20);
			Caja.SetBounds(75, Y, 200, 20);
			Button Boton = new Button();
			Boton.Text = Accion;
			Boton.SetBounds(285, Y - 2, 125, 25);
			Boton.Click += Click;
			Controls.Add(Etiqueta);
			Controls.Add(Caja);
			Controls.Add(Boton);
			return Boton;
		}

		private void PideCodigo(object sender, EventArgs e)
		{
			Respuesta.Text = AskObrorio.AskFormail(Aplicacion, Correo.Text);
		}

		private void Activa(object sender, EventArgs e)
		{
			if (Obrorio.ActivaCodigo(Aplicacion, Codigo.Text))
			{
				Respuesta.Text = "The application is now active.";
				// Setting DialogResult closes the dialog when it is shown modally.
				DialogResult = DialogResult.OK;
			}
			else
			{
				Respuesta.Text = Utiles.WrongCode;
			}
		}

		private void Canjea(object sender, EventArgs e)
		{
			// Sends the e-mail box's text along with the coupon. Aplicacion goes by reference, so
			// the call may replace the data this form holds.
			Respuesta.Text = AskObrorio.ASkForCoupon(ref Aplicacion, Correo.Text, Cupon.Text);
		}
	}
}
