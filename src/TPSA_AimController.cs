using UnityEngine;

/// <summary>
/// While Active, turns the upper body toward the camera's aim target and the right hand by
/// RightHandRotationAdjust. Each frame starts again from the rest pose, so nothing builds up.
/// </summary>
public class TPSA_AimController : MonoBehaviour
{
	public bool Active;
	public Transform Character;
	public TPSA_PlayerCamera PCamera;
	public Transform Spine;
	public Transform RightHand;
	public Vector3 RightHandRotationAdjust;

	private Quaternion spineRest;
	private Quaternion handRest;

	void Awake()
	{
		spineRest = Spine.localRotation;
		handRest = RightHand.localRotation;
	}

	void LateUpdate()
	{
		Spine.localRotation = spineRest;
		RightHand.localRotation = handRest;

		if (!Active)
		{
			return;
		}

		Vector3 toTarget = PCamera.AimTarget.position - Spine.position;
		Spine.rotation = Quaternion.FromToRotation(Character.forward, toTarget) * Spine.rotation;
		RightHand.localRotation = RightHand.localRotation * Quaternion.Euler(RightHandRotationAdjust);
	}
}
