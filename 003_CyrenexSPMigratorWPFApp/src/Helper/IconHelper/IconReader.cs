/*
 * Asks the shell, through SHGetFileInfo, for the icon of a file name. Only the flags from the
 * requested size and shortcut overlay are combined, and the call passes normal file attributes, so
 * the icon comes from the name alone. A missing icon handle raises an exception instead of
 * returning null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Cyrenex.SPMigrator.WPF.App.Helper.IconHelper
{
    /// <summary>
    /// Reads the shell's icon for a file name (by its extension; the file need not exist). The caller
    /// frees the icon's handle with User32.DestroyIcon.
    /// </summary>
    public static class IconReader
    {
        public enum IconSize
        {
            Large = 0,
            Small = 1
        }

        private const uint ShgfiIcon = 0x000000100;
        private const uint ShgfiLargeIcon = 0x000000000;
        private const uint ShgfiSmallIcon = 0x000000001;
        private const uint ShgfiLinkOverlay = 0x000008000;
        private const uint ShgfiUseFileAttributes = 0x000000010;
        private const uint FileAttributeNormal = 0x00000080;

        /// <summary>
        /// The fixed 260 and 80 character buffers and the sequential layout have to match the
        /// native structure. CharSet.Auto must agree with the import so the strings marshal in the
        /// same width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct ShFileInfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref ShFileInfo psfi, uint cbFileInfo, uint uFlags);

        /// <summary>The icon of a file of this name, with the shortcut arrow when linkOverlay.</summary>
        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            var info = new ShFileInfo();
            // For example, Small with linkOverlay gives 0x100 | 0x10 | 0x1 | 0x8000 = 0x8111;
            // Large adds 0, because ShgfiLargeIcon is zero.
            uint flags = ShgfiIcon | ShgfiUseFileAttributes | (size == IconSize.Small ? ShgfiSmallIcon : ShgfiLargeIcon);
            if (linkOverlay)
                flags |= ShgfiLinkOverlay;
            // Only the name part is passed, so any folder path is dropped. The call's return value
            // is ignored, and success is judged by whether hIcon was filled in.
            SHGetFileInfo(Path.GetFileName(name) ?? name, FileAttributeNormal, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
                throw new InvalidOperationException($"The shell has no icon for '{name}'.");
            return Icon.FromHandle(info.hIcon);
        }
    }
}
