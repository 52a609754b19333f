using UnityEngine;

/// <summary>
/// Level-editing aid: while enabled it snaps its object's position to a grid. GameManager disables
/// every one at level start.
/// </summary>
public class EditModeSnap : MonoBehaviour
{
    [SerializeField]
    private float GridSize = 0.5f;

    void Update()
    {
        Vector3 pos = transform.position;
        transform.position = new Vector3(Mathf.Round(pos.x / GridSize) * GridSize, Mathf.Round(pos.y / GridSize) * GridSize, Mathf.Round(pos.z / GridSize) * GridSize);
    }
}
