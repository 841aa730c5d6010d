/*
 * Static path helpers: turn a path into an absolute Uri, open a path through the shell, and
 * compare two paths ignoring case.
 */
using System;
using System.Diagnostics;

/// <summary>
/// path tools
/// </summary>
namespace Drametix.GeODinXtn.FW
{
    public class GxPath
    {
        public static Uri ToUri(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Argument path is null or white Space!", nameof(path));

            // The Uri constructor accepts only absolute paths or URIs, so a relative path throws
            // here.
            return new Uri(new Uri(path).AbsoluteUri);
        }
        public static void Open(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            ProcessStartInfo processStartInfo = new ProcessStartInfo(path);
            // Shell execution lets documents and folders open in their associated program, not
            // just executables.
            processStartInfo.UseShellExecute = true;

            Process.Start(processStartInfo);
        }
        public static bool Compare(string path1, string path2)
        {
            if ((path1 == null) && (path2 == null)) return true;
            if ((path1 == null) || (path2 == null)) return false;

            return path1.ToLower() == path2.ToLower();
        }
    }
}
