using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Shaders;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class UniformShaderSwitcher : ShaderSwitcher
	{
		private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

		private static string ShaderName;

		public UniformShaderSwitcher(string shaderName) : base(LoadShader)
		{
			ShaderName = shaderName;
		}

		private static Shader LoadShader(Material material)
		{
			Shader shader = Shader.Find(ShaderName);

            if (shader == null)
            {
                Log.Error("Could not load shader: " + ShaderName);

                return null;
            }

			return shader;
		}
	}
}
