/*
 * Declares two download methods, each taking a URL, folder and file name and returning a bool.
 */
namespace WelmeBex.Utils
{
    public interface IDownloadHelper
    {
        bool DownLoad(string url,string saveFolder,string saveFileName);
        bool DownLoadFile(string url, string saveFolder, string saveFileName);
    }
}
