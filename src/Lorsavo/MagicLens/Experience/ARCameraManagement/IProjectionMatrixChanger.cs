using UnityEngine;

namespace Lorsavo.MagicLens.Experience.ARCameraManagement
{
    /// <summary>
    /// A contributor to a camera's projection matrix; the contributions are multiplied in order of priority,
    /// lowest first.
    /// </summary>
    public interface IProjectionMatrixChanger
    {
        int GetPriority();

        Matrix4x4 GetProjectionMatrix();
    }
}
