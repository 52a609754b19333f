using UnityEngine;

/// <summary>
/// Drops the spawn point onto the first collider below it at Awake; if nothing is below, the
/// position stays as placed.
/// </summary>
public class PlayerSpawn : MonoBehaviour
{
    
    public Vector3 SpawnOffset;

    void Awake()
    {
        RaycastHit newHit;

        // find a floor
        if (Physics.Raycast(transform.position, Vector3.down, out newHit))
        {
            // set position at that floor
            transform.position = newHit.point;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
