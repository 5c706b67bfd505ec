using System.IO;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.Core.Utils
{
    public static class XmlUtils
    {
        /// <summary>
        /// Reads an object of type T from XML text with the XmlSerializer.
        /// </summary>
        public static T DeserializeFromString<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
