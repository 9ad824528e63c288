using UnityEngine;

[System.Serializable]
public class TPSA_WeaponConfig
{
	public int WeaponId;
	public bool HasWeapon;
	public bool IsSelected;
	public GameObject WeaponGM;
	public Transform Weapon;
	public Transform LeftHandIK;
	public Vector3 RightHandRotationAdjust;

	public TPSA_BulletType.Type BulletType;
	public TPSA_FireType.Type FireType;
	/// <summary>
	/// Scene keeps ShootRange at 800 and sets BulletPerShot only for the Shotgun, to 5.
	/// </summary>
	public int BulletPerShot = 1;
	public float Accuracy;
	public float ShootRange = 800;
	public float ShootTimeout = 0.1f;
	public float Damage;
	public float Power;

	/// <summary>
	/// Scene starts BulletsLeft at MaxBullets, with one bullet box of a maximum of three.
	/// </summary>
	public int BulletsLeft;
	public int MaxBullets;
	public int BulletBoxCount;
	public int BulletBoxMax;

	public bool UseScope;
	public Texture Scope;

	public Transform MuzzleFlashPosition;
	public GameObject MuzzleFlash;
	public GameObject Capsule;
	public Transform CapsulePosition;
	public float CapsuleForce;

	public GameObject PhysicsFireObject;
	public Transform PhysicsFireObjectPosition;

	public AudioClip ShootSound;
	public AudioClip NoBulletsSound;
}
