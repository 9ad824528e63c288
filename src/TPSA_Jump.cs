public class TPSA_Jump
{
	// The names are the animator's parameters.
	public enum Type
	{
		JumpOver,
		StepUp,
		JumpWall
	}
}
