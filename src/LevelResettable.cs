using UnityEngine;

/// <summary>
/// Marker component. RestartGame toggles every object carrying it, as it does for the
/// LevelResettable tag.
/// </summary>
public class LevelResettable : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
