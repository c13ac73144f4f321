using System;
using System.Runtime.InteropServices;

namespace Cyrenex.SPMigrator.WPF.App.Helper.IconHelper
{
    /// <summary>The user32 calls the icon helpers need.</summary>
    public static class User32
    {
        /// <summary>Frees an icon handle the shell handed out (SHGetFileInfo).</summary>
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
}
