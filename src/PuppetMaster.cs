/*
 * Drives a first-person weapon rig: it scrubs additive look and aim clips from the view offset,
 * and runs a fixed-step spring that adds recoil and sway offsets to the wrist. It also fades
 * muzzle-flash lights, schedules timed equip and reload events, shows the attachments for the
 * current configuration, and eases the camera FOV. Start runs the start* helpers and then EquipCB;
 * Update reads input, updates look, fire lights and audio; LateUpdate applies FOV and sweep, then
 * sway, then IK. The field sweep (-1 scope, 0 hip, +1 ironsight or red dot) links these parts: it
 * sets clip weights, breath volume, noise amplitude and kick scaling. The field action holds the
 * latest equip or reload clip; while it plays, the attachment keys are ignored and aiming falls
 * back to hip.
 */
using UnityEngine;
using System;


public class PuppetMaster : MonoBehaviour  {


    /// <summary>
    /// Noise source sampled in updateLook to add a slow wobble to the view while aiming.
    /// </summary>
    private Perlin perlin = new Perlin();
    
    /// <summary>
    /// Limits rotationX to ±maxX in ClampView; because rotationX becomes the normalizedTime of
    /// left_look or right_look, 0.5 reaches at most halfway into either clip.
    /// </summary>
    public float maxX = 0.5f;
    public float maxY = 0.5f;

    /// <summary>
    /// Tuning block fetched from SkillManager in OnLevelUp and read by lateUpdateSway, fire,
    /// lateUpdateFOV and updateInput, none of which check it for null, so startSkill must have
    /// filled it before the first Update.
    /// </summary>
    public class PuppetSkill {
        public float inversemass;
        public float linearStiffness;
        /// <summary>
        /// Used in the Verlet step as pNow' = (2-d)·pNow - (1-d)·pLast - k·dt²·pNow with k =
        /// linearStiffness·inversemass; d = 0 keeps the full implicit velocity, d = 1 removes it.
        /// </summary>
        public float linearDamping;

        public float inverseinertia;
        public float angularStiffness;
        /// <summary>
        /// Same scheme as the linear fields, applied to the rNow/rLast Euler angles with k =
        /// angularStiffness·inverseinertia.
        /// </summary>
        public float angularDamping;

        public Vector3 linearKick;
        /// <summary>
        /// fire multiplies this by a single Random.value in [0,1], so the random part scales evenly
        /// along the vector rather than per axis.
        /// </summary>
        public Vector3 linearRandom;
        public Vector3 angularKick;
        public Vector3 angularKickRandom;

        /// <summary>
        /// Added to rotationX/rotationY on each shot; x and y draw separate Random.value samples
        /// for their lookRandom share.
        /// </summary>
        public Vector3 lookStep;
        public Vector3 lookRandom;

        /// <summary>
        /// Time constant in seconds for the exponential approach of sweep and cam.fov; smaller
        /// values switch poses faster.
        /// </summary>
        public float poseChangeSpeed;

        /// <summary>
        /// Slerp factor per 0.01 s step at hip; lateUpdateSway blends it toward a fixed 0.55 as
        /// |sweep| rises to 1.
        /// </summary>
        public float sway;
        /// <summary>
        /// Passed as normalizedspeed to playEquip for every toggle in updateInput.
        /// </summary>
        public float equipSpeed;

    }

    /// <summary>
    /// Noise amplitudes for updateLook: effectReddot while sweep &gt; 0, effectScope while sweep
    /// &lt; 0.
    /// </summary>
    public class PerlinSkill {
        public float effectReddot;
        public float effectScope;
    }

	/// <summary>
	/// Both stay null until OnLevelUp runs with a SkillManager present.
	/// </summary>
	PuppetSkill curPuppetSkill = null;
	PerlinSkill curPerlinSkill = null;
	/// <summary>
	/// Fetches the skill blocks again and reruns EquipCB so visuals follow the new level; with no
	/// SkillManager it leaves the previous values in place.
	/// </summary>
	void OnLevelUp() {
		if(SkillManager.instance) {
			curPuppetSkill = SkillManager.instance.GetPuppetSkills();
			curPerlinSkill = SkillManager.instance.GetPerlinSkills();
			EquipCB();
		}
	}

	/// <summary>
	/// Subscribes to level-ups and fills the skill fields at once; it must run after startLook,
	/// because EquipCB copies look into currentAimBehavior and look is only set there.
	/// </summary>
	void startSkill() {
		SkillManager.instance.OnLevelUp += new SkillManager.LevelUpHandler(OnLevelUp);
		OnLevelUp();
	}

    Vector3 pOrig;
    /// <summary>
    /// pNow and pLast are the current and previous linear wrist offsets; velocity is implicit as
    /// their difference, so fire adds kicks to pLast.
    /// </summary>
    Vector3 pNow;
    Vector3 pLast;

    Quaternion qLast;
    /// <summary>
    /// Recomputed each sway step as 60% of the inverse of the accumulated sway, then applied to the
    /// wrist.
    /// </summary>
    Quaternion qNow;
    
    Quaternion rOrig;

    /// <summary>
    /// Angular spring state in degrees (fed to AngleAxis), stored as rolls about forward, up and
    /// left.
    /// </summary>
    Vector3 rNow;
    Vector3 rNow2;
    Vector3 rLast;
    
    /// <summary>
    /// Its world rotation change from frame to frame is what feeds the sway.
    /// </summary>
    public Transform probe = null;
    /// <summary>
    /// Receives the spring and sway offsets additively every LateUpdate.
    /// </summary>
    public Transform wrist = null;
    
    /// <summary>
    /// Probe rotation from the previous LateUpdate, used to get this frame's rotation delta.
    /// </summary>
    Quaternion LastOrientation;
    /// <summary>
    /// Probe motion gathered since earlier frames, decayed toward identity at each fixed step.
    /// </summary>
    Quaternion sway;
    
    Quaternion swayChange;
    Quaternion sLast;
    
    /// <summary>
    /// Carries leftover time under one step between frames, so the spring advances in fixed 0.01 s
    /// steps at any frame rate.
    /// </summary>
    float timeAccumulator = 0;




