public class TPSA_BulletType
{
	public enum Type
	{
		/// <summary>
		/// A weapon with no ammunition, as Scene's Axe with magazine 0.
		/// </summary>
		NoBullet,
		Bullet,
		Grenade
	}
}
