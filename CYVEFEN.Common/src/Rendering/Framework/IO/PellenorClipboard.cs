/*
 * Reads and writes Unicode text on the Win32 clipboard, and falls back to ClipboardHandler.Default
 * off Windows NT or after a direct call throws. Get and Set both open the clipboard with a short
 * retry and keep their work inside try/finally, so CloseClipboard runs whenever the open
 * succeeded. An exception records its type name in LastError and clears Windows, so every later
 * call in the process goes straight to the fallback. A busy clipboard only sets LastError and
 * falls back for that one call.
 */
using CYVEFEN.Common.Utils;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace CYVEFEN.Common.Rendering.Framework.IO
{
    /// <summary>
    /// Clipboard that goes straight through the Win32 clipboard API. Elsewhere, and if any call fails, it falls back to the original handler.
    /// </summary>
    public static class PellenorClipboard
    {
        /// <summary>
        /// Standard Win32 format id for NUL-terminated UTF-16 text.
        /// </summary>
        private const uint CF_UNICODETEXT = 13;

        /// <summary>
        /// SetClipboardData needs a movable global block. Once the call succeeds, the system owns
        /// that block.
        /// </summary>
        private const uint GMEM_MOVEABLE = 2;

        [DllImport("user32.dll", SetLastError = true)] private static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("user32.dll")] private static extern bool CloseClipboard();
        [DllImport("user32.dll")] private static extern bool EmptyClipboard();
        [DllImport("user32.dll")] private static extern IntPtr GetClipboardData(uint uFormat);
        [DllImport("user32.dll")] private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
        [DllImport("user32.dll")] private static extern bool IsClipboardFormatAvailable(uint format);
        [DllImport("user32.dll")] private static extern IntPtr GetActiveWindow();
        [DllImport("kernel32.dll")] private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);
        [DllImport("kernel32.dll")] private static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("kernel32.dll")] private static extern bool GlobalUnlock(IntPtr hMem);
        [DllImport("kernel32.dll")] private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// This field is not readonly because the first exception clears it, which disables the
        /// direct path for good.
        /// </summary>
        private static bool Windows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>Why the last direct call failed.</summary>
        public static string LastError = "";

        /// <summary>
        /// Prefers the calling thread's active window. If there is none, it tries the process main
        /// window and swallows any error, so it can still return zero.
        /// </summary>
        private static IntPtr Owner()
        {
            var hwnd = GetActiveWindow();
            if (hwnd == IntPtr.Zero)
            {
                try { hwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle; } catch (Exception) { }
            }
            return hwnd;
        }

        /// <summary>Retries for a moment: another process may briefly be holding the clipboard.</summary>
        private static bool Open(IntPtr owner)
        {
            // Eight attempts with 8 ms sleeps in between block the caller for roughly 64 ms at
            // most before giving up.
            for (int i = 0; i < 8; i++)
            {
                if (OpenClipboard(owner)) { return true; }
                Thread.Sleep(8);
            }
            return false;
        }

        public static string Get()
        {
            if (Windows)
            {
                try
                {
                    if (!IsClipboardFormatAvailable(CF_UNICODETEXT)) { return ""; }
                    // Get opens even with a zero owner, while Set skips the direct path in that
                    // case.
                    if (Open(Owner()))
                    {
                        try
                        {
                            var handle = GetClipboardData(CF_UNICODETEXT);
                            if (handle == IntPtr.Zero) { return ""; }
                            var locked = GlobalLock(handle);
                            if (locked == IntPtr.Zero) { return ""; }
                            // The string is read up to the first NUL. The handle belongs to the
                            // clipboard, so it is only unlocked here and never freed.
                            try { return Marshal.PtrToStringUni(locked) ?? ""; }
                            finally { GlobalUnlock(handle); }
                        }
                        finally { CloseClipboard(); }
                    }
                    // This is reached only when all eight open attempts fail. Control then drops
                    // to the fallback handler.
                    LastError = "clipboard busy";
                }
                catch (Exception e) { LastError = e.GetType().Name; Windows = false; }
            }
            // Fallback errors give "", just as missing text does.
            try { return ClipboardHandler.Default.Get(); } catch (Exception) { return ""; }
        }

        public static void Set(string text)
        {
            // Null is treated as empty, so the clipboard is cleared rather than left unchanged.
            if (text == null) { text = ""; }
            if (Windows)
            {
                try
                {
                    var owner = Owner();
                    // A zero owner also lands on the "clipboard busy" message and the fallback.
                    if (owner != IntPtr.Zero && Open(owner))
                    {
                        try
                        {
                            // The clipboard is emptied before allocating. If allocation or setting
                            // fails, it stays empty until the fallback Set runs.
                            EmptyClipboard();
                            // The appended NUL is the terminator readers expect, and the size is
                            // two bytes per char. For example, "hi" becomes 3 chars, so 6 bytes.
                            var chars = (text + "\0").ToCharArray();
                            var handle = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)(uint)(chars.Length * 2));
                            if (handle != IntPtr.Zero)
                            {
                                var locked = GlobalLock(handle);
                                if (locked != IntPtr.Zero)
                                {
                                    Marshal.Copy(chars, 0, locked, chars.Length);
                                    GlobalUnlock(handle);
                                    // On success the system owns the handle, so it returns without
                                    // freeing it. CloseClipboard still runs through the finally
                                    // block.
                                    if (SetClipboardData(CF_UNICODETEXT, handle) != IntPtr.Zero) { return; }
                                }
                                // The block is freed only when the lock or SetClipboardData
                                // failed, because ownership never passed to the system.
                                GlobalFree(handle);
                            }
                        }
                        finally { CloseClipboard(); }
                    }
                    LastError = "clipboard busy";
                }
                catch (Exception e) { LastError = e.GetType().Name; Windows = false; }
            }
            // Fallback failures are ignored, so Set never throws.
            try { ClipboardHandler.Default.Set(text); } catch (Exception) { }
        }
    }
}
