/*
 * Twists the meshes of several objects about a root transform's forward axis, turning each vertex
 * in proportion to its local X position across the mesh width. OnEnable records each object's
 * original vertices and gives it its own mesh; Update reapplies the twist only when twistValue
 * changes, always from those originals so twists don't accumulate.
 */
using UnityEngine;

public class TrailTwist : MonoBehaviour {

	public GameObject []twistObjects;
	
	Vector3 [][]origVertPos;
	Vector3 [][]newVertPos;
	
	public Transform rootTransform;
	public MeshFilter []newMeshes;
	
	public float twistValue;
	float lastTwistVal;
	
	void OnEnable() {
		origVertPos = new Vector3[twistObjects.Length][];
		newVertPos = new Vector3[twistObjects.Length][];

		newMeshes = new MeshFilter[twistObjects.Length];
		for (int i = 0; i < twistObjects.Length; ++i) {
			MeshFilter filter = twistObjects[i].GetComponent<MeshFilter>();
			if (filter != null) {
				newMeshes[i] = filter;
				Mesh mesh = filter.sharedMesh;
				
				Vector3 []vertPositions = mesh.vertices;
				origVertPos[i] = new Vector3[vertPositions.Length];
				newVertPos[i] = new Vector3[vertPositions.Length];
				
				for (int j = 0; j < vertPositions.Length; ++j) {
					origVertPos[i][j] = vertPositions[j];
				}
				
				// Set the mesh verts
				filter.mesh.vertices = origVertPos[i];
			}
		}
	}
    
    private void Update()
    {
        // lastTwistVal starts at 0, so a twistValue of 0 applies nothing.
        if (twistValue != lastTwistVal && rootTransform)
        {
			lastTwistVal = twistValue;
            this.SetTwist(twistValue);
        }
    }
	
	void SetTwist(float twistVal) {
		for (int i = 0; i < twistObjects.Length; ++i) {
			if (origVertPos[i] == null) {
				Debug.Log("Couldn't find origVertPos for TrailTwist.origVertPos " + i);
				continue;
			}

			MeshFilter newMesh = newMeshes[i];
			Transform t = twistObjects[i].transform;
			float width = newMesh.mesh.bounds.extents.x * 2;
			for (int  j = 0; j < origVertPos[i].Length; ++j) {
				
				Vector3 vPos = origVertPos[i][j];
				
				// Weight is X over the full width: width 4 and x = 1 give 0.25, so a twist of 40
				// turns that vertex 10 degrees, and the opposite side turns the other way.
				float weight = (vPos.x) / width;
				
				// The vertex goes from object space into root space, rotates about root Z, and
				// returns to object space.
				Vector3 vertWorldPos = rootTransform.InverseTransformPoint(t.TransformPoint(vPos));
				Quaternion rot = Quaternion.AngleAxis(twistVal * weight, Vector3.forward);
				newVertPos[i][j] = rot * vertWorldPos;
				newVertPos[i][j] = t.InverseTransformPoint(rootTransform.TransformPoint(newVertPos[i][j]));
				
			}
			newMesh.mesh.vertices = newVertPos[i];
		}
	}
}