    void updateSway() {
    }
    /// <summary>
    /// Runs in LateUpdate after lateUpdateFOV, so it reads this frame's sweep; it gathers probe
    /// motion, steps the springs, then offsets the wrist.
    /// </summary>
    void lateUpdateSway() {
        float timestep = 0.01f;
        timeAccumulator += Time.deltaTime;

        // The rotation that carries last frame's probe orientation to the current one.
        swayChange = probe.rotation*Quaternion.Inverse(LastOrientation);
        LastOrientation = probe.rotation;

        sway = sway*swayChange;
        
        // Loops while timeAccumulator > timestep; at about 0.0167 s per frame one step runs and
        // 0.0067 s carries over, and the next frame's 0.0234 s runs two steps and leaves 0.0034 s.
        // A frame with no step still applies the last pNow and qNow.
        while(timeAccumulator <= timestep == false) {
            timeAccumulator -= timestep;

            // Shrinks the sway angle by the blended factor; with sway 0.9 the factor is 0.9 at
            // hip, 0.725 at |sweep| 0.5 and 0.55 at full aim.
            sway = Quaternion.Slerp(Quaternion.identity, sway, curPuppetSkill.sway*(1f-Mathf.Abs(sweep))+0.55f*Mathf.Abs(sweep));
            qNow = Quaternion.Slerp(Quaternion.identity, Quaternion.Inverse(sway), 0.6f);

            
            Vector3 temp;   
            // Spring force term k·rNow; it is scaled by dt² in the Verlet update below.
            Vector3 useless = rNow*(curPuppetSkill.angularStiffness*curPuppetSkill.inverseinertia);
            
            temp = rNow;
            // Example with angularDamping 0.1, rNow 2 and rLast 0 on x and no spring force: rNow
            // becomes 1.9·2 - 0.9·0 = 3.8.
            rNow = (2f-curPuppetSkill.angularDamping)*rNow - (1f-curPuppetSkill.angularDamping)*rLast - useless*timestep*timestep;
            rLast = temp;


            useless = pNow*(curPuppetSkill.linearStiffness*curPuppetSkill.inversemass);

            temp = pNow;
            pNow = (2f-curPuppetSkill.linearDamping)*pNow - (1f-curPuppetSkill.linearDamping)*pLast - useless*timestep*timestep;
            pLast = temp;



        }
        
        // The animation rewrites the base pose each frame, so the whole linear offset is added
        // once per frame, as the angular one is below.
        wrist.transform.localPosition += pNow;
        
        // Wrapping qNow between -90° and +90° turns about up applies the same rotation with its
        // axis turned -90° about up in the wrist frame.
        wrist.localRotation *= Quaternion.AngleAxis(-90f, Vector3.up)*qNow*Quaternion.AngleAxis(90f, Vector3.up);
        // Applies the angular spring as three degree rolls in the order forward, up, left.
        wrist.localRotation *= Quaternion.AngleAxis(rNow.x,Vector3.forward)*Quaternion.AngleAxis(rNow.y,Vector3.up)*Quaternion.AngleAxis(rNow.z,Vector3.left);
        
    }
    
    Light lightMuzzleFlash = null;
    Light lightMuzzleFlashSilenced = null;
    /// <summary>
    /// Seconds since each light last flashed; startFire sets them to 10 so both lights start dark.
    /// </summary>
    float lightTimeMuzzleFlash;
    float lightTimeMuzzleFlashSilenced;
    
    public GameObject muzzle = null;
    public GameObject muzzleSilencer = null;
    
    /// <summary>
    /// Needs muzzle and muzzleSilencer assigned; either Light may be missing, which updateFire
    /// checks.
    /// </summary>
    public void startFire() {
      lightMuzzleFlash = muzzle.GetComponentInChildren<Light>();
      lightMuzzleFlashSilenced = muzzleSilencer.GetComponentInChildren<Light>();
      lightTimeMuzzleFlashSilenced = 10.0f;
      lightTimeMuzzleFlash = 10.0f;
    }
    
    /// <summary>
    /// Intensity is exp(-t/0.03): 1 at the shot, about 0.37 after 0.03 s. The light turns off below
    /// 0.1, that is after about 0.069 s.
    /// </summary>
    public void updateFire() {
      if(lightMuzzleFlash) {
        // http://www.wolframalpha.com/input/?i=e%5ex+from+0+to+-3
        lightMuzzleFlash.intensity = Mathf.Exp(-lightTimeMuzzleFlash/.03f)*1.0f;
        lightMuzzleFlash.enabled = lightMuzzleFlash.intensity > 0.1f;
      }
      if(lightMuzzleFlashSilenced) {
        // http://www.wolframalpha.com/input/?i=e%5ex+from+0+to+-3
        lightMuzzleFlashSilenced.intensity = Mathf.Exp(-lightTimeMuzzleFlashSilenced/.03f)*1.0f;
        lightMuzzleFlashSilenced.enabled = lightMuzzleFlashSilenced.intensity > 0.1f;
      }
      // Both timers keep running, so only the light whose timer fire reset will brighten.
      lightTimeMuzzleFlash += Time.deltaTime;
      lightTimeMuzzleFlashSilenced += Time.deltaTime;
    }
    
    /// <summary>
    /// Applies recoil to the spring state, nudges the view, fires the configured muzzle's particles
    /// and light, and kicks every Shake component.
    /// </summary>
    public void fire(float skilllevel) {
    
        // Adding to pLast moves the next step away from the kick: with pNow = pLast = 0,
        // linearDamping 0.1 and kick (0,0,1), the next pNow is (0,0,-0.9). The kick is turned into
        // the wrist's local frame first.
        pLast += wrist.localRotation*((1f-0.0f*Mathf.Abs(sweep))*(curPuppetSkill.linearKick+UnityEngine.Random.value*curPuppetSkill.linearRandom) );
        // The fixed angularKick is applied in full, but its random part shrinks to 10% at full aim
        // (|sweep| = 1).
        rLast += curPuppetSkill.angularKick+(1f-0.9f*Mathf.Abs(sweep))*(UnityEngine.Random.value*curPuppetSkill.angularKickRandom);
        
        rotationX += curPuppetSkill.lookStep.x+curPuppetSkill.lookRandom.x*UnityEngine.Random.value;
        rotationY += curPuppetSkill.lookStep.y+curPuppetSkill.lookRandom.y*UnityEngine.Random.value;
        // Keeps the kicks from pushing the view past ±maxX or ±maxY.
        ClampView();
        
        // Any muzzle configuration other than confBare uses the silencer's emitter and light.
        if(muzzleConf == MuzzleConfiguration.confBare) {
          muzzle.GetComponent<CombinedParticleEmitters>().Emit();
          lightTimeMuzzleFlash = 0.0f;
        }
        else {
          muzzleSilencer.GetComponent<CombinedParticleEmitters>().Emit();
          lightTimeMuzzleFlashSilenced = 0.0f;
        }
        
        // Every active Shake object in the scene is found and kicked on each shot.
        foreach(Shake s in (Shake[])GameObject.FindObjectsOfType(typeof(Shake))) {
          s.Kick();
        }
    }



