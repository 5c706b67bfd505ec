/*
 * Changelog text for one language. Unity's serializer fills the private fields, which are exposed
 * read-only; no code here assigns them.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  [Serializable]
  public class DeploymentChangelog
  {
    [SerializeField]    
    private string languageCode;

    [SerializeField]    
    private string text;


    public string LanguageCode {
      get {
        return languageCode;
      }
    }

    public string Text {
      get {
        return text;
      }
    }
  }
}
