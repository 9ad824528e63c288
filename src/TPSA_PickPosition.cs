public class TPSA_PickPosition
{
	/// <summary>
	/// Scene's animator has one parameter per value: PickDown, PickMiddle and PickUp.
	/// </summary>
	public enum Position
	{
		Down,
		Middle,
		Up
	}
}
