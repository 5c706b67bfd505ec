/*
 * Response to a deployment request, filled by Unity's serializer. The private field names code,
 * msg and result are the serialized keys, exposed read-only as Code, Message and Result.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  [Serializable]
  public class DeploymentResponse
  {
    [SerializeField]    
    private string code;

    [SerializeField]    
    private string msg;

    [SerializeField]    
    private ReleaseInfo result;

    public string Code {
      get {
        return code;
      }
    }

    public string Message {
      get {
        return msg;
      }
    }

    public ReleaseInfo Result {
      get {
        return result;
      }
    }
  }
}
