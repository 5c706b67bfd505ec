/*
 * Float parameter. Parsing uses the invariant culture, so a dot is the decimal separator on every
 * system locale. Value's setter needs a boxed float, and a boxed double throws.
 */
using System.Globalization;

namespace Lorsavo.MagicLens.MLC.Parameters
{
	public class ParameterFloat : IParameter, IEntity
    {
		private string id;
		private float value;

		public ParameterFloat(string id, string stringValue) : this(id, float.Parse(stringValue, CultureInfo.InvariantCulture))
		{
		}	

		public ParameterFloat(string id, float value)
		{
			this.id = id;
			this.value = value;
		}

		#region Implementation of IParameter

		public object Value
		{
			get { return value; }
			set { this.value = (float)value; }
		}

		#endregion

		#region Implementation of IEntity

		public string Id
		{
			get { return id; }
		}

		#endregion

		public static implicit operator float(ParameterFloat p) { return p.value; }
    }
}
