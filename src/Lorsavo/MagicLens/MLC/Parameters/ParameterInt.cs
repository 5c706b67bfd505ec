/*
 * Integer parameter. int.Parse takes whole numbers only, so "1.0" throws a FormatException. The
 * implicit conversion lets a ParameterInt be used directly as an int.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	public class ParameterInt : IParameter, IEntity
    {
		private string id;
		private int value;

		public ParameterInt(string id, string stringValue) : this(id, int.Parse(stringValue))
		{
		}	

		public ParameterInt(string id, int value)
		{
			this.id = id;
			this.value = value;
		}

		#region Implementation of IParameter

		public object Value
		{
			get { return value; }
			set { this.value = (int)value; }
		}

		#endregion

		#region Implementation of IEntity

		public string Id
		{
			get { return id; }
		}

		#endregion

		public static implicit operator int(ParameterInt p) { return p.value; }
    }
}
