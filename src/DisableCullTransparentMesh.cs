using UnityEngine;

/// <summary>
/// Only checks for a CanvasRenderer and discards the result; nothing is changed.
/// </summary>
public class DisableCullTransparentMesh : MonoBehaviour
{
    void Start()
    {
        // Check if we are on a UI element (CanvasRenderer)
        _ = GetComponent<CanvasRenderer>() != null;
    }
}
