/*
 * Reference to a view by its id, taken from the element's id attribute.
 */
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
	public class MLCConfigV2ViewRef
	{
    [XmlAttribute("id")]
    public string Id { get; set; }
	}
}
