using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Reflection;
using BradaTro.Utilities;

namespace BradaTro.GARMETIX.Agent
{
	public partial class App : Application
{

    /// <summary>
    /// Registering the same string in each process yields the same message id system-wide, so the
    /// running instance recognises what a second launch sends.
    /// </summary>
    internal readonly static int WM_SHOWBALLOONMESSAGE = NativeMethods.RegisterWindowMessage("WM_SHOWBALLOONMESSAGE|{0}", AssemblyGuid);

    private void App_Startup(object sender, StartupEventArgs e)
    {
      Utilities.SetCultureAndHelp();
      Process[] instanceCheck = ProcessEx.GetOwnProcessesByName(Process.GetCurrentProcess().ProcessName, true);
      if (instanceCheck.Length > 0)
      {

        Process currentInstance = Process.GetCurrentProcess();
        Process otherInstance = null;
        // The list may include this process, so its own Id is skipped.
        foreach (Process otherInstanceCandidate in instanceCheck)
        {
          if (otherInstanceCandidate.Id != currentInstance.Id)
          {
            otherInstance = otherInstanceCandidate;
            break;
          }
        }

        // Now we have the "other" instance, tell it to show the balloon tip handler or to open up the config dialog
        NativeMethods.WINDOWPLACEMENT placement = new NativeMethods.WINDOWPLACEMENT();
        // GetWindowPlacement requires length to hold the struct size before the call.
        placement.length = Marshal.SizeOf(placement);

        // On 32-bit processes user32 does not export GetWindowLongPtr, hence the IntPtr.Size
        // check. If placement fails or the window lacks WS_DLGFRAME, the message is broadcast to
        // all top-level windows (65535 is HWND_BROADCAST).
        if (!NativeMethods.GetWindowPlacement(otherInstance.MainWindowHandle, ref placement) || !((NativeMethods.Styles)(IntPtr.Size == 4 ? NativeMethods.GetWindowLong(otherInstance.MainWindowHandle, (int)NativeMethods.GetWindowLongIndex.GWL_STYLE) : NativeMethods.GetWindowLongPtr(otherInstance.MainWindowHandle, (int)NativeMethods.GetWindowLongIndex.GWL_STYLE)).ToInt64()).HasFlag(NativeMethods.Styles.WS_DLGFRAME))
        {
          // It is either being minimized to systray, or it is not actions dialog, ok to show balloon tip
          NativeMethods.SendMessageW(new IntPtr(65535), (uint)WM_SHOWBALLOONMESSAGE, new IntPtr(0), new IntPtr(0));
        }
        else
        {
          // otherwise restore, and bring to the foreground
          NativeMethods.ShowWindowAsync(otherInstance.MainWindowHandle, (int)NativeMethods.ShowWindowValues.SW_SHOWNORMAL);
          // ShowWindowAsync does not wait on the other process, so an unresponsive instance cannot
          // stall this launch.
          NativeMethods.SetForegroundWindow(otherInstance.MainWindowHandle);
        }

        // Either way, kill us off
        this.Shutdown();
      }
      else
      {
        // We are the only instance, carry on!
        MainWindow mw = new MainWindow(WM_SHOWBALLOONMESSAGE);
        mw.Run();
      }
    }

    internal static string AssemblyGuid
    {
      get
      {
        object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

        if (attributes.Length == 0)
        {
          return string.Empty;
        }
        return ((GuidAttribute)attributes[0]).Value;
      }
    }


		public App()
		{
		}

	}

}
