/*
 * Menu definitions read from XML. A menu holds entries that are either action entries or submenus,
 * and both kinds share a label and an icon. A submenu holds only action entries, so menus nest at
 * most one level deep.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2ViewMenu
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    /// <summary>
    /// The element name picks the subclass: entry yields an action entry and submenu yields a
    /// submenu entry. Both kinds go into this one list in document order.
    /// </summary>
    [XmlElement("entry",   typeof(MLCConfigV2ViewMenuActionEntry))]
    [XmlElement("submenu", typeof(MLCConfigV2ViewMenuSubMenuEntry))]
    public List<MLCConfigV2ViewMenuEntry> Entries;
  }

  public class MLCConfigV2ViewMenuEntry
  {
    [XmlAttribute("label")]
    public string Label { get; set; }

    [XmlAttribute("icon")]
    public string Icon { get; set; }
  }

  public class MLCConfigV2ViewMenuActionEntry : MLCConfigV2ViewMenuEntry
  {
    [XmlAttribute("action")]
    public string Action { get; set; }

    [XmlAttribute("actionparameter")]
    public string ActionParameter { get; set; }
  }

  public class MLCConfigV2ViewMenuSubMenuEntry : MLCConfigV2ViewMenuEntry
  {
    [XmlElement("entry")]
    public List<MLCConfigV2ViewMenuActionEntry> Entries;
  }
}
