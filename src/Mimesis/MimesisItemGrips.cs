/*
 * Keeps a position and rotation offset for each item held in the right hand, keyed by object name
 * and stored as one config string. Load reads the "items/Grips" entry once, on the first Get,
 * SetValue or ResetCurrent after the settings config exists. SetValue and ResetCurrent rewrite the
 * whole string through Save after each change. Current is set from outside and picks the entry
 * that Value, SetValue, ResetCurrent and Label use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityVRMod.Core;

namespace UnityVRMod.Mimesis;

internal static class MimesisItemGrips
{
    // In-hand corrections per item (controller space)
    public static string Current;                       // item in the right hand
    private static readonly Dictionary<string, Grip> _map = new Dictionary<string, Grip>();
    public struct Grip { public float X, Y, Z; public float Pitch, Yaw, Roll; }
    private static Cfg.ConfigEntry<string> _entry;      // "name=x,y,z,p,y,r;..."
    private static bool _loaded;

    // Item key: object name without the "(Clone)" suffix
    public static string KeyOf(Transform item)
    {
        if (item == null) return null;
        var n = item.name;
        int i = n.IndexOf("(Clone)", StringComparison.Ordinal);
        // For example, "Lamp (Clone)" becomes "Lamp", and any text after the suffix is also
        // dropped.
        return (i >= 0 ? n.Substring(0, i) : n).Trim();
    }

    private static void Load()
    {
        if (_loaded) return;
        var cfg = MimesisSettings.Cfg;
        if (cfg == null) return;
        // _loaded stays false while the config is null, so a later call retries. It is set before
        // the try, so a parse exception is logged only once, and entries read before it stay in
        // the map.
        _loaded = true;
        try
        {
            _entry = cfg.Bind("items", "Grips", "",
                "Per-item grip correction for the character hand: name=x,y,z,pitch,yaw,roll;... (metres / degrees, controller axes)");
            foreach (var part in (_entry.Value ?? "").Split(';'))
            {
                int e = part.IndexOf('=');
                // Skips parts with no name before '=', including the empty part after the final
                // ';'.
                if (e <= 0) continue;
                var v = part.Substring(e + 1).Split(',');
                // An unparseable number becomes 0. F runs only after the length check below.
                float F(int k) { float x; return float.TryParse(v[k],
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out x) ? x : 0f; }
                // An item with fewer than six values is skipped and extra values are ignored. For
                // a duplicate name, the last one wins.
                if (v.Length < 6) continue;
                _map[part.Substring(0, e).Trim()] = new Grip { X = F(0), Y = F(1), Z = F(2),
                    Pitch = F(3), Yaw = F(4), Roll = F(5) };
            }
            VRModCore.Log($"[MimesisVR] Item grips loaded: {_map.Count}.");
        }
        catch (Exception ex) { VRModCore.LogWarning("[MimesisVR] Item grips load failed: " + ex.Message); }
    }

    private static void Save()
    {
        if (_entry == null) return;
        var sb = new System.Text.StringBuilder();
        foreach (var kv in _map)
        {
            var g = kv.Value;
            // All-zero grips are left out of the string, so they act like a reset when loaded
            // again.
            if (g.X == 0 && g.Y == 0 && g.Z == 0 && g.Pitch == 0 && g.Yaw == 0 && g.Roll == 0) continue;
            sb.Append(kv.Key).Append('=')
              .Append(string.Join(",", new[] { g.X, g.Y, g.Z, g.Pitch, g.Yaw, g.Roll }
                  .Select(f => f.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture))))
              .Append(';');
        }
        _entry.Value = sb.ToString();
    }

    public static Grip Get(string key)
    {
        Load();
        Grip g;
        // A null key or an unknown item gives an all-zero Grip.
        return key != null && _map.TryGetValue(key, out g) ? g : default(Grip);
    }

    public static float Value(int field) // of Current
    {
        var g = Get(Current);
        // Fields 0 to 5 are X, Y, Z, Pitch, Yaw and Roll, and any other number reads Roll.
        switch (field) { case 0: return g.X; case 1: return g.Y; case 2: return g.Z;
                         case 3: return g.Pitch; case 4: return g.Yaw; default: return g.Roll; }
    }

    public static void SetValue(int field, float v)
    {
        Load();
        if (Current == null) { VRModCore.Log("[MimesisVR] Item grip: nothing in the right hand."); return; }
        var g = Get(Current);
        switch (field) { case 0: g.X = v; break; case 1: g.Y = v; break; case 2: g.Z = v; break;
                         case 3: g.Pitch = v; break; case 4: g.Yaw = v; break; default: g.Roll = v; break; }
        _map[Current] = g; Save();
    }

    public static void ResetCurrent()
    {
        Load();
        if (Current == null) return;
        _map.Remove(Current);
        Save();
        VRModCore.Log($"[MimesisVR] Item grip reset: {Current}");
    }

    public static string Label(int lang)
    {
        return Current != null
            ? MimesisLoc.TrF(" In hand now: {0}.", " Сейчас в руке: {0}.", Current)
            : MimesisLoc.Tr(" Nothing in the right hand now.", " Сейчас в правой руке ничего нет.");
    }
}
