using UnityEngine;

/// <summary>
/// Marks the root of an optimized world scene loaded additively.
/// </summary>
public class OptimizedScene : MonoBehaviour
{
}
