/*
 * Lets the user pick one update. The keys of the sorted list fill the list box in their sorted
 * order, and Download opens the value stored under the selected key with Process.Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Obrorio.Control
{
	/// <summary>
	/// Lists the applications that have a newer version, and downloads the chosen one
	/// </summary>
	public class DownloadForm : Form
	{
		private SortedList<string, string> Descargas;
		internal ListBox Lista = new ListBox();

		public DownloadForm(SortedList<string, string> downloads)
		{
			Descargas = downloads;
			Text = "Updates available";
			ClientSize = new Size(360, 220);
			Lista.SetBounds(10, 10, 340, 165);
			Lista.Items.AddRange(downloads.Keys.ToArray());
			// Needs at least one entry, because selecting index 0 of an empty list throws.
			Lista.SelectedIndex = 0;
			Button Descargar = new Button();
			Descargar.Text = "Download";
			Descargar.SetBounds(250, 185, 100, 25);
			Descargar.Click += Descarga;
			Controls.Add(Lista);
			Controls.Add(Descargar);
		}

		private void Descarga(object sender, EventArgs e)
		{
			Process.Start(Descargas[(string)Lista.SelectedItem]);
		}
	}
}
