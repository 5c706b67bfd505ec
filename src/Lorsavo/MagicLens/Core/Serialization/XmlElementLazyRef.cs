using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.Core.Serialization
{
    /// <summary>
    /// An XML element kept as it was read, deserialized into a type only when asked (the element's name stands
    /// for the type's root name).
    /// </summary>
    public class XmlElementLazyRef : IXmlSerializable
    {
        private XmlElement element;

        public T Deserialize<T>()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.LocalName) { Namespace = element.NamespaceURI });
            using (XmlNodeReader reader = new XmlNodeReader(element))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            element = (XmlElement)new XmlDocument().ReadNode(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                attribute.WriteTo(writer);
            }
            element.WriteContentTo(writer);
        }
    }
}
