using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Third-person orbit camera: the mouse turns AimX (yaw) and a clamped pitch, the camera stays
/// behind LookAt, and AimTarget is put where the centre of the view meets the world.
/// </summary>
public class TPSA_PlayerCamera : MonoBehaviour
{
	public GameObject MCamera;
	public Camera CameraObject;
	public Transform LookAt;
	public Transform AimTarget;
	// The player's body, whose yaw AimX takes back when free rotation ends.
	public Transform Player;

	public bool CanControll = true;
	public bool IsAimed;
	public bool IsCrouched;
	[HideInInspector] public bool mobileControls;

	public float AimX;
	public float AimY;
	public float Sensitivity = 1;
	public float MinPitch = -40;
	public float MaxPitch = 60;

	public float Distance = 3.5f;
	public float AimDistance = 1.5f;
	public float CrouchDrop = 0.6f;
	public float AimRange = 800;

	void Update()
	{
		if (!CanControll)
		{
			return;
		}

		if (mobileControls)
		{
			AimX += CrossPlatformInputManager.GetAxis("Mouse X") * Sensitivity;
			AimY -= CrossPlatformInputManager.GetAxis("Mouse Y") * Sensitivity;
		}
		else
		{
			AimX += Input.GetAxis("Mouse X") * Sensitivity;
			AimY -= Input.GetAxis("Mouse Y") * Sensitivity;
		}
		AimY = Mathf.Clamp(AimY, MinPitch, MaxPitch);
	}

	void LateUpdate()
	{
		Quaternion orbit = Quaternion.Euler(AimY, AimX, 0);
		Vector3 pivot = LookAt.position;
		if (IsCrouched)
		{
			pivot -= Vector3.up * CrouchDrop;
		}

		MCamera.transform.rotation = orbit;
		MCamera.transform.position = pivot - orbit * Vector3.forward * (IsAimed ? AimDistance : Distance);

		RaycastHit hit;
		Ray ray = CameraObject.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		if (Physics.Raycast(ray, out hit, AimRange))
		{
			AimTarget.position = hit.point;
		}
		else
		{
			AimTarget.position = ray.GetPoint(AimRange);
		}
	}

	/// <summary>
	/// While free, the body keeps its own facing as the camera turns. On leaving, AimX is taken
	/// from the body so the body does not snap to the camera.
	/// </summary>
	public void SetFreeRotation(bool free)
	{
		if (!free)
		{
			AimX = Player.eulerAngles.y;
		}
	}
}
