using UnityEngine;
using System.Collections;
using System;

public class SMG : MonoBehaviour {
	public float range = 100f;				// Maximum range
	public float fireRate = 0.05f; 			// In seconds
	public float force = 10f;				// How much force the bullet impacts with
	public float damage = 5f;				// How much damage the bullet does
	public int clips = 20;					// How many clips you have
	public int bulletsPerClip = 40;			// How many bullets in a clip at reload state
	public int playReloadWarningAt = 5;		// When bullets are left in clip should reload warning be played?
	private ProtectedVaribles.Encrypted<int> bulletsLeft = 0; // Bullets left in actual clip

	public GUISkin hudGUISkin;
	public Color HUDColor;
	public Texture2D crosshairTextureUp;
	public Texture2D crosshairTextureDown;
	public Texture2D crosshairTextureLeft;
	public Texture2D crosshairTextureRight;

	// Audio	
	public AudioEvent smgShotPrefab = null;
	private AudioEvent smgShot = null;
	public AudioEvent smgDryClickPrefab = null;
	private AudioEvent smgDryClick = null;
	public AudioEvent smgSilencedShotPrefab = null;
	private AudioEvent smgSilencedShot = null;
	public AudioEvent smgReloadWarningPrefab = null;
	private AudioEvent smgReloadWarning = null;
	private float nextFireTime = 0f;
	private bool reloading = false;

	// Casing
	public GameObject casingParticleEffect = null;
	public GameObject casingBone = null;
	public GameObject casingPrefab = null;

	// Current accuracy spread information.
	private Accuracy curAccuracy;
	private float accuracy = 0.0f;
	private PuppetMaster puppetMaster = null;

	// HUD
	private float uiElemHeight = 16;
	private float uiElemLineHeight = 2;
	private float uiElemWidth = 400;
	private float uiElemTotalHeight = 0;

	void Start () {
		puppetMaster = GetComponent<PuppetMaster>();
		if(!puppetMaster) {
			Debug.LogError(name + ": Could not find a puppeteer on same gameobject - please fix!");
		}
		if(smgShotPrefab) {
			smgShot = Instantiate(smgShotPrefab) as AudioEvent;
		}
		if(smgDryClickPrefab) {
			smgDryClick = Instantiate(smgDryClickPrefab) as AudioEvent;
		}
		if(smgSilencedShotPrefab) {
			smgSilencedShot = Instantiate(smgSilencedShotPrefab) as AudioEvent;
		}
		if(smgReloadWarningPrefab) {
			smgReloadWarning = Instantiate(smgReloadWarningPrefab) as AudioEvent;
		}

		// Start with a full clip. OnLevelUp can still change bulletsPerClip after this.
		bulletsLeft = bulletsPerClip; // 1 Clip in ready for reload state.

		uiElemTotalHeight = uiElemHeight+uiElemLineHeight;

		// Called once here so accuracy and clip size are set before the first Update.
		SkillManager.instance.OnLevelUp += OnLevelUp;
		OnLevelUp();
		ChallengeManager.instance.OnBeginChallenge += OnBeginChallenge;
	}

	void OnLevelUp() {
		curAccuracy = SkillManager.instance.GetAccuracy();
		bulletsPerClip = SkillManager.instance.GetBulletsPerClip();
	}

	void OnBeginChallenge() {
		// Each new challenge starts with a full clip at the current skill level.
		bulletsLeft = bulletsPerClip;
	}

	void Update () {

		if(ChallengeManager.instance.CurrentState == ChallengeManager.State.Running && ChallengeManager.instance.Paused == false) {
			if((Input.GetKeyDown("r") || (Input.GetMouseButtonUp(2))) && CanReload()) {
				StartCoroutine(Reload());
			}
			else if(Input.GetButton("Fire1")) {
				// Holding fire on an empty clip does nothing. Only a fresh press gives the dry
				// click and starts a reload.
				if(bulletsLeft==0) {
					if(Input.GetButtonDown("Fire1") && reloading == false) { // Play sound if trying to shoot without bullets left.
						smgDryClick.Play();
						StartCoroutine(Reload());
					}
				}
				else
					Fire();
			}	
		}		

		// Reduce inaccuracy based on acceleration.	
		float baseInaccuracy;
		float contractionSpeed;	
		if (puppetMaster != null && puppetMaster.IsAimingFromHip()) {
			baseInaccuracy = curAccuracy.baseInaccuracyHip;
			contractionSpeed = curAccuracy.contractionSpeedHip;
		}
		else {
			baseInaccuracy = curAccuracy.baseInaccuracy;
			contractionSpeed = curAccuracy.contractionSpeed;
		}	
			
		// Exponential ease toward the base inaccuracy, so the result does not depend on frame
		// rate. Example: with contractionSpeed 0.2 and deltaTime 0.02, about 9.5% of the remaining
		// gap closes each frame.
		accuracy += (baseInaccuracy - accuracy)
			* (1.0f - Mathf.Exp(-Time.deltaTime / contractionSpeed));
	}

