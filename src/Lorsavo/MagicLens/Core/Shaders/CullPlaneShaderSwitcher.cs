namespace Lorsavo.MagicLens.Core.Shaders
{
    /// <summary>
    /// Turns on the cull-plane fade of the materials' own shaders (keyword ICS_PLANE_FADER): the part of the
    /// object on one side of the plane set in _PlaneOrigin/_PlaneNormal is cut away, with a glow at the cut.
    /// </summary>
    public class CullPlaneShaderSwitcher : ShaderSwitcher
    {
        private const string ICS_PLANE_FADER = "ICS_PLANE_FADER";

        public CullPlaneShaderSwitcher() : base(material => material.shader)
        {
        }

        public override void EnableShader()
        {
            base.EnableShader();
            foreach (var material in SwitchableMaterials)
            {
                material.EnableKeyword(ICS_PLANE_FADER);
            }
        }

        public override void DisableShader()
        {
            foreach (var material in SwitchableMaterials)
            {
                material.DisableKeyword(ICS_PLANE_FADER);
            }
            base.DisableShader();
        }
    }
}
