/*
 * XML target reference with an id, a default view name and a flag for using that view once the
 * target is found; the flag is false when absent. View references appear directly as viewref
 * children, with no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
	public class MLCConfigV2TargetRef
	{
		[XmlAttribute("id")]
		public string Id { get; set; }

		[XmlAttribute("defaultview")]
		public string DefaultView { get; set; }

    [XmlAttribute("usedefaultviewontargetfound")]
    public bool UseDefaultViewOnTargetFound { get; set; }

    [XmlElement("viewref")]
		public List<MLCConfigV2ViewRef> ViewRefs;
	}
}
