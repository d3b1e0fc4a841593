/*
 * P/Invoke declarations of the kernel32 file calls through which USBPrinter talks to a USB print
 * device (device path from the USB printer device class).
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DravoTia.usb
{
    /// <summary>
    /// Each method binds to the kernel32 export of the same name, and SetLastError = true keeps the
    /// Win32 error code, so a caller can read it with Marshal.GetLastWin32Error after a call
    /// reports failure.
    /// </summary>
    public static class USBApi
    {
        /// <summary>
        /// On failure this returns INVALID_HANDLE_VALUE, which is -1 as an IntPtr, not IntPtr.Zero.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFileA(string lpFileName, FileAccess dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, FileMode dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// lpNumberOfBytesRead can come back smaller than nNumberOfBytesToRead, so callers must go
        /// by it, not by the size asked for.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(IntPtr hFile, IntPtr lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetNamedPipeHandleState(IntPtr hNamedPipe, uint lpMode, IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern void RtlZeroMemory(IntPtr dest, int length);
    }
}
