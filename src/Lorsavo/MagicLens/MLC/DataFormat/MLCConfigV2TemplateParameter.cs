/*
 * Key/value pair for templates. MLCConfigV2ActionPoint.CreateFromTemplate replaces each "[Key]"
 * occurrence with Value.
 */
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2TemplateParameter
  {
    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
  }
}
