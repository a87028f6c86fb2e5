/*
 * Cycles a mesh through a set of frames every 0.4 seconds while facing the current camera. It
 * blanks and pauses while a mission is active and restarts from frame 0 once no mission is.
 */
using UnityEngine;

public class MeshFlasher : MonoBehaviour {
  /// <summary>
  /// -1 means paused.
  /// </summary>
  private int helpMeshState = 0; // Start at top
  public Mesh[] flashMeshes;
  private MeshFilter filter;
  float nextTimeUpdate = -1f;

  void Update() {
    if (Time.time < nextTimeUpdate) { 
      return;
    }
    if (!StateManager.shouldThingsTick) {
      return;
    }
    if (CamEffects.currentCamera == null) {
      return;
    }
    if (helpMeshState != -1) {

      nextTimeUpdate = Time.time + 0.4f;
      // With three meshes the frames go 0, 1, 2 and back to 0. The first tick advances past frame
      // 0.
      helpMeshState = (helpMeshState + 1) % flashMeshes.Length;
      if (filter == null) {
        filter = GetComponent<MeshFilter>();
      }
      filter.sharedMesh = flashMeshes[helpMeshState];
      this.transform.LookAt(CamEffects.currentCamera.transform);
      if (MissionManager.currentMission != null) {
        helpMeshState = -1;
        filter.sharedMesh = null;
      }
    }
    else {
      if (MissionManager.currentMission == null) {
        helpMeshState = 0;
      }
    }
  }
}