    void OnGUISway() {
    }
    //===
    void startIK() {
        // LateUpdateIK calls this solver without a null check, so Start must create it first.
        ikSolver = new IK1JointAnalytic();
    }
    
    
    /// <summary>
    /// World position and rotation that the end of the from..to chain is driven to.
    /// </summary>
    public Transform target = null;
    
    IKSolver ikSolver = null;
    
    
    public Transform from = null;
    public Transform to = null;
    
    /// <summary>
    /// Walks up from lower to count the links, then fills the array top-down so ts[0] is upper and
    /// the last entry is lower. Example: hand under forearm under upper gives [upper, forearm,
    /// hand]; upper == lower gives a one-element array. upper must be an ancestor of lower, or the
    /// walk reaches a null parent and throws.
    /// </summary>
    public Transform[] GetTransformChain(Transform upper, Transform lower) {
        Transform curr = lower;
        int c = 1;
        while(curr != upper) {
            curr = curr.parent;
            ++c;
        }
        Transform[] ts = new Transform[c];
        curr = lower;
        for(int i=0;i<c;++i) {
            ts[c-1-i] = curr;
            curr = curr.parent;
        }
        return ts;
    }
    /// <summary>
    /// Rebuilds the chain each frame, solves it toward target.position, then copies target's
    /// rotation onto the end so both position and orientation match.
    /// </summary>
    void LateUpdateIK() {
        if(to && from && target) {
            ikSolver.Solve(GetTransformChain(from, to), target.position);
            to.rotation = target.rotation;
        }
    }

    
    /// <summary>
    /// Each pair is an inspector prefab and the instance startAudio creates from it; the methods
    /// that play a sound call Play directly, so each prefab that gets played must be assigned.
    /// </summary>
    public AudioEvent A_InitiateReloadPrefab = null;    private AudioEvent A_InitiateReloadSound;
    public AudioEvent A_ChargeHandlePullPrefab = null;  private AudioEvent A_ChargeHandlePullSound;
    public AudioEvent A_UnholsterClipPrefab = null;     private AudioEvent A_UnholsterClipSound;
    public AudioEvent A_EjectClipPrefab = null;         private AudioEvent A_EjectClipSound;
    public AudioEvent A_InsertClipPrefab = null;        private AudioEvent A_InsertClipSound;
    public AudioEvent A_ChargeHandlePushPrefab = null;  private AudioEvent A_ChargeHandlePushSound;
    public AudioEvent A_EndReloadPrefab = null;         private AudioEvent A_EndReloadSound;
    public AudioEvent A_ClipDropPrefab = null;          private AudioEvent A_ClipDropSound;
    public AudioEvent A_AimUpPrefab = null;             private AudioEvent A_AimUpSound;
    public AudioEvent A_AimDownPrefab = null;           private AudioEvent A_AimDownSound;

    public AudioEvent A_PutWeaponDownPrefab = null;     private AudioEvent A_PutWeaponDownSound;
    public AudioEvent A_PutWeaponUpPrefab = null;       private AudioEvent A_PutWeaponUpSound;
    
    public AudioEvent A_BreathPrefab = null;            private AudioEvent A_BreathSound;
    
    public AudioEvent A_ToggleFlashlightPrefab = null;  private AudioEvent A_ToggleFlashlightSound;

    // Equip / upgrade visuals
    public GameObject EffectiveRange = null;
    public GameObject RedDot = null;
    public GameObject Silencer = null;
    public GameObject Buttstock = null;
    
    public GameObject IronSightBackUp = null;
    public GameObject IronSightBackDown = null;
    
    public GameObject IronSightFrontUp = null;
    public GameObject IronSightFrontDown = null;

    /// <summary>
    /// Creates one instance per assigned prefab and parents it to this object, so the sounds move
    /// with the weapon.
    /// </summary>
    void startAudio() {
        if(A_InitiateReloadPrefab) {
            A_InitiateReloadSound = Instantiate(A_InitiateReloadPrefab) as AudioEvent;
            A_InitiateReloadSound.transform.parent = transform;
        }
        if(A_ChargeHandlePullPrefab) {
            A_ChargeHandlePullSound = Instantiate(A_ChargeHandlePullPrefab) as AudioEvent;
            A_ChargeHandlePullSound.transform.parent = transform;
        }
        if(A_UnholsterClipPrefab) {
            A_UnholsterClipSound = Instantiate(A_UnholsterClipPrefab) as AudioEvent;
            A_UnholsterClipSound.transform.parent = transform;
        }
        if(A_EjectClipPrefab) {
            A_EjectClipSound = Instantiate(A_EjectClipPrefab) as AudioEvent;
            A_EjectClipSound.transform.parent = transform;
        }
        if(A_InsertClipPrefab) {
            A_InsertClipSound = Instantiate(A_InsertClipPrefab) as AudioEvent;
            A_InsertClipSound.transform.parent = transform;
        }
        if(A_ChargeHandlePushPrefab) {
            A_ChargeHandlePushSound = Instantiate(A_ChargeHandlePushPrefab) as AudioEvent;
            A_ChargeHandlePushSound.transform.parent = transform;
        }
        if(A_EndReloadPrefab) {
            A_EndReloadSound = Instantiate(A_EndReloadPrefab) as AudioEvent;
            A_EndReloadSound.transform.parent = transform;
        }
        if(A_AimUpPrefab) {
            A_AimUpSound = Instantiate(A_AimUpPrefab) as AudioEvent;
            A_AimUpSound.transform.parent = transform;
        }
        if(A_AimDownPrefab) {
            A_AimDownSound = Instantiate(A_AimDownPrefab) as AudioEvent;
            A_AimDownSound.transform.parent = transform;
        }
        if(A_PutWeaponDownPrefab) {
            A_PutWeaponDownSound = Instantiate(A_PutWeaponDownPrefab) as AudioEvent;
            A_PutWeaponDownSound.transform.parent = transform;
        }
        if(A_PutWeaponUpPrefab) {
            A_PutWeaponUpSound = Instantiate(A_PutWeaponUpPrefab) as AudioEvent;
            A_PutWeaponUpSound.transform.parent = transform;
        }
        if(A_ClipDropPrefab) {
            A_ClipDropSound = Instantiate(A_ClipDropPrefab) as AudioEvent;
            A_ClipDropSound.transform.parent = transform;
        }

        if(A_BreathPrefab) {
            A_BreathSound = Instantiate(A_BreathPrefab) as AudioEvent;
            A_BreathSound.transform.parent = transform;
        }
        if(A_ToggleFlashlightPrefab) {
            A_ToggleFlashlightSound = Instantiate(A_ToggleFlashlightPrefab) as AudioEvent;
            A_ToggleFlashlightSound.transform.parent = transform;
        }
    }
    
