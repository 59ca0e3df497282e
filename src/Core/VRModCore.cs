using System;
using System.IO;
using MelonLoader;
using MelonLoader.Utils;
using UnityEngine;
using UnityVRMod.Mimesis;

[assembly: MelonInfo(typeof(UnityVRMod.Core.VRModCore), "MimesisVR", "1.0.0", "MimesisVR")]
[assembly: MelonGame(null, "MIMESIS")]

namespace UnityVRMod.Core
{
	/// <summary>
	/// The mod as MelonLoader creates it, and the log every file writes through.
	/// </summary>
	public class VRModCore : MelonMod
	{
		// Callers write the "[MimesisVR]" prefix themselves.
		public static void Log(string msg) => MelonLogger.Msg(msg);
		public static void LogWarning(string msg) => MelonLogger.Warning(msg);
		public static void LogError(string msg) => MelonLogger.Error(msg);
		// Messages that an exception follows end with ':'; a null exception adds nothing.
		public static void LogError(string msg, Exception ex) => MelonLogger.Error(ex == null ? msg : msg + " " + ex);

		public override void OnInitializeMelon()
		{
			MvrPaths.LoaderName = "MelonLoader";
			MvrPaths.ConfigDir = Path.Combine(MelonEnvironment.UserDataDirectory, "MimesisVR");
			MvrPaths.DataDir = MelonEnvironment.UserDataDirectory;
			MvrPaths.NativeDir = Path.Combine(MelonEnvironment.ModsDirectory, "MimesisVR");
			Directory.CreateDirectory(MvrPaths.ConfigDir);
			Log($"[MimesisVR] Config: {MvrPaths.ConfigDir}  Data: {MvrPaths.DataDir}  Natives: {MvrPaths.NativeDir}");
			// The natives load before anything can call into them.
			MvrPaths.PreloadNatives();
			// VR does not start when the game runs on another graphics API (VRModBehaviour reads D3D11Missing).
			MimesisBinds.CheckD3D11();
			MimesisInput.Install();

			var go = new GameObject("MimesisVR_Core");
			UnityEngine.Object.DontDestroyOnLoad(go);
			go.AddComponent<VRModBehaviour>();
		}
	}
}
