/*
 * Holds the CSV separator and quoting strings and declares IFileIO, the file access contract.
 * Files are addressed by a folder name plus a file name, and the writer reports its full path
 * through an out parameter.
 */
using System.IO;

namespace WelmeBex.Csv
{
	public static class CSVSpecialSymbol
	{
		public const string CSV_COMMA_SEPARATOR = ",";
		public const string CSV_SINGLE_QUOTE = "\"";
		/// <summary>
		/// Two quote characters: the doubled form that stands for one quote inside a quoted CSV
		/// field.
		/// </summary>
		public const string CSV_DOUBLE_QUOTE = "\"\"";
		public const string CSV_LINE_BREAK = "\n";
    }

    public interface IFileIO
    {
        string InternalStoragePath { get;}

        string ExternalStoragePath { get; }

        string CombinePath(string path1, string path2);

        bool IsFileExisted(string folder, string path);

        StreamWriter GetInternalStreamWriter(string folderName, string fileName, System.Text.Encoding encode, out string fullPath);

        StreamReader GetStreamReader(string folderName, string fileName);

        bool Rename(string folderName, string oldName, string newName);

        bool Delete(string folderName, string fileName);

        byte[] ReadFile(string folderName, string fileName);

		string[] GetListFirmwareFile(string folderName);
    }
}
