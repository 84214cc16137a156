/*
 * Registers the creating thread's ID and an action name with MarshalHelper when constructed, and
 * unregisters that captured ID on Dispose.
 */
using System;
using System.Threading;

namespace BradaTro.Outlook.Addon.Core
{
	internal class FastMapiAccess : IDisposable
	{
		private int threadId;

		public FastMapiAccess(string action)
		{
			threadId = Thread.CurrentThread.ManagedThreadId;
			MarshalHelper.RegisterFastAccess(threadId, action);
		}

		public void Dispose()
		{
			MarshalHelper.UnregisterFastAccess(threadId);
		}
	}
}
