/*
 * One deployment file given as a name and a hash. Unity's serializer fills both fields, since no
 * code here assigns them.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  [Serializable]
  public class DeploymentFileInfo
  {
    [SerializeField]    
    private string name;

    [SerializeField]    
    private string hash;

    public string Name {
      get {
        return name;
      }
    }

    public string Hash {
      get {
        return hash;
      }
    }
  }
}
