using UnityEngine;

namespace UnityVRMod.Core
{
	/// <summary>
	/// The mod's own object. It lives across scenes and runs the per-frame work.
	/// </summary>
	public class VRModBehaviour : MonoBehaviour
	{
		public static VRModBehaviour Instance;

		private void Awake()
		{
			Instance = this;
		}
	}
}
