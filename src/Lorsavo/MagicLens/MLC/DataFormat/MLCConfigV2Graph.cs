/*
 * Data types for a graph read from XML. A graph has an id and holds wrapped lists of nodes and
 * connections. Each node carries a label, thumbnail, action and a start-level flag, and each
 * connection pairs two string references, Ref1 and Ref2.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2Graph
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    /// <summary>
    /// XmlArray wraps the items in a nodes element, with one node child per entry; connections
    /// below follow the same pattern.
    /// </summary>
    [XmlArray("nodes")]
    [XmlArrayItem("node")]
    public List<MLCConfigV2Node> Nodes;

    [XmlArray("connections")]
    [XmlArrayItem("connection")]
    public List<MLCConfigV2Connection> Connections;
  }

  public class MLCConfigV2Node
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("thumbnail")]
    public string Thumbnail { get; set; }

    [XmlAttribute("label")]
    public string Label { get; set; }

    [XmlAttribute("action")]
    public string Action { get; set; }

    [XmlAttribute("actionparameter")]
    public string ActionParameter { get; set; }

    [XmlAttribute("startlevelnode")]
    public bool StartlevelNode { get; set; }
  }

  public class MLCConfigV2Connection
  {
    [XmlAttribute("ref1")]
    public string Ref1 { get; set; }

    [XmlAttribute("ref2")]
    public string Ref2 { get; set; }
  }
}
