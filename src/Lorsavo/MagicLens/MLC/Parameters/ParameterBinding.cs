/*
 * Attribute that marks a field or property for ParameterBinder; it hashes the id once, so bindings
 * look parameters up by IdHash.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	using System;

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ParameterBinding : System.Attribute
	{
		private string id;

		private int idHash;

		public ParameterBinding(string id)
		{
			this.id = id;
			this.idHash = ParameterManager.ParameterIdToHash(id);
		}

		public string Id
		{
			get { return id; }
		}

		public int IdHash
		{
			get { return idHash; }
		}
	}
}
