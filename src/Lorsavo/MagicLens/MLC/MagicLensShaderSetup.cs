/*
 * Sets a global shader keyword that tells shaders to flip render texture UVs. It is enabled only
 * on Direct3D 11, Direct3D 12 or Metal with anti-aliasing at 0, and disabled otherwise.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Lorsavo.MagicLens.MLC
{
	public class MagicLensShaderSetup
	{
		public static void SetupGlobalShaderVariable()
		{
			bool flipRenderTextureUV = false;
			
			switch(SystemInfo.graphicsDeviceType)
			{
				case GraphicsDeviceType.Direct3D11:
				case GraphicsDeviceType.Direct3D12:
				case GraphicsDeviceType.Metal:
					flipRenderTextureUV = (QualitySettings.antiAliasing == 0);
					break;
			}

			if (flipRenderTextureUV)
			{
				Shader.EnableKeyword("MLC_FLIP_RT_UV");
			}
			else
			{
				Shader.DisableKeyword("MLC_FLIP_RT_UV");
			}

		}
	}
}
