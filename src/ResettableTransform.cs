/*
 * Records an object's local position and rotation when it starts, and puts them back on request.
 */
using UnityEngine;

public class ResettableTransform : MonoBehaviour
{
    [SerializeField]
    Vector3 startPos;

    [SerializeField]
    Quaternion startRot;

    void Start()
    {
        startPos = transform.localPosition;
        startRot = transform.localRotation;
    }

    void Update()
    {

    }

    public void ResetTransform()
    {
        transform.localPosition = startPos;
        transform.localRotation = startRot;
        // The rigidbody's speeds are zeroed as well, so a reset object does not keep moving from
        // its old velocity.
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }
}
