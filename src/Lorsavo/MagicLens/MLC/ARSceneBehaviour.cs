namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// The AR scene layer's prefab part; the cameras and contents are those of every scene layer.
    /// </summary>
    public class ARSceneBehaviour : SceneBehaviour
    {
    }
}
