// Stand-in for Mono.Android's Android.Content.Res: Resources (display metrics, dimensions from
// values/dimens.xml, raw files, layouts) and AssetManager, reading the Droid project's Resources/ and Assets/
// folders that its build copies next to the program. Ids are mapped to names through the app's
// generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static Resources System { get; } = new Resources();

        static readonly Dictionary<(string, int), string> s_names = new Dictionary<(string, int), string>();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        internal static string Folder(string name) => Path.Combine(AppContext.BaseDirectory, name);

        /// <summary>The constants of a kind (Raw, Dimension...) in the app's Resource class.</summary>
        static IEnumerable<FieldInfo> Constants(string kind) => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }).Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
        .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(int));

        /// <summary>The value of resource <paramref name="name"/> of a kind (Id...) in the app's Resource class.</summary>
        internal static int IdOf(string kind, string name) => (int)(Constants(kind).FirstOrDefault(f => f.Name == name)?.GetValue(null)
            ?? throw new NotFoundException(kind + "/" + name));

        /// <summary>The name of resource <paramref name="id"/> of a kind (Raw, Dimension...) in the app's Resource class.</summary>
        internal static string NameOf(string kind, int id)
        {
            lock (s_names)
            {
                if (!s_names.TryGetValue((kind, id), out var name))
                {
                    name = Constants(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
                    if (name == null)
                    {
                        throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
                    }

                    s_names[(kind, id)] = name;
                }

                return name;
            }
        }

        public Stream OpenRawResource(int id)
        {
            var name = NameOf("Raw", id);
            var file = Directory.GetFiles(Folder(Path.Combine("Resources", "raw")), name + ".*").FirstOrDefault()
                ?? throw new NotFoundException("raw/" + name);
            return File.OpenRead(file);
        }

        /// <summary>A dimension of values/dimens.xml in pixels (dp and sp scaled by the density).</summary>
        public float GetDimension(int id)
        {
            var name = NameOf("Dimension", id);
            var text = XDocument.Load(Folder(Path.Combine("Resources", "values", "dimens.xml"))).Root.Elements("dimen")
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim() ?? throw new NotFoundException("dimen/" + name);
            var unit = new string(text.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var value = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
            return unit == "px" ? value : unit == "sp" ? value * DisplayMetrics.ScaledDensity : value * DisplayMetrics.Density;
        }

        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Resources.Folder("Assets"), fileName));

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(Resources.Folder("Assets"), fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long length)
        {
            FileDescriptor = fileDescriptor;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset => 0;

        public long Length { get; }
    }
}
