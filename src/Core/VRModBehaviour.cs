using System;
using System.Collections;
using UnityEngine;
using UnityVRMod.Features.VrVisualization;
using UnityVRMod.Mimesis;

namespace UnityVRMod.Core
{
	/// <summary>
	/// The mod's own object. It lives across scenes and runs the per-frame work: VR starts once the
	/// game camera exists, and the frame is driven from Update (created before the game's objects,
	/// so it runs before the game reads its input), LateUpdate (after the game moved its camera)
	/// and the end of the frame (eyes rendered and submitted).
	/// </summary>
	public class VRModBehaviour : MonoBehaviour
	{
		public static VRModBehaviour Instance;
		// Static, so the per-frame lambdas below capture nothing and are not allocated anew.
		private static VrCameraSetup_CoreOpenXR _vr;
		// One attempt: a missing headset or runtime is logged once, not every frame.
		private bool _vrTried;
		private int _errors;

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			StartCoroutine(EndOfFrame());
		}

		private void Update()
		{
			// MimesisBinds.CheckD3D11 ran at start: on another graphics API the session could not be
			// made, and the notice tells the player how to switch.
			if (!_vrTried && Camera.main != null && !MimesisBinds.D3D11Missing)
			{
				_vrTried = true;
				var vr = new VrCameraSetup_CoreOpenXR();
				if (vr.Start(Camera.main)) _vr = vr;
			}
			Guard(() => _vr?.Update(), "update");
			// Writes back what changed elsewhere (keys, wrist controls); throttled inside.
			Guard(MimesisSettings.Sync, "settings sync");
		}

		private void LateUpdate()
		{
			Guard(() => _vr?.RefollowNow(), "late update");
		}

		private IEnumerator EndOfFrame()
		{
			var wait = new WaitForEndOfFrame();
			while (true)
			{
				yield return wait;
				Guard(() => _vr?.EndOfFrame(), "end of frame");
			}
		}

		// A VR error must not stop the game's frame; the first few are logged.
		private void Guard(Action a, string where)
		{
			try { a(); }
			catch (Exception ex) { if (_errors++ < 10) VRModCore.LogError("[MimesisVR] VR " + where + " failed:", ex); }
		}

		private void OnApplicationQuit()
		{
			// The settings are written first, so a failing VR shutdown cannot lose them.
			Guard(MimesisSettings.SyncNow, "settings save");
			_vr?.Shutdown();
			_vr = null;
		}
	}
}
