using UnityEngine;

public class TPSA_PhysicsFireObject : MonoBehaviour
{
	public Rigidbody SelfRigidBody;
	public TPSA_Damage DamageInformation;

	private bool exploded = false;

	void OnCollisionEnter(Collision collision)
	{
		// Only the first contact deals damage. Destroy is deferred, so more contacts can arrive
		// before the object goes.
		if (exploded)
		{
			return;
		}
		exploded = true;

		collision.collider.SendMessageUpwards("ReceiveDamage", DamageInformation, SendMessageOptions.DontRequireReceiver);
		Destroy(gameObject);
	}
}