    /// <summary>
    /// Breath volume follows aim depth: 0.3·|sweep| on the ironsight/red-dot side and 0.5·|sweep|
    /// on the scope side, so sweep -0.6 gives 0.3. At exactly 0 the volume keeps its last value.
    /// </summary>
    void updateAudio() {
      
      if(sweep > 0) {
        A_BreathSound.volume = Mathf.Abs(sweep)*0.3f;
        
      }
      else if(sweep < 0) {
        A_BreathSound.volume = Mathf.Abs(sweep)*0.5f;
        
      }
    }
    
    // Look
    AnimationState centerLook = null;
    
    /// <summary>
    /// Four additive clips for one aim mode; updateLook scrubs them with rotationX and rotationY.
    /// </summary>
    struct SweepConfiguration { 
        public AnimationState up;
        public AnimationState down;
        public AnimationState left;
        public AnimationState right;
    }
    /// <summary>
    /// AnimationState is a reference type, so copies of these structs share the same clip states.
    /// </summary>
    SweepConfiguration hip;
    SweepConfiguration Scopetype1;
    SweepConfiguration Scopetype2;
    
    /// <summary>
    /// One aim mode: sensitivity multipliers, target FOV and the sweep value lateUpdateFOV eases
    /// toward.
    /// </summary>
    struct AimBehavior {
        public SweepConfiguration sweepconf;
        public float sensitivityX;
        public float sensitivityY;
        public float targetFOV;
        public float sweepTarget;
    }
    AimBehavior look;
    AimBehavior scope;
    AimBehavior ironsight;
    AimBehavior reddot;

    /// <summary>
    /// Copy of whichever mode is active; updateLook reads its sensitivities and lateUpdateFOV its
    /// targets.
    /// </summary>
    AimBehavior currentAimBehavior;


    /// <summary>
    /// Eases from 0 to 1 after the pawn becomes user controlled and back to 0 after, so mouse input
    /// fades in and out.
    /// </summary>
    public float mouseInputBlend;
    /// <summary>
    /// View offsets in clip normalized time, clamped by ClampView and used to scrub the look and
    /// aim clips.
    /// </summary>
    float rotationX = 0f;
    float rotationY = 0f;
    /// <summary>
    /// Finds the camera by name and sets up every clip on layer 10 with speed 0, so only this
    /// script moves their normalizedTime.
    /// </summary>
    void startLook() {
        cam  = (Camera)GameObject.Find("Camera").GetComponent("Camera");

        // Non-additive base pose held at its midpoint; updateLook maps sweep -1..1 to time 0..1.
        baseCenterPose = animation["look_to_aim"];
        baseCenterPose.layer = 10;
        baseCenterPose.enabled = true;
        baseCenterPose.wrapMode = WrapMode.ClampForever;
        baseCenterPose.normalizedTime = 0.5f;
        baseCenterPose.normalizedSpeed = 0f;
        baseCenterPose.weight = 1f;


        // for look
        hip.left = animation["left_look"];
        hip.left.layer = 10;
        hip.left.blendMode = AnimationBlendMode.Additive;
        hip.left.enabled = true;
        hip.left.wrapMode = WrapMode.ClampForever;
        hip.left.normalizedSpeed = 0f;

        hip.right = animation["right_look"];
        hip.right.layer = 10;
        hip.right.blendMode = AnimationBlendMode.Additive;
        hip.right.enabled = true;
        hip.right.wrapMode = WrapMode.ClampForever;
        hip.right.normalizedSpeed = 0f;

        hip.up = animation["up_look"];
        hip.up.layer = 10;
        hip.up.blendMode = AnimationBlendMode.Additive;
        hip.up.enabled = true;
        hip.up.wrapMode = WrapMode.ClampForever;
        hip.up.normalizedSpeed = 0f;

        hip.down = animation["down_look"];
        hip.down.layer = 10;
        hip.down.blendMode = AnimationBlendMode.Additive;
        hip.down.enabled = true;
        hip.down.wrapMode = WrapMode.ClampForever;
        hip.down.normalizedSpeed = 0f;


        // for aim

        // self-explanatory, using Scope type1 / scope type2 to emulate the sweep
        Scopetype1.left = animation["left_aim"];
        Scopetype1.left.layer = 10;
        Scopetype1.left.blendMode = AnimationBlendMode.Additive;
        Scopetype1.left.enabled = true;
        Scopetype1.left.wrapMode = WrapMode.ClampForever;
        Scopetype1.left.normalizedSpeed = 0f;

        Scopetype1.right = animation["right_aim"];
        Scopetype1.right.layer = 10;
        Scopetype1.right.blendMode = AnimationBlendMode.Additive;
        Scopetype1.right.enabled = true;
        Scopetype1.right.wrapMode = WrapMode.ClampForever;
        Scopetype1.right.normalizedSpeed = 0f;

        Scopetype1.up = animation["up_aim"];
        Scopetype1.up.layer = 10;
        Scopetype1.up.blendMode = AnimationBlendMode.Additive;
        Scopetype1.up.enabled = true;
        Scopetype1.up.wrapMode = WrapMode.ClampForever;
        Scopetype1.up.normalizedSpeed = 0f;

        Scopetype1.down = animation["down_aim"];
        Scopetype1.down.layer = 10;
        Scopetype1.down.blendMode = AnimationBlendMode.Additive;
        Scopetype1.down.enabled = true;
        Scopetype1.down.wrapMode = WrapMode.ClampForever;
        Scopetype1.down.normalizedSpeed = 0f;




        Scopetype2.left = animation["left_scope"];
        Scopetype2.left.layer = 10;
        Scopetype2.left.blendMode = AnimationBlendMode.Additive;
        Scopetype2.left.enabled = true;
        Scopetype2.left.wrapMode = WrapMode.ClampForever;
        Scopetype2.left.normalizedSpeed = 0f;


        Scopetype2.right = animation["right_scope"];
        Scopetype2.right.layer = 10;
        Scopetype2.right.blendMode = AnimationBlendMode.Additive;
        Scopetype2.right.enabled = true;
        Scopetype2.right.wrapMode = WrapMode.ClampForever;
        Scopetype2.right.normalizedSpeed = 0f;

        Scopetype2.up = animation["up_scope"];
        Scopetype2.up.layer = 10;
        Scopetype2.up.blendMode = AnimationBlendMode.Additive;
        Scopetype2.up.enabled = true;
        Scopetype2.up.wrapMode = WrapMode.ClampForever;
        Scopetype2.up.normalizedSpeed = 0f;

        Scopetype2.down = animation["down_scope"];
        Scopetype2.down.layer = 10;
        Scopetype2.down.blendMode = AnimationBlendMode.Additive;
        Scopetype2.down.enabled = true;
        Scopetype2.down.wrapMode = WrapMode.ClampForever;
        Scopetype2.down.normalizedSpeed = 0f;

        
        // Red dot and ironsight aim toward sweep +1 with the Scopetype1 clips, the scope toward -1
        // with Scopetype2, and hip look toward 0.
        reddot.sensitivityX = 0.500f;
        reddot.sensitivityY = 0.500f;
        reddot.targetFOV = 35f;
        reddot.sweepTarget = 1f;
        reddot.sweepconf = Scopetype1;
        
        ironsight.sensitivityX = 0.500f;
        ironsight.sensitivityY = 0.500f;
        ironsight.targetFOV = 45f;
        ironsight.sweepTarget = 1f;
        ironsight.sweepconf = Scopetype1;

        scope.sensitivityX = 0.400f;
        scope.sensitivityY = 0.400f;
        scope.targetFOV = 28f;
        scope.sweepTarget = -1.0f;
        scope.sweepconf = Scopetype2;

        look.sensitivityX = 1f;
        look.sensitivityY = 1f;
        look.targetFOV = 60f;
        look.sweepTarget = 0f;
        look.sweepconf = hip;

        // Its time follows sweepHandsDown, so time 0 is hands up and 1 hands down.
        handsDownPose = animation["hands_down"];
        handsDownPose.layer = 10;
        handsDownPose.weight = 1f;
        handsDownPose.wrapMode = WrapMode.ClampForever;
        handsDownPose.blendMode = AnimationBlendMode.Additive;
        handsDownPose.enabled = true;
        handsDownPose.normalizedTime = .001f;
        handsDownPose.normalizedSpeed = 0f;

        // Loops by itself; updateLook sets its weight to sweepHandsDown so the idle shows only
        // with hands down.
        handsDownIdle = animation["hands_down_Idle"];
        handsDownIdle.layer = 10;
        handsDownIdle.weight = 1f;
        handsDownIdle.wrapMode = WrapMode.Loop;
        handsDownIdle.blendMode = AnimationBlendMode.Additive;
        handsDownIdle.enabled = true;

        // Starts at hip look.
        currentAimBehavior = look;
    }

