/*
 * Switches the menu ragdoll's face. Each public setter passes one of three serialized face objects
 * to SetExpression, which activates that face and deactivates the other two.
 */
using UnityEngine;

/// <summary>
/// The menu's ragdoll; each expression shows its face and hides the others.
/// </summary>
public class RagdollMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject Face_Scared;
    [SerializeField]
    private GameObject Face_WTF;
    [SerializeField]
    private GameObject Face_CheeseGrin;

    public void SetExpression_Scared()
    {
        SetExpression(Face_Scared);
    }

    public void SetExpression_WTF()
    {
        SetExpression(Face_WTF);
    }

    public void SetExpression_CheeseGrin()
    {
        SetExpression(Face_CheeseGrin);
    }

    /// <summary>
    /// Any other object leaves all three faces inactive.
    /// </summary>
    void SetExpression(GameObject face)
    {
        Face_Scared.SetActive(face == Face_Scared);
        Face_WTF.SetActive(face == Face_WTF);
        Face_CheeseGrin.SetActive(face == Face_CheeseGrin);
    }
}
