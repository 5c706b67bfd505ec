/*
 * Describes one view read from XML. Id, template id, name and menu reference are attributes.
 * Action, focus and pano points and model references repeat as direct child elements without a
 * wrapper, while parameters and template parameters each sit inside a wrapper element with param
 * items.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2View
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("viewtemplate")]
    public string TemplateId { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("menuref")]
    public string MenuRef { get; set; }

    [XmlElement("actionpoint")]
    public List<MLCConfigV2ActionPoint> ActionPoints;

    [XmlElement("focuspoint")]
    public List<MLCConfigV2Focuspoint> FocusPoints;

    [XmlElement("panopoint")]
    public List<MLCConfigV2PanoPoint> PanoPoints;

    [XmlElement("modelref")]
    public List<MLCConfigV2ModelRef> ModelRefs;

    [XmlArray("parameters")]
    [XmlArrayItem("param")]
    public List<MLCConfigV2Parameter> Parameters;

    [XmlArray("templateparameters")]
    [XmlArrayItem("param")]
    public List<MLCConfigV2TemplateParameter> TemplateParameters;
  }
}