	void LateUpdate () {
	
	}


	/**
	 * Tries to fire a bullet out in the eternity if clip has bullets left.
	 */
	void Fire() {
		if(bulletsLeft==0 || reloading == true)
			return;
		
		// Adjust nextFireTime if that time has passed already
		if(Time.time - fireRate > nextFireTime) {
			nextFireTime = Time.time - Time.deltaTime;
		}

		// Several shots can leave in one frame when fireRate is below the frame time. Example:
		// fireRate 0.05 at 10 fps gives two shots per frame.
		while(nextFireTime < Time.time && bulletsLeft != 0) {  // Fire until out of time
			FireOneShot();

			// Maximum inaccuracy when firing (outer ring will cover it top/bottom/left/right)
			float maxAccuracy;
			float perShotInaccuracy;
			if(puppetMaster.IsAimingFromHip()) {
				maxAccuracy = curAccuracy.maxOuterRingHip;
				perShotInaccuracy = curAccuracy.perShotInaccuracyHip;
			}
			else {
				maxAccuracy = curAccuracy.maxOuterRing;
				perShotInaccuracy = curAccuracy.perShotInaccuracy;
			}
			
			// Accuracy increases when firing and is maxed at the outer circle spawns on crosshair.
			accuracy = Mathf.Min(accuracy + perShotInaccuracy, maxAccuracy);		
			
			// Increase next fire with given rate of fire.
			nextFireTime += fireRate;
		}
	}
	/**
	 * Walks up the transform hierarchy of the hit object to find a target script.
	 */
	Target FindTargetScriptInTransformHierarchy(Transform transform) {
		Target target = null;
		// The root object is checked too, so a Target on it is found.
		for ( ; transform != null && target == null; transform = transform.parent) {
			target = transform.GetComponent<Target>();
		}
		
		return target;		
	}

	/* Uses a gaussian distribution instead of square.
	 * @PARAM:	Maximum degree of inaccuracy
	 */
	Vector3 getGaussianRandomDirectionWithinAngle (float degrees) {
		float angleLimit = degrees*Mathf.Deg2Rad;

		Vector3 direction = new Vector3();
		float x;
		float y;
		float s;
		// Rejection sampling keeps only points strictly inside the unit circle. The zero point is
		// not excluded.
		do {
			x = UnityEngine.Random.Range(-1f,1f);
			y = UnityEngine.Random.Range(-1f, 1f);
			s = x * x + y * y;
		} while(s >= 1f);
		// Polar Box-Muller step that turns the accepted point into gaussian offsets. Dividing by 3
		// keeps most samples within the unit range.
		s = Mathf.Sqrt(-2f * Mathf.Log(s, 2.718f) / s);
		direction.x = x * s / 3f;
		direction.y = y * s / 3f;
		direction.z = 0f;
		// The forward component is cot(angle), so a unit sideways offset lies at the given angle
		// off the view axis. An accuracy of 0 makes this infinite.
		direction.z = 1f / Mathf.Tan(angleLimit);
		return direction;
	}
		
