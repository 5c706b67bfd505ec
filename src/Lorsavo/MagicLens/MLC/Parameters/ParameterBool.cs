/*
 * Boolean parameter. The string constructor relies on bool.Parse, so only "true" or "false" in any
 * letter case is accepted and anything else throws. Value's setter throws unless it is given a
 * boxed bool.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	public class ParameterBool : IParameter, IEntity
    {
		private string id;
		private bool value;

		public ParameterBool(string id, string stringValue) : this(id, bool.Parse(stringValue))
		{
		}	

		public ParameterBool(string id, bool value)
		{
			this.id = id;
			this.value = value;
		}

		#region Implementation of IParameter

		public object Value
		{
			get { return value; }
			set { this.value = (bool)value; }
		}

		#endregion

		#region Implementation of IEntity

		public string Id
		{
			get { return id; }
		}

		#endregion

		public static implicit operator bool(ParameterBool p) { return p.value; }
    }
}
