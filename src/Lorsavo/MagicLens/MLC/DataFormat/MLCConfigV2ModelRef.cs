/*
 * XML-mapped model reference that holds an id and a load level, both kept as raw strings.
 */
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2ModelRef
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("loadlevel")]
    public string LoadLevel { get; set; }
  }
}
