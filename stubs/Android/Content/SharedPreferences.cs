// Stand-in for Mono.Android's ISharedPreferences: a real file, in Android's XML form, under
// <data folder>/shared_prefs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object s_lock = new object();
        readonly string _path;

        SharedPreferences(string path)
        {
            _path = path;
        }

        internal static SharedPreferences Open(string path) => new SharedPreferences(path);

        Dictionary<string, object> Read()
        {
            lock (s_lock)
            {
                if (!File.Exists(_path))
                {
                    return new Dictionary<string, object>();
                }

                return XDocument.Load(_path).Root.Elements().ToDictionary(e => (string)e.Attribute("name"), e =>
                    e.Name == "int" ? int.Parse((string)e.Attribute("value")) : e.Name == "boolean" ? (object)bool.Parse((string)e.Attribute("value")) : e.Value);
            }
        }

        void Write(Dictionary<string, object> values)
        {
            lock (s_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(new XElement("map", values.Select(p => p.Value is string text
                    ? new XElement("string", new XAttribute("name", p.Key), text)
                    : new XElement(p.Value is int ? "int" : "boolean", new XAttribute("name", p.Key), new XAttribute("value", p.Value.ToString().ToLowerInvariant()))))).Save(_path);
            }
        }

        public IDictionary<string, object> All => Read();

        public bool Contains(string key) => Read().ContainsKey(key);

        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var value) ? (string)value : defValue;

        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var value) ? (int)value : defValue;

        public bool GetBoolean(string key, bool defValue) => Read().TryGetValue(key, out var value) ? (bool)value : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            bool _clear;

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes[key] = null;
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (s_lock)
                {
                    var values = _clear ? new Dictionary<string, object>() : _owner.Read();
                    foreach (var change in _changes)
                    {
                        if (change.Value == null)
                        {
                            values.Remove(change.Key);
                        }
                        else
                        {
                            values[change.Key] = change.Value;
                        }
                    }

                    _owner.Write(values);
                }

                return true;
            }

            public void Apply() => Commit();
        }
    }
}
