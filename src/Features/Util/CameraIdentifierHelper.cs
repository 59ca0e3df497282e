/*
 * Converts a config string of camera identifiers to a list of scene/path pairs and back. Parse
 * splits the string on ';', then splits each entry on '|', taking the scene from before the bar
 * and the path from after it. Stringify writes the same form joined by "; ", and Parse trims the
 * extra space when reading it back.
 */
using System.Collections.Generic;

namespace UnityVRMod.Features.Util
{
    public readonly struct CameraIdentifier
    {
        public readonly string Path;
        public readonly string Scene;

        public CameraIdentifier(string path, string scene)
        {
            Path = path;
            Scene = scene;
        }
    }

    public static class CameraIdentifierHelper
    {
        private const char EntrySeparator = ';';
        private const char ScenePathSeparator = '|';

        public static List<CameraIdentifier> Parse(string configValue)
        {
            var result = new List<CameraIdentifier>();
            // Null, empty or whitespace input gives an empty list rather than null.
            if (string.IsNullOrWhiteSpace(configValue))
                return result;

            var entries = configValue.Split(new[] { EntrySeparator }, 
                System.StringSplitOptions.RemoveEmptyEntries);
            
            foreach (string raw in entries)
            {
                var parts = raw.Split(ScenePathSeparator);
                // "Main|Player/Cam" becomes path "Player/Cam" with scene "Main". An entry with two
                // or more bars, such as "A|b|c", splits into three or more parts and is dropped
                // without notice.
                if (parts.Length == 2)
                {
                    result.Add(new CameraIdentifier(parts[1].Trim(), parts[0].Trim()));
                }
                else if (parts.Length == 1)
                {
                    // Path-only entry with an empty scene
                    result.Add(new CameraIdentifier(parts[0].Trim(), string.Empty));
                }
            }

            return result;
        }

        public static string Stringify(List<CameraIdentifier> identifiers)
        {
            if (identifiers == null || identifiers.Count == 0)
                return string.Empty;

            var strings = new List<string>();
            foreach (var ident in identifiers)
            {
                // Identifiers with blank paths are left out. An empty scene is written without a
                // bar, so Parse reads it back as a path-only entry.
                if (!string.IsNullOrWhiteSpace(ident.Path))
                    strings.Add(string.IsNullOrEmpty(ident.Scene) 
                        ? ident.Path 
                        : $"{ident.Scene}{ScenePathSeparator}{ident.Path}");
            }

            return string.Join($"{EntrySeparator} ", strings);
        }
    }
}
