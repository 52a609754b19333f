using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger that keeps the colliders currently touching it; the player's ground check.
/// </summary>
public class CollisionChecker : MonoBehaviour
{
    public List<Collider> CollidingObjects = new List<Collider>();

    public bool Collided
    {
        get { return CollidingObjects.Count > 0; }
    }

    void OnTriggerEnter(Collider col)
    {
        CollidingObjects.Add(col);
    }

    void OnTriggerExit(Collider col)
    {
        CollidingObjects.Remove(col);
    }
}
