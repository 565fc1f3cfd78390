/*
 * Copies a bundled blank SQLite database out of the raw resources into the personal documents
 * folder when no file exists there yet, then opens a connection to that file.
 */
using WelmeBex.Database;
using SQLite;
using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(WelmeBex.Droid.Database.Sqlite_Android))]

namespace WelmeBex.Droid.Database
{
    public class Sqlite_Android : ISQLite
    {
        public Sqlite_Android() { }

        public SQLiteConnection GetConnection()
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var dbFile = Path.Combine(folderPath, "SELNODOR_app3.db3");
            Console.WriteLine(dbFile);
            // The copy runs only when the file is missing, so an existing database and its data
            // are never replaced by the bundled one.
            if (File.Exists(dbFile) == false)
            {
                //Load the blank database from resources:
                Stream databaseStreamReader = Forms.Context.Resources.OpenRawResource(Resource.Raw.SELNODOR_app3);
                FileStream fs = new FileStream(dbFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                ReadWriteStream(databaseStreamReader, fs);
            }

            return new SQLite.SQLiteConnection(dbFile, false);
        }

        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0, then closes both streams so the new file
        /// is complete before SQLite opens it.
        /// </summary>
        void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }
    }
}
