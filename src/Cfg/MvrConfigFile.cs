/*
 * Implements a small settings store in a sectioned text format of "[Section]" headers and "Key =
 * value" lines. ConfigFile parses the file into typed ConfigEntry<T> objects keyed by
 * ConfigDefinition. Lines with no bound entry are kept as orphans until Bind claims them, and Save
 * writes bound entries and orphans back. Conv converts values to and from text with invariant
 * culture. A shared lock guards the dictionaries, and the SaveOnConfigSet flag decides whether a
 * value change or a new binding rewrites the file at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityVRMod.Core;

namespace UnityVRMod.Cfg
{
	/// <summary>
	/// Our own tiny config system with the same file format as BepInEx
	/// (`[Section]` + `Key = value`).
	/// </summary>
	public readonly struct ConfigDefinition : IEquatable<ConfigDefinition>
	{
		public readonly string Section;
		public readonly string Key;

		/// <summary>
		/// Null parts become empty strings, so keys before any section header use section "" and
		/// the hash code never sees null.
		/// </summary>
		public ConfigDefinition(string section, string key)
		{
			Section = section ?? "";
			Key = key ?? "";
		}

		/// <summary>
		/// Ordinal comparison makes keys case-sensitive: "Scale" and "scale" are separate settings.
		/// </summary>
		public bool Equals(ConfigDefinition o) =>
			string.Equals(Section, o.Section, StringComparison.Ordinal) &&
			string.Equals(Key, o.Key, StringComparison.Ordinal);
		public override bool Equals(object obj) => obj is ConfigDefinition d && Equals(d);
		public override int GetHashCode() => Section.GetHashCode() * 397 ^ Key.GetHashCode();
		public override string ToString() => Section + "." + Key;
	}

	public abstract class ConfigEntryBase
	{
		public ConfigFile ConfigFile { get; }
		public ConfigDefinition Definition { get; }
		public string Description { get; }
		public Type SettingType { get; }
		public object DefaultValue { get; }
		public abstract object BoxedValue { get; set; }

		protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type t, object dflt, string desc)
		{
			ConfigFile = file; Definition = def; SettingType = t; DefaultValue = dflt; Description = desc ?? "";
		}

		internal string Serialize() => Conv.ToText(BoxedValue, SettingType);
		/// <summary>
		/// Text that does not parse for SettingType is ignored, so the entry keeps its previous
		/// value.
		/// </summary>
		internal void SetFromText(string text)
		{
			if (!Conv.TryParse(text, SettingType, out var v)) return;
			// Assigning from file must not rewrite the file, which may not be read to its end yet
			bool resave = ConfigFile.SaveOnConfigSet; ConfigFile.SaveOnConfigSet = false;
			// The finally block restores the caller's SaveOnConfigSet even if the cast or a
			// SettingChanged handler throws.
			try { BoxedValue = v; } finally { ConfigFile.SaveOnConfigSet = resave; }
		}
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		private T _value;
		public event EventHandler SettingChanged;

		internal ConfigEntry(ConfigFile file, ConfigDefinition def, T dflt, string desc)
			: base(file, def, typeof(T), dflt, desc) { _value = dflt; }

		public T Value
		{
			get => _value;
			set
			{
				// Assigning an equal value neither raises SettingChanged nor saves; handlers run
				// before the file is written.
				if (Equals(_value, value)) return;
				_value = value;
				SettingChanged?.Invoke(this, EventArgs.Empty);
				if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
			}
		}

		/// <summary>
		/// Setting a value of another type throws InvalidCastException from the cast.
		/// </summary>
		public override object BoxedValue { get => _value; set => Value = (T)value; }
	}

	/// <summary>
	/// An ini-file with explicit Save().
	/// </summary>
	public sealed class ConfigFile
	{
		public string ConfigFilePath { get; }
		public bool SaveOnConfigSet { get; set; } = true;
		public Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
		private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
		private readonly object _lock = new object();

		public ConfigFile(string path, bool saveOnInit)
		{
			ConfigFilePath = path;
			// Failure to create the folder is swallowed; Save later reports any write failure as a
			// warning.
			try { Directory.CreateDirectory(Path.GetDirectoryName(path)); } catch { }
			Reload();
			if (saveOnInit) Save();
		}

		/// <summary>Reads the ini-file into entries bound so far and into orphans.</summary>
		public void Reload()
		{
			lock (_lock)
			{
				// Bound entries whose keys are missing from the file keep their current values;
				// only orphans are rebuilt.
				OrphanedEntries.Clear();
				if (!File.Exists(ConfigFilePath)) return;

				string section = "";
				foreach (string raw in File.ReadAllLines(ConfigFilePath))
				{
					string line = raw.Trim();
					// Any line starting with '#' is skipped, which includes the "##" descriptions
					// and "# Setting type" lines that Save writes.
					if (line.Length == 0 || line.StartsWith("#")) continue;
					if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
					int eq = line.IndexOf('=');
					// eq <= 0 skips lines without '=' and lines with an empty key such as "=5".
					if (eq <= 0) continue;
					var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
					// Only the first '=' splits, so "Path = a=b" gives key "Path" and value "a=b".
					string value = line.Substring(eq + 1).Trim();

					if (_entries.TryGetValue(def, out var entry)) entry.SetFromText(value);
					else OrphanedEntries[def] = value; // bound later
				}
			}
		}

		/// <summary>Like BepInEx's Bind, except OrphanedEntries are taken into account: a value written only to file before the parameter bound gets applied here.</summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
		{
			lock (_lock)
			{
				var def = new ConfigDefinition(section, key);
				// A key already bound returns the existing entry, ignoring the new default; asking
				// with a different T throws InvalidCastException.
				if (_entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;

				var entry = new ConfigEntry<T>(this, def, defaultValue, description);
				_entries[def] = entry;
				if (OrphanedEntries.TryGetValue(def, out var orphan))
				{
					// For example, a file line "Scale = 1.5" under [Video] read before
					// Bind("Video", "Scale", 1f) gives the new entry 1.5 and drops the orphan.
					entry.SetFromText(orphan);
					OrphanedEntries.Remove(def);
				}
				if (SaveOnConfigSet) Save(); // add-missing-entries, same as BepInEx default
				return entry;
			}
		}

		/// <summary>Returns an already bound parameter as is (its current value, not the one read from the file).</summary>
		public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
		{
			lock (_lock)
			{
				// The `as` cast yields null when the entry was bound with another type, so that
				// case also returns false.
				entry = _entries.TryGetValue(new ConfigDefinition(section, key), out var e) ? e as ConfigEntry<T> : null;
				return entry != null;
			}
		}

		public bool ContainsKey(ConfigDefinition def) { lock (_lock) return _entries.ContainsKey(def); }

		/// <summary>
		/// Throws KeyNotFoundException for an unbound definition.
		/// </summary>
		public ConfigEntryBase this[ConfigDefinition def] { get { lock (_lock) return _entries[def]; } }

		/// <summary>Writes the whole file: bound entries + orphans.</summary>
		public void Save()
		{
			lock (_lock)
			{
				var sb = new StringBuilder();
				sb.AppendLine("## Settings file of MIMESIS VR (same format as BepInEx .cfg)");
				sb.AppendLine();

				// Sections from both bound entries and orphans are merged, deduplicated and sorted
				// ordinally, so output order does not depend on bind order.
				foreach (string sec in _entries.Values.Select(e => e.Definition.Section)
					.Concat(OrphanedEntries.Keys.Select(k => k.Section)).Distinct().OrderBy(x => x, StringComparer.Ordinal))
				{
					sb.Append('[').Append(sec).AppendLine("]");
					sb.AppendLine();
					foreach (var e in _entries.Values.Where(x => x.Definition.Section == sec).OrderBy(x => x.Definition.Key, StringComparer.Ordinal))
					{
						// Multi-line descriptions become one "##" line each, skipping blank lines.
						foreach (string dl in e.Description.Split('\n')) if (dl.Trim().Length > 0) sb.Append("## ").AppendLine(dl.Trim());
						sb.Append("# Setting type: ").AppendLine(e.SettingType.Name);
						sb.Append("# Default value: ").AppendLine(Conv.ToText(e.DefaultValue, e.SettingType));
						sb.Append(e.Definition.Key).Append(" = ").AppendLine(e.Serialize());
						sb.AppendLine();
					}
					foreach (var o in OrphanedEntries.Where(x => x.Key.Section == sec).OrderBy(x => x.Key.Key, StringComparer.Ordinal))
					{
						// Value not bound since: written back as it is.
						sb.Append(o.Key.Key).Append(" = ").AppendLine(o.Value);
						sb.AppendLine();
					}
				}

				try
				{
					string tmp = ConfigFilePath + ".tmp";
					// Writing to a temporary file first means the old file stays whole if this
					// write fails; the text is UTF-8 without a byte-order mark.
					File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
					if (File.Exists(ConfigFilePath)) File.Delete(ConfigFilePath);
					File.Move(tmp, ConfigFilePath);
				}
				catch (Exception ex) { VRModCore.LogWarning("[MimesisVR] Settings file not saved: " + ex.Message); }
			}
		}
	}

	internal static class Conv
	{
		/// <summary>
		/// Null becomes an empty string, which TryParse turns back into "" for strings but rejects
		/// for numbers.
		/// </summary>
		public static string ToText(object v, Type t)
		{
			if (v == null) return "";
			if (t == typeof(string)) return Escape((string)v);
			if (t == typeof(bool)) return (bool)v ? "true" : "false";
			// "R" gives round-trip text, so a saved float reloads to the same value.
			if (t == typeof(float)) return ((float)v).ToString("R", CultureInfo.InvariantCulture);
			if (t == typeof(double)) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
			if (t.IsEnum) return v.ToString();
			return (v as IFormattable)?.ToString(null, CultureInfo.InvariantCulture) ?? v.ToString();
		}

		public static bool TryParse(string s, Type t, out object v)
		{
			v = null;
			try
			{
				if (t == typeof(string)) { v = Unescape(s); return true; }
				// bool.Parse accepts "true" and "false" regardless of case; enum names are also
				// matched case-insensitively.
				if (t == typeof(bool)) { v = bool.Parse(s); return true; }
				if (t == typeof(int)) { v = int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture); return true; }
				if (t == typeof(float)) { v = float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); return true; }
				if (t == typeof(double)) { v = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); return true; }
				if (t.IsEnum) { v = Enum.Parse(t, s, true); return true; }
				// Other types fall back to Convert.ChangeType; any exception in this method is
				// reported as false.
				v = Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
				return true;
			}
			catch { return false; }
		}

		/// <summary>
		/// Backslash is doubled first so that the backslashes added for later characters are not
		/// doubled again.
		/// </summary>
		private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

		private static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0) return s;
			var sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// A lone trailing backslash is kept as is.
				if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
				char n = s[++i];
				switch (n)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					// Any other escaped character keeps only itself, so \" becomes " and \\
					// becomes a single backslash.
					default: sb.Append(n); break;
				}
			}
			return sb.ToString();
		}
	}
}
