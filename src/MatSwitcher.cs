/*
 * Switches every renderer under a set of registered objects, inactive children included, to the
 * single material mat and back. SetMaterial stores each renderer's sharedMaterials in resetInfo
 * before replacing them, and ResetMaterial puts them back. isSet records the current mode, so
 * AddObject and RemoveObject bring an object in line with it, and repeated SetAllMaterials or
 * ResetAllMaterials calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatSwitcher : MonoBehaviour {
  private bool isSet = false;
  public Material mat;
  List<GameObject> gameObjects = new List<GameObject>();
  Dictionary<Renderer, ResetInfo> resetInfo = new Dictionary<Renderer, ResetInfo>();
  private class ResetInfo {
    public Material[] mats;
  }
  public void AddObject(GameObject go) {
    gameObjects.Add(go);
    if (isSet) {
      SetMaterial(go);
    }
  }
  public void RemoveObject(GameObject go) {
    gameObjects.Remove(go);
    if (isSet) {
      ResetMaterial(go);
    }
  }
  public void ResetAllMaterials() {
    if (!isSet) {
      return;
    }
    isSet = false;
    foreach (var obj in gameObjects) {
      ResetMaterial(obj);
    }
  }

  public void ResetMaterial(GameObject go) {
    foreach (var renderer in go.GetComponentsInChildren<Renderer>(true)) {
      renderer.materials = this.resetInfo[renderer].mats;
    }
  }
  public void SetAllMaterials() {
    if (isSet) {
      return;
    }
    isSet = true;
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