	void FireOneShot () {
	
		// Calculate the direction of the shot.
		Vector3 direction = getGaussianRandomDirectionWithinAngle(accuracy);
		
		// Apply direction from camera transformed into Raycast world space.
		Camera camera = Camera.main;
		direction = camera.transform.TransformDirection(direction);
		
		// Hit this ray with physics engine.
		RaycastHit hit;
		if (Physics.Raycast(camera.transform.position, direction, out hit, range)) {
			// Find out if we hit a target.
			Target target = FindTargetScriptInTransformHierarchy(hit.transform);
			if(target) {
				HitInfo hitInfo = new HitInfo(hit, direction, force, damage);
				// The target may replace the hit, so the impact effects below use the point and
				// collider it returns.
				hit = target.TakeHitInfo(hitInfo);
			}

			// Get material from the raycast hit.
			CombinedParticleEmitters particleEmitter = ImpactEffectManager.instance.GetParticleEmitter(hit.collider.sharedMaterial);
			if(particleEmitter) {
				particleEmitter.transform.position = hit.point;
				particleEmitter.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
				particleEmitter.Emit();
			}

			// Also get audio event
			AudioEvent audioEvent = ImpactEffectManager.instance.GetAudioEvent(hit.collider.sharedMaterial);
			if(audioEvent) {
				audioEvent.PlayClipAtPosition(hit.point);
			}
		}
		
		// Sounds and Particle Effects
		if(puppetMaster.MuzzleConf == PuppetMaster.MuzzleConfiguration.confSilencer && smgSilencedShot)
			smgSilencedShot.Play();
		else if(smgShot)
			smgShot.Play();

		// Muzzle effect
		casingParticleEffect.GetComponent<CombinedParticleEmitters>().Emit();
		
		// Casing (60 degrees per bone 6 bones 240 degrees roundtrip this is muy fast so needs adjust values). I chose 90 (Forward is -180)
		GameObject casing = (GameObject)Instantiate(casingPrefab, casingBone.transform.position, casingBone.transform.rotation*Quaternion.AngleAxis(90, Vector3.forward));
		// The casing is thrown along the bone's local X at about 1.6 units per second, with a
		// little random jitter.
		casing.rigidbody.velocity = casingBone.transform.rotation * (new Vector3(1.6f,0,0)+UnityEngine.Random.insideUnitSphere*0.2f);
		casing.rigidbody.AddRelativeTorque((Vector3.forward + UnityEngine.Random.insideUnitSphere)*(100 + UnityEngine.Random.value*30));
		
		puppetMaster.fire(0f);
		// Ammo is only taken after the shot and its effects, so the warning check below sees the
		// count after this shot.
		bulletsLeft -= 1; // decrease ammunitions by 1 bullet after a shot
		
		// Reload warning
		if(bulletsLeft == playReloadWarningAt && smgReloadWarning) {
			smgReloadWarning.Play();
		}
	}

	/* 
	 * Amount of bullets lower than required.
	 */
	bool CanReload()
	{
		// Reloading is refused while a reload is running or while the clip is already full.
		return reloading == false && bulletsLeft < bulletsPerClip;
	}

	IEnumerator Reload()
	{
		// This check is repeated because callers start the coroutine directly.
		if (!CanReload())
			yield break;
		
		reloading = true;
		
		// The 5 second wait is used only when there is no PuppetMaster to give the animation
		// length.
		float playTime = 5f;
		if(puppetMaster) {
			// The animation depends on how much ammo is left: empty, at or below the warning
			// level, or above it.
			if(bulletsLeft == 0)
				playTime = puppetMaster.playReloadFull();
			else if(bulletsLeft <= playReloadWarningAt)
				playTime = puppetMaster.playReloadEmpty();
			else
				playTime = puppetMaster.playReloadReuse();
		}		
		yield return new WaitForSeconds(playTime);

		// The clip is refilled only after the animation has finished. The clips field is not
		// reduced here.
		bulletsLeft = bulletsPerClip;
		reloading = false;
	}

	/**
	 * Returns how many bullets are left in current clip.
	 */
	int GetBulletsLeft() {
		return bulletsLeft;
	}

