using UnityEngine;

/// <summary>
/// While IsActive with a Target, bends the upper arm and forearm so the hand reaches the Target,
/// and gives the hand the Target's rotation. Each frame starts again from the rest pose.
/// </summary>
public class TPSA_IKArmSolver : MonoBehaviour
{
	public bool IsActive;
	public Transform Target;
	public Transform UpperArm;
	public Transform Forearm;
	public Transform Hand;

	private Quaternion upperRest;
	private Quaternion foreRest;
	private Quaternion handRest;

	void Awake()
	{
		upperRest = UpperArm.localRotation;
		foreRest = Forearm.localRotation;
		handRest = Hand.localRotation;
	}

	void LateUpdate()
	{
		UpperArm.localRotation = upperRest;
		Forearm.localRotation = foreRest;
		Hand.localRotation = handRest;

		if (!IsActive || Target == null)
		{
			return;
		}

		Vector3 shoulder = UpperArm.position;
		Vector3 elbow = Forearm.position;
		float upperLength = Vector3.Distance(shoulder, elbow);
		float foreLength = Vector3.Distance(elbow, Hand.position);
		Vector3 toTarget = Target.position - shoulder;
		float reach = Mathf.Clamp(toTarget.magnitude, 0.001f, upperLength + foreLength - 0.001f);

		// The elbow keeps the arm's current bending plane; the law of cosines gives its angle.
		Vector3 bendAxis = Vector3.Cross(elbow - shoulder, Hand.position - elbow);
		if (bendAxis.magnitude < 0.0001f)
		{
			bendAxis = UpperArm.right;
		}
		bendAxis -= toTarget.normalized * Vector3.Dot(bendAxis, toTarget.normalized);
		float cosAngle = (upperLength * upperLength + reach * reach - foreLength * foreLength) / (2 * upperLength * reach);
		float angle = Mathf.Rad2Deg * (float)System.Math.Acos(Mathf.Clamp(cosAngle, -1, 1));
		Vector3 newElbow = shoulder + Quaternion.AngleAxis(-angle, bendAxis) * toTarget.normalized * upperLength;

		UpperArm.rotation = Quaternion.FromToRotation(elbow - shoulder, newElbow - shoulder) * UpperArm.rotation;
		Forearm.rotation = Quaternion.FromToRotation(Hand.position - Forearm.position, Target.position - Forearm.position) * Forearm.rotation;
		Hand.rotation = Target.rotation;
	}
}
