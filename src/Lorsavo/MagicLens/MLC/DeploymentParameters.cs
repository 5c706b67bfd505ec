/*
 * Request parameters for a deployment: a token, an experience id and a platform name. They are set
 * at construction and serialized by Unity through private fields.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  [Serializable]
  public class DeploymentParameters
  {
    [SerializeField]    
    private string token;

    [SerializeField]    
    private int experienceId;

    [SerializeField]    
    private string platform;


    /// <summary>
    /// This is the only constructor, and no property setters exist, so the values are read-only
    /// through this class.
    /// </summary>
    public DeploymentParameters(string token, int experienceId, string platform)
    {
      this.token = token;
      this.experienceId = experienceId;
      this.platform = platform;
    }

    public string Token {
      get {
        return token;
      }
    }

    public int ExperienceId {
      get {
        return experienceId;
      }
    }

    public string Platform {
      get {
        return platform;
      }
    }
  }
}
