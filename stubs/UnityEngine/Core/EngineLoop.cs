// Stand-in for Unity's player loop (stand-in only type): the launcher and tests call Frame() once per frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 90f;

        public static event Action Updated, LateUpdated, GUI;

        // One frame in Unity's order: time, input, Start, Update, null-yield coroutines, LateUpdate, onBeforeRender,
        // cameras (those drawing to the screen, by depth), OnGUI, end-of-frame coroutines, then the frame's keys cleared.
        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = FrameTime;
            Time.time += FrameTime;
            Time.unscaledTime += FrameTime;
            InputSystem.InputSystem.Update();

            foreach (var mb in Behaviours())
                if (!mb.m_started && mb.isActiveAndEnabled) { mb.m_started = true; mb.Send(Msg.Start); }
            Send(Msg.Update);
            Invoke(Updated);
            Coroutine.Resume(false);
            Send(Msg.LateUpdate);
            Invoke(LateUpdated);
            try { Application.InvokeOnBeforeRender(); } catch (Exception e) { Debug.LogException(e); }

            var cams = new List<Camera>();
            foreach (var o in Object.s_live.ToArray())
                if (o is Camera c && c.isActiveAndEnabled && c.targetTexture == null) cams.Add(c);
            foreach (var c in StableByDepth(cams))
                try { c.Render(); } catch (Exception e) { Debug.LogException(e); }

            // OnGUI runs once for each mouse event, then for the repaint.
            var repaint = Event.current;
            foreach (var e in Input.Events) { Event.current = e; Send(Msg.OnGUI); }
            Event.current = repaint;
            Send(Msg.OnGUI);
            Invoke(GUI);
            Coroutine.Resume(true);
            Input.EndFrame();
        }

        // OnApplicationQuit on every behaviour of an active object, then everything is destroyed (OnDisable, OnDestroy).
        public static void Quit()
        {
            try { Application.InvokeQuitting(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var mb in Behaviours())
                if (mb.m_go != null && mb.m_go.activeInHierarchy) mb.Send(Msg.OnApplicationQuit);
            foreach (var o in Object.s_live.ToArray())
                if (o is GameObject go && go.transform.m_parent == null) Object.DestroyImmediate(go);
        }

        static MonoBehaviour[] Behaviours() => MonoBehaviour.s_all.ToArray();

        // Started, enabled behaviours on active objects, in creation order.
        static void Send(Msg m)
        {
            foreach (var mb in Behaviours())
                if (mb.m_started && mb.isActiveAndEnabled && mb.Has(m)) mb.Send(m);
        }

        static void Invoke(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        // By depth; cameras of equal depth keep creation order (List.Sort alone is not stable).
        static IEnumerable<Camera> StableByDepth(List<Camera> cams)
        {
            var order = new List<(float, int, Camera)>();
            for (int i = 0; i < cams.Count; i++) order.Add((cams[i].depth, i, cams[i]));
            order.Sort((a, b) => a.Item1 != b.Item1 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2));
            foreach (var t in order) yield return t.Item3;
        }
    }
}
