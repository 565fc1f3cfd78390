/*
 * Shapes XML documents for XmlSerializer: a distributor table with its service list, a version
 * record and an update description. Every value is kept as text, so no date, size or version is
 * parsed here. Members marked XmlAttribute are read from attributes, and the rest are read from
 * child elements.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace WelmeBex.Models
{
    [XmlRoot("Definitions", Namespace = "elnozo", IsNullable = false)]
    public class Definitions
    {
        [XmlArray("ListOfServices")]
        [XmlArrayItem("Service")]
        public string[] Services { get; set; }

        [XmlArray("DistributorTable")]
        [XmlArrayItem("Distributor")]
        public List<Distributor> Distributors { get; set; }
    }

    public class Distributor
    {
        [XmlAttribute]
        public string Identifier;
        [XmlAttribute]
        public string Locale;
        [XmlAttribute]
        public string Service;

        /// <summary>
        /// These lower-case fields map to child elements whose names match them exactly, such as
        /// phone_long, so renaming one changes which element it reads.
        /// </summary>
        public string name;
        public string phone;
        public string phone_long;
        public string e_mail;
    }

    /// <summary>
    /// Uses the same root name and namespace as Definitions, so only the type handed to the
    /// serializer decides which of the two shapes a document is read as.
    /// </summary>
    [XmlRoot("Definitions", Namespace = "elnozo", IsNullable = false)]
    public class DistributorVersion
    {
        [XmlElement("Update")]
        public UpdateInfo Update { get; set; }
    }

    public class UpdateInfo
    {
        [XmlAttribute]
        public string date;

        public string version;
    }

    [XmlRoot("UpdateInformation", Namespace = "elnozo", IsNullable = false)]
    public class UpdateInformation
    {
        [XmlElement("Update")]
        public Update Update { get; set; }
    }

    public class Update
    {
        /// <summary>
        /// The model and date values come from attributes of the Update element; the remaining
        /// fields come from its child elements.
        /// </summary>
        [XmlAttribute]
        public string model;
        [XmlAttribute]
        public string date;

        public string version;
        public string appversion;
        public string directory;
        public string file_name;
        public string file_size;
        public string bfilename;
        public string bfilesize;
        public string information;
    }
}
