public class TPSA_FireType
{
	public enum Type
	{
		Raycast,
		Physics,
		/// <summary>
		/// Scene fires weapons of this type from the hand, not the muzzle.
		/// </summary>
		Trajectory
	}
}