    public enum ScopeConfiguration { confIronsight, confReddot, confScope };
    public enum MuzzleConfiguration { confBare, confSilencer };
    public enum ButtstockConfiguration { confNoButtstock, confButtstock }
    public enum LightConfiguration { Night, Day }

    /// <summary>
    /// Current attachment and light choices; playEquip and equip overwrite them, and EquipCB turns
    /// them into visible objects.
    /// </summary>
    ScopeConfiguration scopeConf;
    ButtstockConfiguration buttstockConf;

    MuzzleConfiguration muzzleConf;
    LightConfiguration lightConf = LightConfiguration.Day;

    public MuzzleConfiguration MuzzleConf {
        get {
            return muzzleConf;
        }
    }
    public LightConfiguration LightConf {
        get {
            return lightConf;
        }
    }
    /// <summary>
    /// Set by updateInput before a flashlight toggle; EquipCBAudio plays the sound once and clears
    /// it.
    /// </summary>
    public bool playToggleFlashlightSound = false;

	/// <summary>
	/// Applies a configuration at once, without the equip animation or sounds.
	/// </summary>
	public void equip(ScopeConfiguration scope, MuzzleConfiguration muzzle, ButtstockConfiguration butt, LightConfiguration lights) {
        scopeConf = scope;
        muzzleConf = muzzle;
        buttstockConf = butt;
        lightConf = lights;
        EquipCB();
	}

    /// <summary>
    /// Stores the new configuration at once but delays the visual switch to EquipCB. The delay is
    /// (20/25)/(clip length·normalizedspeed): length 1.6 with speed 0.5 gives 1 s. Setting action
    /// also blocks further toggles and forces hip aim until the clip passes normalizedTime 1.
    /// </summary>
    public void playEquip(float normalizedspeed, ScopeConfiguration scope, MuzzleConfiguration muzzle, ButtstockConfiguration butt, LightConfiguration lights) {
        scopeConf = scope;
        muzzleConf = muzzle;
        buttstockConf = butt;
        lightConf = lights;

        action = animation["equip"];
        action.layer = 10;
        action.blendMode = AnimationBlendMode.Additive;
        action.wrapMode = WrapMode.ClampForever;
        action.enabled = true;
        action.normalizedSpeed = normalizedspeed;
        action.normalizedTime = 0f;
        action.weight = 1f;

        A_PutWeaponDownSound.Play();
        InvokeAnimEventAt("EquipCB", 20, action.clip.length*normalizedspeed);
        InvokeAnimEventAt("EquipCBAudio", 20, action.clip.length*normalizedspeed);
    }
    
    /// <summary>
    /// Hides every optional part first and then shows only those for the current configuration, so
    /// no part from an earlier setup stays visible. Iron sights stand up only without an optic.
    /// Buttstock visibility comes from SkillManager, not from buttstockConf. Ends by dropping aim
    /// back to hip.
    /// </summary>
    void EquipCB() {
        EffectiveRange.active = false;
        RedDot.active = false;
        
        IronSightFrontUp.active = false;
        IronSightFrontDown.active = false;
        IronSightBackUp.active = false;
        IronSightBackDown.active = false;
        
        
        switch(scopeConf) {
            case ScopeConfiguration.confIronsight:
                IronSightFrontUp.active = true;
                IronSightBackUp.active = true;
            break;
            case ScopeConfiguration.confScope:
                EffectiveRange.active = true;
                IronSightFrontDown.active = true;
                IronSightBackDown.active = true;
                break;
            case ScopeConfiguration.confReddot:
                RedDot.active = true;
                IronSightFrontDown.active = true;
                IronSightBackDown.active = true;
                break;
        };

        Silencer.active = false;
        switch(muzzleConf) {
            case MuzzleConfiguration.confBare:
                break;
            case MuzzleConfiguration.confSilencer:
                Silencer.active = true;
            break;
        };

        Buttstock.active = SkillManager.instance.GetButtstockEnabled();

        foreach(LightControl l in (LightControl[])GameObject.FindObjectsOfType(typeof(LightControl))) {
          if(lightConf == LightConfiguration.Day) {
            l.day();
          }
          if(lightConf == LightConfiguration.Night) {
            l.night();
          }
        }

        currentAimBehavior = look;
    }

