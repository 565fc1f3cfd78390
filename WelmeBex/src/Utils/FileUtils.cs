/*
 * Builds names and paths for saved files. It makes a timestamped name from a format string, and a
 * full path whose folder part is first tested through the platform file service.
 */
using WelmeBex.Csv;
using WelmeBex.ViewModels;
using System;
using Xamarin.Forms;

namespace WelmeBex.Utils
{
    /// <summary>
    /// File utils
    /// </summary>
    public static class FileUtils
    {
        public static string GenerateFileNameUnique(string format)
        {
            // format needs a {0} placeholder, which is filled with a 14-digit local timestamp to
            // the second; two calls in the same second give the same name.
            return String.Format(format, DateTime.Now.ToString("yyyyMMddHHmmss"));
        }

        /// <summary>
        /// Validate file path
        /// </summary>
        /// <param name="rootStoragePath"></param>
        /// <param name="extenalPath"></param>
        /// <returns></returns>
        private static bool ValidateFilePath(string rootStoragePath, string extenalPath)
        {
            bool result = true;
            try
            {
                // The combined path is discarded; only whether the platform CombinePath throws
                // matters here.
                DependencyService.Get<IFileIO>().CombinePath(rootStoragePath, extenalPath);
            }
            catch(Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Create physical file path
        /// </summary>
        /// <param name="rootStoragePath"></param>
        /// <param name="externalFolderPath"></param>
        /// <param name="fileNameAndExtension"></param>
        /// <returns></returns>
        public static String CreatePhysicalFilePath(string rootStoragePath, string externalFolderPath, string fileNameAndExtension)
        {
            string defaultPath = rootStoragePath;

            // When the check fails, the caller gets the root folder alone rather than a file path.
            if (ValidateFilePath(rootStoragePath, externalFolderPath))
            {
                // System.IO.Path.Combine drops the earlier parts if a later part is rooted.
                defaultPath = System.IO.Path.Combine(rootStoragePath, externalFolderPath, fileNameAndExtension);
            }

            return defaultPath;
        }
    }
}
