using System.Diagnostics;
using System.Linq;

namespace BradaTro.Utilities
{
	/// <summary>
	/// Process lookups limited to the current user's session.
	/// </summary>
	public static class ProcessEx
	{
		/// <summary>
		/// Processes with the given name running in this session; excludeCurrent leaves this process out.
		/// </summary>
		public static Process[] GetOwnProcessesByName(string processName, bool excludeCurrent)
		{
			Process current = Process.GetCurrentProcess();
			return Process.GetProcessesByName(processName)
				.Where(p => p.SessionId == current.SessionId && !(excludeCurrent && p.Id == current.Id))
				.ToArray();
		}
	}
}