    /// <summary>
    /// Scheduled with EquipCB; plays the raise sound and, if a flashlight toggle asked for it, the
    /// flashlight click once.
    /// </summary>
    void EquipCBAudio() {
        A_PutWeaponUpSound.Play();
        if(playToggleFlashlightSound) {
            A_ToggleFlashlightSound.Play();
            playToggleFlashlightSound = false;
        }
    }

    void AnimEvent_InitiateReloadSound() {
        A_InitiateReloadSound.Play();
    }
    
    void AnimEvent_ChargeHandlePullSound() {
        A_ChargeHandlePullSound.Play();
    }
    
    void AnimEvent_UnholsterClipSound() {
        A_UnholsterClipSound.Play();
    }
    
    
    void AnimEvent_EjectClipSound() {
        A_EjectClipSound.Play();
    }
    
    void AnimEvent_InsertClipSound() {
        A_InsertClipSound.Play();
    }
    
    void AnimEvent_ChargeHandlePushSound() {
        A_ChargeHandlePushSound.Play();
    }
    
    void AnimEvent_EndReloadSound() {
        A_EndReloadSound.Play();
    }
    
    void AnimEvent_ClipDropSound() {
        A_ClipDropSound.Play();
    }
    
    /// <summary>
    /// Spawns a loose physmag copy at the magazine's pose, throws it at 3 units/s along the gun's
    /// local down, then moves the held magazine to the hand. physmag needs a rigidbody.
    /// </summary>
    void DropPhysMagAndAttachToHand() {
        GameObject newmag = (GameObject)Instantiate(physmag, magazine.transform.position, magazine.transform.rotation);
        newmag.rigidbody.velocity = gun.transform.rotation*-Vector3.up*3f;

        AttachHand();
    }
    
    /// <summary>
    /// Reparents the magazine and zeroes its local pose so it sits at the parent's origin.
    /// </summary>
    void AttachHand() {
        magazine.transform.parent = hand.transform;
        magazine.transform.localPosition = Vector3.zero;
        magazine.transform.localRotation = Quaternion.identity;
    }
    
    void AttachGun() {
        magazine.transform.parent = gun.transform;
        magazine.transform.localPosition = Vector3.zero;
        magazine.transform.localRotation = Quaternion.identity;
    }
    
    /// <summary>
    /// Delay in seconds is frame/25/animSpeed: frame 26 at speed 1 fires after 1.04 s, at speed 2
    /// after 0.52 s.
    /// </summary>
    void InvokeAnimEventAt(string methodName, float frame, float animSpeed)  {
        Invoke(methodName, ((float)frame/25.0f)/animSpeed);
    }
    
    
    /// <summary>
    /// Schedules the magazine moves and sounds for this clip, then starts it and returns its
    /// duration. The events and the clip both scale by 1/speed, so a faster reload keeps them in
    /// step.
    /// </summary>
    public float playReloadFull() {
        float speed = SkillManager.instance.GetReloadSpeed();
        InvokeAnimEventAt("DropPhysMagAndAttachToHand", 26, speed);
        InvokeAnimEventAt("AttachGun", 42, speed);
        
        InvokeAnimEventAt("AnimEvent_InitiateReloadSound", 1, speed);
        InvokeAnimEventAt("AnimEvent_ChargeHandlePullSound", 3, speed);
        InvokeAnimEventAt("AnimEvent_UnholsterClipSound", 16, speed);
        InvokeAnimEventAt("AnimEvent_EjectClipSound", 23, speed);
        InvokeAnimEventAt("AnimEvent_ClipDropSound", 28, speed);
        InvokeAnimEventAt("AnimEvent_InsertClipSound", 36, speed);
        InvokeAnimEventAt("AnimEvent_ChargeHandlePushSound", 50, speed);
        InvokeAnimEventAt("AnimEvent_EndReloadSound", 69, speed);
        return PlayReloadAnimation("reload_full");
    }
    
    public float playReloadEmpty() {
        float speed = SkillManager.instance.GetReloadSpeed();
        InvokeAnimEventAt("DropPhysMagAndAttachToHand", 8, speed);
        InvokeAnimEventAt("AttachGun", 24, speed);
        
        InvokeAnimEventAt("AnimEvent_InitiateReloadSound", 1, speed);
        InvokeAnimEventAt("AnimEvent_UnholsterClipSound", 5, speed);
        InvokeAnimEventAt("AnimEvent_EjectClipSound", 7, speed);
        InvokeAnimEventAt("AnimEvent_ClipDropSound", 13, speed);
        InvokeAnimEventAt("AnimEvent_InsertClipSound", 19, speed);
        InvokeAnimEventAt("AnimEvent_EndReloadSound", 29, speed);

        // The scope variant is used only when the skill allows aimed reloads and |sweep| ≥ 0.1;
        // lateUpdateFOV then keeps aim during that clip instead of dropping to hip.
        return (SkillManager.instance.CanReloadInAim() && !IsAimingFromHip()) ? PlayReloadAnimation("reload_empty_scope") : PlayReloadAnimation("reload_empty");
    }
    
    public float playReloadReuse() {
        float speed = SkillManager.instance.GetReloadSpeed();
        InvokeAnimEventAt("AttachHand", 10, speed);
        InvokeAnimEventAt("AttachGun", 32, speed);
        
        InvokeAnimEventAt("AnimEvent_InitiateReloadSound", 1, speed);
        InvokeAnimEventAt("AnimEvent_EjectClipSound", 7, speed);
        InvokeAnimEventAt("AnimEvent_UnholsterClipSound", 12, speed);
        InvokeAnimEventAt("AnimEvent_InsertClipSound", 26, speed);
        InvokeAnimEventAt("AnimEvent_EndReloadSound", 38, speed);
        return PlayReloadAnimation("reload_reuse");
    }

    /// <summary>
    /// Sets normalizedSpeed to speed/length, so the clip lasts length/speed seconds, which it
    /// returns: length 3 with speed 1.5 gives 2 s.
    /// </summary>
    float PlayReloadAnimation(string animString) {
        action = animation[animString];
        action.layer = 10;
        action.blendMode = AnimationBlendMode.Additive;
        action.wrapMode = WrapMode.ClampForever;
        action.enabled = true;
        action.normalizedSpeed = (1f/action.clip.length)*SkillManager.instance.GetReloadSpeed();
        action.normalizedTime = 0f;
        action.weight = 1f;
        return 1f/action.normalizedSpeed;
    }

