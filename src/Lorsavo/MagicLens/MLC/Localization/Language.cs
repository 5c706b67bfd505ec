using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Localization
{
	/// <summary>
	/// Pairs a display label with a language code. Both remain settable after construction.
	/// </summary>
	public class Language
	{
		public Language (string label, string code)
		{
			Label = label;
			Code = code;
		}

		/// <summary>
		/// Gets or sets the label.
		/// </summary>
		/// <value>The label.</value>
		public string Label {
			get;
			set;
		}
			
		/// <summary>
		/// Gets or sets the code.
		/// </summary>
		/// <value>The code.</value>
		public string Code {
			get;
			set;
		}
	}
}
