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
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly object s_lock = new object();
        readonly string _path;

        internal SharedPreferences(string path)
        {
            _path = path;
        }

        Dictionary<string, string> Read()
        {
            lock (s_lock)
            {
                // Loads the file again on every read, so outside changes to it show at once;
                // Android keeps the values in memory after its first load.
                return File.Exists(_path)
                    ? XDocument.Load(_path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                    : new Dictionary<string, string>();
            }
        }

        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var value) ? value : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly Dictionary<string, string> _changes = new Dictionary<string, string>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = value;
                return this;
            }

            /// <summary>Marks the key for removal (a null value).</summary>
            public ISharedPreferencesEditor Remove(string key)
            {
                _changes[key] = null;
                return this;
            }

            /// <summary>Writes the changes to the file at once.</summary>
            public bool Commit()
            {
                lock (s_lock)
                {
                    var values = _owner.Read();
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

                    Directory.CreateDirectory(Path.GetDirectoryName(_owner._path));
                    // Commit gives true or throws; Android's commit returns false when the write
                    // fails rather than throwing.
                    new XDocument(new XElement("map", values.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value)))).Save(_owner._path);
                }

                return true;
            }
        }
    }
}
