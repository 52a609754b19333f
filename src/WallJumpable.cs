using UnityEngine;

/// <summary>
/// Marker component. A jump from on top of it gets the wall-jump assist.
/// </summary>
public class WallJumpable : MonoBehaviour
{
}
