/*
 * Holds per-object action settings in the Unity inspector: point id, transform, name, label, model
 * reference, icon and a switch flag.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  public class ActionConfigBehaviour : MonoBehaviour
  {
    public string ActionPointId;
    public Transform ActionPointTransform;
    public string ActionName;
    public string LabelId;
    public string ModelReference;
    public string IconId;

    public bool ShowImmediateOnSwitch = false;
  }
}
