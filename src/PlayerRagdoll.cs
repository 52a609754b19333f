using UnityEngine;

/// <summary>
/// The player's separate ragdoll, posed from the body on death. While LockZPosition is set its
/// parts are held on the z = 0 plane each frame, as Player holds the body.
/// </summary>
public class PlayerRagdoll : MonoBehaviour {
	public GameObject Chest;
	public GameObject Head;
	public GameObject Hips;
	public GameObject ArmUpper_L;
	public GameObject ArmUpper_R;
	public GameObject Thigh_L;
	public GameObject Thigh_R;
	public GameObject Shin_L;
	public GameObject Shin_R;

	public Transform CameraTarget;

	public bool LockZPosition;

	private void Update() {
		if (!LockZPosition) {
			return;
		}

		foreach (GameObject part in new[] { Chest, Head, Hips, ArmUpper_L, ArmUpper_R, Thigh_L, Thigh_R, Shin_L, Shin_R }) {
			part.transform.position = new Vector3(part.transform.position.x, part.transform.position.y, 0f);
		}
	}
}
