/*
 * Fetches a URL with one HTTP GET and writes the body to a file that FileIO_Android creates,
 * blocking the caller until both steps finish. Both public methods share CreateDownloadTask. They
 * return false when it yields null (a non-200 status or a caught exception) and true once the file
 * is written. DownLoad decodes the body as UTF-8 text and writes it through a UTF-8 writer, while
 * DownLoadFile writes the bytes as received.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.Util;
using WelmeBex.Droid.Csv;
using WelmeBex.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(WelmeBex.Droid.Utils.DownloadHelper_Android))]

namespace WelmeBex.Droid.Utils
{
    class DownloadHelper_Android : IDownloadHelper
    {
        public bool DownLoad(string url, string saveFolder, string saveFileName)
        {
           // Task.Run moves the async work to the thread pool, so its awaits resume without the
           // calling thread, and .Result blocks until the Boolean is ready; exceptions come out
           // wrapped in an AggregateException.
           return Task.Run(async () =>
            {
                var res = await CreateDownloadTask(url);
                if (res == null) { return false; }
                var fileIO = new FileIO_Android();
                var file = fileIO.CreateFile(saveFolder, saveFileName);

                using (var fs = new FileStream(file.AbsolutePath, FileMode.OpenOrCreate))
                {
                    // A StreamWriter built with Encoding.UTF8 writes a byte-order mark before the
                    // text, which DownLoadFile does not add.
                    using (var sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        var txt = Encoding.UTF8.GetString(res);
                        sw.Write(txt);
                        sw.Flush();
                        sw.Close();
                    }
                    fs.Close();
                }

                return true;
            }).Result;
        }

        public bool DownLoadFile(string url, string saveFolder, string saveFileName)
        {
            return Task.Run(async () =>
            {
                var res = await CreateDownloadTask(url);
                if (res == null) { return false; }
                var fileIO = new FileIO_Android();
                var file = fileIO.CreateFile(saveFolder, saveFileName);

                using (var fs = new FileStream(file.AbsolutePath, FileMode.OpenOrCreate))
                {
                    fs.Write(res, 0, res.Length);
                    fs.Flush();
                    fs.Close();
                }

                return true;
            }).Result;
        }

        private async Task<byte[]> CreateDownloadTask(string urlToDownload)
        {
            // The Uri is built before the try block, so a malformed url throws instead of
            // producing null.
            Uri uri = new Uri(urlToDownload);
            byte[] bytes = null;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                    {
                        var response = await httpClient.SendAsync(request);
                        // Only status 200 reads the body; any other status, including other 2xx
                        // codes, leaves bytes null.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            bytes = await response.Content.ReadAsByteArrayAsync();
                            Android.Util.Log.Error("DatDT", "ReadAsByteArrayAsync " + bytes);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("DatDT", "Download failed mess " + ex.Message);
            }
            return bytes;
        }
    }
}
