// The start: builds what a Unity scene and its inspector would hold, and plays the host's part
// (the frame loop and the input) on the engine stand-in in stubs/.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
	/// <summary>
	/// Player.WalkableLayer is built from this as 1 &lt;&lt; 8 = 256, so of the scene's boxes only
	/// Ground counts as walkable.
	/// </summary>
	public const int GroundLayer = 8;
	// What the game's animator controller holds: parameter, layer, state tag, length in seconds.
	static readonly (string, int, string, float)[] States =
	{
		("GetHit", 0, "Hit", 0.5f), ("Fall", 0, "Fall", 0.5f), ("Land", 0, "Land", 0.3f), ("Roll", 0, "Roll", 0.8f),
		("JumpOver", 0, "Jump", 3f), ("StepUp", 0, "Jump", 3f), ("JumpWall", 0, "Jump", 3f),
		("PickDown", 0, "PickObject", 1f), ("PickMiddle", 0, "PickObject", 1f), ("PickUp", 0, "PickObject", 1f),
		("StartCover", 0, "StartCover", 0.3f), ("InCover", 0, "Cover", 1f), ("Attack", 0, "Attack", 0.6f), ("Heal", 2, "Heal", 1.5f)
	};

	public TPSA_PlayerController Player;
	public TPSA_WeaponController Weapons;
	public TPSA_PlayerCamera PlayerCamera;
	public Animator PAnimator;
	public Slider ZoomSlider;
	public GameObject MobileZoom, Ground, CoverWall, Target, JumpOver, WeaponPickup, BoxPickup;
	public bool Mobile;
	HashSet<string> buttons = new HashSet<string>();
	bool swung;

	public Scene(bool mobile, int level)
	{
		Engine.Reset();
		// A fixed seed, so random draws such as the ricochet clip come out the same on every run.
		UnityEngine.Random.InitState(1);
		Mobile = mobile;
		new GameObject("GameManager").AddComponent<GameManager>().CurrentLevel = level;

		TPSA_Sounds sounds = new GameObject("Sounds").AddComponent<TPSA_Sounds>();
		sounds.FxAudios = new[] { Clip("Ricochet", 0.5f) };
		sounds.HitTags = new[] { "Enemy", "Wall" };
		sounds.HitAudios = new[] { Clip("FleshHit", 0.3f), Clip("MetalHit", 0.3f) };
		TPSA_HitParticle particles = new GameObject("HitParticles").AddComponent<TPSA_HitParticle>();
		// This is the sounds' own array, not a copy, so editing the tags of either object changes
		// both.
		particles.HitTags = sounds.HitTags;
		particles.Particles = new[] { Prefab("BloodFX"), Prefab("SparksFX") };

		Ground = Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), "Untagged");
		Ground.layer = GroundLayer;
		// East of the spawn: a wall for cover, with an edge on its south side, low enough to climb.
		CoverWall = Box("CoverWall", new Vector3(0.6f, 1.25f, 1.2f), new Vector3(0.3f, 2.5f, 3.6f), "Wall");
		CoverWall.AddComponent<TPSA_JumpObject>().JumpType = TPSA_Jump.Type.JumpWall;
		// Its mesh is unscaled and its collider sized, so the JumpWall keeps the body's height.
		CoverWall.transform.localScale = Vector3.one;
		CoverWall.GetComponent<BoxCollider>().size = new Vector3(0.3f, 2.5f, 3.6f);
		Box("FarWall", new Vector3(0, 2, -15), new Vector3(10, 4, 1), "Wall");
		Target = Box("Body", new Vector3(0, 1.5f, 12), new Vector3(1, 3, 1), "Enemy");
		Target.AddComponent<Rigidbody>().mass = 50;
		Target.AddComponent<DamageLog>();
		CoverWall.AddComponent<DamageLog>();
		JumpOver = Obstacle(TPSA_Jump.Type.JumpOver, new Vector3(0, 0.5f, 0.9f), new Vector3(2, 1, 0.6f));
		Obstacle(TPSA_Jump.Type.StepUp, new Vector3(0, 0.3f, -0.8f), new Vector3(2, 0.6f, 0.6f));
		// The player falls onto both pickups; the bullet box's trigger is a slab at chest height.
		WeaponPickup = Pickup("WeaponPickup", TPSA_Object.Type.Weapon, new Vector3(0, 0.5f, 0), new Vector3(1.2f, 1, 1.2f));
		// Id 6 is the SMG, the only weapon the player starts without.
		WeaponPickup.GetComponent<TPSA_PickObject>().WeaponId = 6;
		BoxPickup = Pickup("BulletBoxPickup", TPSA_Object.Type.BulletBox, new Vector3(0, 1.8f, 0), new Vector3(1.2f, 0.4f, 1.2f));
		BoxPickup.GetComponent<TPSA_PickObject>().Quantity = 2;
		BoxPickup.GetComponent<TPSA_PickObject>().BulletType = TPSA_BulletType.Type.Bullet;

		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		Camera cam = cameraObject.AddComponent<Camera>();
		PlayerCamera = cameraObject.AddComponent<TPSA_PlayerCamera>();
		PlayerCamera.MCamera = cameraObject;
		PlayerCamera.CameraObject = cam;
		PlayerCamera.AimTarget = new GameObject("AimTarget").transform;

		BuildPlayer(cam);
	}

	void BuildPlayer(Camera cam)
	{
		GameObject go = new GameObject("Player");
		// The player is on the Ignore Raycast layer, so Physics.Raycast passes through its own
		// colliders.
		go.layer = Physics.IgnoreRaycastLayer;
		// With center 0.9 and height 1.8, the capsule starts at y 3.0 to 4.8. That is above the
		// bullet box's slab at 1.6 to 2.0 and the weapon box at 0 to 1.
		go.transform.position = new Vector3(0, 3, 0);
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.useGravity = false;
		CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
		capsule.center = new Vector3(0, 0.9f, 0);
		capsule.height = 1.8f;
		capsule.radius = 0.3f;
		PAnimator = go.AddComponent<Animator>();
		foreach ((string, int, string, float) s in States)
		{
			PAnimator.AddState(s.Item1, s.Item2, s.Item3, s.Item4);
		}
		Player = go.AddComponent<TPSA_PlayerController>();
		Weapons = go.AddComponent<TPSA_WeaponController>();
		TPSA_AimController aim = go.AddComponent<TPSA_AimController>();
		TPSA_IKArmSolver ik = go.AddComponent<TPSA_IKArmSolver>();

		Transform hips = Child("Hips", go.transform, new Vector3(0, 1, 0));
		Transform spine = Child("Spine", hips, new Vector3(0, 0.3f, 0));
		Child("Head", spine, new Vector3(0, 0.5f, 0));
		Transform rightHand = Child("RightHand", Child("RightUpperArm", spine, new Vector3(0.2f, 0.3f, 0)), new Vector3(0, -0.1f, 0.5f));
		ik.UpperArm = Child("LeftUpperArm", spine, new Vector3(-0.2f, 0.3f, 0));
		ik.Forearm = Child("LeftForearm", ik.UpperArm, new Vector3(0, -0.3f, 0));
		ik.Hand = Child("LeftHand", ik.Forearm, new Vector3(0, -0.25f, 0));
		aim.Character = go.transform;
		aim.PCamera = PlayerCamera;
		aim.Spine = spine;
		aim.RightHand = rightHand;

		GameObject ragdoll = new GameObject("RagDoll");
		// Skip(1) drops the Player's own Transform, which comes first. Only bones made so far are
		// copied, so LookAt, the prediction line, the emitter and the weapon models stay out of
		// the ragdoll.
		foreach (Transform bone in go.GetComponentsInChildren<Transform>().Skip(1))
		{
			new GameObject(bone.name).transform.parent = ragdoll.transform;
		}
		Engine.MakePrefab(ragdoll);

		PlayerCamera.LookAt = Child("LookAt", go.transform, new Vector3(0, 2, 0));
		PlayerCamera.Player = go.transform;
		Player.PCollider = capsule;
		Player.PCamera = PlayerCamera;
		Player.PAnimator = PAnimator;
		Player.PWController = Weapons;
		Player.IKArmSolver = ik;
		Player.RagDoll = ragdoll;
		Player.WalkableLayer = 1 << GroundLayer;
		Player.PredictionLine = Child("PredictionLine", go.transform, Vector3.zero).gameObject.AddComponent<LineRenderer>();
		Player.primaryZoomButton = new GameObject("ZoomButton").AddComponent<CanvasGroup>();
		Player.secondaryZoomBtn = new GameObject("ZoomButton1").AddComponent<CanvasGroup>();
		Player.fireBtn = new GameObject("FireButton").AddComponent<CanvasGroup>();
		Player.axe = go.AddComponent<AudioSource>();
		Player.axe.clip = Clip("AxeSwing", 0.4f);
		// mobileControls follows the constructor's flag. A mask of -1 takes every layer.
		Inspect(Player, "mobileControls", Mobile);
		Inspect(Player, "defaultMask", (LayerMask)(-1));

		Weapons.PController = Player;
		Weapons.Crosshair = new Texture { name = "Crosshair" };
		Weapons.ScopeTexture = new Texture { name = "Scope" };
		Weapons.zoomSound = new GameObject("ZoomSound").AddComponent<AudioSource>();
		Weapons.zoomSound.clip = Clip("ZoomClick", 0.1f);
		ZoomSlider = new GameObject("ZoomSlider").AddComponent<Slider>();
		Weapons.zoomSlider = ZoomSlider;
		Weapons.bullet = Prefab("Bullet");
		Weapons.bulletEmitter = Child("BulletEmitter", rightHand, new Vector3(0, 0, 0.3f));
		Inspect(Weapons, "fOVPoints", new float[] { 30, 20, 10, 5 });
		// Every layer but 9.
		Inspect(Weapons, "ignoreSniperBody", (LayerMask)~(1 << 9));
		Inspect(Weapons, "defaultMask", (LayerMask)(-1));
		MobileZoom = new GameObject("MobileZoom");
		Inspect(Weapons, "mobileZoomObj", MobileZoom);

		// Both are sized, so Prefab gives them a TPSA_PhysicsFireObject.
		GameObject grenade = Prefab("Grenade", 0.2f);
		GameObject rocket = Prefab("Rocket", 0.2f);
		// Ordered by id, so Weapons[i] has WeaponId i + 1. The index-based settings below rely on
		// this order.
		Weapons.Weapons = new[]
		{
			Weapon("Pistol", 1, true, TPSA_BulletType.Type.Bullet, TPSA_FireType.Type.Raycast, 12, rightHand),
			Weapon("Shotgun", 2, true, TPSA_BulletType.Type.Bullet, TPSA_FireType.Type.Raycast, 6, rightHand),
			Weapon("GrenadeHand", 3, true, TPSA_BulletType.Type.Grenade, TPSA_FireType.Type.Trajectory, 3, PlayerCamera.LookAt),
			Weapon("Launcher", 4, true, TPSA_BulletType.Type.Bullet, TPSA_FireType.Type.Physics, 4, rightHand),
			Weapon("Rifle", 5, true, TPSA_BulletType.Type.Bullet, TPSA_FireType.Type.Raycast, 30, rightHand),
			Weapon("SMG", 6, false, TPSA_BulletType.Type.Bullet, TPSA_FireType.Type.Raycast, 25, rightHand),
			Weapon("Axe", 7, true, TPSA_BulletType.Type.NoBullet, TPSA_FireType.Type.Raycast, 0, rightHand)
		};
		Weapons.Weapons[1].BulletPerShot = 5;
		Weapons.Weapons[2].PhysicsFireObject = grenade;
		Weapons.Weapons[3].PhysicsFireObject = rocket;
		// Only the Rifle has a scope, and it fires with Accuracy 0 instead of the shared 0.01.
		Weapons.Weapons[4].UseScope = true;
		Weapons.Weapons[4].Accuracy = 0;
		Weapons.Weapons[4].Scope = new Texture { name = "RifleScope" };
	}

	/// <summary>
	/// Builds one weapon with shared defaults. The model and its IK and muzzle points are children
	/// of hand, so they move with it.
	/// </summary>
	TPSA_WeaponConfig Weapon(string name, int id, bool owned, TPSA_BulletType.Type bullets, TPSA_FireType.Type fire, int magazine, Transform hand)
	{
		GameObject model = Child(name, hand, Vector3.zero).gameObject;
		TPSA_WeaponConfig w = new TPSA_WeaponConfig();
		w.WeaponId = id;
		w.HasWeapon = owned;
		w.WeaponGM = model;
		w.Weapon = model.transform;
		w.LeftHandIK = Child(name + "LeftHandIK", model.transform, new Vector3(-0.1f, 0, -0.1f));
		w.MuzzleFlashPosition = Child(name + "Muzzle", model.transform, new Vector3(0, 0, 0.4f));
		// Trajectory weapons launch from the hand itself (PlayerCamera.LookAt for the grenade);
		// the rest launch from the muzzle point.
		w.PhysicsFireObjectPosition = fire == TPSA_FireType.Type.Trajectory ? hand : w.MuzzleFlashPosition;
		w.RightHandRotationAdjust = new Vector3(0, 0, 5);
		w.BulletType = bullets;
		w.FireType = fire;
		w.Accuracy = 0.01f;
		// 0.1 s between raycast shots, 0.5 s between thrown or launched ones.
		w.ShootTimeout = fire == TPSA_FireType.Type.Raycast ? 0.1f : 0.5f;
		w.Damage = 20;
		w.Power = 300;
		w.BulletsLeft = w.MaxBullets = magazine;
		w.BulletBoxCount = 1;
		w.BulletBoxMax = 3;
		// Each call makes its own MuzzleFlash and Shell prefabs, so the seven weapons give seven
		// of each.
		w.MuzzleFlash = Prefab("MuzzleFlash");
		w.Capsule = Prefab("Shell", 0.05f);
		w.CapsuleForce = 50;
		w.ShootSound = Clip(name + "Shot", 0.3f);
		w.NoBulletsSound = Clip("EmptyClick", 0.2f);
		return w;
	}

	// A blank prefab; with a size it is a small body with a Rigidbody and a box collider, and a
	// projectile when its name says so.
	static GameObject Prefab(string name, float size = 0)
	{
		GameObject go = new GameObject(name);
		if (size > 0)
		{
			go.transform.localScale = new Vector3(size, size, size);
			go.AddComponent<BoxCollider>().isTrigger = true;
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.isKinematic = true;
			// Shell is the only sized prefab that ends up a solid, non-kinematic body. Every other
			// one stays a kinematic trigger with a projectile script.
			if (name != "Shell")
			{
				TPSA_PhysicsFireObject projectile = go.AddComponent<TPSA_PhysicsFireObject>();
				projectile.SelfRigidBody = rb;
			}
			else
			{
				go.GetComponent<BoxCollider>().isTrigger = false;
				rb.isKinematic = false;
			}
		}
		Engine.MakePrefab(go);
		return go;
	}

	static AudioClip Clip(string name, float length)
	{
		return new AudioClip { name = name, length = length };
	}

	static Transform Child(string name, Transform parent, Vector3 localPosition)
	{
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		t.localPosition = localPosition;
		t.localRotation = Quaternion.identity;
		return t;
	}

	// A box is a cube scaled to its size, with a unit box collider, as Unity makes it.
	static GameObject Box(string name, Vector3 position, Vector3 size, string tag)
	{
		GameObject go = new GameObject(name);
		go.tag = tag;
		go.transform.position = position;
		go.transform.localScale = size;
		go.AddComponent<BoxCollider>();
		return go;
	}

	static GameObject Obstacle(TPSA_Jump.Type type, Vector3 position, Vector3 size)
	{
		GameObject go = Box(type.ToString(), position, size, "Untagged");
		go.AddComponent<TPSA_JumpObject>().JumpType = type;
		return go;
	}

	static GameObject Pickup(string name, TPSA_Object.Type type, Vector3 position, Vector3 size)
	{
		GameObject go = Box(name, position, size, "Untagged");
		// Ignore Raycast keeps rays from stopping at pickups. The trigger lets the player's
		// capsule pass in and raise OnTriggerEnter.
		go.layer = Physics.IgnoreRaycastLayer;
		go.GetComponent<BoxCollider>().isTrigger = true;
		go.AddComponent<TPSA_PickObject>().type = type;
		return go;
	}

	// Sets a field as the inspector would, private [SerializeField] ones too.
	static void Inspect(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
