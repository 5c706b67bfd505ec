/*
 * Checks that ShaderSwitcher gives each distinct material one copy with the new shader, puts that
 * copy in every slot that used the material, and restores the original materials on DisableShader.
 * It then checks that CullPlaneShaderSwitcher toggles the ICS_PLANE_FADER keyword on the
 * renderers' own materials.
 */
using Lorsavo.MagicLens.Core.Shaders;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    public class ShaderSwitcherTests
    {
        [Fact]
        public void SwitchesCopiesOfSharedMaterialsOnceAndRestoresTheOriginals()
        {
            EngineHost.Reset();
            Shader fade = Shader.Find("Custom/Fade");
            Material body = new Material(Shader.Find("Standard"));
            Material glass = new Material(Shader.Find("Standard"));
            Renderer first = new GameObject("A").AddComponent<MeshRenderer>();
            Renderer second = new GameObject("B").AddComponent<MeshRenderer>();
            first.sharedMaterials = new[] { body, glass };
            second.sharedMaterials = new[] { body };

            // The factory returns the fade shader for every material, so every copy ends up with
            // it.
            ShaderSwitcher switcher = new ShaderSwitcher(material => fade);
            // The two renderers share body, so their three slots hold only two distinct materials.
            switcher.Initialize(new[] { first, second }, false);
            switcher.EnableShader();

            // One copy per distinct material, used by every slot that shared it; the originals stay untouched.
            Assert.Equal(2, switcher.SwitchableMaterials.Count);
            Assert.Same(switcher.SwitchableMaterials[0], first.sharedMaterials[0]);
            Assert.Same(switcher.SwitchableMaterials[0], second.sharedMaterials[0]);
            Assert.Same(fade, first.sharedMaterials[1].shader);
            // The copy got the fade shader while body itself still uses Standard.
            Assert.Equal("Standard", body.shader.name);

            switcher.DisableShader();
            Assert.Equal(new[] { body, glass }, first.sharedMaterials);
            Assert.Same(body, second.sharedMaterial);

            // With shared materials the renderers' own materials are switched and switched back.
            CullPlaneShaderSwitcher cullPlane = new CullPlaneShaderSwitcher();
            cullPlane.Initialize(new[] { first }, true);
            cullPlane.EnableShader();
            // Here SwitchableMaterials are the original objects, not copies, so the keyword check
            // on body sees the change.
            Assert.Equal(new[] { body, glass }, cullPlane.SwitchableMaterials);
            Assert.True(body.IsKeywordEnabled("ICS_PLANE_FADER"));
            cullPlane.DisableShader();
            Assert.False(body.IsKeywordEnabled("ICS_PLANE_FADER"));
            Assert.Equal("Standard", body.shader.name);
        }
    }
}
