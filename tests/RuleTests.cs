/*
 * Pins down the rules under the JobTests features, each test on one Scene: slot cycling and
 * skipping, bullet box limits, the heal cap, fire rate, damage sides and death, the grenade arc,
 * vault and cover conditions, the minimum aim distance and IK that does not drift. Some tests call
 * the player and weapon methods directly or add blocks and move objects to reach a branch that
 * play alone does not.
 */
using UnityEngine;
using Xunit;

// The rules and branches that the jobs rest on, related cases together.
public class RuleTests
{
	static Scene Landed()
	{
		return JobTests.Landed();
	}

	/// <summary>
	/// Builds a plain obstacle: a BoxCollider at the given position, scaled by size.
	/// </summary>
	static GameObject Block(Vector3 position, Vector3 size)
	{
		GameObject go = new GameObject("Block");
		go.transform.position = position;
		go.transform.localScale = size;
		go.AddComponent<BoxCollider>();
		return go;
	}

	[Fact]
	public void WeaponCycling()
	{
		Scene s = Landed();
		s.Play("Alpha2");
		Assert.Equal(6, s.Weapons.GetCurrentWeaponIndex());
		s.Play("");
		s.Play("Alpha2");
		// Alpha2 past slot 6 leaves no weapon selected and WeaponId 0; the next step wraps round
		// to slot 4.
		Assert.Null(s.Weapons.CurrentSelectedWeapon);
		Assert.Equal(0, s.Player.WeaponId);
		s.Play("");
		Assert.Equal(4, s.Weapons.GetCurrentWeaponIndex());
		s.Weapons.Weapons[3].HasWeapon = false;
		s.Play("Alpha1");
		// With slot 3 not owned, Alpha1 from 4 skips it to 2 and shows that weapon.
		Assert.Equal(2, s.Weapons.GetCurrentWeaponIndex());
		Assert.True(s.Weapons.Weapons[2].WeaponGM.activeSelf);
	}

	[Fact]
	public void BulletBoxesGoToTheirTypeUpToEachMaximum()
	{
		Scene s = Landed();
		TPSA_WeaponConfig[] w = s.Weapons.Weapons;
		w[4].BulletBoxMax = 2;
		s.Weapons.PickBulletBox(2, TPSA_BulletType.Type.Bullet);
		// Each Bullet slot gains up to 2 boxes, but slot 4 stops at its lowered maximum of 2;
		// slots of another type keep their counts.
		Assert.Equal(new[] { 3, 3, 1, 3, 2, 3, 1 }, System.Array.ConvertAll(w, c => c.BulletBoxCount));
	}

	[Fact]
	public void Healing()
	{
		Scene s = Landed();
		s.Play("G");
		s.Play("80");
		// At full health G uses no bandage, so there are still 2.
		Assert.Equal(2, s.Player.Bandages);
		s.Player.Health = 80;
		s.Play("G");
		s.Play("80");
		// 80 plus 50 is capped at 100, and one bandage is spent.
		Assert.Equal(100, s.Player.Health);
		Assert.Equal(1, s.Player.Bandages);
		s.Player.Bandages = 0;
		s.Player.Health = 30;
		s.Play("G");
		s.Play("80");
		// With no bandage left, G heals nothing and health stays 30.
		Assert.Equal(30, s.Player.Health);
	}

