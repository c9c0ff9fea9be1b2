using System.Linq;
using System.Net.NetworkInformation;

namespace Obrorio
{
	/// <summary>
	/// The code of this machine
	/// </summary>
	public static class FingerPrint
	{
		/// <summary>
		/// Physical address of the first working network interface that is not the loopback, as hex digits
		/// </summary>
		public static string Value()
		{
			NetworkInterface Tarjeta = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
				n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
			if (Tarjeta == null)
			{
				return "";
			}
			return Tarjeta.GetPhysicalAddress().ToString();
		}
	}
}
