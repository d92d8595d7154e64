// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// Preferences, the app's stored settings, kept in a plain-text file in the app's local data
// folder so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Settings stored as "key=value" lines in preferences.txt in the app's local data folder.
    /// </summary>
    public static class Preferences
    {
        /// <summary>
        /// Whether a value is stored under the key.
        /// </summary>
        public static bool ContainsKey(string key)
        {
            return Load().ContainsKey(key);
        }

        /// <summary>
        /// The value stored under the key, or defaultValue when none is.
        /// </summary>
        public static bool Get(string key, bool defaultValue)
        {
            return Load().TryGetValue(key, out var value) ? bool.Parse(value) : defaultValue;
        }

        /// <summary>
        /// Stores the value under the key.
        /// </summary>
        public static void Set(string key, bool value)
        {
            var values = Load();
            values[key] = value.ToString();

            var lines = new List<string>();
            foreach (var pair in values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        // Found on each call, so a change of the local data folder (as a test makes) is followed.
        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "preferences.txt");

        private static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            var path = FilePath;
            if (!File.Exists(path))
                return values;

            foreach (var line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    values[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
            return values;
        }
    }
}
