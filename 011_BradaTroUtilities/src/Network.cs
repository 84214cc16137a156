using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace BradaTro.Utilities
{
	/// <summary>
	/// Network interface lookups.
	/// </summary>
	public static class Network
	{
		/// <summary>
		/// The interface this machine would use to reach the address: the one holding it (a local or
		/// loopback address), else the first active interface with a gateway and an address of the
		/// same family, else the first active one of that family; null when none is up.
		/// </summary>
		public static NetworkInterface GetBestInterface(IPAddress address)
		{
			var up = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up
				|| nic.NetworkInterfaceType == NetworkInterfaceType.Loopback).ToList();
			var sameFamily = up.Where(nic => nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == address.AddressFamily)).ToList();
			return up.FirstOrDefault(nic => nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(address)))
				?? (IPAddress.IsLoopback(address) ? sameFamily.FirstOrDefault(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) : null)
				?? sameFamily.FirstOrDefault(nic => nic.GetIPProperties().GatewayAddresses.Any())
				?? sameFamily.FirstOrDefault();
		}
	}
}
