using System;

namespace Lorsavo.MagicLens.Experience.Scene
{
    /// <summary>
    /// Marks a string field that holds the name of an engine scene (the editor offers the scenes of the build).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SceneNamePropertyAttribute : Attribute
    {
    }
}
