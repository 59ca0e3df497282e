using System.Diagnostics;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// Frame-time probe of the per-frame VR work: three sections of BeforeEyeRender and the arm
    /// IK, averaged and logged about every 5 s while the debug tools are on. PeriodMs is the
    /// headset's frame period, set by the camera core from each frame state.
    /// </summary>
    internal static class MimesisPerf
    {
        /// <summary>Headset frame period in ms; 0 until the first frame state (callers treat ≤1 as unknown).</summary>
        public static float PeriodMs;

        static long _lap;
        static readonly double[] _sum = new double[3];
        static double _hands;
        static int _frames;
        static float _next;

        public static void LapStart()
        {
            _lap = Stopwatch.GetTimestamp();
            _frames++;
            if (Time.unscaledTime < _next) return;
            // The first call only arms the window, so the first report covers a full 5 s (and n ≥ 1).
            if (_next > 0f && MimesisSettings.DebugTools)
            {
                int n = _frames - 1;
                VRModCore.Log($"[MimesisVR] Perf ({n} frames): hand bars {_sum[0] / n:F2} ms, panel/HUD/watches {_sum[1] / n:F2} ms, " +
                              $"settings UI {_sum[2] / n:F2} ms, arm IK {_hands / n:F2} ms; headset period {PeriodMs:F2} ms, " +
                              $"submit wait {RtSubmit.LastWaitMs:F2} ms.");
            }
            _next = Time.unscaledTime + 5f;
            _sum[0] = _sum[1] = _sum[2] = 0; _hands = 0; _frames = 1;
        }

        /// <summary>Adds the time since the last lap to section i (0..2).</summary>
        public static void Lap(int i)
        {
            long now = Stopwatch.GetTimestamp();
            _sum[i] += (now - _lap) * 1000.0 / Stopwatch.Frequency;
            _lap = now;
        }

        public static void AddHands(float ms) { _hands += ms; }
    }
}
