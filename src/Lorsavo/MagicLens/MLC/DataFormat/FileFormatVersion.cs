/*
 * Version exceptions for config loading, plus a minimal mapping that reads only the version
 * attribute of the root mlc element.
 */
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat {

    public class UnusedVersionException : System.Exception {
        public UnusedVersionException() { }
    }

    public class VersionFormatException : System.Exception {
        public VersionFormatException() { }
    }


    [XmlRoot("mlc")]
    public class FileFormatVersion {
        [XmlAttribute]
        public int version;
    }
}
