/*
 * Target-lost display that exposes its camera and game object, takes an image path, and has show
 * and hide calls.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface ITargetLostBehaviour
    {
        Camera TargetLostCamera { get; }

        GameObject GameObject { get; }

        void Initalize();

        void ShowTargetLost();

        void InitTargetLostImage(string targetLostPath);

        void HideTargetLost();
    }
}
