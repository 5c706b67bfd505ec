/*
 * String-valued IParameter: an id plus a mutable value exposed as object, implicitly convertible
 * to string.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Parameters
{
    public class ParameterString : IParameter
    {
        string id;
        string value;

        public ParameterString(string id, string value)
        {
            this.id = id;
            this.value = value;
        }

        public object Value
        {
            get { return value; }
            // Setting a value that is not a string throws InvalidCastException; null is accepted.
            set { this.value = (string)value; }
        }

        public string Id
        {
            get { return id; }
        }

        public static implicit operator string(ParameterString p)
        {
            return p.value;
        }

    }
}
