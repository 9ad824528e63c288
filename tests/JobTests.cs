/*
 * Drives whole features through Scene: each test builds a scene, often through Landed, feeds
 * Scene.Play step strings of input names and axis values such as Mouse_X=30, and reads back the
 * player, weapon, camera and animator state, the Engine.Played audio log and the report string
 * Play returns. Play is called many times on one scene, so each assert sees what every earlier
 * step left. Tests also read static engine state such as Time.timeScale and Engine.Played, so the
 * assembly attribute turns off parallel runs to keep one test's steps from mixing into another's.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of the scripts, played through the example's scene as a player would.
public class JobTests
{
	// A scene whose player has fallen and landed.
	public static Scene Landed(bool mobile = false, int level = 0)
	{
		Scene s = new Scene(mobile, level);
		s.Play("60");
		return s;
	}

	/// <summary>
	/// Counts how often the named clip was logged by AudioSource.Play; a clip played twice gives 2.
	/// </summary>
	public static int Played(string clip)
	{
		return Engine.Played.Count(c => c == clip);
	}

	[Fact]
	public void StartUp()
	{
		Scene s = new Scene(true, 0);
		s.Play("");
		// Slot 4 is the starting weapon, on mobile and on desktop alike.
		Assert.Equal(4, s.Weapons.GetCurrentWeaponIndex());
		Assert.True(s.PlayerCamera.mobileControls && s.Weapons.mobileControls);
		Assert.Equal(Vector3.zero, s.Player.GetStartingVelocity());
		s = new Scene(false, 6);
		s.Play("");
		Assert.Equal(4, s.Weapons.GetCurrentWeaponIndex());
		s.Play("5");
		Assert.Equal(6, s.Weapons.GetCurrentWeaponIndex());
		// Fewer than five entries: the start slot is missing and nothing is drawn.
		s = new Scene(false, 0);
		// The range keeps entries 0 to 3, so slot 4 does not exist.
		s.Weapons.Weapons = s.Weapons.Weapons[..4];
		s.Play("");
		Assert.Null(s.Weapons.CurrentSelectedWeapon);
	}

	[Fact]
	public void MoveAndTurn()
	{
		Scene s = Landed();
		s.Play("Vertical=1 Horizontal=1 Mouse_X=30");
		Assert.Equal(1, s.PAnimator.GetFloat("VerticalSpeed"));
		Assert.True(s.PAnimator.GetFloat("TurnRate") > 0);
		// A Mouse_X of 30 turns the player to yaw 30, checked to two decimals.
		Assert.Equal(30, s.Player.transform.eulerAngles.y, 2);
		s.Play("Vertical=-1 LeftShift");
		Assert.True(s.PAnimator.GetBool("Turn"));
	}

	[Fact]
	public void FallAndLand()
	{
		Scene s = Landed();
		s.Ground.SetActive(false);
		s.Play("5");
		Assert.Equal("Fall", s.Tag(0));
		Assert.True(s.Player.transform.position.y < -0.05f);
		s.Ground.SetActive(true);
		string tags = "";
		// Land may show on only some of these single steps, so every tag is gathered into one
		// string and searched once.
		for (int i = 0; i < 40; i++)
		{
			s.Play("");
			tags += s.Tag(0) + " ";
		}
		Assert.Contains("Land", tags);
		Assert.Equal(0, s.Player.transform.position.y, 2);
	}

	[Fact]
	public void AimCrouchScopeZoom()
	{
		Scene s = Landed();
		s.Play("5 Fire2");
		Assert.True(s.Player.IsAimed);
		// While aimed, the camera sits 1.5 units from LookAt.
		Assert.Equal(1.5f, Vector3.Distance(s.PlayerCamera.MCamera.transform.position, s.PlayerCamera.LookAt.position), 2);
		s.Play("Fire2 C");
		Assert.True(s.Player.IsCrouched);
		s.Play("Fire2 Mouse2");
		string report = s.Play("60 Fire2 Slider=2");
		Assert.Equal(1, Played("ZoomClick"));
		Assert.Contains("drawn=RifleScope", report);
		Assert.InRange(s.PlayerCamera.CameraObject.fieldOfView, 10, 12);
		// ~(1 << 9) is -513: every layer but 9 stays visible while scoped.
		Assert.Equal(~(1 << 9), s.PlayerCamera.CameraObject.cullingMask);
		// A step without Fire2 drops the scope and restores fieldOfView 60 and mask -1, all
		// layers.
		s.Play("");
		Assert.False(s.Weapons.ActivateScope);
		Assert.Equal(60, s.PlayerCamera.CameraObject.fieldOfView);
		Assert.Equal(-1, s.PlayerCamera.CameraObject.cullingMask);
	}

	[Fact]
	public void ShootTheTarget()
	{
		Scene s = Landed();
		s.Play("5 Fire2");
		string report = s.Play("Fire2 Fire1");
		Assert.Equal(29, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
		foreach (string spawn in new[] { "MuzzleFlash", "Shell", "BloodFX", "Bullet" })
		{
			Assert.Contains(spawn + "(Clone)", report);
		}
		// A product of two counts equals 1 only when each is exactly 1, so both sounds played
		// once.
		Assert.Equal(1, Played("RifleShot") * Played("FleshHit"));
		Assert.Equal(20, s.Target.GetComponent<DamageLog>().Received);
		s.Play("Fire2");
		Assert.True(s.Target.GetComponent<Rigidbody>().velocity.z > 0);
		Assert.Equal(0.3f, Time.timeScale);
		// The slow motion scales the physics step too: 0.3 times 0.02 gives 0.006.
		Assert.Equal(0.006f, Time.fixedDeltaTime, 5);
	}

	[Fact]
	public void ReloadAndEmptyClick()
	{
		Scene s = Landed();
		TPSA_WeaponConfig rifle = s.Weapons.CurrentSelectedWeapon;
		rifle.BulletsLeft = 0;
		s.Play("5 Fire2");
		s.Play("Fire2 Fire1");
		// The empty pull reloaded the full 30 and used up the one box.
		Assert.Equal(30, rifle.BulletsLeft);
		Assert.Equal(0, rifle.BulletBoxCount);
		rifle.BulletsLeft = 0;
		s.Play("60 Fire2 Fire1");
		// Two empty pulls give two EmptyClick plays; with no box left the clip stays at 0.
		Assert.Equal(2, Played("EmptyClick"));
		Assert.Equal(0, rifle.BulletsLeft);
	}

	[Fact]
	public void PhysicsFire()
	{
		Scene s = Landed();
		s.Play("Alpha1");
		s.Play("5 Fire2");
		s.Play("Fire2 Fire1");
		TPSA_PhysicsFireObject rocket = Object.FindObjectOfType<TPSA_PhysicsFireObject>();
		float speed = rocket.SelfRigidBody.velocity.z;
		s.Play("Fire2");
		// The rocket gains speed between steps, so its body is pushed after launch.
		Assert.True(rocket.SelfRigidBody.velocity.z > speed);
		s.Play("60 Fire2");
		Assert.Equal(20, s.Target.GetComponent<DamageLog>().Received);
		Assert.True(rocket == null);
	}

	[Fact]
	public void Grenade()
	{
		Scene s = Landed();
		s.Play("Alpha1");
		s.Play("");
		// Alpha1 pressed twice with a plain step between lands on the grenade; Mouse_Y=-5 tilts
		// the throw.
		s.Play("Alpha1 Mouse_Y=-5");
		s.Play("5 Fire2");
		LineRenderer line = s.Player.PredictionLine;
		Assert.True(s.Player.IsHoldingGrenade && line.enabled);
		Assert.InRange(line.positionCount, 2, 179);
		// The predicted arc holds 2 to 179 points and its last one ends at z 11.5.
		Assert.Equal(11.5f, line.GetPosition(line.positionCount - 1).z, 2);
		s.Play("Fire2 Fire1");
		s.Play("60");
		Assert.Equal(20, s.Target.GetComponent<DamageLog>().Received);
	}

	[Fact]
	public void Melee()
	{
		Scene s = Landed();
		// Turning 90 faces the cover wall, which the melee swing then hits for 20.
		s.Play("Mouse_X=90");
		s.Play("Alpha2");
		string report = s.Play("10 Fire1");
		Assert.Equal("Attack", s.Tag(0));
		Assert.Equal(20, s.CoverWall.GetComponent<DamageLog>().Received);
		Assert.Contains("SparksFX(Clone)", report);
	}

	[Fact]
	public void SwitchWeapons()
	{
		Scene s = Landed();
		s.Play("Alpha2");
		Assert.Equal(6, s.Weapons.GetCurrentWeaponIndex());
		Assert.True(s.Weapons.Weapons[6].WeaponGM.activeSelf && !s.Weapons.Weapons[4].WeaponGM.activeSelf);
		s.Play("");
		s.Play("Alpha1");
		Assert.Equal(4, s.Weapons.GetCurrentWeaponIndex());
		Assert.False(s.Weapons.Weapons[6].WeaponGM.activeSelf);
	}

	[Fact]
	public void PickUp()
	{
		Scene s = Landed();
		// Turning -90 faces the weapon pickup; after 60 steps slot 5 owns it and is selected.
		s.Play("Mouse_X=-90");
		s.Play("E");
		s.Play("60");
		Assert.True(s.Weapons.Weapons[5].HasWeapon);
		Assert.Equal(5, s.Weapons.GetCurrentWeaponIndex());
		Assert.True(s.WeaponPickup == null);
		// Out of the bullet box's trigger and back in.
		s.Player.transform.position = new Vector3(0, 2.5f, 0);
		s.Play("");
		Assert.False(s.Player.CanPickup);
		s.Player.transform.position = Vector3.zero;
		s.Play("40");
		s.Play("E");
		s.Play("60");
		Assert.Equal(3, s.Weapons.Weapons[5].BulletBoxCount);
		Assert.True(s.BoxPickup == null);
	}

	[Fact]
	public void Vault()
	{
		Scene s = Landed();
		s.Play("E");
		s.Play("15");
		Assert.Equal("Jump", s.Tag(0));
		// During the vault the collider shrinks to 0.15 high and the player rises above 0.4; after
		// 150 steps it is 1.8 again and back on the ground.
		Assert.Equal(0.15f, s.Player.PCollider.height);
		Assert.True(s.Player.transform.position.y > 0.4f);
		s.Play("150");
		Assert.Equal(1.8f, s.Player.PCollider.height);
		Assert.Equal(0, s.Player.transform.position.y, 2);
		// Met at a slant, the player turns square to the face: the wall at 90, the step at 180.
		foreach (int yaw in new[] { 70, 160 })
		{
			s = Landed();
			s.Play("Mouse_X=" + yaw);
			s.Play("E");
			Assert.Equal(yaw + 20, s.Player.transform.eulerAngles.y, 2);
		}
	}

	[Fact]
	public void Cover()
	{
		Scene s = Landed();
		s.Play("Mouse_X=80");
		s.Play("X");
		Assert.True(s.Player.IsInCover);
		// From yaw 80, taking cover squares the player to the wall, facing world right, yaw 90; a
		// later Mouse_X=1 does not turn it.
		Assert.Equal(Vector3.right, s.Player.transform.forward);
		s.Play("40 Mouse_X=1");
		Assert.Equal(90, s.Player.transform.eulerAngles.y, 2);
		Assert.Equal(1, s.PAnimator.GetInteger("CoverSide"));
		s.Play("Horizontal=1");
		s.Play("Space Horizontal=1");
		Assert.False(s.Player.IsInCover);
		// Space with Horizontal=1 leaves cover by evading to side 1, and yaw stays 90.
		Assert.Equal(1, s.PAnimator.GetInteger("EvadeSide"));
		s.Play("60");
		Assert.Equal(90, s.Player.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void Heal()
	{
		Scene s = Landed();
		s.Play("Shot=60");
		s.Play("40");
		s.Play("G");
		// A bandage adds 50: 100 minus 60 is 40, healed to 90, and the count drops to 1.
		s.Play("80");
		Assert.Equal(90, s.Player.Health);
		Assert.Equal(1, s.Player.Bandages);
	}

	[Fact]
	public void Roll()
	{
		Scene s = Landed();
		s.Play("5 Fire2");
		s.Play("Fire2 Space Horizontal=1");
		Assert.False(s.Player.IsAimed);
		Assert.Equal(1, s.PAnimator.GetInteger("RollSide"));
		Assert.Equal("Roll", s.Tag(0));
	}

	[Fact]
	public void TakeDamageAndDie()
	{
		Scene s = Landed();
		s.Play("Shot=30");
		Assert.Equal(70, s.Player.Health);
		Assert.Equal("Hit", s.Tag(0));
		s.Play("40");
		// The LineRenderer marks the ragdoll prefab, so after death FindObjectOfType finds its
		// clone, whose LeftHand must match the IK hand.
		s.Player.RagDoll.AddComponent<LineRenderer>();
		// 70 minus 80 is -10, which kills the player and hides its object.
		string report = s.Play("Shot=80");
		Assert.True(s.Player.IsDead);
		Assert.False(s.Player.gameObject.activeSelf);
		Assert.False(s.PlayerCamera.CanControll);
		Assert.Contains("RagDoll(Clone)", report);
		Transform hand = Object.FindObjectOfType<LineRenderer>().GetComponentsInChildren<Transform>().First(t => t.name == "LeftHand");
		Assert.Equal(s.Player.IKArmSolver.Hand.position, hand.position);
	}

	[Fact]
	public void TooCloseToAim()
	{
		Scene s = Landed();
		s.Play("Mouse_X=90");
		s.Play("5 Fire2");
		s.Play("5 Fire2 Fire1");
		Assert.True(s.Weapons.ReachMinimumDistance);
		Assert.True(s.PAnimator.GetBool("CantAim"));
		// Too close to the wall the player can't aim, its tag becomes Untagged, and Fire1 spends
		// no bullet.
		Assert.Equal("Untagged", s.Player.tag);
		Assert.Equal(30, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
	}

	[Fact]
	public void MobileButtons()
	{
		Scene s = Landed(true);
		// Alphas of zoom, second zoom and fire buttons: only the first zoom shows before aiming.
		Assert.Equal(new[] { 1f, 0, 0 }, new[] { s.Player.primaryZoomButton.alpha, s.Player.secondaryZoomBtn.alpha, s.Player.fireBtn.alpha });
		s.Play("Zoom");
		s.Play("5");
		Assert.True(s.Player.IsAimed && s.Weapons.ActivateScope && s.MobileZoom.activeSelf);
		Assert.Equal(new[] { 0f, 1, 1 }, new[] { s.Player.primaryZoomButton.alpha, s.Player.secondaryZoomBtn.alpha, s.Player.fireBtn.alpha });
		s.Play("20 Fire");
		Assert.Equal(29, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
		s.Play("NextWeapon");
		s.Play("");
		// After NextWeapon only the fire button shows, and firing swings the axe once.
		Assert.Equal(new[] { 0f, 0, 1 }, new[] { s.Player.primaryZoomButton.alpha, s.Player.secondaryZoomBtn.alpha, s.Player.fireBtn.alpha });
		s.Play("30 Fire");
		Assert.Equal(1, Played("AxeSwing"));
	}
}
