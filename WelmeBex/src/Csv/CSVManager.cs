/*
 * Writes rows of objects to a CSV text file through a single shared manager. CreateDeviceLogCSV
 * takes a writer from the caller, or opens one from the platform IFileIO service.
 * WriteCSVDataToFile then builds the whole text on a worker thread in GetStringContent, from the
 * header's ToString followed by each row object's ToString. It writes and flushes the text and
 * reports success and path to the handler. Only a writer opened here is closed afterwards.
 * GetCSVString and GetObjectProperties build a row instead from an object's reflected property
 * values, escaped by CSVFormatHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using WelmeBex.Utils;
namespace WelmeBex.Csv
{
    public class CSVManager
    {
        private CSVManager()
        {

        }

        /// <summary>
        /// Created on the first read of SharedManager and returned on every later read.
        /// </summary>
        private static CSVManager s_sharedManager;

        public static CSVManager SharedManager
        {
            get
            {
                if (s_sharedManager == null)
                {
                    s_sharedManager = new CSVManager();
                }
                return s_sharedManager;
            }
        }

        /// <summary>
        /// This method used to export Device Log.
        /// Reports success and the full path of the exported file through the complete handler.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="header">Header line object.</param>
        /// <param name="listDeviceLog">List of device logs.</param>
        /// <param name="completeHandler">Complete handler.</param>
        /// <param name="streamWriter">Optional writer to use instead of a new file.</param>
        public async Task CreateDeviceLogCSV(string fileName, Object header, Object[] listDeviceLog, Action<bool, string> completeHandler, StreamWriter streamWriter = null)
        {
            // A writer supplied by the caller stays owned by the caller, and fullPath then stays
            // null, so the handler receives a null path.
            var writer = streamWriter;
            string fullPath = null;
            if (writer == null)
            {
                // The out parameter returns the full path of the new file in the "ExportData"
                // location, which is later passed to the handler.
                writer = DependencyService.Get<IFileIO>().GetInternalStreamWriter("ExportData", fileName, Encoding.UTF8, out fullPath);
            }
            await WriteCSVDataToFile(header, listDeviceLog, completeHandler, writer, fullPath).ConfigureAwait(false);

            // Only a writer opened above is closed; a writer from the caller is left open.
            if (streamWriter == null && writer != null)
            {
                // Close is found by reflection, and the first method named Close is invoked with
                // no arguments; if none is found, the writer is not closed.
                var closeMethods = writer.GetType().GetRuntimeMethods().Where(m => m.Name == "Close").ToList();
                if (closeMethods != null && closeMethods.Count > 0)
                {
                    closeMethods[0].Invoke(writer, null);
                }
            }
        }


        #region private method

        private async Task WriteCSVDataToFile(Object header, Object[] listTargetObj, Action<bool, string> completeHandler, StreamWriter streamWriter, string fullPath)
        {
            // Remains true only when both the list and the writer are present and building,
            // writing and flushing all succeed.
            bool writeDataToFailSuccess = true;
            if (listTargetObj != null && streamWriter != null)
            {
                // Write data to file

                try
                {
                    // A null header or a null row element throws inside GetStringContent; the
                    // catch below turns that into a false result instead of an exception.
                    var csvString = await GetStringContent(header, listTargetObj).ConfigureAwait(false);
                    writeDataToFailSuccess = await WriteStringToFile(csvString, streamWriter);
                    streamWriter.Flush();
                }
                catch
                {
                    writeDataToFailSuccess = false;
                }

            }
            else
            {
                writeDataToFailSuccess = false;
            }

            // The handler is called exactly once whatever the outcome, even when the list or
            // writer was null.
            if (completeHandler != null)
            {
                completeHandler(writeDataToFailSuccess, fullPath);
            }
        }

        private async Task<string> GetStringContent(Object header, Object[] listTargetObj)
        {
            // Runs on the thread pool so the string building of large lists stays off the calling
            // thread.
            return await Task.Run<string>(async () =>
            {
                // Write header
                var csvStringBuilder = new StringBuilder();
                csvStringBuilder.AppendLine(header.ToString());

                // Write data
                lock (listTargetObj)
                {
                    for (int i = 0; i < listTargetObj.Count(); i++)
                    {
                        var logStringLine = listTargetObj[i].ToString();
                        csvStringBuilder.AppendLine(logStringLine);
                    }
                }

                // AppendLine adds a line terminator after the header and after every row, so the
                // text ends with one; an empty array yields just the header line.
                return csvStringBuilder.ToString();
            });
        }

        private async Task<bool> WriteStringToFile(string targetString, StreamWriter streamWritter)
        {
            bool result = true;
            try
            {
                await streamWritter.WriteAsync(targetString);
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        private async Task<string> GetCSVString(Object targetObject)
        {
            string result = string.Empty;
            List<ObjectProperty> objectProperties = await Task<List<ObjectProperty>>.Run(() =>
            {
                return GetObjectProperties(targetObject);
            });
            if (objectProperties != null && objectProperties.Count > 0)
            {
                // A separator is added after every value except the last; three values a, b, c
                // give "a,b,c".
                int maxIndexItem = objectProperties.Count;
                for (int i = 0; i < objectProperties.Count; i++)
                {
                    result = string.Format("{0}{1}", result, CSVFormatHelper.ValidateCsvFormat(objectProperties[i].PropertyValue));
                    if (i < maxIndexItem - 1)
                    {
                        result = string.Format("{0}{1}", result, ",");
                    }
                }
            }
            return result;
        }

        private List<ObjectProperty> GetObjectProperties(Object targetObject)
        {
            List<ObjectProperty> result = null;
            if (targetObject != null)
            {
                Type objectType = targetObject.GetType();
                if (objectType != null)
                {
                    // Takes every property reflection reports for the object's runtime type, in
                    // the order reflection returns them.
                    IEnumerable<PropertyInfo> objectProperties = objectType.GetRuntimeProperties();

                    if (objectProperties != null)
                    {
                        result = new List<ObjectProperty>();
                        foreach (var prop in objectProperties)
                        {
                            // A null property value becomes an empty string; otherwise the value's
                            // ToString is used.
                            ObjectProperty newObject = new ObjectProperty(prop.Name, prop.GetValue(targetObject) != null ? prop.GetValue(targetObject).ToString() : string.Empty);
                            result.Add(newObject);
                        }
                    }
                }
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Name and string value of one reflected property, as produced by GetObjectProperties.
    /// </summary>
    public class ObjectProperty
    {
        public ObjectProperty()
        {
        }
        public ObjectProperty(string _name, string _value)
        {
            this.PropertyName = _name;
            this.PropertyValue = _value;
        }
        public string PropertyName { get; set; }

        public string PropertyValue { get; set; }
    }
}
