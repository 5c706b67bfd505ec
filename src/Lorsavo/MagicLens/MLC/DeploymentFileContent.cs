/*
 * Serializable list of deployment file entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  [Serializable]
  public class DeploymentFileContent
  {
    [SerializeField]    
    private List<DeploymentFileInfo> contentFiles;


    /// <summary>
    /// Starts with an empty list, so ContentFiles is not null for a new instance.
    /// </summary>
    public DeploymentFileContent()
    {
      contentFiles = new List<DeploymentFileInfo>();
    }

    /// <summary>
    /// Stores the caller's list itself, not a copy, and ContentFiles returns that same live list.
    /// </summary>
    public DeploymentFileContent(List<DeploymentFileInfo> contentFiles)
    {
      this.contentFiles = contentFiles;
    }

    public List<DeploymentFileInfo> ContentFiles {
      get {
        return contentFiles;
      }
    }
  }
}
