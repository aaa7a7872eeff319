using System;
using System.Collections.Generic;
using System.Globalization;

namespace Branelor.Tools
{
    /// <summary>
    /// One section of an ini file. The Get methods return the given default value if the key is
    /// missing or its text cannot be read as the wanted type.
    /// </summary>
    public class IniFileSection
    {
        private readonly IniFileHandler owner;

        internal IniFileSection(string name, IniFileHandler owner)
        {
            Name = name;
            this.owner = owner;
        }

        public string Name { get; }

        internal Dictionary<string, string> Entries { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool HasKey(string key)
        {
            return Entries.ContainsKey(key);
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            if (!Entries.TryGetValue(key, out string text))
            {
                return defaultValue;
            }

            try
            {
                return (T)System.Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public string GetString(string key, string defaultValue) => GetValue(key, defaultValue);

        public int GetInt(string key, int defaultValue) => GetValue(key, defaultValue);

        public ulong GetULong(string key, ulong defaultValue) => GetValue(key, defaultValue);

        public bool GetBool(string key, bool defaultValue) => GetValue(key, defaultValue);

        public bool GetBoolean(string key, bool defaultValue) => GetValue(key, defaultValue);

        public void SetValue<T>(string key, T value)
        {
            Entries[key] = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            owner.OnValueSet();
        }

        public void SetString(string key, string value) => SetValue(key, value);

        public void SetInt(string key, int value) => SetValue(key, value);

        public void SetBool(string key, bool value) => SetValue(key, value);
    }
}
