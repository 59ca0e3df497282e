using System;
using System.Collections;
using UnityEngine;
using UnityVRMod.Features.VrVisualization;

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
		internal static VrCameraSetup_CoreOpenXR Vr;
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
			if (Vr == null && !_vrTried && Camera.main != null)
			{
				_vrTried = true;
				var vr = new VrCameraSetup_CoreOpenXR();
				if (vr.Start(Camera.main)) Vr = vr;
			}
			Guard(() => Vr?.Update(), "update");
		}

		private void LateUpdate()
		{
			Guard(() => Vr?.LateUpdate(), "late update");
		}

		private IEnumerator EndOfFrame()
		{
			var wait = new WaitForEndOfFrame();
			while (true)
			{
				yield return wait;
				Guard(() => Vr?.EndOfFrame(), "end of frame");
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
			if (Vr == null) return;
			Vr.Shutdown();
			Vr = null;
		}
	}
}
