/*
 * XML serialization mapping for an UpdateInformation document, in which each Update element
 * becomes a VersionUpdate. The mobile, store and date values are read from attributes, and
 * version, url and information from child elements.
 */
using System.Xml.Serialization;

namespace WelmeBex.Models
{

    [XmlRootAttribute("UpdateInformation", Namespace = "elnozo", IsNullable = false)]
    public class VersionInformation
    {
        [XmlElementAttribute("Update")]
        public VersionUpdate[] Update { get; set; }
    }

    public class VersionUpdate
    {
        public string version;
        public string url;

        [XmlAttributeAttribute]
        public string mobile;

        [XmlAttributeAttribute]
        public string store;

        [XmlAttributeAttribute]
        public string date;
        public string information;
    }
}
