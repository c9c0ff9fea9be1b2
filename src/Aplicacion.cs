namespace Obrorio.SetUp
{
	/// <summary>
	/// What a calling add-in tells of itself
	/// </summary>
	public class Aplicacion
	{
		public string ApplicationName { get; set; }

		public string RevitVersion { get; set; }

		public string Applicationversion { get; set; }
	}
}
