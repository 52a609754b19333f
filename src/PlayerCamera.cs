using UnityEngine;

/// <summary>
/// Follows the target in x and y, keeping its own z; stays where it is while target is null.
/// </summary>
public class PlayerCamera : MonoBehaviour
{
    public Transform target;

    static PlayerCamera _instance;
    public static PlayerCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (PlayerCamera)FindObjectOfType(typeof(PlayerCamera));
            }

            return _instance;
        }
    }

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
        }
    }
}
