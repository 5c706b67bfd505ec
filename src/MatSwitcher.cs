using UnityEngine;
using System.Collections.Generic;

public class MatSwitcher : MonoBehaviour {
  private bool isset = false;
  public Material mat;
  List<GameObject> gameObjects = new List<GameObject>();
  Dictionary<Renderer, ResetInfo> resetInfo = new Dictionary<Renderer, ResetInfo>();
  private class ResetInfo {
    public Material[] mats;
  }
  public void AddObject(GameObject go) {
    gameObjects.Add(go);
    if (isset) {
      SetMaterial(go);
    }
  }
  public void RemoveObject(GameObject go) {
    gameObjects.Remove(go);
    if (isset) {
      ResetMaterial(go);
    }
  }
  public void ResetAllMaterials() {
    if (!isset) {
      return;
    }
    isset = false;
    foreach (var obj in gameObjects) {
      ResetMaterial(obj);
    }
  }

  public void ResetMaterial(GameObject go) {
    foreach (var renderer in go.GetComponentsInChildren<Renderer>(true)) {
      var resetInfo = this.resetInfo[renderer];
      renderer.materials = resetInfo.mats;
    }
  }
  public void SetAllMaterials() {
    if (isset) {
      return;
    }
    isset = true;
    foreach (var obj in gameObjects) {
      SetMaterial(obj);
    }
  }
  public void SetMaterial(GameObject go) {
    foreach (var renderer in go.GetComponentsInChildren<Renderer>(true)) {
      var resetInfo = new ResetInfo();
      resetInfo.mats = renderer.sharedMaterials;
      this.resetInfo[renderer] = resetInfo;
      renderer.materials = new Material[] { mat };
    }
  }
}
