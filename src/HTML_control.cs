using System.Drawing;
using System.Windows.Forms;

namespace Obrorio.Control
{
	/// <summary>
	/// Shows a web page, such as the alerts page
	/// </summary>
	public class HTML_control : Form
	{
		public HTML_control(string uri)
		{
			Text = "Alerts";
			ClientSize = new Size(800, 600);
			WebBrowser Navegador = new WebBrowser();
			Navegador.Dock = DockStyle.Fill;
			Controls.Add(Navegador);
			Navegador.Navigate(uri);
		}
	}
}
