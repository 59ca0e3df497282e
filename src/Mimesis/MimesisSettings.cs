/*
 * Keeps one table of every mod option and moves values between that table, the live fields of
 * other mod classes and the MimesisVR.cfg file. Define fills Tabs and All with Def records through
 * the Bool, Enum, Num and Act helpers, and each Def carries getter and setter delegates that turn
 * a field's value into an option index and back. EnsureLoaded runs once: it builds the table,
 * swaps in the tuned default indices, binds an int entry per saved choice (carrying values over
 * from renamed keys) and pushes each stored index through its setter. Afterwards the menu calls
 * Change, and Sync copies directly changed fields back into the entries at most once a second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityVRMod.Cfg;
using UnityVRMod.Core;
using UnityVRMod.Features.VRVisualization.OpenXR;

namespace UnityVRMod.Mimesis
{
    /// <summary>
    /// MimesisVR mod settings. <see cref="Define"/> lists every option of every tab, <see cref="EnsureLoaded"/>
    /// loads their values from MimesisVR.cfg in the config folder, and the settings menu changes them
    /// through <see cref="Change"/>.
    /// </summary>
    internal static class MimesisSettings
    {
        /// <summary>
        /// Choice settings step through a fixed option list and are the only kind that is loaded,
        /// saved, reset or synced; Action settings only have Run and no options, so their Count is
        /// 0.
        /// </summary>
        public enum Kind
        {
            Choice,
            Action
        }

        /// <summary>
        /// One row of the table. Get and Set exchange option indices, not raw values: the helpers
        /// below wrap each target field so that Get reports the index matching its current value
        /// and Set turns an index back into a value. Tab and Id together are the config section and
        /// key.
        /// </summary>
        public sealed class Def
        {
            /// <summary>
            /// Together with Tab this is both the config key and the "tab/id" key looked up in
            /// TunedDefaults, so renaming an id changes where its value is stored and drops its
            /// tuned default.
            /// </summary>
            public string Id;
            public string Tab;
            public string[] Label = new string[2];   // 0 = en, 1 = ru
            /// <summary>
            /// Desc[0], the English text, is also passed as the description of the config entry
            /// when it is bound.
            /// </summary>
            public string[] Desc = new string[2];
            public Kind Kind;
            public string[][] Options;               // Options[lang][index]; null for actions
            /// <summary>
            /// An index into Options, not a value. Num computes it with Nearest, and
            /// ApplyTunedDefaults may replace it before binding, so it is both the starting value
            /// of a new config entry and the target of ResetAll.
            /// </summary>
            public int Default;                      // index
            /// <summary>
            /// May throw; Current catches that and reports Default instead.
            /// </summary>
            public Func<int> Get;
            /// <summary>
            /// Gets an index that the caller has already clamped (EnsureLoaded) or wrapped
            /// (Change); both callers catch and log what it throws.
            /// </summary>
            public Action<int> Set;
            public Action Run;
            /// <summary>
            /// Bound in EnsureLoaded for saved choice settings only; Change and Sync skip a setting
            /// whose Entry is still null, which covers actions, NoSave settings and anything not
            /// reached by a failed load.
            /// </summary>
            public ConfigEntry<int> Entry;           // null when NoSave
            /// <summary>
            /// Set right after a definition by writing to All[All.Count - 1]; such settings are not
            /// bound to the file, not migrated from old keys and not touched by ResetAll.
            /// </summary>
            public bool NoSave;
            public bool DebugOnly;                  // shown only when diagnostic tools are on
            /// <summary>
            /// Taken from the English list, so both language lists of one setting have to be the
            /// same length; Change uses it as the wrap modulus and EnsureLoaded and Current as the
            /// clamp bound.
            /// </summary>
            public int Count => Options == null ? 0 : Options[0].Length;
            /// <summary>
            /// Only Num fills it; EnsureLoaded needs it to map a carried-over old value to a new
            /// index.
            /// </summary>
            public float[] Values;                  // option values (for the float settings), index aligned with Options
            /// <summary>
            /// Either a bare key, looked up in the setting's own tab, or "section/key" when the old
            /// value sat in another section.
            /// </summary>
            public string OldId;                    // id of the setting in the old config
            /// <summary>
            /// Old index-to-value table: the old file stored an index, which is turned into a value
            /// through this array and then matched to the closest entry of Values.
            /// </summary>
            public float[] OldValues;               // and its option values then (if they changed)
        }

        /// <summary>Section of the settings panel.</summary>
        public sealed class TabDef
        {
            /// <summary>
            /// Matched against Def.Tab of the settings that belong to this section.
            /// </summary>
            public string Id;
            public string[] Label = new string[2];   // 0 = en, 1 = ru
            // Listed only when diagnostic tools are on.
            public bool DebugOnly;
        }

        /// <summary>
        /// Filled once by Define in the order the Tab calls are made.
        /// </summary>
        public static readonly List<TabDef> Tabs = new List<TabDef>();
        /// <summary>
        /// Keeps declaration order: loading, syncing and resetting walk it in that order, and the
        /// definition code relies on each new setting being appended last, which is what
        /// All[All.Count - 1] refers to.
        /// </summary>
        public static readonly List<Def> All = new List<Def>();

        /// <summary>
        /// Shared by every Bool setting: index 0 is off and index 1 on, with the English list first
        /// and the Russian one second.
        /// </summary>
        private static readonly string[][] OnOff = { new[] { "Off", "On" }, new[] { "Выкл", "Вкл" } };
        /// <summary>Whether diagnostic tools are shown.</summary>
        public static bool DebugTools;
        /// <summary>
        /// Eye height correction, set through the Height2 setting whose steps are metres shown as
        /// signed centimetres.
        /// </summary>
        public static float HeightOffset;

        /// <summary>
        /// Null until EnsureLoaded reaches the file; Cfg exposes it to other mod code.
        /// </summary>
        private static ConfigFile _cfg;
        /// <summary>
        /// Stores the language as a code string ("auto" or a language code) rather than an option
        /// index, so the saved choice does not shift when the list of language files changes.
        /// </summary>
        private static ConfigEntry<string> _langEntry;
        /// <summary>
        /// Set before any loading work starts, so a failed load is never attempted a second time.
        /// </summary>
        private static bool _loaded;
        /// <summary>
        /// Unscaled time before which Sync does nothing; setting it to 0 makes the next Sync run at
        /// once.
        /// </summary>
        private static float _nextSync;

        /// <summary>
        /// Compared with Application.version only to log a warning after a game update.
        /// </summary>
        public const string TestedGameVersion = "0.4.2";

        // ---------------------------------------------------------------- loading and saving

        /// <summary>Whether a setting is listed now (debug-only ones need the Debug setting on).</summary>
        public static bool Visible(Def d) { return DebugTools || !d.DebugOnly; }
        /// <summary>
        /// Same rule for whole tabs: a tab marked debug-only is listed only while DebugTools is on.
        /// </summary>
        public static bool Visible(TabDef t) { return DebugTools || !t.DebugOnly; }

        /// <summary>
        /// Bypasses the once-a-second throttle by clearing _nextSync; Sync still returns at once if
        /// EnsureLoaded has not run yet.
        /// </summary>
        public static void SyncNow()
        {
            _nextSync = 0f;
            Sync();
        }

        public static int Lang => MimesisLoc.Cur;

        internal static ConfigFile Cfg => _cfg;

        /// <summary>
        /// Passes both texts to MimesisLoc.Tr and returns its result.
        /// </summary>
        public static string T(string en, string ru) { return MimesisLoc.Tr(en, ru); }

        /// <summary>
        /// Only the first call does anything. The order inside matters: MimesisLoc.Init must come
        /// before Define, because the Language setting's options are built from MimesisLoc.Langs,
        /// and ApplyTunedDefaults must run after Define and before binding, because binding uses
        /// Default for keys the file does not have.
        /// </summary>
        public static void EnsureLoaded()
        {
            if (_loaded) return;
            // Marked loaded before the work starts, so a second call during or after a failed load
            // returns immediately, and Sync is allowed to run from now on.
            _loaded = true;
            try
            {
                MimesisLoc.Init();
                Define();
                ApplyTunedDefaults();
                _cfg = new ConfigFile(Path.Combine(MvrPaths.ConfigDir, "MimesisVR.cfg"), false);
                // Holds writes back while the entries are bound and overwritten below; saving is
                // switched on again and the file written once after the loop.
                _cfg.SaveOnConfigSet = false;

                // Values in the file that no setting has bound yet: used to carry over renamed settings.
                Dictionary<ConfigDefinition, string> orphans = null;
                // OrphanedEntries, the values in the file whose keys have not been bound yet, is
                // read by reflection, public or not. If the property is missing, throws or is not
                // a dictionary of that type, orphans stays null and both the language and the
                // renamed-key carry-over are skipped.
                try
                {
                    orphans = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.GetValue(_cfg) as Dictionary<ConfigDefinition, string>;
                }
                catch { }

                // An existing LanguageCode value wins; only a file with the older numeric Language
                // key and no LanguageCode has its choice converted.
                bool hasCode = orphans != null && orphans.ContainsKey(new ConfigDefinition("General", "LanguageCode"));
                string carriedLang = null;
                // The old key stored an index: "1" becomes "ru" and any other text "en". Example:
                // a file with Language = 1 and no LanguageCode yields "ru", which becomes the
                // default passed for the new entry.
                if (!hasCode && orphans != null && orphans.TryGetValue(new ConfigDefinition("General", "Language"), out var oldLang))
                    carriedLang = oldLang.Trim() == "1" ? "ru" : "en";
                // When nothing was carried over, the new entry's default is "auto".
                _langEntry = _cfg.Bind<string>("General", "LanguageCode", carriedLang ?? "auto",
                    "Mod texts language: auto (as the game), en, ru, ko or a code of a file in the Lang folder");
                // A blank or whitespace value counts as "auto"; otherwise the code is trimmed
                // before use.
                MimesisLoc.Choice = string.IsNullOrWhiteSpace(_langEntry.Value) ? "auto" : _langEntry.Value.Trim();
                // Applies the chosen language to the localisation layer before any setting setter
                // runs.
                MimesisLoc.Refresh();
                if (carriedLang != null)
                    VRModCore.Log("[MimesisVR] Language setting carried over: " + carriedLang + ".");

                // Applies each saved choice setting in All order; actions and NoSave settings
                // (language, preset, per-item grips, watch edit mode) keep whatever their fields
                // hold.
                foreach (var d in All)
                {
                    if (d.Kind != Kind.Choice || d.NoSave) continue;
                    int carried = -1;
                    // Migration needs both an old id and an old value table, and runs only when
                    // the file has no value under the new key yet, so a value already saved under
                    // the new key is never overwritten.
                    if (d.OldId != null && d.OldValues != null && orphans != null)
                    {
                        var now = new ConfigDefinition(d.Tab, d.Id);
                        // slash > 0 means the old id names its own section: "comfort/Height" would
                        // split into section "comfort" and key "Height"; an id without a slash
                        // keeps the setting's own tab.
                        int slash = d.OldId.IndexOf('/');
                        var old = slash > 0
                            ? new ConfigDefinition(d.OldId.Substring(0, slash), d.OldId.Substring(slash + 1))
                            : new ConfigDefinition(d.Tab, d.OldId);
                        // The old text must parse as an int; an old index outside OldValues is
                        // clamped into it rather than rejected.
                        if (!orphans.ContainsKey(now) && orphans.TryGetValue(old, out var oldText) && int.TryParse(oldText, out var oldIndex))
                        {
                            // Old index, then old value, then nearest new index. Example:
                            // SnapAngle stored 1, OldValues[1] is 30, and among the new steps 5,
                            // 10, …, 90 the closest to 30 is index 5, so SnapAngle2 starts at
                            // index 5.
                            float oldValue = d.OldValues[Mathf.Clamp(oldIndex, 0, d.OldValues.Length - 1)];
                            carried = Nearest(d.Values, oldValue);
                            VRModCore.Log(string.Format("[MimesisVR] Setting {0} -> {1}: kept value {2}", d.OldId, d.Id, oldValue));
                        }
                    }
                    // d.Default is passed as the entry's default value and the English description
                    // as its description.
                    d.Entry = _cfg.Bind<int>(d.Tab, d.Id, d.Default, d.Desc[0]);
                    // A carried index replaces what the entry holds and reaches the file with the
                    // single Save after the loop.
                    if (carried >= 0) d.Entry.Value = carried;
                    // A stored index that no longer fits is clamped before use: for a setting with
                    // 18 options a stored 30 is applied as 17, while the entry keeps 30 until Sync
                    // or Change writes the live index back.
                    int index = Mathf.Clamp(d.Entry.Value, 0, d.Count - 1);
                    // A throwing setter is logged and skipped so the rest of the settings still
                    // load.
                    try { d.Set(index); }
                    catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Setting " + d.Id + ": " + e.Message); }
                }

                // Saving is switched back on only after every entry has been bound and
                // overwritten, then the file is written once.
                _cfg.SaveOnConfigSet = true;
                _cfg.Save();
                VRModCore.Log(string.Format("[MimesisVR] Settings loaded from MimesisVR.cfg ({0} items, language {1} -> {2}, {3} languages).",
                    All.Count, MimesisLoc.Choice, MimesisLoc.Code, MimesisLoc.Langs.Count));
                // Only a log warning; nothing is switched off when the versions differ.
                if (GameVersionDiffers)
                    VRModCore.LogWarning("[MimesisVR] Game version " + Application.version + ", the mod was tested with " + TestedGameVersion + ": something may not work after a game update.");
            }
            catch (Exception e)
            {
                // Entries bound before the failure stay bound; the rest keep a null Entry, so
                // Change still applies them to their fields but writes nothing for them and Sync
                // skips them.
                VRModCore.LogError("[MimesisVR] Settings load failed (defaults in use):", e);
            }
        }

        /// <summary>
        /// False when the engine reports an empty version, so a missing version string never
        /// triggers the warning.
        /// </summary>
        public static bool GameVersionDiffers => !string.IsNullOrEmpty(Application.version) && Application.version != TestedGameVersion;

        /// <summary>0 = as the game, then the languages in <see cref="MimesisLoc.Langs"/>.</summary>
        public static int LanguageIndex
        {
            // Maps the saved code back to the Language setting's option index: "auto" gives 0 and
            // the k-th entry of Langs gives k + 1. A code not found in Langs makes FindIndex
            // return -1, which Math.Max turns into 0, so it reports index 1, the first listed
            // language.
            get
            {
                if (MimesisLoc.Choice == "auto") return 0;
                return Math.Max(0, MimesisLoc.Langs.FindIndex(l => l.Code == MimesisLoc.Choice)) + 1;
            }
        }

        /// <summary>
        /// Inverse of LanguageIndex: 0 or any index past the end selects "auto", index k selects
        /// Langs[k - 1]. Example with three languages: 2 selects the second and 4 falls back to
        /// "auto". The code goes into the LanguageCode entry when one is bound, then the texts are
        /// refreshed and the settings menu is invalidated so it rebuilds with them.
        /// </summary>
        public static void SetLanguage(int index)
        {
            MimesisLoc.Choice = index <= 0 || index > MimesisLoc.Langs.Count ? "auto" : MimesisLoc.Langs[index - 1].Code;
            if (_langEntry != null) _langEntry.Value = MimesisLoc.Choice;
            MimesisLoc.Refresh();
            MimesisSettingsUI.Invalidate();
        }

        /// <summary>Sets a choice setting to an option (wrapping around) and saves it.</summary>
        public static void Change(Def d, int index)
        {
            // Only choice settings have options to step through; actions are ignored here.
            if (d.Kind != Kind.Choice) return;
            // Wraps any integer into 0..Count-1 so the menu can step past either end. Example with
            // Count 5: -1 becomes (-1 % 5 + 5) % 5 = 4, 5 becomes 0 and 7 becomes 2.
            index = (index % d.Count + d.Count) % d.Count;
            try { d.Set(index); }
            catch (Exception e) { VRModCore.LogWarning("[MimesisVR] Setting " + d.Id + ": " + e.Message); }
            // The entry is written even when Set threw; NoSave settings and actions have no entry.
            if (d.Entry != null) d.Entry.Value = index;
            // The log shows the English text of the chosen option.
            VRModCore.Log("[MimesisVR] Setting " + d.Id + " = " + d.Options[0][index]);
        }

        /// <summary>
        /// Reads the live index through Get and clamps it into the option range; Math.Max keeps the
        /// upper bound at 0 for a setting without options. A throwing getter yields Default instead
        /// of failing the caller.
        /// </summary>
        public static int Current(Def d)
        {
            try { return Mathf.Clamp(d.Get(), 0, Math.Max(0, d.Count - 1)); }
            catch { return d.Default; }
        }

        /// <summary>
        /// Sends each saved choice setting back to its Default through Change, so the setters run
        /// and the entries are written. NoSave settings such as the language are left alone, while
        /// the saved Debug setting is reset with the rest.
        /// </summary>
        public static void ResetAll()
        {
            foreach (var d in All)
                if (d.Kind == Kind.Choice && !d.NoSave)
                    Change(d, d.Default);
        }

        /// <summary>Once a second writes to the config the values changed elsewhere (keys, wrist controls).</summary>
        public static void Sync()
        {
            // Returns before EnsureLoaded has run and otherwise runs at most once per second of
            // unscaled time, so frequent calls cost little.
            if (!_loaded || Time.unscaledTime < _nextSync) return;
            _nextSync = Time.unscaledTime + 1f;
            foreach (var d in All)
            {
                // Settings without an entry (actions, NoSave settings, or ones left unbound by a
                // failed load) are skipped.
                if (d.Entry == null) continue;
                int cur = Current(d);
                // Only a difference is written, so an unchanged setting leaves its entry
                // untouched; this is how values changed by keys or wrist controls outside Change
                // reach the file.
                if (cur != d.Entry.Value) d.Entry.Value = cur;
            }
        }

        // ---------------------------------------------------------------- definitions

        private static void Tab(string id, string en, string ru)
        {
            // These ids must match the tab strings passed to the setting helpers; the call order
            // here is the order of Tabs.
            Tabs.Add(new TabDef { Id = id, Label = new[] { en, ru } });
        }

        /// <summary>
        /// Appends a bare Def and returns that same instance; the caller fills in kind, options and
        /// delegates. Because it is appended, code right after a definition can also reach it as
        /// All[All.Count - 1].
        /// </summary>
        private static Def Add(string tab, string id, string en, string ru, string descEn, string descRu)
        {
            var d = new Def { Id = id, Tab = tab, Label = new[] { en, ru }, Desc = new[] { descEn, descRu } };
            All.Add(d);
            return d;
        }

        /// <summary>
        /// Wraps a bool field as a two-option choice: Get reports 1 for true, and Set treats only
        /// index 1 as true, so any other index writes false.
        /// </summary>
        private static void Bool(string tab, string id, string en, string ru, string descEn, string descRu,
            Func<bool> get, Action<bool> set, bool def)
        {
            var d = Add(tab, id, en, ru, descEn, descRu);
            d.Kind = Kind.Choice; d.Options = OnOff; d.Default = def ? 1 : 0;
            d.Get = () => get() ? 1 : 0;
            d.Set = i => set(i == 1);
        }

        /// <summary>
        /// Options and delegates are taken as given; the index is the raw number the getter and
        /// setter exchange, so the option order has to match how those lambdas read it.
        /// </summary>
        private static void Enum(string tab, string id, string en, string ru, string descEn, string descRu,
            string[] optEn, string[] optRu, Func<int> get, Action<int> set, int def)
        {
            var d = Add(tab, id, en, ru, descEn, descRu);
            d.Kind = Kind.Choice; d.Options = new[] { optEn, optRu }; d.Default = def;
            d.Get = get; d.Set = set;
        }

        /// <summary>Numeric value picked from a list of steps.</summary>
        private static void Num(string tab, string id, string en, string ru, string descEn, string descRu,
            float[] values, Func<float, int, string> fmt, Func<float> get, Action<float> set, float def,
            string oldId = null, float[] oldValues = null)
        {
            // The setting stores an index into values while the field keeps the float. Options are
            // built by calling fmt once per value for each language, Default and Get snap to the
            // nearest step, and Set clamps before indexing. Example with 0, 0.05, …, 1: a field at
            // 0.47 shows as index 9 (0.45), and picking index 10 writes 0.5.
            var d = Add(tab, id, en, ru, descEn, descRu);
            d.Kind = Kind.Choice;
            d.Values = values; d.OldId = oldId; d.OldValues = oldValues;
            d.Options = new[] { values.Select(v => fmt(v, 0)).ToArray(), values.Select(v => fmt(v, 1)).ToArray() };
            d.Default = Nearest(values, def);
            // Because Get snaps, a field set elsewhere to a value between steps is saved by Sync
            // as the nearest step rather than its exact value.
            d.Get = () => Nearest(values, get());
            d.Set = i => set(values[Mathf.Clamp(i, 0, values.Length - 1)]);
        }

        /// <summary>
        /// Actions get no options, Default or entry; only Run is set.
        /// </summary>
        private static void Act(string tab, string id, string en, string ru, string descEn, string descRu, Action run)
        {
            var d = Add(tab, id, en, ru, descEn, descRu);
            d.Kind = Kind.Action; d.Run = run;
        }

        /// <summary>Tuned defaults, keyed "tab/id", as the index in Options.</summary>
        private static readonly Dictionary<string, int> TunedDefaults = new Dictionary<string, int>
        {
            ["binds/B_Drop"] = 2,
            ["binds/B_Emote"] = 4,
            ["binds/B_Fire"] = 8,
            ["binds/B_Fire2"] = 7,
            ["binds/B_Interact"] = 10,
            ["binds/B_Jump"] = 1,
            ["binds/B_Reload"] = 6,
            ["binds/B_Run"] = 5,
            ["binds/B_Status"] = 3,
            ["binds/B_Tram"] = 0,
            ["binds/B_Voice"] = 9,
            ["binds/EmoteView"] = 0,
            ["binds/Hints"] = 1,
            ["binds/SwapSticks"] = 0,
            ["binds/WheelBg"] = 7,
            ["binds/WheelReach"] = 4,
            ["comfort/ArmThickness"] = 15,
            ["comfort/BodyAutoLift"] = 1,
            ["comfort/BodyForward"] = 0,
            ["comfort/BodyTilt"] = 22,
            ["comfort/BodyUp"] = 50,
            ["comfort/DamageBuzz"] = 1,
            ["comfort/DamageFlash"] = 1,
            ["comfort/FingerBend"] = 0,
            ["comfort/FingerMax"] = 14,
            ["comfort/FingerRest3"] = 17,
            ["comfort/FingerSpread"] = 14,
            ["comfort/FingerSqueeze"] = 12,
            ["comfort/ForearmTwist"] = 20,
            ["comfort/GripTilt3"] = 46,
            ["comfort/GripX3"] = 25,
            ["comfort/GripY3"] = 25,
            ["comfort/GripZ3"] = 30,
            ["comfort/HandOffset3"] = 10,
            ["comfort/HandPitch3"] = 36,
            ["comfort/HandRoll3"] = 36,
            ["comfort/HandSize"] = 12,
            ["comfort/HandYaw3"] = 36,
            ["comfort/HandsWalls"] = 1,
            ["comfort/Height2"] = 12,
            ["comfort/LegsForward"] = 30,
            ["comfort/LowerLength"] = 24,
            ["comfort/ShoulderAnchor"] = 1,
            ["comfort/ShoulderForward2"] = 50,
            ["comfort/ShoulderOut2"] = 60,
            ["comfort/ShoulderSmooth"] = 5,
            ["comfort/ShoulderUp2"] = 60,
            ["comfort/Spreadindex"] = 35,
            ["comfort/Spreadlittle"] = 40,
            ["comfort/Spreadmiddle"] = 28,
            ["comfort/Spreadring"] = 40,
            ["comfort/TorsoUpright"] = 3,
            ["comfort/TouchFingers"] = 1,
            ["comfort/UpperLength"] = 25,
            ["controls/Deadzone2"] = 3,
            ["controls/JumpLift"] = 6,
            ["controls/NoPitchShift"] = 1,
            ["controls/RoomScale"] = 1,
            ["controls/RoomWalkAnim"] = 1,
            ["controls/RunMode"] = 0,
            ["controls/SmoothSpeed2"] = 7,
            ["controls/SnapAngle2"] = 8,
            ["controls/TurnMode"] = 0,
            ["controls/WalkDirection"] = 0,
            ["hands/ActionDir"] = 0,
            ["hands/BeamLength"] = 10,
            ["hands/BeamOpacity2"] = 2,
            ["hands/FingerBase"] = 0,
            ["hands/GripFingers"] = 0,
            ["hands/Hands"] = 1,
            ["hands/HideItemInTransit"] = 1,
            ["hands/HoldMode"] = 0,
            ["hands/InteractMode"] = 0,
            ["hands/ItemFollowsController"] = 1,
            ["hands/PointerStyle"] = 0,
            ["hands/ShowBody"] = 1,
            ["hands/ShowControllers"] = 1,
            ["hands/SocketBase"] = 0,
            ["hands/SwingHaptics"] = 1,
            ["hands/SwingMode"] = 2,
            ["hands/SwingThreshold"] = 22,
            ["hands/VibrationFreq"] = 0,
            ["perf/Decals"] = 1,
            ["perf/DrawDist2"] = 0,
            ["perf/EyePost"] = 1,
            ["perf/FrameLimit"] = 1,
            ["perf/HudEvery"] = 0,
            ["perf/LampShadows"] = 1,
            ["perf/LodDetail2"] = 11,
            ["perf/MonitorView"] = 1,
            ["perf/Msaa"] = 2,
            ["perf/RenderScale2"] = 12,
            ["perf/ShadowRes"] = 0,
            ["perf/Shadows2"] = 20,
            ["perf/Ssao"] = 1,
            ["perf/Textures"] = 0,
            ["perf/VolumetricFog"] = 1,
            ["service/FlipMode"] = 0,
            ["service/MenuPanelMode"] = 0,
            ["ui/DarkScreens2"] = 0,
            ["ui/FpsCounter"] = 0,
            ["ui/HintSize2"] = 3,
            ["ui/Hud"] = 1,
            ["ui/HudDistance3"] = 8,
            ["ui/HudOnHands"] = 1,
            ["ui/HudScale3"] = 14,
            ["ui/InvTilt3"] = 40,
            ["ui/InvX3"] = 40,
            ["ui/InvY3"] = 40,
            ["ui/InvZ3"] = 45,
            ["ui/MenuBackdrop2"] = 10,
            ["ui/MenuDistance3"] = 6,
            ["ui/TipsPlace"] = 0,
            ["ui/TipsRBPlace"] = 0,
            ["ui/TipsScale"] = 14,
            ["ui/TipsTilt"] = 18,
            ["ui/TipsX"] = 33,
            ["ui/TipsY"] = 15,
            ["ui/TipsZ"] = 30,
            ["ui/WristPanel"] = 1,
            ["ui/WristPanelIdle"] = 3,
            ["ui/WristPanelMount"] = 1,
            ["ui/WristPanelShow"] = 0,
            ["ui/WristPlace"] = 0,
            ["ui/WristSize3"] = 9,
            ["video/LensDirt"] = 0,
            ["video/LensRain"] = 0,
            ["video/Mirror"] = 1,
            ["video/MirrorEye"] = 1,
            ["video/Posterize"] = 1,
            ["video/ScreenFx"] = 0,
            ["video/Sharpen"] = 0,
            ["video/StreamSize"] = 4,
            ["video/StreamUi"] = 2,
            ["video/UiNoise"] = 0,
            ["watchL/Across2"] = 42,
            ["watchL/Along2"] = 250,
            ["watchL/BagRow"] = 1,
            ["watchL/Bank2"] = 88,
            ["watchL/BgAlpha"] = 10,
            ["watchL/Dial"] = 10,
            ["watchL/FaceEyes"] = 0,
            ["watchL/Fit"] = 0,
            ["watchL/Height2"] = 50,
            ["watchL/Length"] = 35,
            ["watchL/Model"] = 0,
            ["watchL/Roll2"] = 188,
            ["watchL/SAcross2"] = 150,
            ["watchL/SAlong2"] = 155,
            ["watchL/SBank2"] = 178,
            ["watchL/SHeight"] = 37,
            ["watchL/SRoll2"] = 270,
            ["watchL/SScale"] = 12,
            ["watchL/STilt2"] = 180,
            ["watchL/Shadow"] = 0,
            ["watchL/Thick"] = 21,
            ["watchL/Tilt2"] = 226,
            ["watchL/TwistFollow"] = 20,
            ["watchL/Width"] = 23,
            ["watchR/Across2"] = 250,
            ["watchR/Along2"] = 331,
            ["watchR/Bank2"] = 272,
            ["watchR/BgAlpha"] = 10,
            ["watchR/Dial"] = 10,
            ["watchR/FaceEyes"] = 0,
            ["watchR/Fit"] = 0,
            ["watchR/GearPlace"] = 5,
            ["watchR/Height2"] = 55,
            ["watchR/Length"] = 17,
            ["watchR/Model"] = 0,
            ["watchR/Roll2"] = 162,
            ["watchR/SAcross2"] = 150,
            ["watchR/SAlong2"] = 150,
            ["watchR/SBank2"] = 180,
            ["watchR/SHeight"] = 35,
            ["watchR/SRoll2"] = 90,
            ["watchR/SScale"] = 28,
            ["watchR/STilt2"] = 180,
            ["watchR/Shadow"] = 0,
            ["watchR/StatusPlace2"] = 0,
            ["watchR/Thick"] = 13,
            ["watchR/Tilt2"] = 232,
            ["watchR/TwistFollow"] = 20,
            ["watchR/Width"] = 16,
        };

        /// <summary>
        /// Replaces the Default given in Define for each choice setting whose "tab/id" appears in
        /// TunedDefaults, clamping the index into its option list. Running before binding makes
        /// these indices what a fresh file and ResetAll use, so the def argument in Define matters
        /// only for settings missing from the table. Example: controls/JumpLift is listed as 6, so
        /// its default becomes step 6 of 0, 0.05, …, 1, that is 0.3, not the 0.45 passed in Define.
        /// Table keys that match no setting are ignored.
        /// </summary>
        private static void ApplyTunedDefaults()
        {
            int applied = 0;
            foreach (var d in All)
            {
                // Options != null excludes any choice without a list, which would otherwise fail
                // on Options[0].
                if (d.Kind == Kind.Choice && d.Options != null && TunedDefaults.TryGetValue(d.Tab + "/" + d.Id, out var index))
                {
                    d.Default = Mathf.Clamp(index, 0, d.Options[0].Length - 1);
                    applied++;
                }
            }
            // The logged count is the number of matched keys, so it drops when a setting is
            // renamed without its table key.
            VRModCore.Log(string.Format("[MimesisVR] Tuned defaults applied to {0} settings.", applied));
        }

        // ---------------------------------------------------------------- values

        /// <summary>Performance presets, from the weakest PC (1) to the strongest (5); 0 is Custom.</summary>
        private static readonly (bool Monitor, float Render, int Msaa, int Limit, float Shadows,
            int ShadowRes, int Tex, float Lod, bool Vol, bool Ssao, bool Decals)[] Presets =
        {
            default,
            (false, 0.6f, 1, 1, 0f,    1, 2, 0.50f, false, false, false),
            (false, 0.7f, 1, 1, 0.5f,  1, 1, 0.75f, false, false, false),
            (false, 0.8f, 2, 1, 0.75f, 2, 0, 1f,    true,  false, true),
            (false, 0.9f, 4, 1, 1f,    0, 0, 1f,    true,  true,  true),
            (true,  1f,   4, 1, 1f,    0, 0, 1f,    true,  true,  true),
        };

        /// <summary>Closest value in a list (also used to remap a setting that changed its options in an update).</summary>
        private static int Nearest(float[] values, float v)
        {
            // Linear scan for the smallest absolute difference; the strict < keeps the first index
            // on a tie, and an empty array returns 0. The list need not be sorted, which DrawDist2
            // relies on. Example: for 15, 30, 45, 60, 90 and v = 50 it returns index 2 (45,
            // distance 5).
            int best = 0; float bd = float.MaxValue;
            for (int i = 0; i < values.Length; i++) { float d = Mathf.Abs(values[i] - v); if (d < bd) { bd = d; best = i; } }
            return best;
        }

        // Option-value generators for the numeric settings (rounded so they read well and match by Nearest).
        private static float[] R(float from, float to, float step)
        {
            // Produces from, from + step, … up to to, each rounded to 4 decimals so steps come out
            // as clean values that format well and match under Nearest. The stop test allows 1% of
            // a step past to, so the end point survives float error. Example: R(0.1f, 1f, 0.02f)
            // gives 46 values ending at 1, and R(5, 90, 5) gives 18 values. If from is above to,
            // the result is empty.
            var l = new List<float>();
            for (int i = 0; ; i++) { float v = (float)Math.Round(from + step * i, 4); if (v > to + step * 0.01f) break; l.Add(v); }
            return l.ToArray();
        }

        /// <summary>
        /// Removes duplicates and sorts ascending, so hand-written lists may be given in any order.
        /// </summary>
        private static float[] Join(params float[] v) { return v.Distinct().OrderBy(x => x).ToArray(); }
        /// <summary>
        /// Every formatter takes the value and a language index; 1 selects the Russian unit and any
        /// other index the English one. Deg rounds to whole degrees: 44.6 gives "45°".
        /// </summary>
        private static string Deg(float v, int l) { return v.ToString("0") + "°"; }
        private static string DegS(float v, int l) { return v.ToString("0") + (l == 1 ? "°/с" : "°/s"); }
        /// <summary>
        /// Fractions shown as percent: 0.45 gives "45%".
        /// </summary>
        private static string Pct(float v, int l) { return (v * 100f).ToString("0") + "%"; }
        /// <summary>
        /// Metres shown as whole centimetres: 0.26 gives "26 cm".
        /// </summary>
        private static string Cm(float v, int l) { return (v * 100f).ToString("0") + (l == 1 ? " см" : " cm"); }
        /// <summary>
        /// Up to two decimals with trailing zeros dropped: 1.1 gives "1.1 m" and 2 gives "2 m".
        /// </summary>
        private static string M(float v, int l) { return v.ToString("0.##") + (l == 1 ? " м" : " m"); }
        /// <summary>
        /// A plus sign only for positive values; negatives get their minus from ToString and 0 has
        /// no sign. One decimal suits the 1 mm steps of the watch settings: 0.001 gives "+0.1 cm".
        /// </summary>
        private static string SignedCm1(float v, int l) { return ((v > 0 ? "+" : "") + (l == 1 ? (v * 100f).ToString("0.0") + " см" : (v * 100f).ToString("0.0") + " cm")); }
        /// <summary>
        /// Whole signed centimetres: 0.05 gives "+5 cm" and -0.1 gives "-10 cm".
        /// </summary>
        private static string SignedCm(float v, int l) { return ((v > 0 ? "+" : "") + (l == 1 ? (v * 100f).ToString("0") + " см" : (v * 100f).ToString("0") + " cm")); }
        /// <summary>
        /// Multiplier with the same text in both languages: 1.25 gives "x1.25".
        /// </summary>
        private static string X(float v, int l) { return "x" + v.ToString("0.##"); }
        /// <summary>
        /// Metres as millimetres: 0.021 gives "21 mm".
        /// </summary>
        private static string Mm(float v, int l) { return (v * 1000f).ToString("0") + (l == 1 ? " мм" : " mm"); }
        /// <summary>
        /// Signed millimetres: 0.003 gives "+3 mm" and -0.002 gives "-2 mm".
        /// </summary>
        private static string SignedMm(float v, int l) { return ((v > 0 ? "+" : "") + (l == 1 ? (v * 1000f).ToString("0") + " мм" : (v * 1000f).ToString("0") + " mm")); }

        // ---------------------------------------------------------------- definition of all settings

        private static void Define()
        {
            // Each setting below names one of these tab ids; the order of these calls is the order
            // of Tabs.
            Tab("controls", "Controls", "Управление");
            Tab("binds", "Buttons", "Кнопки");
            Tab("hands", "Hands & items", "Руки и предметы");
            Tab("ui", "Interface", "Интерфейс");
            Tab("watchL", "Left watch", "Левые часы");
            Tab("watchR", "Right watch", "Правые часы");
            Tab("video", "Graphics", "Изображение");
            Tab("perf", "Performance", "Производительность");
            Tab("comfort", "Comfort", "Комфорт");
            Tab("service", "Service", "Служебное");

            // Index 1 means SmoothTurn on; Enum passes these lambdas through unchanged.
            Enum("controls", "TurnMode", "Turning", "Поворот",
                "How the right stick turns you.", "Как правый стик поворачивает персонажа.",
                new[] { "Snap", "Smooth" }, new[] { "Рывками", "Плавно" },
                () => MimesisInput.SmoothTurn ? 1 : 0, i => MimesisInput.SmoothTurn = i == 1, 0);
            Bool("controls", "NoPitchShift", "Looking down does not move the view", "Наклон головы не сдвигает обзор",
                "The game moves its camera forward and down when you look down (made for the flat screen to show the feet). In VR that shifts the whole view and spins it when you look straight down. On: the view moves only with your head.",
                "Игра сдвигает камеру вперед и вниз, когда смотришь вниз (для плоского экрана, чтобы были видны ноги). В VR это сдвигает весь обзор и крутит его, когда смотришь прямо вниз. Вкл: обзор двигается только вместе с головой.",
                () => MimesisActions.NoPitchShift, v => MimesisActions.NoPitchShift = v, true);
            // 21 steps of 5%; the Define default of 0.45 is replaced by the tuned index 6 (0.3).
            Num("controls", "JumpLift", "Jump: view lift", "Прыжок: подъем обзора",
                "In a jump the game lifts the camera (about 65 cm) on top of the body animation; without it the view hardly rises. 100% = as in the game, 0% = the view stays. Pick the value where your arms and the body's shadow jump together.",
                "В прыжке игра поднимает камеру (около 65 см) поверх анимации тела; без этого обзор почти не поднимается. 100% = как в игре, 0% = обзор на месте. Подбери, чтобы руки и тень тела прыгали вместе.",
                R(0f, 1f, 0.05f), Pct, () => MimesisActions.JumpLift, v => MimesisActions.JumpLift = v, 0.45f);
            Bool("controls", "RoomScale", "Walking in the room moves the character", "Ходьба по комнате двигает персонажа",
                "When you physically step around, the character comes with you (walls stop it as in the game). Off: the view moves away from the body.",
                "Когда ты физически ходишь, персонаж идет вместе с тобой (стены его останавливают, как в игре). Выкл: обзор уходит от тела.",
                () => MimesisRoomScale.Enabled, v => MimesisRoomScale.Enabled = v, true);
            Bool("controls", "RoomWalkAnim", "Walking in the room: legs walk", "Ходьба по комнате: ноги шагают",
                "The character's legs walk (and footsteps sound) when you walk in the room, instead of sliding.",
                "Ноги персонажа шагают (и звучат шаги), когда ты ходишь по комнате, а не скользят.",
                () => MimesisRoomScale.WalkAnimation, v => MimesisRoomScale.WalkAnimation = v, true);

            // Ids ending in 2 or 3 replace earlier keys whose option lists differed; oldId and
            // oldValues let EnsureLoaded carry the old choice across. On the new list the tuned
            // index 8 is 45°, equal to the default given here.
            Num("controls", "SnapAngle2", "Snap angle", "Угол рывка",
                "Angle of one snap turn.", "Угол одного рывка.",
                R(5, 90, 5), Deg, () => MimesisInput.SnapAngle, v => MimesisInput.SnapAngle = v, 45, oldId: "SnapAngle", oldValues: new float[] { 15, 30, 45, 60, 90 });
            // 24 steps of 15°/s. A stored SmoothSpeed index 4 (180) carries over as index 11; the
            // tuned index 7 is 120, matching the default here.
            Num("controls", "SmoothSpeed2", "Smooth turn speed", "Скорость плавного поворота",
                "Turn speed with the stick fully pushed.", "Скорость поворота при полностью отклоненном стике.",
                R(15, 360, 15), DegS, () => MimesisInput.SmoothTurnSpeed, v => MimesisInput.SmoothTurnSpeed = v, 120, oldId: "SmoothSpeed", oldValues: new float[] { 45, 60, 90, 120, 180, 240 });
            // Old Deadzone index 4 (0.3) carries over as index 6 of 0, 0.05, …, 0.5; the tuned
            // index 3 is 0.15.
            Num("controls", "Deadzone2", "Stick dead zone", "Мертвая зона стика",
                "Small stick movements below this are ignored (walking).", "Отклонения стика меньше этого не двигают персонажа.",
                R(0f, 0.5f, 0.05f), Pct, () => MimesisInput.StickDeadzone, v => MimesisInput.StickDeadzone = v, 0.15f, oldId: "Deadzone", oldValues: new[] { 0.05f, 0.1f, 0.15f, 0.2f, 0.3f });

            // Index 1 sets WalkByController; any other index clears it.
            Enum("controls", "WalkDirection", "Walk direction", "Направление ходьбы",
                "Stick forward walks where you look, or where the controller of the move stick points.", "Стик вперед ведет туда, куда смотришь, или куда направлен контроллер со стиком ходьбы.",
                new[] { "Head", "Left controller" }, new[] { "По голове", "По левому контроллеру" },
                () => MimesisInput.WalkByController ? 1 : 0, i => MimesisInput.WalkByController = i == 1, 0);
            // Index 1 means hold, index 0 toggle.
            Enum("controls", "RunMode", "Sprint", "Бег",
                "The Run button (Buttons tab) toggles sprint, or sprint while it is held.", "Кнопка бега (вкладка «Кнопки») включает бег, или бег, пока она нажата.",
                new[] { "Click to toggle", "Hold" }, new[] { "Переключение кликом", "Удержание" },
                () => MimesisInput.RunHold ? 1 : 0, i => MimesisInput.RunHold = i == 1, 0);

            Bool("hands", "ItemFollowsController", "Item follows controller", "Предмет следует за контроллером",
                "The item in your hand follows the right controller (only in the headset picture). Key F3.",
                "Предмет в руке следует за правым контроллером (только в картинке шлема). Клавиша F3.",
                () => MimesisVrExtras.ItemFollowsController, v => MimesisVrExtras.ItemFollowsController = v, true);
            // The index is cast straight to HoldMode, so the option order stands for that enum's
            // values 0..2; every change also calls ResetHeldItem.
            Enum("hands", "HoldMode", "Item grip", "Хват предмета",
                "How the item is oriented in the hand. Key PageDown.", "Как предмет ориентирован в руке. Клавиша PageDown.",
                new[] { "Auto (long axis)", "Like controller", "Along pointer" }, new[] { "Авто (по длинной оси)", "Как контроллер", "По лучу" },
                () => (int)MimesisVrExtras.ItemHold, i => { MimesisVrExtras.ItemHold = (MimesisVrExtras.HoldMode)i; MimesisVrExtras.ResetHeldItem(); }, 0);
            // Inverted mapping: index 0 is GameGripFingers true, index 1 false.
            Enum("hands", "GripFingers", "Fingers on an item", "Пальцы на предмете",
                "Game: the fingers take the game's own hold pose for each item (as in the original). Mod: a fist, set by 'Fingers: grip on an item'.",
                "Как в игре: пальцы берут хват самой игры для каждого предмета (как в оригинале). Мод: кулак, сила - «Пальцы: сжатие на предмете».",
                new[] { "Game", "Mod" }, new[] { "Как в игре", "Мод" },
                () => MimesisHands.GameGripFingers ? 0 : 1, i => MimesisHands.GameGripFingers = i == 0, 0);
            Bool("hands", "HideItemInTransit", "Hide item until it is in the hand", "Скрывать предмет, пока он не в руке",
                "When switching items the game first puts the new item elsewhere (Hands = Character arms); it is hidden until it is in the hand.", "При смене предмета игра сначала кладет новый предмет в другое место (Руки = Руки персонажа); пока он не в руке, он скрыт.",
                () => MimesisHands.HideItemInTransit, v => MimesisHands.HideItemInTransit = v, true);
            // The index is stored as the raw Mode number.
            Enum("hands", "SwingMode", "Melee hit", "Удар ручным оружием",
                "Button: the trigger, as in the game. Swing: a fast movement of the right hand starts the hit (the game's wind-up delay and pace stay, so you cannot hit faster than with the button). Both: either.",
                "Кнопкой: курок, как в игре. Взмахом: быстрое движение правой руки запускает удар (задержка замаха и темп игры остаются - чаще, чем кнопкой, бить нельзя). Оба: и так, и так.",
                new[] { "Button", "Swing", "Both" }, new[] { "Кнопкой", "Взмахом", "Оба" },
                () => MimesisSwing.Mode, i => MimesisSwing.Mode = i, 2);
            // 43 steps of 0.1 m/s from 0.8; the default 1.8 is index 10, and the tuned index 22
            // raises it to 3.0.
            Num("hands", "SwingThreshold", "Swing: hand speed", "Взмах: скорость руки",
                "How fast the hand must move to count as a swing. Raise it if hits start by accident, lower it if swings are missed.",
                "Насколько быстро должна двигаться рука, чтобы это считалось взмахом. Увеличь, если удары срабатывают случайно, уменьши - если взмахи не срабатывают.",
                R(0.8f, 5.0f, 0.1f), (v, l) => l == 1 ? v.ToString("0.0") + " м/с" : v.ToString("0.0") + " m/s",
                () => MimesisSwing.Threshold, v => MimesisSwing.Threshold = v, 1.8f);
            Bool("hands", "SwingHaptics", "Swing: vibration", "Взмах: вибрация",
                "Medium pulse on the swing, strong when the hit lands, medium when it misses, soft when you can hit again.",
                "Средний импульс на замах, сильный - при попадании, средний - при промахе, мягкий - когда снова можно бить.",
                () => MimesisSwing.Haptics, v => MimesisSwing.Haptics = v, true);
            // Only an action: nothing is stored, it starts the test sequence.
            Act("hands", "VibrationTest", "Test vibration", "Проверить вибрацию",
                "Four pulses on the right controller, about a second apart: 1 - default, 2 - 160 Hz, 3 - 320 Hz, 4 - shortest. Tell which ones you felt.",
                "Четыре импульса на правом контроллере примерно через секунду: 1 - обычный, 2 - 160 Гц, 3 - 320 Гц, 4 - самый короткий. Скажи, какие почувствовал.",
                () => MimesisSwing.StartVibrationTest());
            // Get uses thresholds, not equality, so a frequency set elsewhere to 200 reads as
            // index 1 (160 Hz) and anything under 100 as Default; Set writes only 0, 160 or 320.
            Enum("hands", "VibrationFreq", "Vibration frequency", "Частота вибрации",
                "Frequency used for all pulses. Default lets the headset choose; if it does not vibrate, try 160 or 320 Hz.",
                "Частота для всех импульсов. «Обычная» - на выбор шлема; если вибрации нет, попробуй 160 или 320 Гц.",
                new[] { "Default", "160 Hz", "320 Hz" }, new[] { "Обычная", "160 Гц", "320 Гц" },
                () => XrControllerInput.HapticFrequency >= 300f ? 2 : XrControllerInput.HapticFrequency >= 100f ? 1 : 0,
                i => XrControllerInput.HapticFrequency = i == 2 ? 320f : i == 1 ? 160f : 0f, 0);
            // Inverted mapping: index 0 is ByHand true.
            Enum("hands", "ActionDir", "Item actions direction", "Направление действий предметов",
                "Hits, shots and other item actions go where the right hand points, or where you look (as in the game). Other players briefly see your character turn that way.",
                "Удары, выстрелы и другие действия предметов идут туда, куда указывает правая рука, или туда, куда смотришь (как в игре). Другие игроки на миг видят, как персонаж поворачивается в ту сторону.",
                new[] { "Hand", "Gaze" }, new[] { "Рукой", "Взглядом" },
                () => MimesisActions.ByHand ? 0 : 1, i => MimesisActions.ByHand = i == 0, 0);
            // Inverted mapping: index 0 is InteractByHand true.
            Enum("hands", "InteractMode", "Interaction", "Взаимодействие",
                "Pick up and use things with the right hand pointer or with your gaze. Key End.",
                "Подбор и взаимодействие лучом правой руки или взглядом. Клавиша End.",
                new[] { "Hand (pointer)", "Gaze" }, new[] { "Рукой (луч)", "Взглядом" },
                () => MimesisInput.InteractByHand ? 0 : 1, i => MimesisInput.InteractByHand = i == 0, 0);
            // Join sorts the 15 values; the default 0.04 is index 4, and an old BeamOpacity index
            // 2 (also 0.04) carries over to that same index.
            Num("hands", "BeamOpacity2", "Pointer opacity", "Прозрачность луча",
                "How visible the pointer is when it is not on something usable (on a usable thing it always lights up). 0% = hidden.", "Насколько виден луч, когда он ни на что не наведен (на предмете он всегда ярче). 0% = скрыт.",
                Join(0f, 0.01f, 0.02f, 0.03f, 0.04f, 0.05f, 0.07f, 0.1f, 0.15f, 0.2f, 0.25f, 0.35f, 0.5f, 0.75f, 1f), Pct,
                () => MimesisVrExtras.BeamIdleAlpha, v => MimesisVrExtras.BeamIdleAlpha = v, 0.04f, oldId: "BeamOpacity", oldValues: new[] { 0f, 0.02f, 0.04f, 0.07f, 0.1f, 0.15f, 0.25f });
            // Inverted mapping: index 0 is BeamShort true.
            Enum("hands", "PointerStyle", "Pointer style", "Вид луча",
                "Short: a short beam from the hand and a dot where it points. Full: the whole beam.", "Короткий: короткий луч из руки и точка там, куда он указывает. Полный: луч на всю длину.",
                new[] { "Short + dot", "Full beam" }, new[] { "Короткий + точка", "Полный луч" },
                () => MimesisVrExtras.BeamShort ? 0 : 1, i => MimesisVrExtras.BeamShort = i == 0, 0);
            // 46 steps of 2 cm from 10 cm; 0.3 is index 10, which the tuned table also names.
            Num("hands", "BeamLength", "Short pointer length", "Длина короткого луча",
                "Length of the short beam from the hand (Pointer style = Short).", "Длина короткого луча из руки (Вид луча = Короткий).",
                R(0.1f, 1f, 0.02f), Cm, () => MimesisVrExtras.StubLength, v => MimesisVrExtras.StubLength = v, 0.3f);
            // The index is cast straight to Mode, so the three options stand for that enum's
            // values 0..2.
            Enum("hands", "Hands", "Hands", "Руки",
                "Character: the character's own arms follow the controllers (the body is then shown). Bars: grey bars. None: nothing.", "Руки персонажа: руки модели следуют за контроллерами (тело при этом видно). Бруски: серые бруски. Нет: ничего.",
                new[] { "Bars", "Character arms", "None" }, new[] { "Бруски", "Руки персонажа", "Нет" },
                () => (int)MimesisHands.HandMode, i => MimesisHands.HandMode = (MimesisHands.Mode)i, 1);
            Bool("hands", "ShowControllers", "Bars visible", "Бруски видны", "Grey bars where your controllers are (when Hands = Bars).", "Серые бруски на месте контроллеров (когда Руки = Бруски).",
                () => MimesisVrExtras.ShowControllers, v => MimesisVrExtras.ShowControllers = v, true);
            // The default given here is false, but the tuned table names index 1, so a fresh file
            // starts with the body shown.
            Bool("hands", "ShowBody", "Show body", "Показывать тело",
                "Show your character's body in the headset. Key F4.", "Показывать тело персонажа в шлеме. Клавиша F4.",
                () => MimesisVrExtras.ShowBody, v => MimesisVrExtras.ShowBody = v, false);
            // Grip correction of the item in your right hand, saved for each item.
            var gripNamesEn = new[] { "Item in hand: back/forward", "Item in hand: down/up", "Item in hand: left/right", "Item in hand: tilt (barrel down)", "Item in hand: turn left/right", "Item in hand: roll" };
            var gripNamesRu = new[] { "Предмет в руке: назад/вперед", "Предмет в руке: вниз/вверх", "Предмет в руке: влево/вправо", "Предмет в руке: наклон (ствол вниз)", "Предмет в руке: поворот влево/вправо", "Предмет в руке: крен" };
            // Adjustment channels in the order of the names above; 3 and up are angles.
            var gripChannels = new[] { 2, 1, 0, 3, 4, 5 };
            // Six per-item grip offsets: k walks the label order and ch is the MimesisItemGrips
            // channel, so the first label (back/forward) drives channel 2. Channels 0 to 2 are
            // offsets over ±30 cm in 1 cm steps, channels 3 to 5 angles over ±180° in 5° steps.
            for (int k = 0; k < 6; k++)
            {
                // ch is declared inside the loop body, so each lambda captures its own channel
                // instead of a variable shared by all iterations.
                int ch = gripChannels[k];
                bool ang = ch >= 3;
                var vals = ang ? R(-180f, 180f, 5f) : R(-0.30f, 0.30f, 0.01f);
                // Ids use the channel, not k, giving ItemGrip2, ItemGrip1, ItemGrip0, ItemGrip3,
                // ItemGrip4 and ItemGrip5 in that order.
                Num("hands", "ItemGrip" + ch, gripNamesEn[k], gripNamesRu[k],
                    "Correction for the item in your right hand now (Hands = Character arms). Saved separately for each item.", "Поправка для предмета, который сейчас в правой руке (Руки = Руки персонажа). Запоминается для каждого предмета отдельно.",
                    vals, ang ? Deg : (Func<float, int, string>)SignedCm,
                    () => MimesisItemGrips.Value(ch), v => MimesisItemGrips.SetValue(ch, v), 0f);
                All[All.Count - 1].NoSave = true; // per-item corrections, not a global setting
            }
            // Action only; the grip values shown above follow from whatever MimesisItemGrips then
            // reports.
            Act("hands", "ItemGripReset", "Item in hand: reset grip", "Предмет в руке: сбросить хват",
                "Removes the correction of the item in your right hand now.", "Убирает поправку предмета, который сейчас в правой руке.",
                () => MimesisItemGrips.ResetCurrent());
            // The index is stored as the raw SocketBase number.
            Enum("hands", "SocketBase", "Item in hand: base pose", "Предмет в руке: основа положения",
                "Model: the item sits in the hand as in the character model (does not move with the game animation). Game, fixed: as the game holds it, taken 0.6 s after the item is in hand and then kept. Game: as the game animates it (no fix).",
                "Модель: предмет сидит в руке как в модели персонажа (анимация игры его не двигает). Игра, фиксировано: как держит игра, берется через 0,6 с после того, как предмет в руке, и дальше не меняется. Игра: как анимирует игра (без фиксации).",
                new[] { "Model", "Game, fixed", "Game" }, new[] { "Модель", "Игра, фиксировано", "Игра" },
                () => MimesisHands.SocketBase, i => MimesisHands.SocketBase = i, 0);
            // Inverted mapping: index 0 is FingerBaseFromModel true; every change also calls
            // Rebind.
            Enum("hands", "FingerBase", "Finger rest pose", "Основа позы пальцев",
                "Model: fingers start from the model's own pose (stable). Animation: from the game animation at load (old behaviour, could bend fingers the wrong way).",
                "Модель: пальцы считаются от исходной позы модели (стабильно). Анимация: от анимации игры в момент загрузки (как раньше, пальцы могли выгибаться не туда).",
                new[] { "Model", "Animation (old)" }, new[] { "Модель", "Анимация (старое)" },
                () => MimesisHands.FingerBaseFromModel ? 0 : 1, i => { MimesisHands.FingerBaseFromModel = i == 0; MimesisHands.Rebind(); }, 0);
            Bool("ui", "Hud", "Interface in headset", "Интерфейс в шлеме",
                "Show the game interface in the headset. Key Home.", "Показывать интерфейс игры в шлеме. Клавиша Home.",
                () => MimesisHud.Enabled, v => MimesisHud.Enabled = v, true);
            Bool("ui", "HudOnHands", "Interface on hands", "Интерфейс по рукам",
                "Inventory on the left wrist, hints at the pointer. Key Insert.", "Инвентарь на левом запястье, подсказки у луча. Клавиша Insert.",
                () => MimesisHudSegments.Enabled, v => MimesisHudSegments.Enabled = v, true);
            // Inverted mapping: index 0 is WristAbove true.
            Enum("ui", "WristPlace", "Hand inventory place", "Место инвентаря на руке",
                "Above the left controller facing you, or lying on the wrist.", "Над левым контроллером лицом к тебе, или лежит на запястье.",
                new[] { "Above the controller", "On the wrist" }, new[] { "Над контроллером", "На запястье" },
                () => MimesisHudSegments.WristAbove ? 0 : 1, i => MimesisHudSegments.WristAbove = i == 0, 0);
            // The old WristSize2 covered 0.12 to 0.4; its index 7 (0.26) carries over as index 9,
            // which is also the tuned default.
            Num("ui", "WristSize3", "Wrist inventory size", "Размер инвентаря на запястье",
                "Width of the inventory panel on the left wrist.", "Ширина панели инвентаря на левом запястье.", R(0.08f, 0.6f, 0.02f), Cm,
                () => MimesisHudSegments.WristWidth, v => MimesisHudSegments.WristWidth = v, 0.26f, oldId: "WristSize2", oldValues: R(0.12f, 0.4f, 0.02f));
            // The range is twice the old ±20 cm: old index 20 (0) lands on new index 40, the
            // centre and the tuned default.
            Num("ui", "InvX3", "Hand inventory: left/right", "Инвентарь на руке: влево/вправо",
                "Moves the hand inventory left (-) or right (+).", "Сдвиг инвентаря на руке влево (-) или вправо (+).",
                R(-0.4f, 0.4f, 0.01f), SignedCm, () => MimesisHudSegments.InvX, v => MimesisHudSegments.InvX = v, 0f, oldId: "InvX2", oldValues: R(-0.2f, 0.2f, 0.01f));
            // Zero sits at index 30 of -0.3 to 0.4; the tuned index 40 starts the panel at +10 cm.
            Num("ui", "InvY3", "Hand inventory: down/up", "Инвентарь на руке: вниз/вверх",
                "Moves the hand inventory down (-) or up (+).", "Сдвиг инвентаря на руке вниз (-) или вверх (+).",
                R(-0.3f, 0.4f, 0.01f), SignedCm, () => MimesisHudSegments.InvY, v => MimesisHudSegments.InvY = v, 0f, oldId: "InvY2", oldValues: R(-0.16f, 0.24f, 0.01f));
            Num("ui", "InvZ3", "Hand inventory: closer/further", "Инвентарь на руке: ближе/дальше",
                "Moves the hand inventory towards you (-) or away (+).", "Сдвиг инвентаря на руке к тебе (-) или от тебя (+).",
                R(-0.4f, 0.4f, 0.01f), SignedCm, () => MimesisHudSegments.InvZ, v => MimesisHudSegments.InvZ = v, 0f, oldId: "InvZ2", oldValues: R(-0.2f, 0.2f, 0.01f));
            // 73 steps of 5°; the old InvTilt2 used 10° steps over ±90, so its index 9 (0°)
            // carries over as index 36.
            Num("ui", "InvTilt3", "Hand inventory: tilt", "Инвентарь на руке: наклон",
                "Tilts the hand inventory top away (+) or towards you (-).", "Наклон инвентаря на руке: верх от тебя (+) или к тебе (-).",
                R(-180f, 180f, 5f), Deg, () => MimesisHudSegments.InvTilt, v => MimesisHudSegments.InvTilt = v, 0f, oldId: "InvTilt2", oldValues: R(-90f, 90f, 10f));
            Bool("ui", "FpsCounter", "Frame counter on the wrist", "Счетчик кадров на руке",
                "Frames per second next to the wrist gear: green - the headset rate is kept, yellow - a bit below, red - far below.", "Кадры в секунду рядом с шестеренкой на руке: зеленый - частота шлема держится, желтый - немного ниже, красный - сильно ниже.",
                () => MimesisFps.Enabled, v => MimesisFps.Enabled = v, true);
            // The mod's own panel on the left wrist; off: pieces cut out of the game screen (the old behaviour).
            Bool("ui", "WristPanel", "Own wrist panel", "Своя панель на руке",
                "The mod draws its own panel on the left hand: the slots with item pictures and the same numbers as in the game; health, contamination and stamina are on the right watch. Off: the pieces cut out of the game screen (as before).",
                "Мод рисует свою панель на левой руке: ячейки с картинками предметов и теми же числами, что в игре; здоровье, радиация и бег - на правых часах. Выкл: куски, вырезанные из экрана игры (как раньше).",
                () => MimesisSettingsUI.WristHud.On, v => MimesisSettingsUI.WristHud.On = v, true);
            // Inverted mapping: index 0 is LookToShow true.
            Enum("ui", "WristPanelShow", "Wrist panel: visibility", "Панель на руке: видимость",
                "When you look at it: half transparent until you look at your hand. Always: always fully visible.", "При взгляде: полупрозрачная, пока не посмотришь на руку. Всегда: всегда видна полностью.",
                new[] { "When you look at it", "Always" }, new[] { "При взгляде", "Всегда" },
                () => MimesisSettingsUI.WristHud.LookToShow ? 0 : 1, i => MimesisSettingsUI.WristHud.LookToShow = i == 0, 0);
            // 21 steps of 5%; 0.25 is index 5.
            Num("ui", "WristPanelIdle", "Wrist panel: when not looking", "Панель на руке: когда не смотришь",
                "How visible the panel stays while you do not look at it (0% = hidden).", "Насколько видна панель, пока на нее не смотришь (0% = не видна).",
                R(0f, 1f, 0.05f), Pct, () => MimesisSettingsUI.WristHud.IdleAlpha, v => MimesisSettingsUI.WristHud.IdleAlpha = v, 0.25f);
            // Index 1 is OnForearm true.
            Enum("ui", "WristPanelMount", "Wrist panel: attached to", "Панель на руке: крепление",
                "Controller: above the left hand, as before (positioned by the 'Hand inventory' settings). Forearm: on the left watch on the character's forearm (Hands = Character arms; positioned on the 'Left watch' tab). On the forearm the bag slots go to the left of the main ones, the gear and frame counter further left.",
                "К контроллеру: над левой кистью, как раньше (положение - регулировки «Инвентарь на руке»). К предплечью: на левых часах на предплечье персонажа (Руки = Руки персонажа; положение - вкладка «Левые часы»). На предплечье ячейки сумок идут левее основных, шестеренка и счетчик кадров - еще левее.",
                new[] { "Controller", "Forearm" }, new[] { "К контроллеру", "К предплечью" },
                () => MimesisSettingsUI.WristHud.OnForearm ? 1 : 0, i => MimesisSettingsUI.WristHud.OnForearm = i == 1, 0);
            // The index is stored as the raw TipsPlace number.
            Enum("ui", "TipsPlace", "Key tips (top right)", "Подсказки по кнопкам (справа вверху)",
                "Hints about keys and the item in hand: on the right hand (like the inventory on the left), on the screen as in the game, or hidden.", "Подсказки по кнопкам и предмету в руке: на правой руке (как инвентарь на левой), на экране, как в игре, или скрыть.",
                new[] { "On the right hand", "On the screen", "Hidden" }, new[] { "На правой руке", "На экране", "Скрыть" },
                () => MimesisHudSegments.TipsPlace, i => MimesisHudSegments.TipsPlace = i, 0);
            // The five tips placements have no old ids; their zero points sit at index 30, 30, 30
            // and 18 of their lists, and x1 is index 14 of 0.3 to 3. The tuned index 33 for TipsX
            // starts it at +3 cm.
            Num("ui", "TipsX", "Key tips: left/right", "Подсказки: влево/вправо", "Position on the right hand.", "Положение на правой руке.", R(-0.3f, 0.3f, 0.01f), SignedCm, () => MimesisHudSegments.TipsX, v => MimesisHudSegments.TipsX = v, 0f);
            Num("ui", "TipsY", "Key tips: down/up", "Подсказки: вниз/вверх", "Position on the right hand.", "Положение на правой руке.", R(-0.3f, 0.4f, 0.01f), SignedCm, () => MimesisHudSegments.TipsY, v => MimesisHudSegments.TipsY = v, 0f);
            Num("ui", "TipsZ", "Key tips: closer/further", "Подсказки: ближе/дальше", "Position on the right hand.", "Положение на правой руке.", R(-0.3f, 0.3f, 0.01f), SignedCm, () => MimesisHudSegments.TipsZ, v => MimesisHudSegments.TipsZ = v, 0f);
            Num("ui", "TipsTilt", "Key tips: tilt", "Подсказки: наклон", "Tilt of the tips panel.", "Наклон панели подсказок.", R(-90f, 90f, 5f), Deg, () => MimesisHudSegments.TipsTilt, v => MimesisHudSegments.TipsTilt = v, 0f);
            Num("ui", "TipsScale", "Key tips: size", "Подсказки: размер", "Size relative to the inventory scale.", "Размер относительно масштаба инвентаря.", R(0.3f, 3f, 0.05f), X, () => MimesisHudSegments.TipsScale, v => MimesisHudSegments.TipsScale = v, 1f);
            // The index is stored as the raw TipsRBPlace number.
            Enum("ui", "TipsRBPlace", "Tips at the bottom right (tram)", "Подсказки справа внизу (трамвай)",
                "The hints at the bottom right of the screen (tram and similar): hidden or on the screen as in the game.", "Подсказки в правом нижнем углу экрана (трамвай и подобные): скрыть или на экране, как в игре.",
                new[] { "Hidden", "On the screen" }, new[] { "Скрыть", "На экране" },
                () => MimesisHudSegments.TipsRBPlace, i => MimesisHudSegments.TipsRBPlace = i, 0);
            // 11 steps of 0.25; x1 is index 2, and an old HintSize index 3 (1.5) carries over as
            // index 4.
            Num("ui", "HintSize2", "Pointer hint size", "Размер подсказки у луча",
                "Size of the crosshair and interaction hint at the end of the pointer.", "Размер прицела и подсказки у конца луча.",
                R(0.5f, 3f, 0.25f), X, () => MimesisHudSegments.PointerScale, v => MimesisHudSegments.PointerScale = v, 1f,
                oldId: "HintSize", oldValues: new[] { 0.75f, 1f, 1.25f, 1.5f });
            // 22 sorted distances; 1.1 m is index 8, matching the tuned default.
            Num("ui", "HudDistance3", "Interface distance", "Расстояние до интерфейса",
                "Distance of the interface in front of your eyes (its apparent size stays the same).", "Расстояние до интерфейса перед глазами (видимый размер не меняется).",
                Join(0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.8f, 2f, 2.25f, 2.5f, 3f, 3.5f, 4f, 5f), M,
                () => MimesisHud.Distance, v => MimesisHud.Distance = v, 1.1f, oldId: "HudDistance2", oldValues: Join(0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.6f, 1.8f, 2f, 2.5f, 3f));
            // 45 steps of 0.05 from 0.3; x1 is index 14, and an old HudScale2 index 10 (1.0)
            // carries over to it.
            Num("ui", "HudScale3", "Interface size", "Размер интерфейса",
                "Size of the interface in front of your eyes.", "Размер интерфейса перед глазами.", R(0.3f, 2.5f, 0.05f), X,
                () => MimesisHud.Scale, v => MimesisHud.Scale = v, 1f, oldId: "HudScale2", oldValues: R(0.5f, 1.6f, 0.05f));
            // 1 m is index 7 of the sorted list; the tuned index 6 starts the menu at 0.9 m.
            Num("ui", "MenuDistance3", "Menu distance", "Расстояние до меню",
                "Distance of the game menu panel. In a menu the right stick also moves it.", "Расстояние до панели меню игры. В меню его также меняет правый стик.",
                Join(0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f, 1.1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f, 3.5f, 4f, 5f), M,
                () => MimesisInput.PanelDistance, v => MimesisInput.PanelDistance = v, 1f, oldId: "MenuDistance2", oldValues: Join(0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f, 1.1f, 1.25f, 1.5f, 1.75f, 2f, 2.5f, 3f));
            // 0.72 is kept in the list so the old default survives exactly: old index 3 (0.72)
            // becomes index 15. The tuned index 10 is 0.5.
            Num("ui", "MenuBackdrop2", "Menu backdrop", "Затемнение фона меню",
                "Darkness of the backing behind game menus.", "Насколько темная подложка у меню игры.",
                Join(0f, 0.05f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f, 0.35f, 0.4f, 0.45f, 0.5f, 0.55f, 0.6f, 0.65f, 0.7f, 0.72f, 0.75f, 0.8f, 0.85f, 0.9f, 0.95f, 1f), Pct,
                () => MimesisHud.MenuBackdropAlpha, v => MimesisHud.MenuBackdropAlpha = v, 0.72f, oldId: "MenuBackdrop", oldValues: new[] { 0f, 0.4f, 0.6f, 0.72f, 0.85f });
            // 21 steps of 5%; an old DarkScreens index 3 (0.45) carries over as index 9.
            Num("ui", "DarkScreens2", "Dark screens of the game", "Темные экраны игры",
                "Full-screen dark overlays of the game (hints, fades, black screens) are made no darker than this. 0% = removed.", "Полноэкранные темные подложки игры (подсказки, затемнения, черные экраны) не темнее этого. 0% = убраны совсем.",
                R(0f, 1f, 0.05f), Pct, () => MimesisHud.DimCap, v => MimesisHud.DimCap = v, 0f, oldId: "DarkScreens", oldValues: new[] { 0f, 0.1f, 0.25f, 0.45f, 0.65f, 1f });
            // Both watch tabs come from DefineWatch; StatusPlace2 is defined between them, so it
            // precedes the right watch's own settings in All.
            DefineWatch("watchL", MimesisWatches.L);
            // Index 1 stores StatusPlace 2 and index 0 stores 0; any other StatusPlace value reads
            // back as index 0.
            Enum("watchR", "StatusPlace2", "Health, contamination, stamina", "Здоровье, радиация, бег",
                "On the right watch: the mod's own live picture (pulse, health in quarters, contamination tube with bubbles, stamina). On the screen: the game's own elements, as in the game.", "На правых часах: свой живой рисунок мода (пульс, здоровье по четвертям, шкала радиации с пузырьками, бег). На экране: элементы самой игры, как в игре.",
                new[] { "On the right watch", "On the screen" }, new[] { "На правых часах", "На экране" },
                () => MimesisHudSegments.StatusPlace == 2 ? 1 : 0, i => MimesisHudSegments.StatusPlace = i == 1 ? 2 : 0, 0);
            DefineWatch("watchR", MimesisWatches.R);
            // The default here is false, but the tuned table names index 1.
            Bool("video", "Mirror", "Headset view on monitor", "Картинка шлема на мониторе",
                "Show the headset picture (one eye) with the interface on the monitor. Key F1.", "Показывать на мониторе картинку шлема (один глаз) с интерфейсом. Клавиша F1.",
                () => MimesisVrExtras.Mirror, v => MimesisVrExtras.Mirror = v, false);
            // Index 1 is MirrorRightEye true.
            Enum("video", "MirrorEye", "Monitor: eye", "Монитор: глаз",
                "Which eye's picture the monitor (headset view, F1) shows.", "Картинку какого глаза показывает монитор (картинка шлема, F1).",
                new[] { "Left", "Right" }, new[] { "Левый", "Правый" },
                () => MimesisVrExtras.MirrorRightEye ? 1 : 0, i => MimesisVrExtras.MirrorRightEye = i == 1, 1);
            // The index is stored as the raw Mode number.
            Enum("video", "StreamUi", "Monitor: interface for viewers", "Монитор: интерфейс для зрителей",
                "What the monitor (headset view, F1) shows of the watch screens and the wrist panel. Corners: health bottom left, inventory bottom middle, always readable. In the world: where the player sees them (with the gear and the laser).", "Что монитор (картинка шлема, F1) показывает из экранов часов и панели на руке. По углам: здоровье внизу слева, инвентарь внизу по центру, всегда читается. В мире: там, где их видит игрок (вместе с шестеренкой и лучом).",
                new[] { "Off", "Corners", "In the world" }, new[] { "Выкл", "По углам", "В мире" },
                () => MimesisStream.Mode, i => MimesisStream.Mode = i, 1);
            // 11 steps of 2.5% from 10%; 0.2 is index 4, also the tuned default.
            Num("video", "StreamSize", "Monitor: corner picture size", "Монитор: размер картинок в углах",
                "Height of the health picture as a share of the monitor height.", "Высота картинки здоровья в долях высоты монитора.",
                R(0.1f, 0.35f, 0.025f), Pct, () => MimesisStream.CornerSize, v => MimesisStream.CornerSize = v, 0.2f);
            // How the game's own screen effects (rain, smudge) are shown in the headset.
            Enum("video", "ScreenFx", "Screen effects (rain, smudge)", "Экранные эффекты (дождь, пятна)",
                "Effects the game draws on the screen: on the eyes like on a lens, off, or in the interface panel as before.", "Эффекты, которые игра рисует на экране: на глазах как на линзе, выключены, или в панели интерфейса как раньше.",
                new[] { "On the eyes", "Off", "In interface (old)" }, new[] { "На глазах", "Выкл", "В интерфейсе (старое)" },
                () => (int)MimesisHud.Fx, i => MimesisHud.Fx = (MimesisHud.FxMode)i, 0);
            // Off both here and in the tuned table.
            Bool("video", "LensRain", "Rain on the lens", "Дождь на линзе",
                "The game's rain drops on the screen, drawn on the eyes. Off by default: in the headset they looked like a black sheet with holes; the rain itself is in the world anyway.", "Капли дождя игры на экране, на глазах. По умолчанию выкл: в шлеме они выглядели как черное полотно с дырками; сам дождь и так есть в мире.",
                () => MimesisHud.LensRain, v => MimesisHud.LensRain = v, false);
            Bool("video", "UiNoise", "Noise on game panels", "Шум на панелях игры",
                "The game's noise overlay on its interface panels (tips, health). Off by default: in the headset it gave dark backings.", "Шумовой слой игры на ее панелях интерфейса (подсказки, здоровье). По умолчанию выкл: в шлеме он давал темную подложку.",
                () => MimesisHud.UiNoise, v => MimesisHud.UiNoise = v, false);
            // Image settings call ApplyNow in their setter, so a change takes effect without
            // waiting; during loading this means one ApplyNow per such setting.
            Enum("video", "Sharpen", "Sharpening", "Резкость",
                "Game sharpening filter (Beautify). Strong sharpening adds grain in dark places in VR.", "Фильтр резкости игры (Beautify). Сильная резкость в VR дает зерно в темноте.",
                new[] { "As in game", "Reduced", "Off" }, new[] { "Как в игре", "Ослабить", "Выкл" },
                () => MimesisImage.Sharpen, i => { MimesisImage.Sharpen = i; MimesisImage.ApplyNow(); }, 0);
            Bool("video", "LensDirt", "Lens dirt", "Грязь на линзе",
                "Dirty-lens glow around bright lights (Beautify).", "Свечение грязной линзы вокруг ярких источников света (Beautify).",
                () => MimesisImage.LensDirt, v => { MimesisImage.LensDirt = v; MimesisImage.ApplyNow(); }, false);
            Bool("video", "Posterize", "Posterize filter", "Постеризация",
                "The game's colour posterize / dither filter.", "Фильтр постеризации цвета игры.",
                () => MimesisImage.Posterize, v => { MimesisImage.Posterize = v; MimesisImage.ApplyNow(); }, true);
            // Get is computed by PresetNow from the fields below, and Set applies a preset.
            // Choosing Custom (0) changes nothing, and the index read back is again whatever
            // PresetNow finds.
            Enum("perf", "Preset", "Preset", "Набор настроек",
                "Applies a ready set of the options below (from Very low to High = as in game); any option can then be changed separately.", "Применяет готовый набор настроек ниже (от «Очень низкого» до «Высокого» = как в игре); потом любую можно поменять отдельно.",
                new[] { "Custom", "Very low", "Low", "Medium", "Good", "High (as game)" }, new[] { "Свой", "Очень низкий", "Низкий", "Средний", "Хороший", "Высокий (как в игре)" },
                () => PresetNow(), i => ApplyPreset(i), 0);
            All[All.Count - 1].NoSave = true;
            // No old id; on and off here and in the tuned table.
            Bool("perf", "MonitorView", "Picture on the monitor", "Картинка на мониторе",
                "Off: the game does not draw its picture for the monitor while you are in VR (a big saving). The monitor shows a note, or the headset view with F1.", "Выкл: игра не рисует картинку для монитора, пока ты в шлеме (большая экономия). На мониторе - надпись, или картинка шлема по F1.",
                () => MimesisMonitor.RenderMonitor, v => MimesisMonitor.RenderMonitor = v, true);
            // 13 steps of 5% from 40%; the presets write 0.6 to 1 directly, and PresetNow compares
            // them with Mathf.Approximately.
            Num("perf", "RenderScale2", "Headset resolution", "Разрешение в шлеме",
                "Share of the headset's recommended resolution the game renders at; the picture is stretched to full size.", "Доля рекомендованного разрешения шлема, в которой рисует игра; картинка растягивается до полного размера.",
                R(0.4f, 1.0f, 0.05f), Pct, () => MimesisImage.RenderScale, v => MimesisImage.RenderScale = v, 1f, oldId: "RenderScale", oldValues: new[] { 0.6f, 0.7f, 0.8f, 0.9f, 1f });
            // Index and sample count map as 0↔1, 1↔2, 2↔4, 3↔8. Get uses thresholds, so 3 samples
            // set elsewhere read as x2. The presets store sample counts so PresetNow can compare
            // them directly.
            Enum("perf", "Msaa", "Anti-aliasing (MSAA)", "Сглаживание (MSAA)",
                "Smoother edges in the headset; higher costs GPU time. Key F5.", "Более гладкие края в шлеме; чем выше, тем больше нагрузка. Клавиша F5.",
                new[] { "Off", "x2", "x4", "x8" }, new[] { "Выкл", "x2", "x4", "x8" },
                () => MimesisVrExtras.MsaaSamples >= 8 ? 3 : MimesisVrExtras.MsaaSamples >= 4 ? 2 : MimesisVrExtras.MsaaSamples >= 2 ? 1 : 0,
                i => MimesisVrExtras.MsaaSamples = i == 3 ? 8 : i == 2 ? 4 : i == 1 ? 2 : 1, 2);
            // The index is stored raw; every preset uses 1, the headset pace.
            Enum("perf", "FrameLimit", "Frame limit", "Ограничение кадров",
                "As in game: the game's own VSync / limit. Headset: no game limit, the headset sets the pace. Or a fixed limit.", "Как в игре: собственный VSync / лимит игры. По шлему: без лимита игры, темп задает шлем. Или фиксированный лимит.",
                new[] { "As in game", "Headset", "72", "60", "45" }, new[] { "Как в игре", "По шлему", "72", "60", "45" },
                () => MimesisImage.FrameLimit, i => { MimesisImage.FrameLimit = i; MimesisImage.ApplyNow(); }, 1);
            Bool("perf", "LampShadows", "Lamp shadows", "Тени от ламп",
                "Shadows cast by lamps and other local lights. Each eye draws them separately - off can help a lot on weaker PCs.", "Тени от ламп и других местных источников света. Каждый глаз рисует их отдельно - выключение может сильно помочь на слабых ПК.",
                () => MimesisImage.LampShadows, v => { MimesisImage.LampShadows = v; MimesisImage.ApplyNow(); }, true);
            // Hand-ordered rather than joined: 0, the game's own distance, first, then shrinking
            // metres, and the formatter prints the game label for 0. An old DrawDist index 2 (120)
            // carries over as index 6.
            Num("perf", "DrawDist2", "Draw distance", "Дальность прорисовки",
                "How far the headset draws the world. Less = fewer objects for the processor on open maps; far objects disappear. Indoors it changes little.", "Как далеко шлем рисует мир. Меньше - меньше объектов для процессора на открытых картах; дальние объекты пропадают. В помещениях почти не влияет.",
                new float[] { 0, 500, 400, 300, 200, 150, 120, 100, 80, 60, 50, 40, 30, 20, 15 },
                (v, l) => v <= 0 ? (l == 1 ? "Как в игре" : "As in game") : v.ToString("0") + (l == 1 ? " м" : " m"),
                () => MimesisImage.DrawDistance, v => MimesisImage.DrawDistance = v, 0f, oldId: "DrawDist", oldValues: new float[] { 0, 200, 120, 80, 50, 30 });
            // Unlike most image settings its setter does not call ApplyNow.
            Bool("perf", "EyePost", "Post-processing in headset", "Постобработка в шлеме",
                "Glow, colour grading and other screen effects of the game in the eyes. Off is faster but the picture looks plainer.", "Свечение, цветокоррекция и другие экранные эффекты игры в глазах. Выключение ускоряет, но картинка проще.",
                () => MimesisImage.EyePost, v => MimesisImage.EyePost = v, true);
            // UpdateEvery n reads as n - 1 clamped to 0..2, so a value of 5 set elsewhere shows as
            // the third option; Set writes 1, 2 or 3.
            Enum("perf", "HudEvery", "Interface refresh", "Обновление интерфейса",
                "Redraw the game interface every frame or less often (it still moves smoothly). Saves processor time.", "Перерисовывать интерфейс игры каждый кадр или реже (двигается он все равно плавно). Экономит время процессора.",
                new[] { "Every frame", "Every 2nd frame", "Every 3rd frame" }, new[] { "Каждый кадр", "Через кадр", "Каждый 3-й кадр" },
                () => Mathf.Clamp(MimesisHud.UpdateEvery - 1, 0, 2), i => MimesisHud.UpdateEvery = i + 1, 0);
            // 31 steps up to 150%; 1 is index 20, the tuned default, and an old Shadows index 2
            // (0.5) carries over as index 10.
            Num("perf", "Shadows2", "Shadow distance", "Дальность теней",
                "How far shadows are drawn (share of the game's distance). 0% = no shadows.", "Насколько далеко рисуются тени (доля от игровой дальности). 0% = без теней.",
                R(0f, 1.5f, 0.05f), Pct, () => MimesisImage.ShadowScale, v => { MimesisImage.ShadowScale = v; MimesisImage.ApplyNow(); }, 1f, oldId: "Shadows", oldValues: new[] { 0f, 0.25f, 0.5f, 0.75f, 1f });
            // The index is stored raw; the presets use 0, 1 and 2.
            Enum("perf", "ShadowRes", "Shadow quality", "Качество теней",
                "Resolution of the shadow maps.", "Разрешение карт теней.",
                new[] { "As in game", "Low (512)", "Medium (1024)", "High (2048)" }, new[] { "Как в игре", "Низкое (512)", "Среднее (1024)", "Высокое (2048)" },
                () => MimesisImage.ShadowRes, i => { MimesisImage.ShadowRes = i; MimesisImage.ApplyNow(); }, 0);
            // The index is stored raw; the presets use 0, 1 and 2.
            Enum("perf", "Textures", "Texture quality", "Качество текстур",
                "Lower texture resolution saves video memory and some speed.", "Пониженное разрешение текстур экономит видеопамять и немного скорость.",
                new[] { "Full", "Half", "Quarter" }, new[] { "Полное", "Половина", "Четверть" },
                () => MimesisImage.TextureLevel, i => { MimesisImage.TextureLevel = i; MimesisImage.ApplyNow(); }, 0);
            // 16 sorted factors with x1 at index 11, the tuned default.
            Num("perf", "LodDetail2", "Detail distance", "Дальность детализации",
                "How far detailed versions of models are used (LOD).", "Как далеко используются детальные версии моделей (LOD).",
                Join(0.1f, 0.15f, 0.2f, 0.25f, 0.3f, 0.35f, 0.4f, 0.5f, 0.6f, 0.75f, 0.9f, 1f, 1.25f, 1.5f, 2f, 3f), X,
                () => MimesisImage.LodScale, v => { MimesisImage.LodScale = v; MimesisImage.ApplyNow(); }, 1f, oldId: "LodDetail", oldValues: new[] { 0.25f, 0.35f, 0.5f, 0.75f, 1f, 1.5f });
            Bool("perf", "VolumetricFog", "Volumetric fog", "Объемный туман",
                "Buto volumetric fog. Off is faster and removes its noise.", "Объемный туман Buto. Выключение ускоряет игру и убирает его шум.",
                () => MimesisImage.VolumetricFog, v => { MimesisImage.VolumetricFog = v; MimesisImage.ApplyNow(); }, true);
            Bool("perf", "Ssao", "Ambient occlusion (SSAO)", "Затенение (SSAO)",
                "Contact shadows. Off is faster.", "Контактные тени. Выключение ускоряет игру.",
                () => MimesisImage.Ssao, v => { MimesisImage.Ssao = v; MimesisImage.ApplyNow(); }, true);
            Bool("perf", "Decals", "Decals", "Декали",
                "Stains, marks and other decals on surfaces.", "Пятна, следы и другие наклейки на поверхностях.",
                () => MimesisImage.Decals, v => { MimesisImage.Decals = v; MimesisImage.ApplyNow(); }, true);
            // Goes through VrVisualizationRecenter, so it calls whatever RecenterHandler holds
            // when pressed.
            Act("comfort", "Recenter", "Recenter now", "Центрировать сейчас",
                "Re-centre the view on where you stand and look now. Key F10.", "Заново центрировать по тому, где ты сейчас стоишь и куда смотришь. Клавиша F10.",
                () => VrVisualizationRecenter());
            // The old HandPitch2 covered ±90 in 5° steps: its index 18 (0°) carries over as index
            // 36 here, also the tuned default.
            Num("comfort", "HandPitch3", "Hand calibration: tilt", "Калибровка кисти: наклон",
                "Tilts the character's hands relative to the controllers (fingers up/down).", "Наклон кистей персонажа относительно контроллеров (пальцы вверх/вниз).",
                R(-180f, 180f, 5f), Deg, () => MimesisHands.Pitch, v => MimesisHands.Pitch = v, 0f, oldId: "HandPitch2", oldValues: R(-90f, 90f, 5f));
            // The old HandRoll2 used 15° steps over the same range: its index 12 (0°) carries over
            // as index 36.
            Num("comfort", "HandRoll3", "Hand calibration: roll", "Калибровка кисти: поворот",
                "Rolls the hands around the forearm.", "Поворот кистей вокруг предплечья.",
                R(-180f, 180f, 5f), Deg, () => MimesisHands.Roll, v => MimesisHands.Roll = v, 0f, oldId: "HandRoll2", oldValues: R(-180f, 180f, 15f));
            Num("comfort", "HandYaw3", "Hand calibration: turn", "Калибровка кисти: разворот",
                "Turns the hands left/right.", "Разворот кистей влево/вправо.",
                R(-180f, 180f, 5f), Deg, () => MimesisHands.Yaw, v => MimesisHands.Yaw = v, 0f, oldId: "HandYaw2", oldValues: R(-90f, 90f, 5f));
            // An old HandOffset2 index 7 (0.07) carries over as index 17; the tuned index 10
            // starts the wrist offset at 0.
            Num("comfort", "HandOffset3", "Hand calibration: wrist offset", "Калибровка кисти: отступ запястья",
                "How far the wrist sits behind the controller grip.", "Насколько запястье находится позади рукояти контроллера.",
                R(-0.10f, 0.30f, 0.01f), Cm, () => MimesisHands.WristBack, v => MimesisHands.WristBack = v, 0.07f, oldId: "HandOffset2", oldValues: R(0f, 0.20f, 0.01f));
            // The default of 50° is index 46 of the 5° steps, the same index the tuned table
            // names.
            Num("comfort", "GripTilt3", "Hand and item: barrel down", "Кисть и предмет: ствол вниз",
                "Tilts the hand and the held item down (+) or up (-), like pointing a pistol barrel lower. Works with and without an item.", "Наклон кисти и предмета вниз (+) или вверх (-), как опустить ствол пистолета. Работает и с предметом, и без.",
                R(-180f, 180f, 5f), Deg, () => MimesisHands.GripTilt, v => MimesisHands.GripTilt = v, 50f, oldId: "GripTilt2", oldValues: R(-60f, 90f, 5f));
            // 51 steps of 1 cm; 0 is index 25, and the old GripX2 index 12 (0) carries over to it.
            Num("comfort", "GripX3", "Hand and item: left/right", "Кисть и предмет: влево/вправо",
                "Shifts the hands and the held item sideways (mirrored for the left hand: + is outward).", "Сдвиг кистей и предмета вбок (для левой руки зеркально: + наружу).",
                R(-0.25f, 0.25f, 0.01f), SignedCm, () => MimesisHands.GripX, v => MimesisHands.GripX = v, 0f, oldId: "GripX2", oldValues: R(-0.12f, 0.12f, 0.01f));
            Num("comfort", "GripY3", "Hand and item: down/up", "Кисть и предмет: вниз/вверх",
                "Shifts the hands and the held item down (-) or up (+) relative to the controller.", "Сдвиг кистей и предмета вниз (-) или вверх (+) относительно контроллера.",
                R(-0.25f, 0.25f, 0.01f), SignedCm, () => MimesisHands.GripY, v => MimesisHands.GripY = v, 0f, oldId: "GripY2", oldValues: R(-0.12f, 0.12f, 0.01f));
            // 61 steps of 1 cm; 0 is index 30, the tuned default.
            Num("comfort", "GripZ3", "Hand and item: back/forward", "Кисть и предмет: назад/вперед",
                "Shifts the hands and the held item back (-) or forward (+) along the controller.", "Сдвиг кистей и предмета назад (-) или вперед (+) вдоль контроллера.",
                R(-0.3f, 0.3f, 0.01f), SignedCm, () => MimesisHands.GripZ, v => MimesisHands.GripZ = v, 0f, oldId: "GripZ2", oldValues: R(-0.16f, 0.16f, 0.01f));
            // The default of 25° is index 17, which the tuned table also names.
            Num("comfort", "FingerRest3", "Fingers at rest", "Пальцы в покое",
                "How much the fingers are bent when no button is pressed. Raise it if they look bent backwards.", "Насколько согнуты пальцы, когда кнопки не нажаты. Увеличь, если они выглядят выгнутыми назад.",
                R(-60f, 120f, 5f), Deg, () => MimesisHands.FingerRest, v => MimesisHands.FingerRest = v, 25f, oldId: "FingerRest2", oldValues: R(-30f, 90f, 5f));
            // Reads Normal whenever CurlSign is negative; Set writes exactly -1 or +1.
            Enum("comfort", "FingerBend", "Finger bend direction", "Направление сгиба пальцев",
                "Switch if the fingers bend backwards.", "Переключи, если пальцы гнутся в обратную сторону.",
                new[] { "Normal", "Reversed" }, new[] { "Обычное", "Обратное" },
                () => MimesisHands.CurlSign < 0 ? 0 : 1, i => MimesisHands.CurlSign = i == 0 ? -1f : 1f, 0);
            // 21 steps of 5%; the tuned index 12 (0.6) replaces the 0.7 given here.
            Num("comfort", "FingerSqueeze", "Fingers: grip on an item", "Пальцы: сжатие на предмете",
                "How tightly the fingers close around a held item (100% = full fist). Lower it if the fingers sink into the item.", "Насколько сильно пальцы сжимают предмет (100% = полный кулак). Уменьши, если пальцы проваливаются в предмет.",
                R(0f, 1f, 0.05f), Pct, () => MimesisHands.HoldSqueeze, v => MimesisHands.HoldSqueeze = v, 0.7f);
            // 25 steps of 5% from 30%; 100% is index 14, also tuned.
            Num("comfort", "FingerMax", "Fingers: full bend", "Пальцы: полный сгиб",
                "How far the fingers bend at full trigger / grip (100% = as before).", "Насколько сгибаются пальцы при полном нажатии курка / грипа (100% = как раньше).",
                R(0.3f, 1.5f, 0.05f), Pct, () => MimesisHands.FingerMax, v => MimesisHands.FingerMax = v, 1f);
            // 61 steps of 1°; 0 is index 30, while the tuned index 14 starts at -16°.
            Num("comfort", "FingerSpread", "Fingers: spread", "Пальцы: разведение",
                "Spreads the fingers apart (+) or together (-), so they do not sink into each other. If + brings them together, use -.", "Разводит пальцы (+) или сводит (-), чтобы они не проваливались друг в друга. Если + их сводит - используй -.",
                R(-30f, 30f, 1f), Deg, () => MimesisHands.FingerSpread, v => MimesisHands.FingerSpread = v, 0f);
            Bool("comfort", "TouchFingers", "Fingers react to touch", "Пальцы реагируют на касание",
                "The thumb bends a little when it rests on a button, the stick or the thumbrest; the index finger - when it rests on the trigger.", "Большой палец немного подгибается, когда лежит на кнопке, стике или площадке; указательный - когда лежит на курке.",
                () => MimesisHands.TouchFingers, v => MimesisHands.TouchFingers = v, true);
            Bool("comfort", "HandsWalls", "Hands stop at walls", "Руки не проходят сквозь стены",
                "The character's hands stop at walls and objects instead of going through them (only how they look; pointing and pressing work as before).", "Руки персонажа упираются в стены и предметы, а не проходят сквозь них (только вид; указание и нажатия работают как раньше).",
                () => MimesisHands.BlockByWalls, v => MimesisHands.BlockByWalls = v, true);
            Bool("comfort", "DamageFlash", "Damage: red flash on the eyes", "Урон: красная вспышка на глазах",
                "When health drops, a short red flash at the edges of the view (stronger for a bigger hit).", "Когда здоровье падает - короткая красная вспышка по краям обзора (сильнее при большем уроне).",
                () => MimesisWatches.DamageFlash, v => MimesisWatches.DamageFlash = v, true);
            Bool("comfort", "DamageBuzz", "Damage: vibration", "Урон: вибрация",
                "When health drops, both controllers vibrate briefly.", "Когда здоровье падает, оба контроллера коротко вибрируют.",
                () => MimesisWatches.DamageBuzz, v => MimesisWatches.DamageBuzz = v, true);
            // The English names also form the ids: Spreadindex, Spreadmiddle, Spreadring and
            // Spreadlittle.
            var fingerIds = new[] { "index", "middle", "ring", "little" };
            var fingerRu = new[] { "указательного", "среднего", "безымянного", "мизинца" };
            // fi copies f because a for-loop variable is one variable for the whole loop;
            // capturing f would leave every lambda indexing SpreadPer[4] once the loop ends.
            for (int f = 0; f < 4; f++)
            {
                int fi = f;
                // 81 steps of 1° over ±40; the tuned indices 35, 28, 40 and 40 give -5°, -12°, 0°
                // and 0°.
                Num("comfort", "Spread" + fingerIds[f], "Fingers: spread of the " + fingerIds[f] + " finger", "Пальцы: разведение " + fingerRu[f],
                    "Turns this finger sideways (degrees), on top of the common spread. Use it to separate fingers that touch each other.", "Отводит этот палец в сторону (градусы), вдобавок к общему разведению. Чтобы разделить пальцы, которые касаются друг друга.",
                    R(-40f, 40f, 1f), Deg, () => MimesisHands.SpreadPer[fi], v => MimesisHands.SpreadPer[fi] = v, 0f);
            }
            Num("comfort", "ForearmTwist", "Arms: forearm twist", "Руки: скручивание предплечья",
                "How much of the hand's roll the forearm takes (so the wrist does not wring like a cloth). 0% = only the hand turns (as before).", "Какую часть поворота кисти берет на себя предплечье (чтобы запястье не скручивалось, как тряпка). 0% = вертится только кисть (как раньше).",
                R(0f, 1f, 0.05f), Pct, () => MimesisHands.ForearmTwist, v => MimesisHands.ForearmTwist = v, 0.6f);
            // The index is stored as the raw ShoulderMode number.
            Enum("comfort", "ShoulderAnchor", "Arms: shoulders follow", "Руки: плечи привязаны",
                "Body: shoulders are where the character model has them (game animations of the body - throws, jumps, item switch - move the arms). Head: fixed under your head (animations do not move the arms; the shoulder settings shift from that point; in a jump the arms go as high as your view). Body, smoothed: on the body, but sharp jerks of the animation are damped.",
                "К телу: плечи там, где у модели персонажа (анимации тела - броски, прыжки, смена предмета - двигают руки). К голове: закреплены под головой (анимации руки не двигают; регулировки плеч считаются от этой точки; в прыжке руки поднимаются вместе с обзором). К телу, сглажено: на теле, но резкие рывки анимации гасятся.",
                new[] { "Body", "Head", "Body, smoothed" }, new[] { "К телу", "К голове", "К телу, сглажено" },
                () => MimesisHands.ShoulderMode, i => MimesisHands.ShoulderMode = i, 1);
            // A bare number, the same in both languages; 20 steps, and the default 6 is index 5,
            // also tuned.
            Num("comfort", "ShoulderSmooth", "Arms: shoulder smoothing", "Руки: сглаживание плеч",
                "For 'Body, smoothed': how fast the shoulders follow the body animation (lower = smoother, but the arms lag behind the body).", "Для «К телу, сглажено»: как быстро плечи догоняют анимацию тела (меньше - плавнее, но руки сильнее отстают от тела).",
                R(1f, 20f, 1f), (v, l) => v.ToString("0"),
                () => MimesisHands.ShoulderSmooth, v => MimesisHands.ShoulderSmooth = v, 6f);
            Num("comfort", "BodyForward", "Body: back/forward", "Тело: назад/вперед",
                "Moves the character model forward so the body (feet) is under you and not behind (only in your view; Hands = Character arms). Too far and the chest covers the view.", "Сдвигает модель персонажа вперед, чтобы тело (ступни) было под тобой, а не сзади (только в твоем виде; Руки = Руки персонажа). Слишком далеко - грудь закроет обзор.",
                R(-0.50f, 0.80f, 0.01f), SignedCm, () => MimesisHands.BodyForward, v => MimesisHands.BodyForward = v, 0f);
            // 101 steps of 1 cm; 0 is index 50, the tuned default.
            Num("comfort", "BodyUp", "Body: down/up", "Тело: вниз/вверх",
                "Moves the character model down or up (only in your view).", "Сдвигает модель персонажа вниз или вверх (только в твоем виде).",
                R(-0.50f, 0.50f, 0.01f), SignedCm, () => MimesisHands.BodyUp, v => MimesisHands.BodyUp = v, 0f);
            // 0 is index 30 of -0.3 to 0.8, the tuned default.
            Num("comfort", "LegsForward", "Legs: back/forward", "Ноги: назад/вперед",
                "Moves only the pelvis and legs forward (the chest and arms stay) - the model keeps its feet far behind. Use with 'Body: back/forward'.", "Сдвигает вперед только таз и ноги (грудь и руки остаются) - у модели ступни далеко сзади. Вместе с «Тело: назад/вперед».",
                R(-0.30f, 0.80f, 0.01f), SignedCm, () => MimesisHands.LegsForward, v => MimesisHands.LegsForward = v, 0f);
            // Whole degrees from 0 to 40; the tuned index 22 is 22°.
            Num("comfort", "BodyTilt", "Body: tilt (feet forward)", "Тело: наклон (ноги вперед)",
                "Tilts the whole model back around your head: the feet come forward much more than the chest, nothing stretches. Only in your view; the shadow leans too.", "Наклоняет всю модель назад вокруг головы: ступни уходят вперед намного сильнее груди, ничего не растягивается. Только в твоем виде; тень тоже наклоняется.",
                R(0f, 40f, 1f), Deg, () => MimesisHands.BodyTilt, v => MimesisHands.BodyTilt = v, 0f);
            Bool("comfort", "BodyAutoLift", "Body tilt: feet stay on the ground", "Наклон тела: ступни на земле",
                "With 'Body: tilt' the model is lifted or lowered by itself so the lowest foot stays where the animation has it (no feet in the ground). 'Body: down/up' still adds on top.", "При «Тело: наклон» модель сама поднимается или опускается, чтобы нижняя ступня оставалась там, где ее ставит анимация (ступни не уходят в землю). «Тело: вниз/вверх» добавляется сверху.",
                () => MimesisHands.BodyAutoLift, v => MimesisHands.BodyAutoLift = v, true);
            // The tuned index 3 (0.15) replaces the 0.8 given here.
            Num("comfort", "TorsoUpright", "Torso straight", "Торс прямо",
                "After the game's animation the spine and neck are straightened towards the model's vertical: walking no longer leans the body forward and looking down no longer bends the chest and neck into the view. 0% = as animated. Only in your view - the others see the animation as before.", "После анимации игры позвоночник и шея выпрямляются по вертикали модели: при ходьбе тело больше не наклоняется вперед, при взгляде вниз грудь и шея не лезут в обзор. 0% = как в анимации. Только в твоем виде - другие видят анимацию как раньше.",
                R(0f, 1f, 0.05f), Pct, () => MimesisHands.TorsoUpright, v => MimesisHands.TorsoUpright = v, 0.8f);
            // 25 steps of 0.05 from 0.3; the tuned index 15 is x1.05.
            Num("comfort", "ArmThickness", "Arms: thickness", "Руки: толщина",
                "Makes the character's arms thinner or thicker (the hand size is set separately).", "Делает руки персонажа тоньше или толще (размер кистей - отдельно).",
                R(0.3f, 1.5f, 0.05f), X, () => MimesisHands.ArmThickness, v => MimesisHands.ArmThickness = v, 1f);
            // 41 steps of 0.05 from 0.5; the tuned index 25 is x1.75.
            Num("comfort", "UpperLength", "Arms: upper arm length", "Руки: длина плеча",
                "Length from the shoulder to the elbow.", "Длина от плеча до локтя.",
                R(0.5f, 2.5f, 0.05f), X, () => MimesisHands.UpperLength, v => MimesisHands.UpperLength = v, 1f);
            Num("comfort", "LowerLength", "Arms: forearm length", "Руки: длина предплечья",
                "Length from the elbow to the wrist.", "Длина от локтя до запястья.",
                R(0.5f, 2.5f, 0.05f), X, () => MimesisHands.LowerLength, v => MimesisHands.LowerLength = v, 1f);
            // x1 is index 12, the tuned default.
            Num("comfort", "HandSize", "Arms: hand size", "Руки: размер кистей",
                "Size of the hands and fingers (the item in the hand keeps its real size).", "Размер кистей и пальцев (предмет в руке остается своего размера).",
                R(0.4f, 1.6f, 0.05f), X, () => MimesisHands.HandSize, v => MimesisHands.HandSize = v, 1f);
            // 0 is index 60, also tuned; an old ShoulderUp index 40 (0) carries over to it.
            Num("comfort", "ShoulderUp2", "Arms: shoulders down/up", "Руки: плечи вниз/вверх",
                "Moves where the arms start (the shoulders) down (-) or up (+).", "Сдвигает место, откуда растут руки (плечи), вниз (-) или вверх (+).",
                R(-0.6f, 0.4f, 0.01f), SignedCm, () => MimesisHands.ShoulderUp, v => MimesisHands.ShoulderUp = v, 0f, oldId: "ShoulderUp", oldValues: R(-0.4f, 0.2f, 0.01f));
            // 0 is index 50, the tuned default.
            Num("comfort", "ShoulderForward2", "Arms: shoulders back/forward", "Руки: плечи назад/вперед",
                "Moves the shoulders back (-) or forward (+).", "Сдвигает плечи назад (-) или вперед (+).",
                R(-0.5f, 0.6f, 0.01f), SignedCm, () => MimesisHands.ShoulderForward, v => MimesisHands.ShoulderForward = v, 0f, oldId: "ShoulderForward", oldValues: R(-0.4f, 0.2f, 0.01f));
            // 0 is index 30; the tuned index 60 starts the shoulders at +30 cm.
            Num("comfort", "ShoulderOut2", "Arms: shoulders narrower/wider", "Руки: плечи уже/шире",
                "Moves the shoulders inward (-) or outward (+).", "Сдвигает плечи внутрь (-) или наружу (+).",
                R(-0.3f, 0.6f, 0.01f), SignedCm, () => MimesisHands.ShoulderOut, v => MimesisHands.ShoulderOut = v, 0f, oldId: "ShoulderOut", oldValues: R(-0.2f, 0.3f, 0.01f));
            // 25 sorted steps with 0 at index 12, the tuned default; an old Height index 4 (0)
            // carries over to it.
            Num("comfort", "Height2", "Height correction", "Поправка роста",
                "Raise or lower your eyes relative to the character.", "Поднять или опустить глаза относительно персонажа.",
                Join(-0.6f, -0.5f, -0.4f, -0.3f, -0.25f, -0.2f, -0.15f, -0.1f, -0.08f, -0.06f, -0.04f, -0.02f, 0f, 0.02f, 0.04f, 0.06f, 0.08f, 0.1f, 0.15f, 0.2f, 0.25f, 0.3f, 0.4f, 0.5f, 0.6f), SignedCm,
                () => HeightOffset, v => HeightOffset = v, 0f, oldId: "Height", oldValues: new[] { -0.3f, -0.2f, -0.1f, -0.05f, 0f, 0.05f, 0.1f, 0.2f, 0.3f });

            // The loop at the end of Define marks this and the other diagnostic actions
            // debug-only.
            Act("service", "MarkSmudge", "Mark: smudge in front of eyes", "Отметить: пятно перед глазами",
                "Press while you see the 'dirty screen' about a metre away. Writes what is on screen to the log.", "Нажми, когда видишь «грязный экран» примерно в метре от глаз. В лог запишется, что сейчас на экране.",
                () => MimesisEffectsProbe.Mark("smudge in front of eyes"));
            Act("service", "MarkGrain", "Mark: grain / noise", "Отметить: зерно / шум",
                "Press while the film-grain noise in the dark bothers you. Writes active effects to the log.", "Нажми, когда мешает зерно в темноте. В лог запишутся включенные эффекты.",
                () => MimesisEffectsProbe.Mark("grain / noise"));
            // Action only; nothing is stored.
            Act("service", "DumpItemModel", "Write item in hand model to files", "Записать модель предмета в руке в файлы",
                "Writes the meshes, materials and textures of the item in your right hand to BepInEx/MimesisVR_dump (for the wrist watch work).", "Записывает сетки, материалы и текстуры предмета в правой руке в BepInEx/MimesisVR_dump (для работы над часами).",
                () => MimesisModelDump.DumpHeld());
            Act("service", "DumpUi", "Write interface tree to log", "Записать интерфейс в лог",
                "Writes the list of visible interface panels to the log.", "Записывает в лог список видимых панелей интерфейса.",
                () => MimesisHud.ForceDump());
            // Read after MimesisLoc.Init has run in EnsureLoaded; the same names fill both
            // language columns behind a translated "as the game" entry.
            var langNames = MimesisLoc.Langs.Select(l => l.Name).ToArray();
            // Option k + 1 stands for Langs[k]; LanguageIndex and SetLanguage do the mapping.
            Enum("service", "Language", "Language", "Язык",
                "Language of the mod's texts. 'As the game' follows the game's language (English when the mod has no such language). More languages: files in UserData\\MimesisVR\\Lang (see README).", "Язык текстов мода. «Как в игре» - по языку игры (английский, если такого языка в моде нет). Другие языки: файлы в UserData\\MimesisVR\\Lang (см. README).",
                new[] { "As the game" }.Concat(langNames).ToArray(), new[] { "Как в игре" }.Concat(langNames).ToArray(),
                () => LanguageIndex, SetLanguage, 0);
            // Not bound as an int: the language lives in the separate LanguageCode string entry.
            All[All.Count - 1].NoSave = true;
            // Saved like other choices. The setter returns when the value is unchanged, so
            // applying the same value again does not rebuild the menu; a real change invalidates
            // it so debug-only items appear or vanish.
            Bool("service", "Debug", "Debug tools", "Отладка",
                "Shows the diagnostic tools on this tab and the developer hotkeys.", "Показывает диагностические инструменты на этой вкладке и служебные клавиши.",
                () => DebugTools, v => { if (DebugTools == v) return; DebugTools = v; MimesisSettingsUI.Invalidate(); }, false);
            // Index 1 is LegacyFlip true.
            Enum("service", "FlipMode", "Frame flip mode", "Переворот кадра",
                "Diagnostics. Key F8.", "Диагностика. Клавиша F8.",
                new[] { "Blit", "Projection (old)" }, new[] { "Blit", "Проекция (старый)" },
                () => MimesisVrExtras.LegacyFlip ? 1 : 0, i => MimesisVrExtras.LegacyFlip = i == 1, 0);
            // Index 1 is QuadLayerUnavailable true.
            Enum("service", "MenuPanelMode", "Menu panel mode", "Режим панели меню",
                "Diagnostics. Key F2.", "Диагностика. Клавиша F2.",
                new[] { "Headset layer", "In-world object" }, new[] { "Слой шлема", "Объект в мире" },
                () => MimesisVrExtras.QuadLayerUnavailable ? 1 : 0, i => MimesisVrExtras.QuadLayerUnavailable = i == 1, 0);
            // Defined here, so the Buttons settings sit between the service diagnostics and the
            // last two service actions in All.
            DefineBinds();
            // Marked debug-only by the loop below.
            Act("service", "LangTemplate", "Write a language file template", "Записать шаблон языкового файла",
                "For translators: writes UserData\\MimesisVR\\Lang\\<language>.template.txt with every text of the mod and its current translation.", "Для переводчиков: записывает UserData\\MimesisVR\\Lang\\<язык>.template.txt со всеми текстами мода и их текущим переводом.",
                () => MimesisLoc.WriteTemplate());
            // The language survives because it is NoSave and ResetAll skips those.
            Act("service", "ResetAll", "Reset all settings", "Сбросить все настройки",
                "Return every setting to its default (language stays).", "Вернуть все настройки по умолчанию (язык сохраняется).",
                () => ResetAll());

            // The diagnostic tools of the service tab are listed only with the Debug setting on.
            foreach (var d in All)
                if (d.Tab == "service"
                    && (d.Id == "MarkSmudge" || d.Id == "MarkGrain" || d.Id == "DumpItemModel"
                        || d.Id == "DumpUi" || d.Id == "FlipMode" || d.Id == "MenuPanelMode" || d.Id == "LangTemplate"))
                    d.DebugOnly = true;
        }

        /// <summary>Settings of the Buttons tab.</summary>
        private static void DefineBinds()
        {
            // Sets a flag on the settings menu; nothing is stored.
            Act("binds", "ShowLayout", "Show the layout", "Показать схему",
                "Both controllers with what each button does now.", "Оба контроллера и что сейчас делает каждая кнопка.",
                () => { MimesisSettingsUI.ShowLayout = true; });
            All[All.Count - 1].NoSave = true;
            // Action only; the slot settings below then read the new buttons through their getters
            // and Sync saves them.
            Act("binds", "PresetStd", "Standard layout", "Стандартная раскладка",
                "Attack on the right trigger, interact on the right grip, voice on the left grip, emotes on Y.", "Атака на правом курке, взаимодействие на правом захвате, голос на левом захвате, эмоции на Y.",
                () => MimesisBinds.ApplyPreset());
            // One choice per slot in MimesisBinds.Slots: the id is "B_" plus the slot id, every
            // slot shares the BtnEn and BtnRu lists, and the slot's Std button is the default
            // before tuning.
            foreach (var s in MimesisBinds.Slots)
            {
                var sl = s;
                // An empty slot description adds nothing in front of the shared sentence;
                // otherwise a space separates them.
                Enum("binds", "B_" + sl.Id, sl.En, sl.Ru,
                    (sl.DescEn.Length > 0 ? sl.DescEn + " " : "") + "One button can hold several actions; \"-\" = not assigned.", (sl.DescRu.Length > 0 ? sl.DescRu + " " : "") + "На одну кнопку можно поставить несколько действий; \"-\" = не назначено.",
                    MimesisBinds.BtnEn, MimesisBinds.BtnRu,
                    () => (int)sl.Cur, i => sl.Cur = (MimesisBinds.Btn)i, (int)sl.Std);
            }
            Bool("binds", "SwapSticks", "Move with the right stick", "Ходьба правым стиком",
                "Move with the right stick; turn and switch slots with the left one.", "Ходьба правым стиком; поворот и смена слотов левым.",
                () => MimesisBinds.SwapSticks, v => MimesisBinds.SwapSticks = v, false);
            Bool("binds", "Hints", "Button names in game prompts", "Кнопки контроллера в подсказках игры",
                "The game's prompts (\"press E\") show the controller button instead of the keyboard key.", "Подсказки игры («нажми E») показывают кнопку контроллера вместо клавиши.",
                () => MimesisBinds.Hints, v => MimesisBinds.Hints = v, true);
            // 13 steps of 1 cm; 0.08 is index 4, also tuned.
            Num("binds", "WheelReach", "Emote wheel: hand travel", "Колесо эмоций: ход руки",
                "How far to move the hand to pick an emote.", "Насколько сдвинуть руку, чтобы выбрать эмоцию.",
                R(0.04f, 0.16f, 0.01f), Cm, () => MimesisBinds.WheelReach, v => MimesisBinds.WheelReach = v, 0.08f);
            // 21 steps of 5%; 0.35 is index 7, also tuned.
            Num("binds", "WheelBg", "Emote wheel: disc opacity", "Колесо эмоций: прозрачность круга",
                "The game draws the wheel on a solid dark disc. Applies the next time the wheel opens.", "Игра рисует колесо на сплошном темном круге. Применяется при следующем открытии колеса.",
                R(0f, 1f, 0.05f), Pct, () => MimesisBinds.WheelBgAlpha, v => MimesisBinds.WheelBgAlpha = v, 0.35f);
            // The index is stored as the raw EmoteView number.
            Enum("binds", "EmoteView", "Emotes: view", "Эмоции: обзор",
                "Some emotes move the body forward, in front of your eyes. Follow: the view moves with the character's head sideways. Stay: the view stays. Hide body: your own body is hidden while the emote plays (others see it).", "Некоторые эмоции выдвигают тело вперед, перед глазами. Следовать: обзор сдвигается вместе с головой персонажа по горизонтали. На месте: обзор не двигается. Скрыть тело: свое тело скрыто, пока идет эмоция (другие его видят).",
                new[] { "Follow the head", "Stay", "Hide body" }, new[] { "Следовать за головой", "На месте", "Скрыть тело" },
                () => MimesisHands.EmoteView, i => MimesisHands.EmoteView = i, 0);
        }

        /// <summary>Settings of one watch tab; only the right one has the settings gear option.</summary>
        private static void DefineWatch(string t, MimesisWatches.Side w)
        {
            // w.Right decides the side: the left tab adds BagRow, the right one GearPlace. Most
            // numeric defaults are the Side's own fields at definition time, which TunedDefaults
            // then replaces where a key is listed.
            bool left = !w.Right;
            // Rotation of the body and the screen: their own option lists (the standard ones step by
            // 5 degrees, which is too coarse along the arm - hence "2" ids).
            float[] angles = R(-180f, 180f, 1f);
            // The old angle keys used 5° steps over the same range, so an old index 37 (5°)
            // carries over as index 185 of the 1° list.
            float[] oldAngles = R(-180f, 180f, 5f);
            // Not saved, so edit mode is off at every start.
            Bool(t, "EditByHand", "Move the watches and screens by hand", "Двигать часы и экраны рукой",
                "While on, the watch bodies glow: grip a body or its screen with the other hand and move and turn it as you like; let go - it stays, the values below follow. The screen keeps its place on the body. Not saved (off at the next start).", "Пока включено, корпуса часов светятся: возьми корпус или его экран грипом другой руки и двигай и крути как удобно; отпустил - остается, значения ниже следуют за ним. Экран держится за корпус. Не сохраняется (при следующем запуске выключено).",
                () => MimesisWatches.EditMode, v => MimesisWatches.EditMode = v, false);
            All[All.Count - 1].NoSave = true;
            // The default given here is false; the tuned table names index 0 for both sides.
            Bool(t, "Model", "Watch body", "Корпус часов",
                "The body under the screen: the lid of the game's compass with the game's own texture. Off: only the screen.", "Корпус под экраном: крышка компаса игры с ее текстурой. Выкл: только экран.",
                () => w.Model, v => w.Model = v, false);
            // The index is stored as the raw Fit number.
            Enum(t, "Fit", "Fit", "Подгонка",
                "Sizes as set; or the body around the screen (its length / width are then ignored); or the screen as large as fits on the body ('Screen: size' is then ignored).", "Размеры как заданы; или корпус по экрану (тогда его длина / ширина не используются); или экран по корпусу - самый большой, что помещается («Экран: размер» тогда не используется).",
                new[] { "As set", "Body to the screen", "Screen to the body" }, new[] { "Как задано", "Корпус по экрану", "Экран по корпусу" },
                () => w.Fit, i => w.Fit = i, 0);
            // Only the left watch gets this setting.
            if (left)
                Bool(t, "BagRow", "Bag slots in a second row", "Ячейки сумки вторым рядом",
                    "On the watch the bag slots go to a row under the main ones - only while you have a bag, otherwise the panel is one row.", "На часах ячейки сумки идут вторым рядом под основными - только пока есть сумка, без нее панель в один ряд.",
                    () => MimesisWatches.BagRow, v => MimesisWatches.BagRow = v, true);
            // 21 steps of 5%; the tuned index 10 (0.5) replaces the Side's own value.
            Num(t, "BgAlpha", "Screen backing", "Фон экрана",
                "How dark the backing behind the screen is (0% = none).", "Насколько темный фон под экраном (0% = без фона).", R(0, 1, 0.05f), Pct,
                () => w.BgAlpha, v => w.BgAlpha = v, w.BgAlpha);
            Num(t, "FaceEyes", "Screen: turns to the eyes", "Экран: поворот к глазам",
                "The model's elbow does not rise when you bring the hand to the eyes, so the watch stays steep: the screen turns towards your eyes by this share, the body stays on the arm. 0% = flat on the body.", "Локоть модели не поднимается, когда подносишь руку к глазам, и часы остаются наклонными: экран поворачивается к глазам на эту долю, корпус остается на руке. 0% = лежит на корпусе.",
                R(0f, 1, 0.05f), Pct, () => w.FaceEyes, v => w.FaceEyes = v, w.FaceEyes);
            Num(t, "Dial", "Watch face", "Циферблат",
                "A dark eight-sided face over the whole top of the body, so the screen does not sit on bare wood (0% = none). Also seen on the monitor.", "Темный восьмиугольный циферблат на весь верх корпуса, чтобы экран не лежал на голом дереве (0% = нет). Виден и на мониторе.",
                R(0f, 1, 0.05f), Pct, () => w.Dial, v => w.Dial = v, w.Dial);
            Bool(t, "Shadow", "Watch shadow", "Тень от часов",
                "The body casts a shadow (a little extra work for the video card).", "Корпус отбрасывает тень (немного лишней работы видеокарте).",
                () => w.Shadow, v => w.Shadow = v, false);
            // 31 steps up to 150%; the tuned index 20 is 100%.
            Num(t, "TwistFollow", "Watch: turns with the skin", "Часы: поворот вместе с кожей",
                "How much the watch turns when you turn the hand: 100% = exactly like the forearm skin under it (no edges through the watch), 0% = not at all.", "Насколько часы поворачиваются, когда поворачиваешь кисть: 100% = ровно как кожа предплечья под ними (грани не лезут сквозь часы), 0% = никак.",
                R(0f, 1.5f, 0.05f), Pct, () => w.TwistFollow, v => w.TwistFollow = v, 1f);
            // 401 steps of 1 mm; the old Along used 5 mm steps, so its index 10 (-0.15) carries
            // over as index 50. The left tuned index 250 is +5.0 cm.
            Num(t, "Along2", "Watch: shift along the arm", "Часы: сдвиг вдоль руки",
                "Moves the watch along the forearm (+ = towards the hand).", "Сдвиг часов вдоль предплечья (+ = к кисти).", R(-0.20f, 0.20f, 0.001f), SignedCm1,
                () => w.Along, v => w.Along = v, w.Along, oldId: "Along", oldValues: R(-0.20f, 0.20f, 0.005f));
            // 301 steps of 1 mm; the left tuned index 42 is -10.8 cm.
            Num(t, "Across2", "Watch: shift across the arm", "Часы: сдвиг поперек руки",
                "Moves the watch to the side of the forearm.", "Сдвиг часов вбок по предплечью.", R(-0.15f, 0.15f, 0.001f), SignedCm1,
                () => w.Across, v => w.Across = v, w.Across, oldId: "Across", oldValues: R(-0.15f, 0.15f, 0.005f));
            // 301 steps of 1 mm from -10 cm; the left tuned index 50 is -5.0 cm.
            Num(t, "Height2", "Watch: height above the arm", "Часы: высота над рукой",
                "Lifts the watch off the arm (+) or lowers it into it (-).", "Поднять часы над рукой (+) или опустить в нее (-).",
                R(-0.10f, 0.20f, 0.001f), SignedCm1, () => w.Height, v => w.Height = v, w.Height, oldId: "Height", oldValues: R(-0.10f, 0.20f, 0.005f));
            // The shared 1° list: the left tuned index 188 is 8° and the right one 162 is -18°.
            Num(t, "Roll2", "Watch: turn on the arm", "Часы: поворот на руке",
                "Turns the watch flat on the arm (around the axis out of the arm).", "Поворот часов, лежащих на руке (вокруг оси, выходящей из руки).",
                angles, Deg, () => w.Roll, v => w.Roll = v, w.Roll, oldId: "Roll", oldValues: oldAngles);
            Num(t, "Tilt2", "Watch: tilt along the arm", "Часы: наклон вдоль руки",
                "Tilts the watch: the end towards the hand up (+) or down (-).", "Наклон часов: край к кисти вверх (+) или вниз (-).",
                angles, Deg, () => w.Tilt, v => w.Tilt = v, w.Tilt, oldId: "Tilt", oldValues: oldAngles);
            Num(t, "Bank2", "Watch: tilt across the arm", "Часы: наклон поперек руки",
                "Tilts the watch sideways (around the arm). 180 turns it over.", "Наклон часов вбок (вокруг руки). 180 переворачивает.",
                angles, Deg, () => w.Bank, v => w.Bank = v, w.Bank, oldId: "Bank", oldValues: oldAngles);
            // 55 steps of 5 mm from 3 cm; the left tuned index 35 is 0.205, shown as "21 cm" after
            // rounding.
            Num(t, "Length", "Watch: length", "Часы: длина",
                "Size of the body along the arm.", "Размер корпуса вдоль руки.", R(0.03f, 0.30f, 0.005f), Cm,
                () => w.Length, v => w.Length = v, w.Length);
            Num(t, "Width", "Watch: width", "Часы: ширина",
                "Size of the body across the arm.", "Размер корпуса поперек руки.", R(0.02f, 0.15f, 0.005f), Cm,
                () => w.Width, v => w.Width = v, w.Width);
            // Millimetre steps from 2 mm; the left tuned index 21 is 23 mm.
            Num(t, "Thick", "Watch: thickness", "Часы: толщина",
                "Thickness of the body.", "Толщина корпуса.", R(0.002f, 0.04f, 0.001f), Mm,
                () => w.Thick, v => w.Thick = v, w.Thick);
            Num(t, "SAlong2", "Screen: shift along", "Экран: сдвиг вдоль",
                "Moves the screen on the watch along the arm.", "Сдвиг экрана на часах вдоль руки.",
                R(-0.15f, 0.15f, 0.001f), SignedCm1, () => w.SAlong, v => w.SAlong = v, w.SAlong, oldId: "SAlong", oldValues: R(-0.15f, 0.15f, 0.005f));
            Num(t, "SAcross2", "Screen: shift across", "Экран: сдвиг поперек",
                "Moves the screen on the watch across the arm.", "Сдвиг экрана на часах поперек руки.",
                R(-0.15f, 0.15f, 0.001f), SignedCm1, () => w.SAcross, v => w.SAcross = v, w.SAcross, oldId: "SAcross", oldValues: R(-0.15f, 0.15f, 0.005f));
            // 131 steps of 1 mm; the left tuned index 37 is +7 mm.
            Num(t, "SHeight", "Screen: height above the watch", "Экран: высота над часами",
                "Distance from the top of the watch body.", "Расстояние от верха корпуса.",
                R(-0.03f, 0.10f, 0.001f), SignedMm, () => w.SHeight, v => w.SHeight = v, w.SHeight);
            Num(t, "SRoll2", "Screen: turn", "Экран: поворот",
                "Turns the screen in its plane (+ = counterclockwise). 90 / -90 = along the arm.", "Поворот экрана в его плоскости (+ = против часовой). 90 / -90 = вдоль руки.",
                angles, Deg, () => w.SRoll, v => w.SRoll = v, w.SRoll, oldId: "SRoll", oldValues: oldAngles);
            Num(t, "STilt2", "Screen: tilt", "Экран: наклон",
                "Tilts the screen towards your eyes. 180 flips it if it faces the wrong way.", "Наклон экрана к глазам. 180 переворачивает, если он смотрит не туда.",
                angles, Deg, () => w.STilt, v => w.STilt = v, w.STilt, oldId: "STilt", oldValues: oldAngles);
            Num(t, "SBank2", "Screen: tilt sideways", "Экран: наклон вбок",
                "Tilts the screen around its other axis.", "Наклон экрана вокруг второй оси.",
                angles, Deg, () => w.SBank, v => w.SBank = v, w.SBank, oldId: "SBank", oldValues: oldAngles);
            // 59 steps of 0.05 from x0.1; the left tuned index 12 is x0.7 and the right one 28 is
            // x1.5.
            Num(t, "SScale", "Screen: size", "Экран: размер",
                left ? "Size of the wrist panel on the watch (x1 = the 'Wrist inventory size' on the Interface tab)."
                     : "Size of the screen (x1 = 6 cm wide).",
                left ? "Размер панели на часах (x1 = «Размер инвентаря на запястье» на вкладке «Интерфейс»)."
                     : "Размер экрана (x1 = 6 см в ширину).",
                R(0.1f, 3f, 0.05f), X, () => w.SScale, v => w.SScale = v, w.SScale);
            // Where the settings gear sits: next to or inside the left panel, at the elbow end of either watch,
            // or in the corner of the right screen.
            if (!left)
                Enum(t, "GearPlace", "Settings gear", "Шестеренка настроек",
                    "Where the gear that opens these settings is. On the left: next to the panel, at the elbow end of the left watch (shows when you look at it) or in its own cell at the start of the panel - press with the right hand. On the right: at the elbow end of the right watch (shows when you look at it) or in the corner of the right screen - press with the left hand.", "Где шестеренка, открывающая эти настройки. Слева: рядом с панелью, на торце левых часов у локтя (проявляется при взгляде) или в своей ячейке в начале панели - нажимать правой рукой. Справа: на торце правых часов у локтя (проявляется при взгляде) или в углу правого экрана - нажимать левой рукой.",
                    new[] { "Left, next to the panel", "Right watch, end", "Right screen, corner", "Left watch, end", "Left panel, own cell", "Left panel, corner" },
                    new[] { "Слева, рядом с панелью", "Правые часы, торец", "Правый экран, угол", "Левые часы, торец", "Левая панель, своя ячейка", "Левая панель, угол" },
                    () => MimesisWatches.GearPlace, i => MimesisWatches.GearPlace = i, 1);
        }

        /// <summary>Preset index matching current video/perf state, or 0 for Custom.</summary>
        private static int PresetNow()
        {
            // Returns the first preset from 1 upward whose every field equals the live state,
            // floats compared with Mathf.Approximately; a state off the table, such as a render
            // scale of 0.65, yields 0 (Custom).
            for (int i = 1; i < Presets.Length; i++)
            {
                var p = Presets[i];
                // Msaa is compared as a sample count, Limit, ShadowRes and Tex as option indices
                // of their settings.
                if (MimesisMonitor.RenderMonitor == p.Monitor && Mathf.Approximately(MimesisImage.RenderScale, p.Render)
                    && MimesisVrExtras.MsaaSamples == p.Msaa && MimesisImage.FrameLimit == p.Limit
                    && Mathf.Approximately(MimesisImage.ShadowScale, p.Shadows)
                    && MimesisImage.VolumetricFog == p.Vol && MimesisImage.Ssao == p.Ssao && MimesisImage.Decals == p.Decals
                    && MimesisImage.ShadowRes == p.ShadowRes && MimesisImage.TextureLevel == p.Tex
                    && Mathf.Approximately(MimesisImage.LodScale, p.Lod)) return i;
            }
            // Also the result when any single field was changed by hand after a preset was
            // applied.
            return 0;
        }

        /// <summary>Set every option at once to the preset (index 1..5), then push the draw settings.</summary>
        private static void ApplyPreset(int i)
        {
            // Index 0 (Custom) and anything past the table change nothing, so the default entry at
            // the start of Presets is never applied.
            if (i <= 0 || i >= Presets.Length) return;
            var p = Presets[i];
            // Writes the fields directly, bypassing the settings' setters, so ApplyNow runs only
            // once below.
            MimesisMonitor.RenderMonitor = p.Monitor;
            MimesisImage.RenderScale = p.Render;
            MimesisVrExtras.MsaaSamples = p.Msaa;
            MimesisImage.FrameLimit = p.Limit;
            MimesisImage.ShadowScale = p.Shadows;
            MimesisImage.VolumetricFog = p.Vol; MimesisImage.Ssao = p.Ssao; MimesisImage.Decals = p.Decals;
            MimesisImage.ShadowRes = p.ShadowRes; MimesisImage.TextureLevel = p.Tex; MimesisImage.LodScale = p.Lod;
            MimesisImage.ApplyNow();
            // The config entries of these settings are not updated here; clearing _nextSync lets
            // the next Sync copy them without waiting out the second.
            _nextSync = 0f;
        }

        private static void VrVisualizationRecenter()
        {
            // Null-conditional: pressing Recenter does nothing until some code assigns
            // RecenterHandler.
            RecenterHandler?.Invoke();
        }

        /// <summary>Called when "Recenter now" is chosen.</summary>
        public static Action RecenterHandler;

    }
}
