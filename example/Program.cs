using System;
using Obrorio.SetUp;

namespace Example
{
	/// <summary>
	/// Does an add-in's part: asks whether it may open when its host starts, and offers updates when the host closes
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			Aplicacion app = new Aplicacion { ApplicationName = args[0], RevitVersion = args[1], Applicationversion = args[2] };
			Obrorio.Obrorio.BorraAnteriores();
			bool puede = Obrorio.Obrorio.PuedoAbrirAplicacion(app);
			Console.WriteLine(app.ApplicationName + (puede ? " may open." : " may not open."));
			Obrorio.Obrorio.CierreRevit(app);
		}
	}
}
