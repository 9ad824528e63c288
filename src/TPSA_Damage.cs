using UnityEngine;

/// <summary>
/// The argument that TPSA_PhysicsFireObject sends up as ReceiveDamage.
/// </summary>
public class TPSA_Damage
{
	public float Damage;
	public float Power;
	public RaycastHit hit;
	public Collider collider;
	public Ray ray;
}
