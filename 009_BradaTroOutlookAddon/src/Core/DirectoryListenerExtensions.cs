/*
 * Reads the directory that a LANDETRO.Common.DirectoryListener watches by reflecting on its
 * instance field _directory, returning null instead of throwing when that value cannot be read.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace BradaTro.Outlook.Addon.Core
{
  public static class DirectoryListenerExtensions
  {
    private const string traceCat = "Outlook.Addon";

    // Hack to get directory path watched
    public static string GetDirectoryPath(this LANDETRO.Common.DirectoryListener directoryListener)
    {
      try
      {
        var type = directoryListener.GetType();
        var field = type.GetField("_directory", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        if (field == null)
        {
          return null;
        }

        // A value that is not a string becomes null through the as cast, and any reflection error
        // is traced and also returns null.
        object obj = field.GetValue(directoryListener);

        var directoryPath = obj as string;

        return directoryPath;
      }
      catch (Exception exc)
      {
        Trace.WriteLine("Error getting directory path." + Environment.NewLine + exc, traceCat);

        return null;
      }
    }
  }
}
