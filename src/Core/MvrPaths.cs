/*
 * Holds the mod's folder paths as static fields that start empty, and preloads native helper
 * libraries from NativeDir through the Win32 LoadLibrary call.
 */
using System;
using System.IO;

namespace UnityVRMod.Core
{
	/// <summary>
	/// Where the mod keeps its own files.
	/// </summary>
	public static class MvrPaths
	{
		public static string ConfigDir = "";
		public static string DataDir = "";
		public static string NativeDir = "";
		public static string LoaderName = "";

		/// <summary>
		/// SetLastError lets GetLastWin32Error report why a load failed.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>Loads the native helper dlls from the mod's own folder.</summary>
		public static void PreloadNatives()
		{
			// Each library is tried in turn; a missing file, failed load or exception is logged
			// and the loop moves on.
			foreach (string name in new[] { "UnityGraphicsHelper.dll", "MimesisVRNative.dll" })
			try
			{
				// With NativeDir still empty, the bare file name is checked relative to the
				// current directory.
				string path = Path.Combine(NativeDir, name);
				if (!File.Exists(path)) { VRModCore.LogWarning($"[MimesisVR] Native helper not found: {path}"); continue; }
				if (LoadLibrary(path) == IntPtr.Zero) VRModCore.LogWarning($"[MimesisVR] Native helper not loaded ({System.Runtime.InteropServices.Marshal.GetLastWin32Error()}): {path}");
			}
			catch (Exception ex) { VRModCore.LogWarning($"[MimesisVR] Native helper {name}: " + ex.Message); }
		}
	}
}
