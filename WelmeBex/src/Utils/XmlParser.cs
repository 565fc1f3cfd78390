/*
 * Deserializes XML into the type the caller names, read either from a resource embedded in the app
 * assembly or from a file opened through the platform IFileIO service; callers cast the returned
 * object.
 */
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using WelmeBex.Csv;
using WelmeBex.Views;
using Xamarin.Forms;

namespace WelmeBex.Utils
{
    public class XmlParser
    {
        public static object ReadXML(System.Type typeObject, string fileName)
        {
            // fileName must be the full manifest resource name; a missing resource gives a null
            // stream, which StreamReader rejects with ArgumentNullException.
            using (StreamReader reader = new StreamReader(typeof(DistributorInformationScreen).GetTypeInfo().Assembly.GetManifestResourceStream(fileName)))
            {
                XmlSerializer serializer = new XmlSerializer(typeObject);
                return serializer.Deserialize(reader);
            }
        }

        public static object ReadXML(System.Type typeObject, string folderName, string fileName)
        {
            using (StreamReader reader = DependencyService.Get<IFileIO>().GetStreamReader(folderName, fileName))
            {
                // A null reader returns null instead of throwing, so callers must check the result
                // before casting it.
                if (reader != null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeObject);
                    return serializer.Deserialize(reader);
                }
                else
                    return null;
            }
        }
    }
}
