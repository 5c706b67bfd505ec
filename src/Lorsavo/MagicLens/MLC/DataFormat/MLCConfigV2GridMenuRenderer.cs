/*
 * Grid menu renderer settings: the inherited id plus an optional background image string read from
 * XML.
 */
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2GridMenuRenderer : MLCConfigV2GraphRenderer
  {
    [XmlAttribute("backgroundimage")]
    public string BackgroundImage { get; set; }

  }
}
