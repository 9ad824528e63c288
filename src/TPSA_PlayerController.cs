/*
 * Turns keyboard and mouse input, or cross-platform touch input, into the player's movement,
 * aiming, shooting, melee, grenade, cover, vaulting, pick-up, rolling, healing and death. Each
 * Update reads input and sets many bool flags. A row of Wait* methods then checks the Animator's
 * current state tag and normalized time to clear trigger bools and finish each action. FixedUpdate
 * adds gravity and runs the fall and land sequence, and LateUpdate turns the body to the camera's
 * yaw. Firing, reloading, weapon switching and pick-ups go through the weapon controller. Damage
 * comes in through ReceiveDamage, and Die replaces the player with a ragdoll posed to match.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;

public class TPSA_PlayerController : MonoBehaviour
{
	/// <summary>
	/// UseBandage adds half of MaxHealth and caps at MaxHealth. Update sets IsDead once Health is 0
	/// or below.
	/// </summary>
	public float Health = 100;
	public float MaxHealth = 100;

	/// <summary>
	/// Heal and UseBandage use up one bandage per heal that finishes, and Heal does nothing at
	/// zero.
	/// </summary>
	public int Bandages = 2;
	public int MaxBandages = 5;

	public CapsuleCollider PCollider;
	public TPSA_AimController AimController;
	public TPSA_IKArmSolver IKArmSolver;
	public TPSA_WeaponController PWController;
	public TPSA_PlayerCamera PCamera;
	public Animator PAnimator;
	public GameObject RagDoll;
	/// <summary>
	/// Vertical input as set by ApplySpeed. It feeds the VerticalSpeed parameter, and its sign
	/// decides whether FixedUpdate and ApplyGravity add force.
	/// </summary>
	public float CurrentSpeed;
	
	/// <summary>
	/// Scales every force ApplyGravity adds. A value of 70 gives a downward push of 70 each time it
	/// is applied.
	/// </summary>
	public float GravityForce = 70;
	
	/// <summary>
	/// Layers the grounded capsule test counts as floor.
	/// </summary>
	public LayerMask WalkableLayer;
	
	public float CurrentHorizontalSpeed;
	public float TurnRate;
	public int WeaponId = 0;
	public bool IsDead;
	public bool IsAimed;
	public bool IsCrouched;
	/// <summary>
	/// HandleInput sets this for turning in place, or backing up with LeftShift. While it is true,
	/// ApplySpeed copies vertical input straight into CurrentSpeed.
	/// </summary>
	public bool CanTurn = false;
	public bool CanPickup;
	public bool IsHoldingWeapon = false;
	public bool IsShooting = false;
	public bool IsReloading;
	public bool IsGrounded;

	public bool IsAttacking = false;
	public bool IsHealing = false;
	
	public bool UseMelee;
	public bool IsInCover;
	public bool IsHoldingGrenade;
	public bool ForceAimForTesting;
	
	public LineRenderer PredictionLine;

	public float turnRateXTemp;
	/// <summary>
	/// Chooses CrossPlatformInputManager over Input across the whole class. Start copies it to the
	/// camera and the weapon controller.
	/// </summary>
	[SerializeField] bool mobileControls = false;
	/// <summary>
	/// On mobile this plays the part of holding Fire2: while it is true the player aims, or holds a
	/// grenade.
	/// </summary>
	[HideInInspector] public bool zoom = false;
	/// <summary>
	/// Culling mask put back on the camera when mobile zoom is switched off.
	/// </summary>
	[SerializeField] LayerMask defaultMask;
	public CanvasGroup secondaryZoomBtn;
	public CanvasGroup primaryZoomButton;
	public CanvasGroup fireBtn;
	public AudioSource axe;

	/// <summary>
	/// These hashes are compared with the tagHash of the current state on a layer, so they name
	/// state tags, not parameters. Heal is checked on layer 2, NoWeapon on layer 1 and the rest on
	/// layer 0.
	/// </summary>
	private int NoWeaponHashTag = Animator.StringToHash("NoWeapon");
	private int PickObjectHashTag = Animator.StringToHash("PickObject");
	private int JumpHashTag = Animator.StringToHash("Jump");
	private int FallHashTag = Animator.StringToHash("Fall");
	private int LandHashTag = Animator.StringToHash("Land");
	private int RollHashTag = Animator.StringToHash("Roll");
	private int HealHashTag = Animator.StringToHash("Heal");
	private int StartCoverHashTag = Animator.StringToHash("StartCover");
	private int CoverHashTag = Animator.StringToHash("Cover");
	private int HitHashTag = Animator.StringToHash("Hit");
	private int GrenadeHashTag = Animator.StringToHash("Grenade");

	private int AttackHashTag = Animator.StringToHash("Attack");

	private Transform PTransform;
	private Rigidbody PRigidBody;

	/// <summary>
	/// Set once a Jump-tagged state starts and kept until that state ends. FixedUpdate uses it to
	/// hold back gravity early in the jump.
	/// </summary>
	private bool startedJump = false;
	private bool isPassingOver = false;
	private bool isRolling = false;
	private bool RollingStarted = false;

	private bool isPickingObject = false;

	/// <summary>
	/// Set when the player leaves the ground and cleared only when the Land state is reached. It
	/// blocks interaction and aiming for the whole fall.
	/// </summary>
	private bool wasFalling = false;
	/// <summary>
	/// Stays true from the heal request until the bandage is applied, which blocks interaction and
	/// weapon holding in between.
	/// </summary>
	private bool wasHealing = false;
	/// <summary>
	/// Set by Uncover and cleared by WaitUncover. While it is true, LimitCoverMovement stops
	/// running.
	/// </summary>
	private bool wasUncovering = false;

	private TPSA_PickObject objectToPickup;

	/// <summary>
	/// Name of a TPSA_Jump.Type value, also used as the name of the Animator bool that starts that
	/// vault.
	/// </summary>
	private string jumpType = string.Empty;

	/// <summary>
	/// Time after which the next shot or throw is allowed. It is set to now plus the weapon's
	/// ShootTimeout.
	/// </summary>
	private float lastShootTime = 0;
	/// <summary>
	/// While false, LateUpdate stops turning the body to the camera. Cover and vaulting clear it,
	/// and the matching Wait methods set it again.
	/// </summary>
	private bool processCharRotation = true;
	/// <summary>
	/// Collider height saved in Start so StepOverEnd can put it back after shrinking it.
	/// </summary>
	private float oldColliderHeight;
	/// <summary>
	/// World-space Y the body is pulled toward at the start of a vault.
	/// </summary>
	private float jumpHeight;

	/// <summary>
	/// Probe origins for the cover and obstacle raycasts, built from position and scale. For
	/// lossyScale.y 1 at y 0: pTop y is 3, pMiddle y is 2 and pDown y is 0.5.
	/// </summary>
	Vector3 pTop = Vector3.zero;
	Vector3 pMiddle = Vector3.zero;
	Vector3 pDown = Vector3.zero;

	/// <summary>
	/// Makes sure the Land bool is set only once per fall.
	/// </summary>
	private bool landed;

	private float cameraX;

	/// <summary>
	/// True when a side probe finds the end of the cover wall. Only then can W or Space leave
	/// cover.
	/// </summary>
	private bool reachCoverLimit;
	RaycastHit coverHit;
	/// <summary>
	/// Launch velocity for the grenade this frame, from GetTrajectoryVelocity. Other code reads it
	/// through GetStartingVelocity.
	/// </summary>
	Vector3 startingVelocity = Vector3.zero;
	/// <summary>
	/// Fraction of one second of flight time used to solve the grenade arc. Update clamps it to the
	/// range 0.1 to 1.5.
	/// </summary>
	private float lob = 0.75f;
	public float delayMouse = 10000;
	/// <summary>
	/// Set again when the Fire button is released, so the axe sound plays at most once per press.
	/// </summary>
	bool delay = true;

	/// <summary>
	/// Waits 0.1 s and then moves to the next weapon. Start runs it only when the current level is
	/// 6.
	/// </summary>
	IEnumerator Delay()
	{
		yield return new WaitForSeconds(0.1f);
		PWController.SelectNextWeapon();
	}

	void Start()
	{
		if (GameManager.Instance.CurrentLevel == 6)
		{
			StartCoroutine(Delay());
		}

		FindObjectOfType<TPSA_PlayerCamera>().mobileControls = mobileControls;
		FindObjectOfType<TPSA_WeaponController>().mobileControls = mobileControls;

		// Saved before any vault shrinks the collider.
		if (PCollider != null)
		{
			oldColliderHeight = PCollider.height;
		}
		if (PRigidBody == null)
		{
			PRigidBody = GetComponent<Rigidbody>();
		}
		this.PTransform = this.transform;
		PredictionLine.SetWidth(0.2f, 0.2f);
	}

    /// <summary>
    /// Finds the aim controller and Animator if they weren't assigned, then works out the probe
    /// points from the spawn pose. The arithmetic is the same as setPlayerPoints.
    /// </summary>
    void Awake()
    {
		if (AimController == null)
		{
			AimController = gameObject.GetComponent<TPSA_AimController>();
		}

		if (PAnimator == null)
		{
			PAnimator = gameObject.GetComponent<Animator>();
		}

		this.PTransform = this.transform;

		float scaleY = this.PTransform.lossyScale.y;
		float halfScaleY = scaleY / 2;

		Vector3 topSum = new Vector3(0f, scaleY + 1, 0f);
		Vector3 downSum = new Vector3(0f, 0.5f, 0f);

		Vector3 middleSum = new Vector3(0f, halfScaleY + 0.5f, 0f);

		pTop = this.PTransform.position + Vector3.up + topSum;
		pMiddle = this.PTransform.position + Vector3.up + middleSum;
		pDown = this.PTransform.position + Vector3.up - downSum;
    }

    /// <summary>
    /// Order matters here. Input and speed are handled first, then the Wait* methods move actions
    /// forward using the Animator state. After that the Animator bools are synced, grounding is
    /// measured, and aim and crouch are passed to the aim controller, IK solver and camera.
    /// </summary>
    void Update()
    {
		// This path only flags death and takes camera control away. Every later frame returns
		// here.
		if (Health <= 0)
		{
			IsDead = true;
		}

        if (IsDead)
		{
			this.PCamera.CanControll = false;
			return;
		}

		ApplySpeed();
		WeaponCheck();
		HandleInput();
		WaitStartCover();
		WaitPickObject();

		WaitStepOver();
		WaitUncover();
		WaitRoll();
		WaitHeal();
		
		WaitHit();

		// Each Animator bool is written only when it differs from the flag.
		if (PAnimator.GetBool("Aim") != IsAimed)
		{
			PAnimator.SetBool("Aim", IsAimed);
		}
		
		if (PAnimator.GetBool("Grenade") != IsHoldingGrenade)
		{
			PAnimator.SetBool("Grenade", IsHoldingGrenade);
		}

		if (IsHoldingGrenade) {
			if (!PredictionLine.enabled) {
				PredictionLine.enabled = true;
			}
			// Solves the arc from the camera's LookAt point to the raised aim target, then draws
			// it.
			startingVelocity = GetTrajectoryVelocity(PCamera.LookAt.position, GetTargetPosition(), lob, new Vector3(0,-9.8F,0));
			lob = Mathf.Clamp(lob, 0.1f, 1.5f);
			UpdatePredictionLine();
		}
		else if (PredictionLine.enabled)
		{
			PredictionLine.enabled = false;
		}


		if (PAnimator.GetBool("Turn") != CanTurn)
		{
			PAnimator.SetBool("Turn", CanTurn);
		}

		// Grounding is measured after HandleInput, so input this frame sees last frame's value.
		this.IsGrounded = this.checkIsGrounded();
		this.AimController.Active = this.IsAimed;

		if (this.IKArmSolver != null)
		{
			this.IKArmSolver.IsActive = this.IsHoldingWeapon;
		}

		if (PCamera != null)
		{
			PCamera.IsAimed = this.IsAimed;
			PCamera.IsCrouched = this.IsCrouched;
		}

		LimitCoverMovement();
	}

	/// <summary>
	/// Reads AimX after every Update has run, so the body follows this frame's camera yaw.
	/// </summary>
	void LateUpdate()
	{
		if (!this.IsDead)
		{
			if (this.PCamera != null)
			{
				this.cameraX = this.PCamera.AimX;
				if (this.processCharRotation)
				{
					this.ProcessCharacterRotation();
				}
			}
		}
	}
	
	/// <summary>
	/// Casts a capsule of radius 0.22 from the collider's center down to 0.98 below its bottom.
	/// With center y 1 and bottom y 0, it spans y 1 to -0.98.
	/// </summary>
	private bool checkIsGrounded () {
		
		return Physics.CheckCapsule(
			this.PCollider.bounds.center,
			new Vector3(this.PCollider.bounds.center.x, this.PCollider.bounds.min.y-0.98f, this.PCollider.bounds.center.z),
			0.22f,
			this.WalkableLayer
		);
	}

	/// <summary>
	/// Builds pTop, pMiddle and pDown again from the current pose before each probe.
	/// </summary>
	private void setPlayerPoints () {
		
		float scaleY =		this.PTransform.lossyScale.y;
		float halfScaleY = scaleY / 2;
		
		Vector3 topSum =		new Vector3(0f, scaleY + 1, 0f);
		Vector3 downSum =		new Vector3(0f, 0.5f, 0f);
		
		Vector3 middleSum = 	new Vector3(0f, halfScaleY + 0.5f, 0f);
		
		this.pTop =				this.PTransform.position + Vector3.up + topSum;
		this.pMiddle = 			this.PTransform.position + Vector3.up + middleSum;
		this.pDown =			this.PTransform.position + Vector3.up - downSum;
	}


	/// <summary>
	/// During a jump, gravity waits until 65% of the Jump animation has played, so the early part
	/// of the vault isn't pulled down. Leaving the Jump state clears startedJump. Outside a jump,
	/// an airborne player gets gravity plus FallLand, and a grounded player runs FallLand alone.
	/// Any frame outside a jump with forward speed adds another ApplyGravity, so a player moving
	/// forward in the air gets it twice.
	/// </summary>
	void FixedUpdate () {

		if (this.IsDead)
		{
			return;
		}

		if (this.startedJump)
		{
			if (currentStateInfoTag(0) == JumpHashTag)
			{
				float animTime = currentAnimationTime(0);
				if (animTime > 0.65)
				{
					this.ApplyGravity();
				}
			}
			else
			{
				this.startedJump = false;
			}
		}
		else if (!this.IsGrounded)
		{
			ApplyGravity();
			this.FallLand();
		}
		else
		{
			this.FallLand();
		}

		if (!this.startedJump)
		{
			if (this.CurrentSpeed > 0)
			{
				this.ApplyGravity();
			}
		}
	}

	/// <summary>
	/// Sets the whole localEulerAngles, so pitch and roll become zero and only yaw follows the
	/// camera.
	/// </summary>
	private void ProcessCharacterRotation()
	{
		if (this.PTransform == null)
		{
			return;
		}
		if (processCharRotation)
		{
			// The body yaw is the camera's AimX.
			Vector3 rotateY = new Vector3(0f, this.cameraX, 0f);
			this.PTransform.localEulerAngles = rotateY;
		}
	}



	/// <summary>
	/// Mathf.Lerp with t = 1 returns its target, so CurrentSpeed becomes the raw vertical input, or
	/// 0 once the input is gone. Mobile vertical input is multiplied by 10. Horizontal speed and
	/// desktop TurnRate ease each frame. At 0.2, going from 0 toward 1 gives 0.2, 0.36, 0.488.
	/// </summary>
	private void ApplySpeed()
	{
		float vertical;

		if (mobileControls) {
			vertical = CrossPlatformInputManager.GetAxis ("Vertical") * 10;
		}
		else{
			vertical = Input.GetAxis("Vertical");
		}
		
		if (!this.CanTurn)
		{
			if (vertical != 0)
			{
				CurrentSpeed = Mathf.Lerp(CurrentSpeed, vertical, 1);
			}
			else if (CurrentSpeed < -0.01f || CurrentSpeed > 0.01f)
			{
				CurrentSpeed = Mathf.Lerp(CurrentSpeed, 0, 1);
			}
			else
			{
				CurrentSpeed = 0;
			}
		}
		else
		{
			CurrentSpeed = vertical;
		}

		if (mobileControls) {
			CurrentHorizontalSpeed = Mathf.Lerp (CurrentHorizontalSpeed, CrossPlatformInputManager.GetAxis ("Horizontal"), 0.4f);
		}
		else
		{
			CurrentHorizontalSpeed = Mathf.Lerp (CurrentHorizontalSpeed, Input.GetAxis ("Horizontal"), 0.2f);
		}

		PAnimator.SetFloat("VerticalSpeed", CurrentSpeed);

		if (mobileControls) {
			TurnRate = CrossPlatformInputManager.GetAxis ("Mouse X");
		}
		else
		{
			TurnRate = Mathf.Lerp(TurnRate, Input.GetAxis("Mouse X"), 0.1f);
		}
		
		PAnimator.SetFloat("TurnRate", TurnRate);

		if (PAnimator.GetBool("Crouch") != IsCrouched)
		{
			PAnimator.SetBool("Crouch", IsCrouched);
		}
	}

	/// <summary>
	/// In a Fall-tagged state, the vector (velocity.x, -1, CurrentSpeed*3) is applied in world
	/// space and again in local space. With CurrentSpeed 1 and GravityForce 70, each push has a Z
	/// part of 210. In other states only a world push of (0, -70, 0) is applied, plus the same push
	/// in local space while moving forward.
	/// </summary>
	private void ApplyGravity () {
		
		if (currentStateInfoTag(0) == FallHashTag)
		{
			Vector3 velocity = new Vector3(PRigidBody.velocity.x, -1F, CurrentSpeed * 3);
			PRigidBody.AddForce(velocity * GravityForce);
			PRigidBody.AddRelativeForce(velocity * GravityForce);
		}
		else
		{
			Vector3 velocity = new Vector3(0F, -1F, 0);
			PRigidBody.AddForce(velocity * GravityForce);
			
			if (CurrentSpeed > 0)
			{
				PRigidBody.AddRelativeForce(velocity * GravityForce);
			}
		}
	}

	/// <summary>
	/// Leaving the ground outside a Roll state sets the Fall bool and wasFalling. Touching ground
	/// after a fall sets Land once. When the Land state is reached, Land and wasFalling are
	/// cleared, and interaction works again.
	/// </summary>
	private void FallLand()
	{
		bool startingFall = false;
		if (!this.IsGrounded && currentStateInfoTag(0) != RollHashTag)
		{
			this.landed = false;
			startingFall = true;
		}
		
		if (startingFall)
		{
			if (!this.wasFalling)
			{
				this.wasFalling = true;
			}
		}
		
		if (this.PAnimator.GetBool("Fall") != startingFall)
		{
			this.PAnimator.SetBool("Fall", startingFall);
		}
		
		if (this.wasFalling && this.IsGrounded)
		{
			if (!this.landed)
			{
				if (!this.PAnimator.GetBool("Land"))
				{
					this.landed = true;
					this.PAnimator.SetBool("Land", true);
				}
			}
			if (currentStateInfoTag(0) == LandHashTag)
			{
				this.PAnimator.SetBool("Land", false);
				this.wasFalling = false;
			}
		}
	}

	/// <summary>
	/// Alpha, raycast blocking and interactable are switched together, so a hidden button can't be
	/// pressed.
	/// </summary>
	void ToggleUi(CanvasGroup cG, bool activate)
    {
		if (activate)
        {
			cG.alpha = 1;

		}
		else
        {
			cG.alpha = 0;
        }

		cG.blocksRaycasts = activate;
		cG.interactable = activate;
    }

	/// <summary>
	/// The mobile button layout is refreshed before the death check. Aim, crouch and grenade-hold
	/// come from Fire2 on desktop or zoom on mobile. After that, shooting, melee and grenade
	/// throws, weapon switching, the E, X, G and Space actions, cover exits and turning in place
	/// are handled.
	/// </summary>
	void HandleInput()
	{
		if (CrossPlatformInputManager.GetButtonUp("Fire"))
		{
			delay = true;
		}

		// Weapon index 0 is replaced at once by index 4.
		if (PWController.GetCurrentWeaponIndex() == 0)
        {
			PWController.SelectWeaponByIndex(4);
			ToggleUi(fireBtn, true);
		}

		// Index 6 hides both zoom buttons and shows only the fire button. The mobile melee branch
		// also plays the axe sound for this index.
		if (PWController.GetCurrentWeaponIndex() == 6)
        {
			ToggleUi(primaryZoomButton, false);
			ToggleUi(secondaryZoomBtn, false);
			ToggleUi(fireBtn, true);
		}
		else if (!zoom)
        {
			ToggleUi(primaryZoomButton, true);
			ToggleUi(fireBtn, false);
			ToggleUi(secondaryZoomBtn, false);
		}

		if (IsDead)
		{
			return;
		}


		if (!mobileControls) {
			// Aiming needs Fire2 held, a weapon, solid ground and no fall, vault, cover, roll or
			// heal. Any frame that misses these also drops crouch.
			if (Input.GetButton ("Fire2") && WeaponId > 0 && !wasFalling && IsGrounded && !isPassingOver && !IsInCover && currentStateInfoTag (0) != RollHashTag && !isRolling && currentStateInfoTag (2) != HealHashTag
				&& currentStateInfoTag (0) != CoverHashTag) {
				if (Input.GetKeyDown (KeyCode.C)) {
					IsCrouched = !IsCrouched;
				}
				// Middle mouse toggles the scope on weapons that have one. Grenade weapons hold
				// the grenade instead of aiming.
				if (PWController.CurrentSelectedWeapon != null && PWController.CurrentSelectedWeapon.BulletType != TPSA_BulletType.Type.NoBullet) {
					if (Input.GetMouseButtonDown (2)) {
						if (PWController.CurrentSelectedWeapon.UseScope) {
							PWController.ActivateScope = !PWController.ActivateScope;
						}
					}
					if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade) {
						IsAimed = false;
						IsHoldingGrenade = true;
					} else {
						IsHoldingGrenade = false;
						IsAimed = true;
					}
				} else {
					IsHoldingGrenade = false;
					IsAimed = false;
				}
			} else {
				IsCrouched = false;
				IsAimed = false;
				IsHoldingGrenade = false;
			}
		}
		else{
			// Either zoom button toggles zoom. Leaving zoom puts back the camera's default culling
			// mask.
			if (CrossPlatformInputManager.GetButtonDown("Zoom") || CrossPlatformInputManager.GetButtonDown("Zoom1"))
			{
				zoom = !zoom;

				if (!zoom)
				{
					ToggleUi(primaryZoomButton, true);
					ToggleUi(secondaryZoomBtn, false);
					ToggleUi(fireBtn, false);
					PCamera.CameraObject.cullingMask = defaultMask;
				}
				else
				{
					ToggleUi(primaryZoomButton, false);
					ToggleUi(secondaryZoomBtn, true);
					ToggleUi(fireBtn, true);
				}
			}
			if (zoom && WeaponId > 0 && !wasFalling && IsGrounded && !isPassingOver && !IsInCover && currentStateInfoTag(0) != RollHashTag && !isRolling && currentStateInfoTag(2) != HealHashTag
				&& currentStateInfoTag(0) != CoverHashTag)
			{

				if (PWController.CurrentSelectedWeapon != null && (PWController.CurrentSelectedWeapon.BulletType != TPSA_BulletType.Type.NoBullet))
				{
					if (zoom && PWController.CurrentSelectedWeapon.UseScope)
					{
						PWController.ActivateScope = true;
					}
					else
					{
						PWController.ActivateScope = false;
					}
					if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade)
					{
						IsAimed = false;
						IsHoldingGrenade = true;
					}
					else
					{
						IsHoldingGrenade = false;
						IsAimed = true;
					}
				}
				else
				{
					IsHoldingGrenade = false;
					IsAimed = false;
				}
			}
			else
			{
				IsCrouched = false;
				IsAimed = false;
				IsHoldingGrenade = false;
			}
		}


		// Weapons with no bullets and grenades both count as melee.
		if (PWController.CurrentSelectedWeapon != null) 
		{
			if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.NoBullet || PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade) 
			{
				UseMelee = true;
			} 
			else 
			{
				UseMelee = false;
			}
		} 
		else 
		{
			UseMelee = false;
		}

		// Crouch is kept only while aiming.
		if (!IsAimed) {
			IsCrouched = false;
		}

		if (!mobileControls) {
			// Holding Fire1 fires again once lastShootTime has passed. With ShootTimeout 0.2 at
			// Time 5.0, the next shot comes after 5.2. An empty magazine reloads if bullet boxes
			// remain, and otherwise calls WhileShooting.
			if (IsAimed && !IsInCover && !PWController.ReachMinimumDistance && Input.GetButton ("Fire1") && currentStateInfoTag (0) != RollHashTag && currentStateInfoTag (0) != CoverHashTag && currentStateInfoTag (2) != HealHashTag) {
				if (PWController.CurrentSelectedWeapon.BulletsLeft > 0) {
					if (lastShootTime < Time.time) {	
						lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
						PWController.WhileShooting ();
						IsShooting = true;
					}
				} else {
					IsShooting = false;
					if (PWController.CurrentSelectedWeapon.BulletBoxCount > 0) {
						Debug.Log ("Reload");
						PWController.WhileReloading ();
					} else {
						PWController.WhileShooting ();
					}
				}
			} else {
				IsShooting = false;
				// Without aim, Fire1 swings melee while held. A grenade is thrown only if it is
				// held, the cooldown has passed and no Grenade-tagged state is playing. The throw
				// comes 0.09 s later.
				if (!IsAimed && PWController.CurrentSelectedWeapon != null && UseMelee && Input.GetButton ("Fire1")) {
					if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade) {
						if (lastShootTime < Time.time && IsHoldingGrenade == true) {
							if (currentStateInfoTag (0) != GrenadeHashTag) {
								lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
								IsAttacking = true;
								StartCoroutine (waitThrowGrenade ());
							}
						} else {
							IsAttacking = false;
						}
					} else {
						IsAttacking = true;
					}
				} else {
					IsAttacking = false;
				}
			}
		}
		else{
			// Mobile uses GetButtonDown, so each press fires at most one shot. Desktop keeps
			// firing while the button is held.
			if (IsAimed && !IsInCover && !PWController.ReachMinimumDistance && CrossPlatformInputManager.GetButtonDown("Fire") && currentStateInfoTag(0) != RollHashTag && currentStateInfoTag(0) != CoverHashTag && currentStateInfoTag(2) != HealHashTag)
			{
				if (PWController.CurrentSelectedWeapon.BulletsLeft > 0)
				{
					if (lastShootTime < Time.time)
					{
						lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
						PWController.WhileShooting();
						IsShooting = true;
					}
				}
				else
				{
					IsShooting = false;
					if (PWController.CurrentSelectedWeapon.BulletBoxCount > 0)
					{
						Debug.Log("Reload");
						PWController.WhileReloading();
					}
					else
					{
						PWController.WhileShooting();
					}
				}
			}
			else
			{
				IsShooting = false;
				if (!IsAimed && PWController.CurrentSelectedWeapon != null && UseMelee && CrossPlatformInputManager.GetButton("Fire"))
				{
					if (PWController.GetCurrentWeaponIndex() == 6 && delay)
                    {
						delay = false;

						if (!axe.isPlaying)
						{
							axe.Play();
						}
                    }

					if (PWController.CurrentSelectedWeapon.BulletType == TPSA_BulletType.Type.Grenade)
					{
						if (lastShootTime < Time.time && IsHoldingGrenade == true)
						{
							if (currentStateInfoTag(0) != GrenadeHashTag)
							{
								lastShootTime = Time.time + PWController.CurrentSelectedWeapon.ShootTimeout;
								IsAttacking = true;
								StartCoroutine(waitThrowGrenade());
							}
						}
						else
						{
							IsAttacking = false;
						}
					}
					else
					{
						IsAttacking = true;
					}
				}
				else
				{
					IsAttacking = false;
				}
			}
		}



		if (PAnimator.GetBool("UseMelee") != UseMelee)
		{
			PAnimator.SetBool("UseMelee", UseMelee);
		}

		// The Shoot parameter follows IsAttacking while a grenade is held, and IsShooting
		// otherwise.
		if (IsHoldingGrenade)
		{
			if (PAnimator.GetBool("Shoot") != IsAttacking)
			{
				PAnimator.SetBool("Shoot", IsAttacking);
			}
		}
		else
		{
			if (PAnimator.GetBool("Shoot") != IsShooting)
			{
				PAnimator.SetBool("Shoot", IsShooting);
			}
		}

		if (PAnimator.GetBool("Attack") != IsAttacking)
		{
			PAnimator.SetBool("Attack", IsAttacking);
		}

		if (PAnimator.GetBool("Heal") != IsHealing)
		{
			PAnimator.SetBool("Heal", IsHealing);
		}

		if (!mobileControls) {
			if (Input.GetKeyDown (KeyCode.Alpha1)) {
				PWController.SelectPrevWeapon ();
			}
			if (Input.GetKeyDown (KeyCode.Alpha2)) {
				PWController.SelectNextWeapon ();
			}
		}
		else
		{
			if (CrossPlatformInputManager.GetButtonDown ("NextWeapon")) {
				PWController.SelectNextWeapon ();
			}
		}

		// E tries a pick-up and a vault in the same frame.
		if (this.CanPickup && Input.GetKeyDown(KeyCode.E) && this.canInteract())
		{
			this.PickObject();
		}

		if (Input.GetKeyDown(KeyCode.E) && this.canInteract())
		{
			this.StepOver();
		}

		if (Input.GetKeyDown(KeyCode.X) && this.canInteract())
		{
			this.Cover();
		}

		// At the edge of cover, W leaves and Space evades toward the horizontal input. Away from
		// the edge, only S leaves.
		if (IsInCover)
		{
			if (reachCoverLimit)
			{
				if (this.CurrentHorizontalSpeed != 0)
				{
					if (Input.GetKeyDown(KeyCode.W))
					{
						this.Uncover(false);
					}
					else if (Input.GetKeyDown(KeyCode.Space))
					{
						this.Uncover(true);
					}
				}
				else
				{
					if (Input.GetKeyDown(KeyCode.W))
					{
						this.Uncover(false);
					}
					if (Input.GetKeyDown(KeyCode.Space))
					{
						this.Uncover(true);
					}
				}
			}
			else
			{
				if (Input.GetKeyDown(KeyCode.S))
				{
					this.Uncover(false);
				}
			}
		}

		if (Input.GetKeyDown(KeyCode.G) && this.canInteract())
		{
			this.Heal();
		}

		if (Input.GetKeyDown(KeyCode.Space) && this.canInteract())
		{
			this.Roll();
		}

		// Turning in place needs mouse turn input, no attack, and both speeds within ±0.1. Backing
		// up with LeftShift also turns.
		if (!IsAimed)
		{
			if (TurnRate != 0 && !IsAttacking && CurrentSpeed < 0.1f && CurrentSpeed > -0.1f && CurrentHorizontalSpeed < 0.1f &&
			    CurrentHorizontalSpeed > -0.1f)
			{
				CanTurn = true;
			}
			else if (CurrentSpeed < 0 && Input.GetKey(KeyCode.LeftShift))
			{
				CanTurn = true;
			}
			else
			{
				CanTurn = false;
			}
		}
		else
		{
			CanTurn = false;
		}
	}

	/// <summary>
	/// A ray from pMiddle, 0.5 units forward, must hit a wall. The body then faces the wall's
	/// normal in reverse, and camera yaw stops driving the body.
	/// </summary>
	private void Cover()
	{
		if (IsInCover)
		{
			return;
		}

		setPlayerPoints();

		if (Physics.Raycast(pMiddle, PTransform.forward, out coverHit, 0.5f))
		{
			PTransform.forward = -coverHit.normal;
			processCharRotation = false;

			PCamera.SetFreeRotation(true);

			IsInCover = true;

			PAnimator.SetBool ("StartCover", true);
			PAnimator.SetBool ("InCover", true);
			PAnimator.SetInteger ("EvadeSide", 0);
		}
	}

	/// <summary>
	/// With Evade, a horizontal speed above 0.1 picks side 1 and below -0.1 picks side -1.
	/// Otherwise the side is 0.
	/// </summary>
	private void Uncover(bool Evade)
	{
		if (!IsInCover)
		{
			return;
		}
		
		wasUncovering = true;

		IsInCover = false;
		
		int evadeDir = 0;
		if (Evade)
		{
			if (CurrentHorizontalSpeed > 0.1f)
			{
				//Evade Right
				evadeDir = 1;
			}
			else if (CurrentHorizontalSpeed < -0.1f)
			{
				//Evade Left
				evadeDir = -1;
			}
		}
		
		PAnimator.SetInteger ("EvadeSide", evadeDir);
		PAnimator.SetBool ("InCover", false);
	}

	/// <summary>
	/// Once the StartCover state plays, its trigger bool is cleared and VerticalSpeed is damped
	/// toward 0.
	/// </summary>
	private void WaitStartCover()
	{
		if (!IsInCover || IsDead)
		{
			return;
		}
		
		if (StartCoverHashTag == currentStateInfoTag(0))
		{
			PAnimator.SetFloat("VerticalSpeed", 0, 5, Time.deltaTime);
						
			if (PAnimator.GetBool("StartCover"))
			{
				PAnimator.SetBool("StartCover", false);
			}
		}
	}

	/// <summary>
	/// After leaving cover, this waits until a Cover-tagged state is past 15%, then camera yaw
	/// drives the body again.
	/// </summary>
	private void WaitUncover()
	{
		if(IsInCover || !wasUncovering || IsDead)
		{
			return;
		}
		
		if (CoverHashTag == currentStateInfoTag(0))
		{
			float animTime = currentAnimationTime(0);
			if (animTime > 0.15f) 
			{
				wasUncovering = false;
				processCharRotation = true;
				PCamera.SetFreeRotation(false);
			}
		}
	}

	
	/// <summary>
	/// Two probes, 0.9 to each side at 0.8 height, cast 1.0 forward. A miss means the wall ends on
	/// that side, and CoverSide is set to +1 or -1. The edge doesn't count if the player moves away
	/// from it faster than 0.05. If both probes miss, the left side wins. The middle probe also
	/// nudges the player 1.2 units/s forward while the hit is more than 2.778 away.
	/// </summary>
	private void LimitCoverMovement()
	{
		if (!IsInCover || wasUncovering)
		{
			return;
		}
		
		float sideOffset = 0.9f;
		
		Vector3 rightRay = PTransform.position + PTransform.right * sideOffset;
		Vector3 leftRay = PTransform.position + (-PTransform.right) * sideOffset;
		
		rightRay.y = rightRay.y + 0.8f;
		leftRay.y = leftRay.y + 0.8f;
		
		bool canCover = false;
		
		RaycastHit checkCover;
		if (!Physics.Raycast(rightRay, PTransform.forward, out checkCover, 1.0f))
		{
			canCover = true;

			PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
			PAnimator.SetInteger("CoverSide", 1);

			if (CurrentHorizontalSpeed < -0.05f)
			{
				canCover = false;
			}
		}

		if (!Physics.Raycast(leftRay, PTransform.forward, out checkCover, 1.0f))
		{
			canCover = true;

			PAnimator.SetFloat("HorizontalSpeed", 0, 0.9f, Time.deltaTime);
			PAnimator.SetInteger("CoverSide", -1);

			if (CurrentHorizontalSpeed > 0.05f)
			{
				canCover = false;
			}
		}

		this.setPlayerPoints();

		if (Physics.Raycast(pMiddle, PTransform.forward, out coverHit, 1.5f))
		{
			float d = Vector3.Distance(PTransform.position, coverHit.point);
			
			if (d > 2.778f)
			{
				Vector3 forced = new Vector3(0F, 0F, 1.2f);
				PTransform.Translate(forced * Time.deltaTime);
			}
		}

		if (!canCover)
		{
			PAnimator.SetInteger("CoverSide", 0);
		}

		reachCoverLimit = canCover;
	}

	/// <summary>
	/// Gives the 0.09 s gap between the attack input and the grenade release.
	/// </summary>
	IEnumerator waitThrowGrenade()
	{
		yield return new WaitForSeconds(0.09f);
		ThrowGrenade();
	}

	private void ThrowGrenade()
	{
		PWController.WhileShooting();
	}

	public Vector3 GetStartingVelocity()
	{
		return startingVelocity;
	}

	/// <summary>
	/// Samples up to 180 points, one fixed timestep apart, and raycasts each segment. The first hit
	/// cuts the line at that point and stops the loop.
	/// </summary>
	private void UpdatePredictionLine() {
		PredictionLine.SetVertexCount(180);

		Vector3 startPosition = PCamera.LookAt.position;

		for (int i = 0; i < 180; i++) {
			Vector3 point = GetTrajectoryPoint(PCamera.LookAt.position, startingVelocity, i, 1f, new Vector3(0, -9.8F, 0));

			Vector3 direction = point - startPosition;
			direction.Normalize();

			float distance = Vector3.Distance(point, startPosition);

			RaycastHit hitInfo = new RaycastHit();
			if (Physics.Raycast(startPosition, direction, out hitInfo, distance)) {
				PredictionLine.SetPosition(i, hitInfo.point);
				PredictionLine.SetVertexCount(i + 1);
				break;
			}

			startPosition = point;

			PredictionLine.SetPosition(i, point);
		}
	}

	/// <summary>
	/// The grenade arc is solved for the point 1.8 above the aim target.
	/// </summary>
	private Vector3 GetTargetPosition()
	{
		return new Vector3(PCamera.AimTarget.position.x, PCamera.AimTarget.position.y + 1.8f, PCamera.AimTarget.position.z);
	}

	/// <summary>
	/// Position after n fixed steps when velocity gains gravity before each move: p + n·v·dt +
	/// (n²+n)/2·g·dt².
	/// </summary>
	private Vector3 GetTrajectoryPoint(Vector3 startingPosition, Vector3 initialVelocity, float timestep, float lob, Vector3 gravity)
	{
		float t = Time.fixedDeltaTime;
		Vector3 stepVelocity = initialVelocity * t;
		Vector3 stepGravity = gravity * t * t;

		return startingPosition + timestep * stepVelocity + (timestep * timestep + timestep) * stepGravity / 2f;
	}

	/// <summary>
	/// Solves the step formula for v. With dt 0.02 there are 50 steps, and lob 0.75 gives n = 37.5.
	/// Then v = (target − start − (n²+n)/2·g·dt²) / n / dt.
	/// </summary>
	public static Vector3 GetTrajectoryVelocity(Vector3 startingPosition, Vector3 targetPosition, float lob, Vector3 gravity)
	{
		float t = Time.fixedDeltaTime;
		float steps = Mathf.Ceil(1f / t);

		float timeToTarget = lob * steps;
		Vector3 stepGravity = t * t * gravity;

		Vector3 velocity = (startingPosition + ((timeToTarget * timeToTarget + timeToTarget) * stepGravity / 2f) - targetPosition) * -1f / timeToTarget;
		velocity /= t;

		return velocity;
	}

	/// <summary>
	/// Does nothing while already rolling or in cover. Sideways input beyond ±0.1 picks roll side
	/// -1 or 1 and drops aim and weapon hold. Otherwise the side is 0.
	/// </summary>
	private void Roll()
	{
		if (isRolling || IsInCover)
		{
			return;
		}

		int rollDir = 0;

		this.isRolling = true;
		RollingStarted = this.isRolling;

		if (CurrentHorizontalSpeed != 0)
		{
			IsAimed = false;
			IsHoldingWeapon = false;

			if (CurrentHorizontalSpeed < -0.1f)
			{
				//Roll Left
				rollDir = -1;
			}
			else if (CurrentHorizontalSpeed > 0.1f)
			{
				//Roll Right
				rollDir = 1;
			}
		}
		
		IsInCover = false;

		PAnimator.SetInteger("RollSide", rollDir);
		PAnimator.SetBool("Roll", isRolling);
	}

	/// <summary>
	/// Clears the Roll bool once the Roll state is reached. Until then RollingStarted stays true.
	/// </summary>
	private void WaitRoll()
	{
		if (isRolling && currentStateInfoTag(0) == RollHashTag)
		{
			isRolling = false;
			PAnimator.SetBool("Roll", isRolling);
			RollingStarted = false;
		}
		else if (isRolling)
		{
			RollingStarted = true;
		}
	}

	/// <summary>
	/// If an obstacle qualifies, yaw syncing stops and the Animator bool named after jumpType is
	/// set.
	/// </summary>
	private void StepOver()
	{
		if (isPassingOver)
		{
			return;
		}

		bool passover = this.CheckOrPassOverObstacle();
		if (!passover)
		{
			return;
		}
		this.processCharRotation = false;
		PCamera.SetFreeRotation(true);
		
		this.isPassingOver = passover;
		this.PAnimator.SetBool(jumpType, passover);
	}

	/// <summary>
	/// The low probe, 1.0 forward from pDown, must hit an object with TPSA_JumpObject. The target
	/// height is position y plus half the player's scale y, minus half the obstacle's. For scales 1
	/// and 0.6, that adds 0.2, and JumpOver adds 0.8 more.
	/// </summary>
	private bool CheckOrPassOverObstacle()
	{
		if (isPassingOver)
		{
			return false;
		}

		RaycastHit checkDown, checkAhead;

		float checkRayDistance = 1.0f;

		float scaleY = this.PTransform.lossyScale.y;
		float halfScaleY = scaleY / 2;
		
		this.setPlayerPoints();

		if (Physics.Raycast(this.pDown, this.PTransform.forward, out checkDown, checkRayDistance))
		{
			if (checkDown.collider == null)
			{
				return false;
			}

			TPSA_JumpObject jumpObject = checkDown.transform.GetComponent<TPSA_JumpObject>();
			if (jumpObject == null)
			{
				return false;
			}

			string currentJumpType = Enum.GetName (typeof (TPSA_Jump.Type), jumpObject.JumpType);
			jumpObject = null;

			if (currentJumpType.Length > 1)
			{
				float halfObstacleY = checkDown.transform.lossyScale.y / 2;
				jumpHeight = halfScaleY - halfObstacleY;
				
				jumpHeight = this.PTransform.position.y + jumpHeight;
				
				jumpType = currentJumpType;

				// A clear middle probe means the obstacle is low enough for JumpOver or StepUp.
				// JumpWall needs the middle probe blocked and the top probe clear.
				// Each case turns the player to face the side the low probe hit.
				bool dontPassDown = Physics.Raycast(this.pMiddle, this.PTransform.forward, out checkAhead, checkRayDistance);
				if (!dontPassDown && jumpType == "JumpOver")
				{
					jumpHeight = jumpHeight + 0.8f;
					this.PTransform.forward = -checkDown.normal;
					return true;
				}
				else if (!dontPassDown && jumpType == "StepUp")
				{
					jumpHeight = jumpHeight + 0.2f;
					this.PTransform.forward = -checkDown.normal;
					
					return true;
				}

				bool dontPassTop = Physics.Raycast(this.pTop, this.PTransform.forward , out checkAhead, checkRayDistance);
				if (!dontPassTop && dontPassDown && jumpType == "JumpWall")
				{
					this.PTransform.forward = -checkDown.normal;
					
					return true;
				}
				
			}
		}

		return false;
	}

	/// <summary>
	/// Every frame in a Jump-tagged state this lifts toward jumpHeight and clears the trigger bool.
	/// It also sets startedJump, and for StepUp it first waits for time past 0.
	/// </summary>
	private void WaitStepOver()
	{
		if (currentStateInfoTag(0) == JumpHashTag)
		{
			this.ApplyJumpHeight();
			if (!startedJump)
			{
				if (jumpType == "StepUp")
				{
					float animTime = currentAnimationTime(0);
					if (animTime > 0f)
					{
						startedJump = true;
					}
				}
				else
				{
					startedJump = true;
				}
			}

			isPassingOver = true;
			
			PAnimator.SetBool(jumpType, false);
			StepOverEnd();
		}
	}

	/// <summary>
	/// During the first 10% of the Jump animation, the body moves 9% of the remaining gap toward
	/// jumpHeight each frame.
	/// </summary>
	private void ApplyJumpHeight()
	{
		float animTime = currentAnimationTime(0);
		
		if (animTime > 0 && animTime < 0.1f)
		{
			Vector3 jumpV = new Vector3(this.PTransform.position.x, jumpHeight, this.PTransform.position.z);
			this.PTransform.position = Vector3.Lerp(this.PTransform.position, jumpV, 0.09f);
		}
	}

	/// <summary>
	/// The collider shrinks to 0.15 during the first 30% so the body clears the obstacle. After 60%
	/// the height, body rotation and camera are put back.
	/// </summary>
	private void StepOverEnd()
	{
		if (currentStateInfoTag(0) == JumpHashTag)
		{
			float animTime = currentAnimationTime(0);
			if (animTime > 0 && animTime < 0.3f)
			{
				this.PCollider.height = 0.15f;
			}

			if (animTime > 0.6f)
			{
				if (isPassingOver)
				{
					isPassingOver = false;
				}

				this.PCollider.height = this.oldColliderHeight;
				this.processCharRotation = true;
				PCamera.SetFreeRotation(false);
			}
		}
	}

	/// <summary>
	/// Ignored during a pick-up or when given null, so the first object stays the target.
	/// </summary>
	public void SetPickObject(TPSA_PickObject obj)
	{
		if (isPickingObject)
		{
			return;
		}
		if (obj != null)
		{
			objectToPickup = obj;
		}
	}

	/// <summary>
	/// Sets the bool Pick plus the PickPosition enum name. WaitPickObject clears PickDown,
	/// PickMiddle and PickUp.
	/// </summary>
	private void PickObject()
	{
		if (!CanPickup)
		{
			return;
		}

		string pickPosition = "Down";
		if (objectToPickup != null)
		{
			pickPosition = Enum.GetName(typeof(TPSA_PickPosition.Position), objectToPickup.PickPosition);
			if (!PAnimator.GetBool("Pick" + pickPosition))
			{
				PAnimator.SetBool("Pick" + pickPosition, true);
			}
		}
	}

	private void WaitPickObject()
	{
		if (currentStateInfoTag(0) == PickObjectHashTag)
		{
			isPickingObject = true;

			PAnimator.SetBool("PickDown", false);
			PAnimator.SetBool("PickMiddle", false);
			PAnimator.SetBool("PickUp", false);
			
			PickUpEnd();
		}
		else if (isPickingObject)
		{
			isPickingObject = false;
		}
	}

	/// <summary>
	/// After 42% of the PickObject state, a weapon replaces every active weapon and a bullet box
	/// adds ammo. In each case the object is destroyed. The reference and CanPickup are cleared, so
	/// later frames past 42% do nothing.
	/// </summary>
	private void PickUpEnd()
	{
		if (currentStateInfoTag(0) == PickObjectHashTag)
		{
			float animTime = currentAnimationTime(0);
			if (animTime > 0.42f)
			{
				if (objectToPickup != null)
				{
					if(objectToPickup.type == TPSA_Object.Type.Weapon)
                    {
						PWController.DeactivateAllWeapons();
						PWController.PickUpWeapon(objectToPickup.WeaponId);
						Destroy(objectToPickup.gameObject);
					}
					else if(objectToPickup != null)
                    {
						if (objectToPickup.type == TPSA_Object.Type.BulletBox)
                        {
							PWController.PickBulletBox(objectToPickup.Quantity, objectToPickup.BulletType);
						}
						
						Destroy(objectToPickup.gameObject);
                    }
				}
				this.CanPickup = false;
				objectToPickup = null;
			}
		}
	}

	/// <summary>
	/// Needs a bandage, health below max and no heal already under way.
	/// </summary>
	private void Heal()
	{
		if (Bandages > 0)
		{
			if (Health != MaxHealth)
			{
				if (!wasHealing)
				{
					wasHealing = true;
					this.IsHealing = true;
				}
			}
		}
	}

	/// <summary>
	/// On layer 2, entering the Heal state clears the request. The bandage is used once after 53%,
	/// with wasHealing guarding against a second use.
	/// </summary>
	private void WaitHeal()
	{
		if (currentStateInfoTag(2) == HealHashTag)
		{
			IsHealing = false;
			
			float animTime = currentAnimationTime(2);
			if (animTime > 0.53f)
			{
				if (this.wasHealing)
				{
					this.UseBandage();
				}
				this.wasHealing = false;
			}
			else
			{
				this.wasHealing = true;
			}
		}
	}

	/// <summary>
	/// MaxHealth 100 and Health 70 gives 120, which is capped at 100.
	/// </summary>
	private void UseBandage()
	{
		if (Bandages > 0)
		{
			Bandages--;
			Health = Health + MaxHealth / 2;
			if (Health > MaxHealth)
			{
				Health = MaxHealth;
			}
		}
	}

	/// <summary>
	/// Weapon is set to 0 while interaction is blocked or rolling. IsHoldingWeapon, which drives
	/// the arm IK, needs every gate below plus a weapon with LeftHandIK.
	/// </summary>
	private void WeaponCheck () {

		if (!this.canInteract() || currentStateInfoTag(0) == RollHashTag)
		{
			PAnimator.SetInteger("Weapon", 0);
		}
		else if (PAnimator.GetInteger("Weapon") != WeaponId)
		{
			PAnimator.SetInteger("Weapon", WeaponId);
		}


		if (WeaponId > 0 && currentStateInfoTag(1) != NoWeaponHashTag && !isPickingObject && !isPassingOver &&
		    !wasFalling && IsGrounded && !wasHealing && currentStateInfoTag (2) != HealHashTag)
		{
			if (!RollingStarted && currentStateInfoTag(0) != RollHashTag)
			{
		    	if (PWController.CurrentSelectedWeapon != null && PWController.CurrentSelectedWeapon.LeftHandIK != null)
		    	{
		    	    IsHoldingWeapon = true;
		    	}
		    	else
		    	{
		    	    IsHoldingWeapon = false;
		    	}
			}
			else
			{
				IsHoldingWeapon = false;
			}
		}
		else
		{
			IsHoldingWeapon = false;
		}

		if (PAnimator.GetBool("CantAim") != PWController.ReachMinimumDistance)
		{
			PAnimator.SetBool("CantAim", PWController.ReachMinimumDistance);
		}
	}
		
	/// <summary>
	/// Blocks actions during a pick-up, vault, fall, heal, death or a Heal or PickObject state.
	/// </summary>
	private bool canInteract ()
	{
		if (this.IsDead)
		{
			return false;
		}

		if (isPickingObject || isPassingOver || wasFalling || !IsGrounded || wasHealing || this.IsHealing)
		{
			return false;
		}
		
		if (currentStateInfoTag(0) == PickObjectHashTag ||  currentStateInfoTag(2) == HealHashTag)
		{
			return false;
		}
		
		return true;
	}

	private int currentStateInfoTag(int layer)
	{
		return PAnimator.GetCurrentAnimatorStateInfo(layer).tagHash;
	}
	
	/// <summary>
	/// normalizedTime counts loops in its integer part, so thresholds such as &gt; 0.6 stay true
	/// after the first pass.
	/// </summary>
	private float currentAnimationTime(int layer)
	{
		return PAnimator.GetCurrentAnimatorStateInfo(layer).normalizedTime;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so the attack counts while IsAttacking is set, or in an
	/// Attack state that isn't in transition.
	/// </summary>
	public void HitEnemyWithMelee(GameObject gm, RaycastHit hit)
	{
		if (this.IsAttacking || currentStateInfoTag(0) == AttackHashTag && !PAnimator.IsInTransition(0))
		{
			PWController.MeleeAttack(gm, hit);
		}
	}

	/// <summary>
	/// Damage is ignored while a Hit state plays. The reversed ray direction is turned into local
	/// space, jittered by up to 0.2, flattened and normalized. Side 1 means a hit from in front, or
	/// exactly sideways, and -1 means from behind.
	/// </summary>
	public void ReceiveDamage(TPSA_Damage dmg)
	{

        if (IsDead)
		{
			return;
		}

		if (currentStateInfoTag(0) == HitHashTag)
		{
			return;
		}

		if (Health > 0)
		{
			Health = Health - dmg.Damage;

			//Hit direction
			Vector3 hitDir = -dmg.ray.direction;
			//Convert in local coordinates:
			hitDir = this.PTransform.InverseTransformDirection(hitDir);
			hitDir += UnityEngine.Random.insideUnitSphere * .2f;
			hitDir.y = 0f;
			hitDir = hitDir.normalized;

			int side = 1;
			if (hitDir.z > 0)
			{
				side = 1;
			}
			if (hitDir.z < 0)
			{
				side = -1;
			}

			if (!this.PAnimator.GetBool("GetHit"))
			{
				if (currentStateInfoTag(0) != HitHashTag)
				{
					this.PAnimator.SetInteger("HitSide", side);
					this.PAnimator.SetBool("GetHit", true);
				}
			}

			if (Health <= 0)
			{
				Die();
			}
		}
		else
		{
			Die();
		}
	}

	/// <summary>
	/// A hit cancels grenade hold, aim, heal, cover, uncover and attack, and puts back yaw syncing.
	/// </summary>
	private void WaitHit()
	{
		if (currentStateInfoTag(0) == HitHashTag)
		{
			IsHoldingGrenade = false;
			IsAimed = false;
			wasHealing = false;
			wasUncovering = false;
			IsAttacking = false;
			IsInCover = false;
			processCharRotation = true;
			PCamera.SetFreeRotation(false);

			PAnimator.SetBool ("Grenade", false);
			PAnimator.SetBool ("StartCover", false);
			PAnimator.SetBool ("InCover", false);
			PAnimator.SetBool("GetHit", false);
		}
	}

	/// <summary>
	/// Each ragdoll bone copies the pose of the first character Transform with the same name, then
	/// the player object is deactivated.
	/// </summary>
	private void Die()
	{
		if (!IsDead)
		{
			IsDead = true;
			GameObject ragDoll = Instantiate(RagDoll, this.PTransform.position, this.PTransform.rotation);
			
			Transform[] ragdollBones = ragDoll.GetComponentsInChildren<Transform>();
			Transform[] characterBones = this.PTransform.GetComponentsInChildren<Transform>();
			
			for (int i = 0; i < ragdollBones.Length; i++)
			{
				for (int x = 0; x < characterBones.Length; x++)
				{
					if (characterBones[x].name.CompareTo(ragdollBones[i].name) == 0)
					{
						ragdollBones[i].position = characterBones[x].position;
						ragdollBones[i].rotation = characterBones[x].rotation;
						break;
					}
				}
			}

			// The hidden player's Update no longer runs to take camera control away.
			this.PCamera.CanControll = false;
			this.PTransform.gameObject.SetActive(false);
		}
	}


}
