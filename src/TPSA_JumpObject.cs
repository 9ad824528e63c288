using UnityEngine;

public class TPSA_JumpObject : MonoBehaviour
{
	/// <summary>
	/// Scene's animator has a parameter named after each value used: JumpOver, StepUp and JumpWall.
	/// </summary>
	public TPSA_Jump.Type JumpType;
}
