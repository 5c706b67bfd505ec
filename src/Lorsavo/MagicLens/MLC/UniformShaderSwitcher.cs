/*
 * Supplies the ShaderSwitcher base with a function that ignores the material and returns the
 * shader found by name, so every material gets the same one; a missing shader is logged and yields
 * null.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Shaders;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class UniformShaderSwitcher : ShaderSwitcher
	{
		private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

		public UniformShaderSwitcher(string shaderName) : base(material => LoadShader(shaderName))
		{
		}

		private static Shader LoadShader(string shaderName)
		{
			Shader shader = Shader.Find(shaderName);

            if (shader == null)
            {
                Log.Error("Could not load shader: " + shaderName);

                return null;
            }

			return shader;
		}
	}
}