    public bool IsAimingFromHip() {
        return Mathf.Abs(sweep) < 0.1f;
    }
    /// <summary>
    /// Needs hip aim and no clip still running; a clip counts as finished only once normalizedTime
    /// is strictly above 1.
    /// </summary>
    public bool AllowCrosshair() {
        return Mathf.Abs(sweep) < 0.1f && (action == null || action.normalizedTime > 1f);
    }
    
    /// <summary>
    /// A plain clamp; angles are not wrapped.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max) {
        return Mathf.Clamp(angle, min, max);
    }
    
    public void ClampView() {
        rotationX = ClampAngle(rotationX, -maxX, maxX);
        rotationY = ClampAngle(rotationY, -maxY, maxY);
    }
    
    /// <summary>
    /// Eased toward currentAimBehavior.sweepTarget in lateUpdateFOV; starts at 1.
    /// </summary>
    public float sweep = 1f;

    /// <summary>
    /// 0 means hands up and 1 hands down; it moves toward sweepHandsTarget at no more than 0.8 per
    /// second.
    /// </summary>
    float sweepHandsDown = 1f;
    float sweepHandsTarget = 1f;
    
    /// <summary>
    /// Turns mouse input, or a return to centre when not user controlled, into rotationX/rotationY,
    /// then writes clip times from the rotations and clip weights from sweep.
    /// </summary>
    void updateLook() {
        
        Vector2 mouseSensitivity = UserManager.instance.MouseSensitivity*0.001f;
        float sensitivityX = currentAimBehavior.sensitivityX*mouseSensitivity.x;
        float sensitivityY = currentAimBehavior.sensitivityY*mouseSensitivity.y*(UserManager.instance.InvertMouse ? -1 : 1);
        if(ChallengeManager.instance.PawnIsUserControlled()) {
            sweepHandsTarget = 0f;
            if(!ChallengeManager.instance.Paused) {
              // Exponential approach with a 1 s time constant: from 0, the blend reaches about
              // 0.63 after one second.
              mouseInputBlend += (1f-mouseInputBlend)*(1f-Mathf.Exp(-Time.deltaTime/1f));
              rotationX += Input.GetAxis("Mouse X")*sensitivityX*mouseInputBlend;
              rotationY += Input.GetAxis("Mouse Y")*sensitivityY*mouseInputBlend;

              float effect = 0;
              if(sweep > 0) {
                effect = curPerlinSkill.effectReddot;
              }
              if(sweep < 0) {
                effect = curPerlinSkill.effectScope;
              }
              // The Y sample is taken 100 s later so the two axes wobble independently; amplitude
              // scales with |sweep| and is zero at hip.
              rotationX += perlin.Noise(Time.time, 0.1f, 0.1f)*0.001f*effect*Mathf.Abs(sweep);
              rotationY += perlin.Noise(Time.time+100, 0.1f, 0.1f)*0.001f*effect*Mathf.Abs(sweep);
            }
        }
        else {
          sweepHandsTarget = 1f;
          // Without user control the mouse blend fades with a 1/3 s time constant and the view
          // drifts back to centre with 1.2 s.
          mouseInputBlend += (0f-mouseInputBlend)*(1f-Mathf.Exp(-Time.deltaTime*3f));
          rotationX += (0f-rotationX)*(1f-Mathf.Exp(-Time.deltaTime/1.2f));
          rotationY += (0f-rotationY)*(1f-Mathf.Exp(-Time.deltaTime/1.2f));
        }
        
        ClampView();
        // Only one clip of each pair gets the offset: rotationX 0.3 sets right to 0.3 and left to
        // 0. At exactly 0 the times keep their last values.
        if(rotationX != 0) {
            hip.right.normalizedTime = 0;
            hip.left.normalizedTime = 0;
            if(rotationX > 0) {
                hip.right.normalizedTime = rotationX;
                hip.left.normalizedTime = 0;
            }
            else {
                hip.right.normalizedTime = 0;
                hip.left.normalizedTime = -rotationX;
            }
        }
        if(rotationY != 0) {
            hip.up.normalizedTime = 0;
            hip.down.normalizedTime = 0;
            if(rotationY > 0) {
                hip.up.normalizedTime = rotationY;
                hip.down.normalizedTime = 0;
            }
            else {
                hip.up.normalizedTime = 0;
                hip.down.normalizedTime = -rotationY;
            }
        }
        // Both aim sets copy the hip times, so all three sets stay aligned and only their weights
        // decide which one shows.
        float someTime;
        someTime = hip.up.normalizedTime;
        Scopetype1.up.normalizedTime = someTime;
        Scopetype2.up.normalizedTime = someTime;
        someTime = hip.down.normalizedTime;
        Scopetype1.down.normalizedTime = someTime;
        Scopetype2.down.normalizedTime = someTime;
        someTime = hip.left.normalizedTime;
        Scopetype1.left.normalizedTime = someTime;
        Scopetype2.left.normalizedTime = someTime;
        someTime = hip.right.normalizedTime;
        Scopetype1.right.normalizedTime = someTime;
        Scopetype2.right.normalizedTime = someTime;
        
        float someDecVariable;
        // The three weights add up to 1: sweep -0.4 gives the scope set 0.4, hip 0.6 and
        // Scopetype1 0.
        someDecVariable = Mathf.Abs(Mathf.Max(-sweep, 0));
        Scopetype2.right.weight = someDecVariable;
        Scopetype2.left.weight = someDecVariable;
        Scopetype2.down.weight = someDecVariable;
        Scopetype2.up.weight = someDecVariable;
        
        someDecVariable = 1f-Mathf.Abs(sweep);
        hip.right.weight = someDecVariable;
        hip.left.weight = someDecVariable;
        hip.down.weight = someDecVariable;
        hip.up.weight = someDecVariable;
        
        
        
        
        someDecVariable = Mathf.Abs(Mathf.Max(sweep, 0));
        Scopetype1.right.weight = someDecVariable;
        Scopetype1.left.weight = someDecVariable;
        Scopetype1.down.weight = someDecVariable;
        Scopetype1.up.weight = someDecVariable;
        
        
        baseCenterPose.normalizedTime = sweep*0.5f+0.5f;
        
        
        float dt = Time.deltaTime*0.8f;
        // Rate-limited step of at most 0.8·deltaTime, about 0.0133 per frame at 60 fps, so a full
        // change takes 1.25 s.
        sweepHandsDown += Mathf.Clamp(sweepHandsTarget-sweepHandsDown, -dt, dt);
        
        handsDownPose.normalizedTime = sweepHandsDown;
        handsDownIdle.weight = sweepHandsDown;
    }
    
    /// <summary>
    /// Skips everything without a camera. The right mouse button picks the aim mode for scopeConf
    /// when pressed and returns to hip look when released; then sweep and FOV ease toward the
    /// chosen targets.
    /// </summary>
    void lateUpdateFOV() {
        if(cam) {
            if(!ChallengeManager.instance.Paused) {
              if(Input.GetMouseButtonDown(1)) {
                switch(scopeConf) {
                   case ScopeConfiguration.confIronsight:
                      currentAimBehavior = ironsight;
                      break;
                   case ScopeConfiguration.confScope:
                      currentAimBehavior = scope;
                      break;
                   case ScopeConfiguration.confReddot:
                      currentAimBehavior = reddot;
                      break;
                  }

                A_AimUpSound.Play();
              }
              
              if(Input.GetMouseButtonUp(1)) {
                  currentAimBehavior = look;
                  A_AimDownSound.Play();
              }
            }
              
            float sweepTarget = currentAimBehavior.sweepTarget;
            float targetFOV = currentAimBehavior.targetFOV;


            if(ChallengeManager.instance.PawnIsUserControlled()) {
              // While the last equip or reload clip is below normalizedTime 1, the aim targets are
              // replaced with hip values.
              bool reloadAction = action != null && action.normalizedTime < 1;
              if(reloadAction) {

                // Special case for scope
                if(!(SkillManager.instance.CanReloadInAim() && action.name == "reload_empty_scope")) {
                  targetFOV = look.targetFOV;
                  sweepTarget = 0;
                }
              }
            }
            else {
              targetFOV = look.targetFOV;
              sweepTarget = 0;
            }

            // With poseChangeSpeed 0.2 and a 0.02 s frame, each step closes 1-e^-0.1 ≈ 9.5% of the
            // gap.
            sweep += (sweepTarget-sweep)*(1f-Mathf.Exp(-Time.deltaTime/curPuppetSkill.poseChangeSpeed));
            cam.fov += (targetFOV-cam.fov)*(1f-Mathf.Exp(-Time.deltaTime/curPuppetSkill.poseChangeSpeed));
        }
    }

    /// <summary>
    /// Attachment and light toggles work only for a user-controlled, unpaused pawn with no clip
    /// below normalizedTime 1. A toggle is allowed if the skill permits it or the current challenge
    /// preset already uses that attachment; turning the red dot or scope off returns to iron
    /// sights.
    /// </summary>
    void updateInput() {
        if(ChallengeManager.instance.PawnIsUserControlled() && !ChallengeManager.instance.Paused) {
            
            bool reloadAction = action != null && action.normalizedTime <= 1;
            if(!reloadAction || action == null) {
                
                if(Input.GetKeyDown("1")) {
                    if(SkillManager.instance.CanToggleSilencer() || ChallengeManager.instance.CurrentChallenge.muzzleConfiguration == MuzzleConfiguration.confSilencer) {
                        if(muzzleConf == MuzzleConfiguration.confSilencer) {
                            playEquip(curPuppetSkill.equipSpeed, scopeConf, MuzzleConfiguration.confBare, buttstockConf, lightConf);
                        }
                        else {
                            playEquip(curPuppetSkill.equipSpeed, scopeConf, MuzzleConfiguration.confSilencer, buttstockConf, lightConf);
                        }
                    }
                }
            
                if(Input.GetKeyDown("2")) {
                    if(SkillManager.instance.CanToggleRedDot() || ChallengeManager.instance.CurrentChallenge.scopeConfiguration == ScopeConfiguration.confReddot) {
                        if(scopeConf == ScopeConfiguration.confReddot) {
                            playEquip(curPuppetSkill.equipSpeed, ScopeConfiguration.confIronsight, muzzleConf, buttstockConf, lightConf);
                        }
                        else {
                            playEquip(curPuppetSkill.equipSpeed, ScopeConfiguration.confReddot, muzzleConf, buttstockConf, lightConf);
                        }
                    }
                }
                
                if(Input.GetKeyDown("3")) {
                    if(SkillManager.instance.CanToggleScope() || ChallengeManager.instance.CurrentChallenge.scopeConfiguration == ScopeConfiguration.confScope) {
                        if(scopeConf == ScopeConfiguration.confScope) {
                            playEquip(curPuppetSkill.equipSpeed, ScopeConfiguration.confIronsight, muzzleConf, buttstockConf, lightConf);
                        }
                        else {
                            playEquip(curPuppetSkill.equipSpeed, ScopeConfiguration.confScope, muzzleConf, buttstockConf, lightConf);
                        }
                    }
                }

                if(Input.GetKeyDown("f")) {
                    if(SkillManager.instance.CanToggleFlashlight()) {
                        // Set before playEquip so EquipCBAudio, scheduled inside it, plays the
                        // click.
                        playToggleFlashlightSound = true;
                        if(lightConf == LightConfiguration.Day) {
                            playEquip(curPuppetSkill.equipSpeed, scopeConf, muzzleConf, buttstockConf, LightConfiguration.Night);
                        }
                        else if(lightConf == LightConfiguration.Night) {
                                playEquip(curPuppetSkill.equipSpeed, scopeConf, muzzleConf, buttstockConf, LightConfiguration.Day);
                        }
                    }
                }
                
            }
        }
    }
    
    /// <summary>
    /// Order matters: startLook fills look before startSkill runs EquipCB, and the audio instances
    /// exist before any sound can play.
    /// </summary>
    void Start() {
        startIK();
        startLook();
        startAudio();
        startSkill();
        startFire();
        EquipCB();
    }
    

    
    
    /// <summary>
    /// Input runs before look so any new equip clip is set before this frame's look update.
    /// </summary>
    void Update () {
        updateInput();
        updateLook();
        updateSway();
        updateFire();
        updateAudio();
    }
    
    /// <summary>
    /// magazine moves between hand and gun during reloads; physmag is the prefab for the dropped
    /// copy.
    /// </summary>
    public GameObject magazine = null;
    public GameObject hand = null;
    public GameObject gun = null;
    public GameObject physmag = null;

    /// <summary>
    /// Found once in startLook; lateUpdateFOV does nothing while it is missing.
    /// </summary>
    Camera cam;


    AnimationState handsDownIdle;
    AnimationState handsDownPose;
    
    AnimationState baseCenterPose = null;

    /// <summary>
    /// Latest equip or reload clip state; null until the first playEquip or reload.
    /// </summary>
    AnimationState action = null;


    /// <summary>
    /// FOV runs first so sway reads this frame's sweep; IK runs last, after the wrist offsets are
    /// applied.
    /// </summary>
    void LateUpdate() {
        lateUpdateFOV();
        lateUpdateSway();
        LateUpdateIK();
    }


    void OnGUI() {
    }
}
