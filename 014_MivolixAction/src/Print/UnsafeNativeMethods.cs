/*
 * Exposes kernel32 global-memory functions to managed code; a handle is locked for a pointer,
 * used, unlocked, then freed.
 */
using System;
using System.Runtime.InteropServices;

namespace Mivolix.Action.Print
{
	// UnsafeNativeMethods Class
	internal static class UnsafeNativeMethods
	{
		/// <summary>
		/// Returns IntPtr.Zero when locking fails.
		/// </summary>
		[ System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
		public extern static IntPtr GlobalLock(IntPtr hMem);

		[ System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
		public extern static int GlobalUnlock(IntPtr hMem);

		[ System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
		public extern static IntPtr GlobalFree(IntPtr hMem);
	}
}
