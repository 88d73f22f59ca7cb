using UnityEngine;

/// <summary>
/// Forces the main camera to a 9:16 aspect ratio.
/// </summary>
public class AspectRatioCamera : MonoBehaviour
{
    void Start()
    {
        // Set aspect of camera
        Camera.main.aspect = 9f / 16;
    }
}
