namespace Lorsavo.MagicLens.Core.BasicTypes
{
    /// <summary>
    /// The rendering modes of Unity's Standard shader, in the order of its "_Mode" property (0..3).
    /// </summary>
    public enum BlendMode
    {
        Opaque = 0,
        Cutout = 1,
        Fade = 2,
        Transparent = 3
    }
}
