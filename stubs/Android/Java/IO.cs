// Stand-in for Mono.Android's Java.IO.File, over System.IO.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent ?? "", child))
        {
        }

        public File(File parent, string child) : this(parent?.Path, child)
        {
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        bool IsDirectory => Directory.Exists(Path);

        bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsFile || IsDirectory;

        /// <summary>Creates the folder only when its parent exists, as Java does.</summary>
        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
            {
                return false;
            }

            Directory.CreateDirectory(Path);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }

            System.IO.File.Create(Path).Dispose();
            return true;
        }

        public bool Delete()
        {
            if (IsFile)
            {
                System.IO.File.Delete(Path);
                return true;
            }

            if (IsDirectory && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }

            return false;
        }

        public bool RenameTo(File dest)
        {
            if (IsFile && !dest.Exists())
            {
                System.IO.File.Move(Path, dest.Path);
                return true;
            }

            if (IsDirectory && !dest.Exists())
            {
                Directory.Move(Path, dest.Path);
                return true;
            }

            return false;
        }

        /// <summary>
        /// No permission is changed; this only reports whether the path exists, while Java sets the
        /// read bit and reports success.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();

        public override string ToString() => Path;
    }
}

namespace Java.IO
{
    /// <summary>An open file, here only its path.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }
}