	/**
	 * Takes care of Graphical User Interface.
	 */	
	void OnGUI () {
		// Only draw crosshair and labels if is running.
		if(ChallengeManager.instance.CurrentState == ChallengeManager.State.Running && ChallengeManager.instance.Paused == false && HelmetControl.instance.Ready()) {
			GUI.skin = hudGUISkin;
			GUI.color = HUDColor;
			
			// Everything is done with screencoordinates....	
			Camera camera = Camera.main;
			
			// Converts the angular spread into pixels, scaled by half the screen diagonal over the
			// camera's field of view. Example: accuracy 3, fov 60, and a 1920x1080 screen diagonal
			// of about 2203 give 0.4*3/60*2203/2 ≈ 22 px.
			float outerRingSpace = 0.4f * accuracy / camera.fov * Mathf.Sqrt( (float)(Screen.width*Screen.width + Screen.height*Screen.height)) / 2;
			
			if(puppetMaster.AllowCrosshair()) {
				// Up
				if(crosshairTextureUp) {
					float x = crosshairTextureUp.width;
					float y = crosshairTextureUp.height;
					// Each arm is pushed out from the centre by outerRingSpace, so the gap widens
					// as the spread grows.
					Rect positionUp = new Rect( (Screen.width - x) * 0.5f, Screen.height * 0.5f - y-outerRingSpace, x, y);
					GUI.DrawTexture(positionUp,crosshairTextureUp);	
				}
				// Down
				if(crosshairTextureDown) {
					float x = crosshairTextureDown.width;
					float y = crosshairTextureDown.height;
					Rect positionDown = new Rect((Screen.width - x) * 0.5f, Screen.height * 0.5f+outerRingSpace, x, y );
					GUI.DrawTexture(positionDown, crosshairTextureDown);	
				}
				// Left
				if(crosshairTextureLeft) {
					float x = crosshairTextureLeft.width;
					float y = crosshairTextureLeft.height;
					Rect positionLeft = new Rect(Screen.width * 0.5f - x-outerRingSpace, (Screen.height - y) * 0.5f, x, y );
					GUI.DrawTexture(positionLeft, crosshairTextureLeft);
				}
				// Right
				if(crosshairTextureRight) {
					float x = crosshairTextureRight.width;
					float y = crosshairTextureRight.height;
					Rect positionRight = new Rect(Screen.width * 0.5f + outerRingSpace, (Screen.height - y) * 0.5f, x, y );
					GUI.DrawTexture(positionRight, crosshairTextureRight);	
				}
			}

			// Each hint sits in a fixed slot by its index, so a hidden toggle leaves a blank row
			// rather than moving later rows up.
			Rect actionBox = new Rect(10, 10, 300, 300);
			
			Color half = new Color(HUDColor.r,HUDColor.g,HUDColor.b,0.3f);
			GUI.color = half;
			GUI.BeginGroup(actionBox);
			Rect menu = new Rect(0, 0 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
			GUI.Label(menu, "'Tab': Settings");			

			if(SkillManager.instance.CanToggleSilencer()) {
				Rect silencer = new Rect(0, 1 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
				GUI.Label(silencer, "'1': Toggle Suppressor");
			}
			
			if(SkillManager.instance.CanToggleRedDot()) {
				Rect redDot = new Rect(0, 2 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
				GUI.Label(redDot, "'2': Toggle Reddot");
			}
			
			if(SkillManager.instance.CanToggleScope()) {
				Rect telescopicSight = new Rect(0, 3 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
				GUI.Label(telescopicSight, "'3': Toggle EFR");
			}
			
			if(SkillManager.instance.CanToggleFlashlight()) {
				Rect flashlight = new Rect(0, 4 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
				GUI.Label(flashlight, "'F': Toggle Flashlight");
			}
			GUI.EndGroup();

		
			GUI.color = HUDColor;
			
			Rect textBox = new Rect(Screen.width/4 - 100, Screen.height-4*uiElemTotalHeight, uiElemWidth, uiElemTotalHeight*4);			
			GUI.BeginGroup(textBox);

			Rect ammoAmount = new Rect(0, 0, uiElemWidth, uiElemHeight);
			GUI.Label(ammoAmount, "AMMO:");
			Rect showAmount = new Rect(50, 0, uiElemWidth, uiElemHeight);
			GUI.Label(showAmount, ((int)bulletsLeft).ToString());
			
			Rect type = new Rect(0, 1 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
			GUI.Label(type, "TYPE:");
			Rect showType = new Rect(50, 1 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
			GUI.Label(showType, "AP");
			
			Rect mode = new Rect(0, 2 * uiElemTotalHeight, uiElemWidth, uiElemHeight);
			GUI.Label(mode, "MODE: AUTO");
				
			GUI.EndGroup();
		}		
	}
}
