/*
 * Fades the referenced CullCubeFader in whenever this component is enabled and out whenever it is
 * disabled.
 */
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;

public class EnableCullCubeFader : MonoBehaviour
{
    [SerializeField]
    private CullCubeFader cullCubeFader;

    private void OnEnable()
    {
        cullCubeFader.FadeIn();
    }

    private void OnDisable()
    {
        cullCubeFader.FadeOut();
    }
}
