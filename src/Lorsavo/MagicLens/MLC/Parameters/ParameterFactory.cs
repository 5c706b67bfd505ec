/*
 * Creates typed parameters either from a string value plus a type name, or from the runtime type
 * of a boxed value.
 */
namespace Lorsavo.MagicLens.MLC.Parameters
{
	public class ParameterFactory
	{
        public ParameterFactory()
		{
		}

		public static IParameter CreateParameter(string id, string value, string type)
		{
			// Lowercasing makes the type name case-insensitive, so "Float" also works; any unknown
			// name falls back to a string parameter.
			type = type.ToLower();

			switch (type)
			{
				case "bool":
					return new ParameterBool(id, value);
				case "float":
					return new ParameterFloat(id, value);
                case "integer":
				case "int":
					return new ParameterInt(id, value);
				case "string":
				default:
					return new ParameterString(id, value);
			}
		}

		public static IParameter CreateParameter(string id, object value)
		{
			if (value is bool)
			{
				return new ParameterBool(id, (bool)value);
			}
			// Only exact runtime types match: a boxed double or long is neither float nor int, so
			// such values return null.
			if (value is float)
			{
				return new ParameterFloat(id, (float)value);
			}
			if (value is int)
			{
				return new ParameterInt(id, (int)value);
			}
			if (value is string)
			{
				return new ParameterString(id, (string)value);
			}

			return null;
		}
	}
}