	[Fact]
	public void FireRateAndAWallHitKeepsTheTimeScale()
	{
		Scene s = Landed();
		s.Play("Mouse_X=180");
		s.Play("5 Fire2");
		s.Play("Fire2 Fire1");
		Assert.Equal(29, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
		s.Play("3 Fire2 Fire1");
		// Three steps after the first shot is too soon for another; four steps allow it, leaving
		// 28.
		Assert.Equal(29, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
		s.Play("4 Fire2 Fire1");
		Assert.Equal(28, s.Weapons.CurrentSelectedWeapon.BulletsLeft);
		// The shot hit a wall, not the target, so time is not slowed.
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void Damage()
	{
		Scene s = Landed();
		s.Play("Shot=30");
		Assert.Equal(1, s.PAnimator.GetInteger("HitSide"));
		s.Play("Shot=30");
		// A second shot during the hit reaction is ignored: health is 70, not 40.
		Assert.Equal(70, s.Player.Health);
		s.Play("40");
		s.Play("Mouse_X=180");
		s.Play("Shot=30");
		// Turned 180, the hit comes from behind and the side is -1; health falls to 40.
		Assert.Equal(-1, s.PAnimator.GetInteger("HitSide"));
		s.Play("40");
		s.Play("Shot=50");
		Assert.True(s.Player.IsDead);
		s.Player.ReceiveDamage(new TPSA_Damage { Damage = 10 });
		// 40 minus 50 is -10 and the player dies; a dead player ignores further damage, so health
		// stays -10.
		Assert.Equal(-10, s.Player.Health);
	}

	[Fact]
	public void GrenadeArcPassesThroughTheTargetWhateverTheCameraFaces()
	{
		Scene s = Landed();
		s.Play("Alpha1");
		s.Play("");
		s.Play("Alpha1");
		foreach (string turn in new[] { "", "Mouse_X=-120" })
		{
			s.Play("5 Fire2 " + turn);
			s.Play("5 Fire2");
			Vector3 v = s.Player.GetStartingVelocity();
			Vector3 target = s.PlayerCamera.AimTarget.position + new Vector3(0, 1.8f, 0);
			float t = 0.02f, n = 0.75f * 50;
			// A 0.75 s flight at 50 steps of 0.02 s gives n = 37.5; each step adds velocity before
			// moving, so the drop is g t² n(n+1)/2, and the arc must end within 0.01 of the target
			// raised 1.8.
			Vector3 reached = s.PlayerCamera.LookAt.position + v * t * n + new Vector3(0, -9.8f, 0) * t * t * (n * n + n) / 2;
			Assert.True(Vector3.Distance(target, reached) < 0.01f, reached + " " + target);
		}
	}

	[Fact]
	public void VaultNeedsTheRightObstacle()
	{
		Scene s = Landed();
		// The pickups are moved away so E can only mean a vault.
		s.WeaponPickup.transform.position = s.BoxPickup.transform.position = new Vector3(20, 0, 0);
		// A roof over the obstacle stops the vault; so does removing its TPSA_JumpObject.
		GameObject roof = Block(new Vector3(0, 2, 0.9f), new Vector3(2, 0.5f, 0.6f));
		s.Play("E");
		s.Play("");
		Assert.Equal("-", s.Tag(0));
		Object.Destroy(roof);
		Object.Destroy(s.JumpOver.GetComponent<TPSA_JumpObject>());
		s.Play("");
		s.Play("E");
		s.Play("");
		Assert.Equal("-", s.Tag(0));
		// With this block set 3 up, facing yaw 90 gives no vault; turning a further 90 faces the
		// step, which still works.
		Block(new Vector3(0.6f, 3, 0), new Vector3(0.3f, 1, 1));
		s.Play("Mouse_X=90");
		s.Play("E");
		s.Play("");
		Assert.Equal("-", s.Tag(0));
		s.Play("Mouse_X=90");
		s.Play("E");
		s.Play("20");
		Assert.Equal("Jump", s.Tag(0));
		Assert.InRange(s.Player.transform.position.y, 0.2f, 0.4f);
	}

	[Fact]
	public void CoverEdges()
	{
		Scene s = Landed();
		s.Play("Mouse_X=90");
		s.Play("X");
		s.Play("40");
		s.Play("S");
		Assert.True(s.Player.IsInCover);
		// Moving the wall leaves cover side -1; stretching it to 10 along z leaves 0, and S then
		// leaves cover.
		s.CoverWall.transform.position = new Vector3(0.6f, 1.25f, -1.2f);
		s.Play("");
		Assert.Equal(-1, s.PAnimator.GetInteger("CoverSide"));
		s.CoverWall.GetComponent<BoxCollider>().size = new Vector3(0.3f, 2.5f, 10);
		s.Play("");
		Assert.Equal(0, s.PAnimator.GetInteger("CoverSide"));
		s.Play("S");
		Assert.False(s.Player.IsInCover);
	}

	[Fact]
	public void TooCloseOnlyForATaggedObjectNearerThanTheMinimum()
	{
		Scene s = Landed();
		s.Play("5 Fire2");
		Assert.False(s.Weapons.ReachMinimumDistance);
		s.Target.transform.position = new Vector3(0, 1.5f, 3);
		s.Play("Fire2");
		Assert.True(s.Weapons.ReachMinimumDistance);
		// The target moved to z 3 counts as too close only while tagged; untagged at the same
		// distance it does not.
		s.Target.tag = "Untagged";
		s.Play("Fire2");
		Assert.False(s.Weapons.ReachMinimumDistance);
	}

	[Fact]
	public void AimAndLeftArmFollowTheirTargetsWithoutBuildingUp()
	{
		Scene s = Landed();
		s.Play("5 Fire2");
		Transform spine = s.Player.AimController.Spine;
		Vector3 aimed = spine.forward;
		// A dot above 0.9999 means the spine aims within about 0.8 degrees of the target.
		Assert.True(Vector3.Dot(aimed, (s.PlayerCamera.AimTarget.position - spine.position).normalized) > 0.9999f);
		s.Play("20 Fire2");
		// Twenty more aimed steps give exactly the same forward, so the aim does not add up frame
		// to frame.
		Assert.Equal(aimed, spine.forward);
		Assert.True(Vector3.Distance(s.Player.IKArmSolver.Hand.position, s.Player.IKArmSolver.Target.position) < 0.01f);
		s.Play("");
		// Once aiming stops, the spine faces the player's forward again.
		Assert.Equal(s.Player.transform.forward, spine.forward);
	}
}
