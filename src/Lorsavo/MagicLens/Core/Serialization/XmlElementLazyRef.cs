/*
 * Holds one XML element read through IXmlSerializable, writes it back unchanged, and deserializes
 * it into any type on request, using the element's own name and namespace as the root. The
 * serializers built for this are kept in a static dictionary, keyed by type, namespace and name,
 * and reused.
 */
using System.Collections.Generic;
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
        /// <summary>
        /// XmlSerializer instances built with a custom root attribute are costly to create and the
        /// framework does not cache them, so each type, namespace and name combination is built
        /// once here.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        private XmlElement element;

        public T Deserialize<T>()
        {
            string key = typeof(T).AssemblyQualifiedName + " " + element.NamespaceURI + " " + element.LocalName;
            XmlSerializer serializer;
            if (!Serializers.TryGetValue(key, out serializer))
            {
                serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.LocalName) { Namespace = element.NamespaceURI });
                Serializers[key] = serializer;
            }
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
            // ReadNode reads the whole element with its children and leaves the reader after its
            // end tag.
            element = (XmlElement)new XmlDocument().ReadNode(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only attributes and content are written, because the serializer calling WriteXml has
            // already written the enclosing start tag.
            foreach (XmlAttribute attribute in element.Attributes)
            {
                attribute.WriteTo(writer);
            }
            element.WriteContentTo(writer);
        }
    }
}
