/*
 * A named parameter value read from XML. Type is a plain string that defaults to "string" when the
 * attribute is absent, because the serializer runs the constructor first.
 */
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2Parameter
  {
    public MLCConfigV2Parameter()
    {
      Type = "string";
    }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }

    [XmlAttribute("type")]
    public string Type { get; set; }
  }
}
