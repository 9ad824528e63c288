/*
 * Manages the player's weapon set and the aiming view: it tracks which entry of Weapons is
 * selected, switches between owned entries, moves the camera zoom and scope overlay while aiming,
 * and fires the selected weapon. Selection lives both in each config's IsSelected flag and in
 * CurrentSelectedWeapon. SelectWeapon, DeactivateAllWeapons and the forward and backward walkers
 * keep the two in step and copy the choice into PController. Update follows the zoom slider,
 * LateUpdate measures the distance under the screen centre, and OnGUI draws the scope.
 * WhileShooting spends a bullet, spawns effects and picks ray, physics or trajectory fire by
 * FireType, and damage reaches targets as a TPSA_Damage sent with SendMessageUpwards.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TPSA_WeaponController : MonoBehaviour
{		
	public TPSA_PlayerController PController;
	public TPSA_WeaponConfig[] Weapons;
	public Transform WeaponRoot;
	[HideInInspector]
	public TPSA_WeaponConfig CurrentSelectedWeapon;
	/// <summary>
	/// Distance from the character to the tagged object under the screen centre, rewritten by
	/// CalculateDistance each LateUpdate while aiming; it is set to the full range when the ray
	/// hits nothing.
	/// </summary>
	public float DistanceToTarget = 800;
	public float MinimumDistanceToAim = 4;
	/// <summary>
	/// True only while a tagged hit lies closer than MinimumDistanceToAim, as computed by
	/// CalculateDistance.
	/// </summary>
	public bool ReachMinimumDistance;
	public bool DrawCrosshair = true;
	/// <summary>
	/// Never set true in this class; Update clears it whenever the player is not aimed, and
	/// WeaponsForward clears it on each switch.
	/// </summary>
	public bool ActivateScope;
	public Texture Crosshair;
	public Texture ScopeTexture;
	public float CrosshairSmoothTime = 0.04f;
	[HideInInspector]
	public float crosshairAnimSpeed;
	/// <summary>
	/// Eases toward crosshairMinSize on each aimed frame and toward crosshairMaxSize on each shot,
	/// so firing widens it and holding aim narrows it again.
	/// </summary>
	public float crosshairCurretSize;
	public float crosshairMaxSize = 120;
	public float crosshairMinSize = 80;
	GameObject go;
	/// <summary>
	/// Earliest Time.time at which the next throttled sound may play; the empty-magazine click and
	/// the ricochet sound share it, so either one can hold off the other for up to a second.
	/// </summary>
	private float lastTimePlayedFX;
	/// <summary>
	/// Same gate for the hit sound, with 0.3 second spacing.
	/// </summary>
	private float lastTimePlayedHit;
	private RaycastHit currentRaycastHit;
	private float lastFOV = 38;
	/// <summary>
	/// Field of view captured in Start; Update restores it whenever the scope is off.
	/// </summary>
	private float fieldOfViewOriginal;
	public AudioSource zoomSound;

    public void PlaySound()
    {
		if (zoomSound != null)
		{
			zoomSound.Play();
		}
    }

	/// <summary>
	/// Index into fOVPoints, copied from the slider each frame; the slider's range must stay within
	/// the array bounds, or the scoped branch of Update throws.
	/// </summary>
	int currentZoomStep;
		
	[SerializeField] float[] fOVPoints;
	/// <summary>
	/// Culling mask used while the scope is active; defaultMask replaces it when the scope ends.
	/// </summary>
	[SerializeField] LayerMask ignoreSniperBody;
	[SerializeField] LayerMask defaultMask;
	public Slider zoomSlider;
	[SerializeField] GameObject mobileZoomObj; // Canvas que irá mostrar os botões - Sera habilitado apenas se o jogo estiver em modo mobile.
	/// <summary>
	/// When true, OnGUI shows mobileZoomObj instead of drawing the scope texture.
	/// </summary>
	[HideInInspector] public bool mobileControls;

	////////////////////////WEAPON
	public float speed = 100;
	public GameObject bullet;
    public Transform bulletEmitter;
	/// <summary>
	/// Most recent projectile spawned by PhysicsFire; FixedUpdate keeps pushing it while it is
	/// active.
	/// </summary>
	GameObject physicsObjects;

    void Start()
	{
		// Every change of the slider value plays the zoom sound.
		zoomSlider.onValueChanged.AddListener((float value) =>
		{
			PlaySound();
		  });
		if(PController.PCamera != null)
		{
			fieldOfViewOriginal = PController.PCamera.MCamera.GetComponent<Camera>().fieldOfView;
		}
		// Clears every weapon first so that only the entry chosen next is shown; index 4 is
		// equipped only if that entry exists and is owned, otherwise nothing stays selected.
		DeactivateAllWeapons();
		SelectWeaponByIndex(4);
	}
	
	void LateUpdate()
	{
		if(PController == null)
			return;

		// Uses a fixed 800 unit range, not the weapon's ShootRange.
		CalculateDistance(800);	
	}
	
	void Update()
	{
		// Casting truncates the slider value to a whole step.
		currentZoomStep = (int)zoomSlider.value;
		
		//Zoom
		if(PController.IsAimed)
		{
			DrawCrosshair = true;	
			crosshairCurretSize = Mathf.SmoothDamp(crosshairCurretSize,crosshairMinSize,ref crosshairAnimSpeed,CrosshairSmoothTime);
			if(CurrentSelectedWeapon != null && CurrentSelectedWeapon.UseScope && ActivateScope)
			{
				// Closes one fifteenth of the remaining gap per frame; from 38 toward a target of
				// 10, the first frame lands at 36.13.
				PController.PCamera.CameraObject.fieldOfView += (fOVPoints[currentZoomStep] - PController.PCamera.CameraObject.fieldOfView) / 15;
				PController.PCamera.CameraObject.cullingMask = ignoreSniperBody;
			}			
			else if(PController.PCamera.CameraObject.fieldOfView != fieldOfViewOriginal)
			{
				// Aimed without a usable scope: restores the stored view and mask, but only while
				// the view still differs.
				PController.PCamera.CameraObject.fieldOfView = fieldOfViewOriginal;	
				PController.PCamera.CameraObject.cullingMask = defaultMask;
			}						
		}
		else
		{
			ActivateScope = false;
			if(PController.PCamera != null)
			{
				if(PController.PCamera.CameraObject.fieldOfView != fieldOfViewOriginal)
				{
					PController.PCamera.CameraObject.fieldOfView = fieldOfViewOriginal;		
					PController.PCamera.CameraObject.cullingMask = defaultMask;
				}
			}
			DrawCrosshair = false;				
		}	
	
	}

    void FixedUpdate()
	{
		if(physicsObjects != null && physicsObjects.activeSelf)
		{
			TPSA_PhysicsFireObject physics = physicsObjects.GetComponent<TPSA_PhysicsFireObject>();
			if(physics == null || CurrentSelectedWeapon == null)
				return;
			
			if(CurrentSelectedWeapon.PhysicsFireObjectPosition != null)
			{
				// The force is applied again on every physics step while the object is active,
				// along the spawn point's current forward, with a random 1 to 49 added each step.
				physics.SelfRigidBody.AddForce(CurrentSelectedWeapon.PhysicsFireObjectPosition.forward * (CurrentSelectedWeapon.Power + Random.Range(1,50)));
			}
		}
	}
		
	void OnGUI()
	{		
		if(Crosshair == null || !DrawCrosshair)
		{
			// With no crosshair texture or while not aiming, the mobile zoom buttons are hidden
			// and nothing is drawn.
			mobileZoomObj.SetActive(false);
			return;
		}

		Color old = GUI.color;
		GUI.depth = 0;
		// Skips drawing while timeScale is zero or while Time.time is still zero.
		if(Time.time != 0 && Time.timeScale != 0)
		{	
			if(DrawCrosshair)
			{
				GUI.color = old;
				
				if(ActivateScope && ScopeTexture != null && CurrentSelectedWeapon != null && CurrentSelectedWeapon.UseScope)
				{
					if(!mobileControls)
					{
						Texture tempScope = ScopeTexture;
						// A weapon's own Scope texture overrides the shared ScopeTexture.
						if(CurrentSelectedWeapon != null && CurrentSelectedWeapon.Scope != null)
							tempScope = CurrentSelectedWeapon.Scope;
						// Covers the whole screen and crops to keep the texture's aspect.
						GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),tempScope,ScaleMode.ScaleAndCrop,true,1);
					}
					else
					{
						mobileZoomObj.SetActive(true);
					}
				}
			}	
		}
	}
	
	
	public void SelectNextWeapon()
	{
		// With nothing owned, the player ends up unarmed.
		if(HasAnyWeapon())
		{
			WeaponsForward();
		}
		else
		{
			DeactivateAllWeapons();
		}
	}
	
	public void SelectPrevWeapon()
	{
		if(HasAnyWeapon())
		{
			WeaponsBackward();
		}
		else
		{
			DeactivateAllWeapons();
		}
	}
	
	/// <summary>
	/// Cycles toward higher indices; passing the last owned entry deselects everything, so the
	/// order runs unarmed, first owned, and so on to the last owned, then unarmed again. Example
	/// with four entries, owned at 1 and 3 and 3 selected: the next index, 4, is past the end, so
	/// all are deactivated, and the following call scans from 0 and picks 1.
	/// </summary>
	void WeaponsForward()
	{
		if(HasWeaponSelected())
		{
			ActivateScope = false;
			PController.zoom = false;
			int qtdWeapons = Weapons.Length;
			int currentIndex = GetCurrentWeaponIndex();
			int nextWeaponIndex = currentIndex + 1;
			
				// The current model is hidden before the search, so when no later owned entry
				// exists, DeactivateAllWeapons completes the clear-out.
				DeactivateSelectedWeapon();
			
				if(nextWeaponIndex > qtdWeapons - 1)
				{
					DeactivateAllWeapons();
				}
				else
				{
					bool nextWeaponFound = false;
					for(int k = nextWeaponIndex; k < qtdWeapons; k++)
					{
						if(Weapons[k].HasWeapon)
						{
							nextWeaponFound = true;
							SelectWeaponByIndex(k);
							return; // break loop
						}
					}
				
					if(!nextWeaponFound)
					{
						DeactivateAllWeapons();
					}
				}
		}
		else
		{
			for(int k = 0; k < Weapons.Length; k++)
			{
				if(Weapons[k].HasWeapon)
				{
					SelectWeaponByIndex(k);
					return; // break loop
				}
			}
		}		
	}
	
	/// <summary>
	/// Mirrors WeaponsForward toward lower indices, but from the unarmed state it jumps to the last
	/// index, which SelectWeaponByIndex ignores when that entry isn't owned.
	/// </summary>
	void WeaponsBackward()
	{
		if(HasWeaponSelected())
		{		
			int currentIndex = GetCurrentWeaponIndex();
			int nextWeaponIndex = currentIndex - 1;
			
				DeactivateSelectedWeapon();
			
				if(nextWeaponIndex >= 0)
				{
					bool weaponFound = false;
					for(int k = nextWeaponIndex; k >= 0; k--)
					{
						if(Weapons[k].HasWeapon)
						{
							weaponFound = true;
							SelectWeaponByIndex(k);
							return; // break loop
						}
					}
				
					if(!weaponFound)
					{
						DeactivateAllWeapons();
					}
				}
				else
				{
					DeactivateAllWeapons();
				}
		}
		else
		{
			SelectWeaponByIndex( Weapons.Length -1 );
		}
	}
	
	/// <summary>
	/// The index must not be negative, or the array access throws; indices past the end, null
	/// entries and unowned entries are ignored.
	/// </summary>
	public void SelectWeaponByIndex(int weaponIndex)
	{		
		if(HowManyWeaponsPlayerHas() == 0)
		{
			return;
		}
		
		if(weaponIndex < Weapons.Length && Weapons[weaponIndex] != null)
		{
			if(Weapons[weaponIndex].HasWeapon)
			{
				SelectWeapon(Weapons[weaponIndex].WeaponId);
			}
		}
	}
		
	/// <summary>
	/// Marks each owned entry with this WeaponId as selected and clears all others, then pushes the
	/// choice into PController (weapon id, left-hand IK target, right-hand rotation) and shows its
	/// model. It does not hide the previously shown model; the walkers call
	/// DeactivateSelectedWeapon first. An id matching no owned entry clears every flag but leaves
	/// CurrentSelectedWeapon pointing at the old entry, so HasWeaponSelected then reports false.
	/// </summary>
	public void SelectWeapon(int weaponId)
	{		
		if(HowManyWeaponsPlayerHas() == 0)
		{
			return;
		}
		
		int qtdWeapons = Weapons.Length;
		for(int k = 0; k < qtdWeapons; k++)
		{
			if(Weapons[k].HasWeapon && Weapons[k].WeaponId == weaponId)
			{
				Weapons[k].IsSelected = true;
				CurrentSelectedWeapon = Weapons[k];
				PController.WeaponId = Weapons[k].WeaponId;
				PController.IKArmSolver.Target = Weapons[k].LeftHandIK;
				PController.AimController.RightHandRotationAdjust = Weapons[k].RightHandRotationAdjust;
				ActivateSelectedWeapon();
			}
			else
			{
				Weapons[k].IsSelected = false;
			}
		}
		
	}
    #region Control functions

    /// <summary>
    /// Returns the last index that is both owned and selected, or 0 when none is, which looks the
    /// same as index 0 being selected.
    /// </summary>
    public int GetCurrentWeaponIndex()
	{
		int weaponIndex = 0;
		int qtdWeapons = Weapons.Length;
		for(int k = 0; k < qtdWeapons; k++)
		{
			if(Weapons[k].HasWeapon && Weapons[k].IsSelected == true)
			{
				weaponIndex = k;
			}
		}
		return weaponIndex;
	}
	
	public bool HasAnyWeapon()
	{
		bool has = false;
		if(HowManyWeaponsPlayerHas() > 0)
		{
			has = true;
		}
		return has;
	}
	
	/// <summary>
	/// An empty array gives 0, which turns both selection methods into no-ops.
	/// </summary>
	public int HowManyWeaponsPlayerHas()
	{
		int qtd = 0;
		int qtdWeapons = Weapons.Length;
		if(qtdWeapons > 0)
		{
			for(int k = 0; k < qtdWeapons; k++)
			{
				if(Weapons[k].HasWeapon)
					qtd += 1;
			}
		}
		return qtd;
	}
		
	public void ActivateSelectedWeapon()
	{
		if(CurrentSelectedWeapon != null)
		{
			// A CurrentSelectedWeapon whose flag has been cleared is not shown again.
			if(CurrentSelectedWeapon.IsSelected && !CurrentSelectedWeapon.WeaponGM.activeSelf)
			{
				CurrentSelectedWeapon.WeaponGM.SetActive(true);	
			}
		}
	}
	
	public void DeactivateSelectedWeapon()
	{
		if(CurrentSelectedWeapon != null)
		{
			if(CurrentSelectedWeapon.IsSelected && CurrentSelectedWeapon.WeaponGM.activeSelf)
			{
				CurrentSelectedWeapon.WeaponGM.SetActive(false);	
			}
		}
	}
	
	/// <summary>
	/// Hides each entry through Weapon.gameObject rather than WeaponGM; null entries and entries
	/// with no Weapon transform are skipped and keep their IsSelected flag. PController.WeaponId is
	/// then reset to 0.
	/// </summary>
	public void DeactivateAllWeapons()
	{
		int qtdWeapons = Weapons.Length;
		for(int k = 0; k < qtdWeapons; k++)
		{
			if(Weapons[k] != null)
			{
				if(Weapons[k].Weapon == null)
				{
					continue;
				}
				Weapons[k].IsSelected = false;
				Weapons[k].Weapon.gameObject.SetActive(false);
			}
		}
		CurrentSelectedWeapon = null;
		PController.WeaponId = 0;
	}
	
	public bool HasWeaponSelected()
	{
		if(CurrentSelectedWeapon != null)
		{
			if(CurrentSelectedWeapon.IsSelected)
			{
				return true;
			}
		}
		
		return false;
	}
	
	#endregion

	void createMuzzleFlash()
	{
		if(CurrentSelectedWeapon.MuzzleFlashPosition == null || CurrentSelectedWeapon.MuzzleFlash == null)
			return;
		
		// Rolls the flash anchor by a random angle about its local Z; the rotation builds up on
		// the anchor and is copied into the spawned flash.
		CurrentSelectedWeapon.MuzzleFlashPosition.transform.localRotation *= Quaternion.Euler(0, 0, Random.Range(0, 360));
		Quaternion randomRotation = CurrentSelectedWeapon.MuzzleFlashPosition.transform.rotation;
		Vector3 moveToPosition= CurrentSelectedWeapon.MuzzleFlashPosition.transform.position;
		
		GameObject newMuzzleFlash = Instantiate(CurrentSelectedWeapon.MuzzleFlash,moveToPosition,randomRotation);	
		
		//Attach fx to weapon bone
		TPSA_Utils.SetParentToObject(newMuzzleFlash,CurrentSelectedWeapon.MuzzleFlashPosition);		
	}
	
	void createCapsule()
	{
		if(CurrentSelectedWeapon.Capsule == null)
			return;
		
		// The casing spawns 0.2 units above the weapon root with a random orientation and is
		// pushed along CapsulePosition's right axis, or the weapon's right when none is set, with
		// CapsuleForce plus 1 to 49; the prefab needs a Rigidbody.
		GameObject newCapsule = Instantiate(CurrentSelectedWeapon.Capsule, CurrentSelectedWeapon.Weapon.position + new Vector3(0,0.2f,0), Random.rotation);

		if(CurrentSelectedWeapon.CapsulePosition == null)
		{
			newCapsule.GetComponent<Rigidbody>().AddForce(CurrentSelectedWeapon.Weapon.right * (CurrentSelectedWeapon.CapsuleForce + Random.Range(1,50)));
		}
		else
		{
			newCapsule.GetComponent<Rigidbody>().AddForce(CurrentSelectedWeapon.CapsulePosition.right * (CurrentSelectedWeapon.CapsuleForce + Random.Range(1,50)));
		}
	}	
	
	void createBulletMark(RaycastHit hit)
	{
	}

	/// <summary>
	/// Called for each shot and requires a selected weapon. A MuzzleFlashPosition is needed
	/// whenever either sound is set, because both play at the muzzle. With an empty magazine, the
	/// click plays at most once per second.
	/// </summary>
	public void WhileShooting()
	{	
		if(CurrentSelectedWeapon.BulletsLeft > 0)
		{
				crosshairCurretSize = Mathf.SmoothDamp(crosshairCurretSize, crosshairMaxSize, ref crosshairAnimSpeed, CrosshairSmoothTime);
				if (CurrentSelectedWeapon.ShootSound != null)
				{
					TPSA_Utils.PlaySoundAtPosition(CurrentSelectedWeapon.ShootSound, CurrentSelectedWeapon.MuzzleFlashPosition.transform.position, 0.5f, CurrentSelectedWeapon.MuzzleFlashPosition, 1f);
				}

				// The bullet is spent before dispatch, so a FireType outside the three handled
				// ones still consumes ammo.
				CurrentSelectedWeapon.BulletsLeft--;
				createCapsule();
				createMuzzleFlash();

				if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Raycast)
				{
					RaycastFire();
				}
				else if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Physics)
				{
					PhysicsFire();
				}
				else if (CurrentSelectedWeapon.FireType == TPSA_FireType.Type.Trajectory)
				{
					TrajectoryFire();
				}
		}
		else
		{
			if(lastTimePlayedFX < Time.time)
			{
				lastTimePlayedFX = Time.time + 1;
				if(CurrentSelectedWeapon.NoBulletsSound != null)
				{
					TPSA_Utils.PlaySoundAtPosition(CurrentSelectedWeapon.NoBulletsSound, CurrentSelectedWeapon.MuzzleFlashPosition.transform.position, 0.5f, CurrentSelectedWeapon.MuzzleFlashPosition, 1f);
				}
			}
		}
	}
	
	/// <summary>
	/// Reloads only when a spare box remains.
	/// </summary>
	public void WhileReloading()
	{
		if(CurrentSelectedWeapon.BulletBoxCount > 0)
		{
			UseBulletBox();
		}
	}
	
	public void UseBulletBox()
	{
		// A count at or below zero is clamped to 0; otherwise one box refills the magazine to
		// MaxBullets, replacing what was left rather than adding to it.
		if(CurrentSelectedWeapon.BulletBoxCount <= 0)
		{
			CurrentSelectedWeapon.BulletBoxCount = 0;
			return;
		}
		
		CurrentSelectedWeapon.BulletBoxCount--;
		CurrentSelectedWeapon.BulletsLeft = CurrentSelectedWeapon.MaxBullets;
	}
	
	/// <summary>
	/// Each entry with this id becomes owned and is equipped at once; an unknown id changes
	/// nothing.
	/// </summary>
	public void PickUpWeapon(int weaponId)
	{	
		foreach(TPSA_WeaponConfig wpc in Weapons)
		{
			if(wpc.WeaponId == weaponId)
			{
				wpc.HasWeapon = true;
				SelectWeapon(weaponId);
			}
		}
	}
		
	/// <summary>
	/// Adds boxes to every weapon of this bullet type, owned or not, clamped at each weapon's
	/// BulletBoxMax; for example, 4 boxes plus 3 picked up gives 7, clamped to 5 when the max is 5.
	/// </summary>
	public void PickBulletBox(int qtd, TPSA_BulletType.Type tp)
	{		
		foreach(TPSA_WeaponConfig wpc in Weapons)
		{
			if(wpc.BulletType == tp)
			{
				wpc.BulletBoxCount += qtd;
				if(wpc.BulletBoxCount > wpc.BulletBoxMax)
				{
					wpc.BulletBoxCount = wpc.BulletBoxMax;
				}
			}
		}
	}

    #region FX functions
    public void Shoot(Transform hitInfo)
    {
       
        Instantiate(bullet, bulletEmitter.transform.position, bulletEmitter.transform.rotation);

		// Every ray hit spawns a visual bullet at the emitter. Slow motion starts on a hit on an
		// object named "Body".
		if (hitInfo.name == "Body")
			SlowMotion();
	}

	public void SlowMotion()
    {
		Time.timeScale = 0.3f;
		// Keeps the physics step in proportion to the slowed time: 0.3 * 0.02 gives a step of 0.006.
		// This class never restores timeScale.
		Time.fixedDeltaTime = Time.timeScale * .02f;
    }
	#endregion

	/// <summary>
	/// Casts from the centre of Camera.main's viewport. A hit on an untagged collider leaves
	/// DistanceToTarget at its previous value but sets ReachMinimumDistance false. With
	/// MinimumDistanceToAim 4, a tagged hit 3 units away sets it true, and one at 5 sets it false.
	/// </summary>
	void CalculateDistance(float _range)
    {
		if (!PController.IsAimed || CurrentSelectedWeapon == null || CurrentSelectedWeapon.MuzzleFlashPosition == null)
			return;

		RaycastHit hit;
		Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		bool found = false;

		if (Physics.Raycast(ray, out hit, _range))
		{
			if(hit.collider != null && hit.collider.tag != null && hit.collider.tag != string.Empty && hit.collider.tag != "Untagged")
			{
				found = true;
				DistanceToTarget = Vector3.Distance(hit.point,PController.AimController.Character.position);
			}
		}
		else
		{
			found = false;
			DistanceToTarget = _range;
		}
		
		if(DistanceToTarget > 0 && DistanceToTarget < MinimumDistanceToAim && found)
		{
			ReachMinimumDistance = true;
		}
		else
		{
			ReachMinimumDistance = false;
		}
    }
	
	private GameObject InstantiateParticle(RaycastHit hit, GameObject particle)
	{
		// Aligns the effect's up axis with the surface normal and parents it to the hit object so
		// it moves with it.
		var hitRotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
		
		//Instantiate the particle on the hit point
		GameObject newFX = Instantiate(particle, hit.point, hitRotation);
		
		//Attach fx to target
		newFX.transform.parent = (hit.transform);
		
		return newFX;
	}
	
	/// <summary>
	/// Builds a damage record with an empty ray from the weapon's Damage and Power and sends
	/// ReceiveDamage up gm's hierarchy; gm needs a Collider, whose tag chooses the particle.
	/// </summary>
	public void MeleeAttack(GameObject gm, RaycastHit hit)
	{
		TPSA_Damage tpsa_damage = new TPSA_Damage();
		tpsa_damage.hit = hit;
		tpsa_damage.collider = gm.GetComponent<Collider>();
		tpsa_damage.ray = new Ray();
		tpsa_damage.Damage = CurrentSelectedWeapon.Damage;
		tpsa_damage.Power = CurrentSelectedWeapon.Power;
		gm.GetComponent<Collider>().SendMessageUpwards("ReceiveDamage", tpsa_damage ,SendMessageOptions.DontRequireReceiver);
		
		GameObject newFX = TPSA_HitParticle.Instance.SelectHitParticle(gm.GetComponent<Collider>().tag);
		if(newFX != null)
		{
			InstantiateParticle(hit, newFX);
		}
	}
	
	/// <summary>
	/// Casts BulletPerShot rays, each through a viewport point jittered by up to Accuracy on both
	/// axes around the centre; Accuracy 0.02 keeps them within 0.48 to 0.52. Only tagged colliders
	/// get sounds, particles, the visual bullet and ReceiveDamage.
	/// </summary>
	void RaycastFire()
	{
		if(!HasWeaponSelected())
			return;
		
		for(int k = 0; k < CurrentSelectedWeapon.BulletPerShot; k++)
		{
			Vector3 bulletDirection;
			RaycastHit hit;
			
			Ray ray = PController.PCamera.CameraObject.ViewportPointToRay(new Vector3(0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0));
			if(Physics.Raycast(ray, out hit, CurrentSelectedWeapon.ShootRange))
			{
				// Points from the hit back toward the muzzle; the force below negates it, so the
				// rigidbody is pushed away from the muzzle.
				bulletDirection = -(hit.point - CurrentSelectedWeapon.MuzzleFlashPosition.position).normalized;
				if (hit.rigidbody)
					hit.rigidbody.AddForceAtPosition(-CurrentSelectedWeapon.Power * bulletDirection, hit.point);
					
				if(hit.collider != null && hit.collider.tag != null && hit.collider.tag != string.Empty && hit.collider.tag != "Untagged")
				{
					//SoundFx Metal chipo
					int random = Random.Range(0, 6);
					if (random == 0 || random == 3 || random == 6)
                    {
						if (lastTimePlayedFX < Time.time)
						{
							lastTimePlayedFX = Time.time + 1;
							TPSA_Utils.PlaySoundAtPosition(TPSA_Sounds.Instance.SelectRandomFxAudio(), hit.point, 1, hit.transform, 1);
						}
					}
								
					GameObject newFX = TPSA_HitParticle.Instance.SelectHitParticle(hit.collider.tag);
					if(newFX != null)
					{
						InstantiateParticle(hit, newFX);
					}
					Shoot(hit.collider.transform);
					// Hit sounds stay at least 0.3 seconds apart across all rays and shots.
					if (lastTimePlayedHit < Time.time)
					{
						lastTimePlayedHit = Time.time + 0.3f;
						TPSA_Utils.PlaySoundAtPosition(TPSA_Sounds.Instance.SelectHitAudio(hit.collider.tag), hit.point, 1, hit.transform, 1.6f);
					}	
									
				    TPSA_Damage tpsa_damage = new TPSA_Damage();
				    tpsa_damage.hit = hit;
				    tpsa_damage.collider = hit.collider;
				    tpsa_damage.ray = ray;
				    tpsa_damage.Damage = CurrentSelectedWeapon.Damage;
				    tpsa_damage.Power = CurrentSelectedWeapon.Power;
				    hit.collider.SendMessageUpwards("ReceiveDamage", tpsa_damage ,SendMessageOptions.DontRequireReceiver);
				
                    newFX = null;
				}
			}
		}
	}

	/// <summary>
	/// Spawns the projectile with a damage record that has no hit or collider, and switches on its
	/// physics. It is stored in physicsObjects, replacing any earlier one, so FixedUpdate drives
	/// only the newest. The prefab needs TPSA_PhysicsFireObject, a Rigidbody and a Collider.
	/// </summary>
	void PhysicsFire()
	{
		if(CurrentSelectedWeapon.PhysicsFireObject != null && CurrentSelectedWeapon.PhysicsFireObjectPosition != null)
		{
			TPSA_Damage tpsa_damage = new TPSA_Damage();
			tpsa_damage.hit = new RaycastHit();
			tpsa_damage.collider = null;
			tpsa_damage.ray = new Ray();
			tpsa_damage.Damage = CurrentSelectedWeapon.Damage;
			tpsa_damage.Power = CurrentSelectedWeapon.Power;	
				
			{
                Ray ray = PController.PCamera.CameraObject.ViewportPointToRay(new Vector3(0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0.5f + UnityEngine.Random.Range(-CurrentSelectedWeapon.Accuracy, CurrentSelectedWeapon.Accuracy), 0));
                RaycastHit hit;
                Physics.Raycast(ray, out hit, CurrentSelectedWeapon.ShootRange);

                GameObject newPhysics = Instantiate(CurrentSelectedWeapon.PhysicsFireObject,CurrentSelectedWeapon.PhysicsFireObjectPosition.position,CurrentSelectedWeapon.PhysicsFireObjectPosition.rotation);	
				TPSA_PhysicsFireObject physicsController = newPhysics.GetComponent<TPSA_PhysicsFireObject>();	
				physicsController.DamageInformation = tpsa_damage;
				Rigidbody rigid = newPhysics.GetComponent<Rigidbody>();
					rigid.isKinematic = false;
				rigid.GetComponent<Collider>().isTrigger = false;
				physicsObjects = newPhysics;
			}
		}
	}

	/// <summary>
	/// Requires PhysicsFireObject and PhysicsFireObjectPosition to be set. The projectile's
	/// velocity is zeroed, and one impulse from PController.GetStartingVelocity launches it. It is
	/// not stored in physicsObjects, so FixedUpdate never pushes it.
	/// </summary>
	void TrajectoryFire()
    {
		TPSA_Damage tpsa_damage = new TPSA_Damage();
		tpsa_damage.hit = new RaycastHit();
		tpsa_damage.collider = null;
		tpsa_damage.ray = new Ray();
		tpsa_damage.Damage = CurrentSelectedWeapon.Damage;
		tpsa_damage.Power = CurrentSelectedWeapon.Power;

        {
		
			GameObject newPhysics = Instantiate(CurrentSelectedWeapon.PhysicsFireObject,CurrentSelectedWeapon.PhysicsFireObjectPosition.position,CurrentSelectedWeapon.PhysicsFireObjectPosition.rotation);	
			TPSA_PhysicsFireObject physicsController = newPhysics.GetComponent<TPSA_PhysicsFireObject>();	
			physicsController.DamageInformation = tpsa_damage;
		
			Rigidbody rigid = newPhysics.GetComponent<Rigidbody>();
				rigid.isKinematic = false;
			rigid.GetComponent<Collider>().isTrigger = false;
			rigid.GetComponent<Rigidbody>().velocity = Vector3.zero;
			rigid.GetComponent<Rigidbody>().AddForce(PController.GetStartingVelocity(), ForceMode.Impulse);
		}
	}
}
