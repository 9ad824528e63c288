public class TPSA_Object
{
	/// <summary>
	/// Scene sets WeaponId on Weapon pickups, and Quantity and BulletType on BulletBox ones.
	/// </summary>
	public enum Type
	{
		Weapon,
		BulletBox
	}
}
