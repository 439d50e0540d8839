// Stands in for the Windows Runtime API Windows.Storage: ApplicationData.Current with its
// LocalFolder and LocalSettings. The local folder is <local application data>/Packages/<app>/LocalState
// and LocalSettings persist to Settings/settings.json beside it, so a later start sees what an
// earlier one stored. Values keep their type (int, string, bool, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Windows.Foundation.Collections;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        private static ApplicationData _current;

        private ApplicationData()
        {
            var package = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "Packages", Assembly.GetEntryAssembly()?.GetName().Name ?? "App");
            LocalFolder = new StorageFolder(Path.Combine(package, "LocalState"));
            LocalSettings = new ApplicationDataContainer(Path.Combine(package, "Settings", "settings.json"));
        }

        public static ApplicationData Current => _current ??= new ApplicationData();

        public StorageFolder LocalFolder { get; }

        public ApplicationDataContainer LocalSettings { get; }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }
    }

    /// <summary>
    /// Only Values is here; the Windows class also offers nested containers through CreateContainer
    /// and Containers.
    /// </summary>
    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string file)
        {
            Values = new FilePropertySet(file);
        }

        public IPropertySet Values { get; }
    }

    /// <summary>
    /// This stub accepts a value of any type and size, unlike Windows, which takes only Windows
    /// Runtime data types and at most 8K bytes per setting.
    /// </summary>
    internal sealed class FilePropertySet : IPropertySet
    {
        private readonly string _file;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public FilePropertySet(string file)
        {
            _file = file;
            if (!File.Exists(file)) return;
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
            {
                _values[pair.Key] = Convert.ChangeType(pair.Value[1], Enum.Parse<TypeCode>(pair.Value[0]), CultureInfo.InvariantCulture);
            }
        }

        public object this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set { _values[key] = value; Save(); }
        }

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public void Add(string key, object value)
        {
            _values.Add(key, value);
            Save();
        }

        public bool Remove(string key)
        {
            var removed = _values.Remove(key);
            Save();
            return removed;
        }

        private void Save()
        {
            var stored = new Dictionary<string, string[]>();
            foreach (var pair in _values)
            {
                stored[pair.Key] = new[] { Convert.GetTypeCode(pair.Value).ToString(), Convert.ToString(pair.Value, CultureInfo.InvariantCulture) };
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllText(_file, JsonSerializer.Serialize(stored));
        }
    }
}
