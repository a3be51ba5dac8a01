using UnityEngine;

/// <summary>
/// Planar shadow of an object, projected from a light onto the ground plane.
/// </summary>
public class PlaneShadow : MonoBehaviour
{
	public Camera cam;
	public Light theLight;
	public Transform plane;
	public Renderer objToProjectRenderer;
}
