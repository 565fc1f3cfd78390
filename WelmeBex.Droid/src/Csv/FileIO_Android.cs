using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Xamarin.Forms;

[assembly: Dependency(typeof(WelmeBex.Droid.Csv.FileIO_Android))]

namespace WelmeBex.Droid.Csv
{
	class FileIO_Android : WelmeBex.Csv.IFileIO
	{
		/// <summary>
		/// Gets the external storage path.
		/// </summary>
		/// <value>The external storage path.</value>
		public string ExternalStoragePath
		{
			get
			{
                // App-specific external storage; GetExternalFilesDir can return null when the
                // storage is not available.
                return Forms.Context.GetExternalFilesDir(null).AbsolutePath;
			}
		}

		/// <summary>
		/// Gets the internal storage path.
		/// </summary>
		/// <value>The internal storage path.</value>
		public string InternalStoragePath
		{
			get
			{
				return Forms.Context.FilesDir.AbsolutePath;
			}
		}

        public string UserStoragePath
        {
            get
            {
                return Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
            }
        }
		/// <summary>
		/// Combines the path.
		/// </summary>
		/// <returns>The path.</returns>
		/// <param name="path1">Path1.</param>
		/// <param name="path2">Path2.</param>
		public string CombinePath(string path1, string path2)
		{
            string path = "";
            try
            {
                string temp = Path.Combine(path1, path2);

                if (!Directory.Exists(temp))
                {
                    Directory.CreateDirectory(temp);
                }

                path = temp;
            }
            catch (System.Exception)
            {
                path = string.Empty;
            }

            return path;
		}

		/// <summary>
		/// Determines whether this instance is file existed the specified folder fileName.
		/// </summary>
		/// <returns><c>true</c> if this instance is file existed the specified folder fileName; otherwise, <c>false</c>.</returns>
		/// <param name="folder">Folder.</param>
		/// <param name="fileName">File name.</param>
		public bool IsFileExisted(string folder, string fileName)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folder);
			if (!afile.Exists())
			{
				return false;
			}

			return new Java.IO.File(afile, fileName).Exists();
		}

		/// <summary>
		/// Close the specified streamWriter.
		/// </summary>
		/// <param name="streamWriter">Stream writer.</param>
		public void Close(StreamWriter streamWriter)
		{
			if (streamWriter != null)
			{
				streamWriter.Close();
			}
		}

		/// <summary>
		/// Gets the internal stream writer.
		/// </summary>
		/// <returns>The internal stream writer.</returns>
		/// <param name="folderName">Folder name.</param>
		/// <param name="streamName">Stream name.</param>
		/// <param name="encode">Encode.</param>
		/// <param name="fullPath">Full path.</param>
		StreamWriter WelmeBex.Csv.IFileIO.GetInternalStreamWriter(string folderName, string streamName, Encoding encode, out string fullPath)
		{
			fullPath = this.CreateFile(folderName, streamName).AbsolutePath;
			return new StreamWriter(fullPath, false, Encoding.UTF8);
		}

		/// <summary>
		/// Creates the file.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="folderName">Folder name.</param>
		/// <param name="fileName">File name.</param>
		public Java.IO.File CreateFile(string folderName, string fileName)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folderName);
			if (!afile.Exists())
			{
				// Mkdir creates only the last directory, so folderName must not need missing
				// parent folders.
				afile.Mkdir();
			}

			Java.IO.File file = new Java.IO.File(afile, fileName);

			if (file.Exists())
			{
				file.Delete();
			}

			file.CreateNewFile();
			file.SetReadable(true);
			return file;
		}

		/// <summary>
		/// Gets the stream reader.
		/// </summary>
		/// <returns>The stream reader.</returns>
		/// <param name="folderName">Folder name.</param>
		/// <param name="fileName">File name.</param>
		StreamReader WelmeBex.Csv.IFileIO.GetStreamReader(string folderName, string fileName)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folderName);
			if (!afile.Exists())
			{
				return null;
			}

			Java.IO.File file = new Java.IO.File(afile, fileName);
			if (!file.Exists())
			{
				return null;
			}

			return new StreamReader(file.AbsolutePath, Encoding.UTF8);
		}

		/// <summary>
		/// Renames the specified folderName oldName and newName.
		/// </summary>
		/// <returns><c>true</c>, if was renamed, <c>false</c> otherwise.</returns>
		/// <param name="folderName">Folder name.</param>
		/// <param name="oldName">Old name.</param>
		/// <param name="newName">New name.</param>
		public bool Rename(string folderName, string oldName, string newName)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folderName);
			if (!afile.Exists())
			{
				return false;
			}

			Java.IO.File file = new Java.IO.File(afile, oldName);
			if (!file.Exists())
			{
				return false;
			}

			Java.IO.File temp = new Java.IO.File(afile, newName);

			if (temp.Exists())
			{
				temp.Delete();
			}

			return file.RenameTo(temp);
		}

		/// <summary>
		/// Delete the file
		/// </summary>
		/// <param name="folderName"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool Delete(string folderName, string fileName)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folderName);
			if (!afile.Exists())
			{
				return false;
			}

			return new Java.IO.File(afile, fileName).Delete();
		}

		/// <summary>
		/// Reads the file.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="folderName">Folder name.</param>
		/// <param name="fileName">File name.</param>
		public byte[] ReadFile(string folderName, string fileName)
		{
			StreamReader streamReader = DependencyService.Get<WelmeBex.Csv.IFileIO>().GetStreamReader(folderName, fileName);
			byte[] items = null;
			if (streamReader != null)
			{
				using (streamReader)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						// Copies the raw bytes from the base stream, so the reader's UTF-8
						// decoding plays no part.
						streamReader.BaseStream.CopyTo(ms);
						items = ms.ToArray();
					}
				}
			}

			return items;
		}

		/// <summary>
		/// Gets the list firmware file.
		/// </summary>
		/// <returns>The list firmware file.</returns>
		public string[] GetListFirmwareFile(string folder)
		{
			Java.IO.File afile = new Java.IO.File(this.ExternalStoragePath, folder);
			if (!afile.Exists())
			{
				afile.Mkdir();
			}

			string[] filePaths = System.IO.Directory.GetFiles(afile.AbsolutePath, "*.selnodor");

			if (filePaths != null)
			{
				for (int i = 0; i < filePaths.Length; i++)
				{
					filePaths[i] = new Java.IO.File(filePaths[i]).Name;
				}
			}

			return filePaths;
		}
	}
}
