using UnityEngine;

public class TPSA_PickObject : MonoBehaviour
{
	public TPSA_PickPosition.Position PickPosition;
	public TPSA_Object.Type type;
	public int WeaponId;
	public int Quantity;
	public TPSA_BulletType.Type BulletType;

	void OnTriggerEnter(Collider other)
	{
		// Only the other collider's own object is searched, so the controller must sit beside the
		// player's capsule.
		TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
		if (player != null)
		{
			player.CanPickup = true;
			player.SetPickObject(this);
		}
	}

	void OnTriggerExit(Collider other)
	{
		TPSA_PlayerController player = other.GetComponent<TPSA_PlayerController>();
		if (player != null)
		{
			player.CanPickup = false;
		}
	}
}
