/*
 * Controls a physics-driven player body that rolls by torque and jumps by releasing a crouch,
 * switching leg hinge springs between a crouched and a standing pose every frame. Update advances
 * shared timers, reads keyboard input on Windows, and runs the leg, roll and effect updates; the
 * public action methods can also be called directly and are gated by InputEnabled and Alive.
 * Damage arrives through InflictBleeding and Kill. Death swaps the live body for a separate
 * ragdoll object by copying poses and velocity and exchanging layers, and OnRestart reverses that.
 * Voice clips are chosen at random from per-situation lists, and ongoing screams block lesser
 * voices.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine.Analytics;

/// <summary>
/// Expects a Rigidbody, an AudioSource and an FMOD StudioEventEmitter on the same GameObject, all
/// fetched with GetComponent.
/// </summary>
public class Player : MonoBehaviour {

	#region Inspector fields
	[Header("Body")]
	public Rigidbody CenterRigidBody;

	public GameObject Chest;
	public GameObject Hips;
	public GameObject Head;
	public GameObject ArmUpper_R;
	public GameObject ArmUpper_L;
	public GameObject ArmLower_R;
	public GameObject ArmLower_L;

	public PlayerRagdoll Ragdoll;

	public Transform CameraTarget;
	
	[SerializeField][Header("Legs")]
	private HingeJoint LegJoint_Thigh_L;
	[SerializeField]
	private HingeJoint LegJoint_Thigh_R;
	[SerializeField]
	private HingeJoint LegJoint_Shin_L;
	[SerializeField]
	private HingeJoint LegJoint_Shin_R;

	/// <summary>
	/// Hinge spring target angles for the crouched pose. UpdateLegSprings also uses them with the
	/// stand targets to bound each joint, so a crouch target of 90 and a stand target of 10 limit
	/// that joint to 10..90.
	/// </summary>
	[SerializeField]
	private float CrouchTarget_Thigh_L;
	[SerializeField]
	private float CrouchTarget_Thigh_R;
	[SerializeField]
	private float CrouchTarget_Shin_L;
	[SerializeField]
	private float CrouchTarget_Shin_R;

	[SerializeField]
	private float StandTarget_Thigh_L;
	[SerializeField]
	private float StandTarget_Thigh_R;
	[SerializeField]
	private float StandTarget_Shin_L;
	[SerializeField]
	private float StandTarget_Shin_R;

	[SerializeField][Header("Movement")]
	private CollisionChecker GroundChecker;

	/// <summary>
	/// Starts false in the inspector, but OnRestart sets it to true so each run begins crouched.
	/// </summary>
	[SerializeField]
	private bool Crouched = false;
	[SerializeField]
	private float LegSpringAmount = 1000f;

	[SerializeField]
	private bool Rolling = false;
	/// <summary>
	/// When true, UpdateRoll applies torque along negative Z; when false, along positive Z.
	/// </summary>
	[SerializeField]
	private bool RollingCW = false;
	/// <summary>
	/// Scaled by Time.deltaTime and applied as an impulse each frame, so at about 0.016 s per frame
	/// a crouched roll adds roughly 160 units of Z impulse per frame.
	/// </summary>
	[SerializeField]
	private float RollTorqueCrouching = 10000f;
	[SerializeField]
	private float RollTorqueStanding = 5000f;
	/// <summary>
	/// Angular drag is only written while Rolling is true, so after a roll stops the last value
	/// written stays on the centre body.
	/// </summary>
	[SerializeField]
	private float AngDragStanding = 100f;
	[SerializeField]
	private float AngDragCrouching = 1f;

	[SerializeField]
	private float JumpForce = 20f;
	[SerializeField]
	private float WallJumpAssistForce = 4f;

	/// <summary>
	/// DeactivateCrouch refuses to jump until CrouchCooldownElapsed reaches this value, and resets
	/// the elapsed time after every attempt, whether or not it was grounded.
	/// </summary>
	[SerializeField]
	private float CrouchCooldown = 0.2f;

	[SerializeField]
	private float CrouchCooldownElapsed = 0f;

	public bool Alive = true;
	public bool InputEnabled = true;
	[SerializeField]
	private float JumpMinDistanceToGround = 0.7f;

	/// <summary>
	/// While false, the root Rigidbody stays kinematic; the first roll or crouch-release input
	/// frees it.
	/// </summary>
	private bool movementStarted = false;
	/// <summary>
	/// Counts only grounded jumps, not failed ones; OnRestart clears it.
	/// </summary>
	public int JumpCount = 0;

	/// <summary>
	/// Set from outside through SetWaterState_Feet; counts as ground for jumping.
	/// </summary>
	private bool feetAreInWater = false;
	/// <summary>
	/// Set through SetWaterState_Head; while true, UpdateEffects accumulates drowning time.
	/// </summary>
	private bool headIsInWater = false;

	[Header("Audio")]
	[SerializeField]
	private AudioClip SE_Jump;
	[SerializeField]
	private AudioClip SE_JumpFail;
	[SerializeField]
	private AudioClip SE_Death;
	[SerializeField]
	private AudioClip SE_Collision;
	[SerializeField]
	private AudioSource VoiceAudioSource;
	[SerializeField]
	private List<AudioClip> V_JumpFail;
	[SerializeField]
	private List<AudioClip> V_JumpSuccess;
	[SerializeField]
	private List<AudioClip> V_Impact;
	[SerializeField]
	private List<AudioClip> V_ScreamShort;
	[SerializeField]
	private List<AudioClip> V_ScreamLong;
	[SerializeField]
	private List<AudioClip> V_ImpaleNonLethal;
	[SerializeField]
	private List<AudioClip> V_ImpaleLethal;
	[SerializeField]
	private float MinVoicePitch = 1.05f;
	[SerializeField]
	private float MaxVoicePitch = 1.1f;
	[SerializeField]
	private float MinTimeBetweenScreams = 3f;
	[SerializeField]
	private float ScreamPitchMin = 0.9f;
	[SerializeField]
	private float ScreamPitchMax = 1.1f;
	[SerializeField]
	private float ScreamVolume = 0.8f;

	/// <summary>
	/// Applied by DoVoiceVolumeCurve when a long scream plays, scaling the voice volume over time.
	/// </summary>
	[SerializeField]
	private AnimationCurve LongScreamVolumeFalloff;

	/// <summary>
	/// Maps collision relative speed to the volume scale passed to PlayOneShot.
	/// </summary>
	[SerializeField]
	private AnimationCurve CollisionSpeedVsVolume;

	private AudioSource audioSource;
	private FMODUnity.StudioEventEmitter audioEmitter;

	[SerializeField][Header("Effects")]
	private Projector shadowProjector;
	[SerializeField]
	private float ShadowOffset;

	[SerializeField]
	private TrailRenderer JumpTrail;
	/// <summary>
	/// Evaluated with the time since the last jump, so the trail's length follows the curve from
	/// the moment of takeoff.
	/// </summary>
	[SerializeField]
	private AnimationCurve TimeAfterJumpVsJumpTrailLength;
	[SerializeField]
	private ParticleSystem JumpParticles;

	/// <summary>
	/// Sets the root's Y scale every frame from the time since the last jump. Because that time
	/// keeps growing, the curve's value past its last key (under the default clamped wrap mode) is
	/// the resting scale.
	/// </summary>
	[SerializeField]
	private AnimationCurve TimeAfterJumpVsYScale;

	[SerializeField]
	private GameObject BubblePrefab;
	/// <summary>
	/// Bubbles per second as a function of time underwater. Start also takes drownDeathTime from
	/// this curve's Duration().
	/// </summary>
	[SerializeField]
	private AnimationCurve DrownTimeVsBubbleEmitRate;

	private float drownElapsed = 0f;

	private float drownDeathTime;

	[SerializeField]
	private float BubbleMinSize = 1f;
	[SerializeField]
	private float BubbleMaxSize = 1f;

	[SerializeField][Header("Blood")]
	private EllipsoidParticleEmitter BloodEmitter;
	[SerializeField]
	private bool DebugCollision = false;
	/// <summary>
	/// A grace period after restart: invincibilityTimeElapsed is reset only in OnRestart, so
	/// bleeding is ignored only during the first 0.1 s of a run.
	/// </summary>
	[SerializeField]
	private float InvincibilityTime = 0.1f;

	[SerializeField]
	private float ImpactSpeedThreshold = 8f;
	[SerializeField]
	private int EmissionPerImpact = 10;

	[SerializeField]
	private float MinTimeBetweenBleeds = 0.1f;

	#endregion


	#region debug vars
	private float invincibilityTimeElapsed = 0f;

	private float screamTimerElapsed = 0f;

	/// <summary>
	/// Overwritten by the delay argument of each Kill call.
	/// </summary>
	private float DeathGameOverDelay = 2f;
	private float deathGameOverDelayElapsed = 0f;
	#endregion

	private float timeSinceLastBleed = 0f;
	private float timeSinceLastJump = 0f;
	private RaycastHit hit;
	private Ray ray;

	/// <summary>
	/// Read from PlayerPrefs in Start. GetFloat returns 0 when the key is absent, which would mute
	/// voices.
	/// </summary>
	private float soundEffectsVolume;

	private float bubbleRate;
	/// <summary>
	/// Seconds since the last bubble; compared against 1 / bubbleRate.
	/// </summary>
	private float bubbleTimer;


	#region main functions
	/// <summary>
	/// Runs before OnRestart has necessarily fetched the audio components, so this only caches
	/// values that do not need them.
	/// </summary>
	private void Start() {
		drownDeathTime = DrownTimeVsBubbleEmitRate.Duration();
		soundEffectsVolume = PlayerPrefs.GetFloat("soundvolume");
	}

	/// <summary>
	/// Puts the player back into a frozen, crouched start pose. audioSource and audioEmitter are
	/// assigned only here, so jumping, collision sounds and voice code rely on this having run
	/// first.
	/// </summary>
	public void OnRestart() {

		audioSource = GetComponent<AudioSource>();
		audioEmitter = GetComponent<FMODUnity.StudioEventEmitter>();
		audioEmitter.Play();
		audioEmitter.SetParameter("Volume", PlayerPrefs.GetFloat("soundvolume"));

		Alive = true;
		movementStarted = false;
		InputEnabled = true;
		deathGameOverDelayElapsed = 0f;
		JumpCount = 0;

		// The timers are preset to their thresholds so the first jump, bleed and scream are
		// allowed at once; invincibility instead restarts from zero to open the grace period.
		CrouchCooldownElapsed = CrouchCooldown;
		timeSinceLastBleed = MinTimeBetweenBleeds;
		screamTimerElapsed = MinTimeBetweenScreams;
		invincibilityTimeElapsed = 0f;
		
		BloodEmitter.ClearParticles();

		Ragdoll.transform.localScale = Vector3.one;
		// The ragdoll is kept in the Z = 0 plane like the live body.
		Ragdoll.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ;
		// This makes the root and centre bodies non-kinematic, which the kinematic assignment at
		// the end of this method then overrides for the root.
		DeactivateRagdollMode();

		Ragdoll.transform.position = transform.position;
		ActivateCrouch();
		// InputEnabled was set to true above; without that, DeactivateRoll would return early and
		// a previous roll would persist.
		DeactivateRoll();
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		// Set last so the root stays frozen until the first input flips movementStarted.
		GetComponent<Rigidbody>().isKinematic = true;
	}
	#endregion

	#region update functions
	private void Update() {
		invincibilityTimeElapsed += Time.deltaTime;
		CrouchCooldownElapsed += Time.deltaTime;
		timeSinceLastBleed += Time.deltaTime;
		screamTimerElapsed += Time.deltaTime;

		// Keyboard input is read only on Windows; other platforms must drive the public action
		// methods.
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer) {

			if (Alive) {
				// If A and D are both held, ActivateRollCW runs second, so clockwise wins.
				if (Input.GetKey(KeyCode.A)) {
					ActivateRollCCW();
				}
				if (Input.GetKey(KeyCode.D)) {
					ActivateRollCW();
				}
				if (!Input.GetKey(KeyCode.D) && !Input.GetKey(KeyCode.A)) {
					DeactivateRoll();
				}
				// Pressing Up releases the crouch, which is the jump; releasing Up crouches again,
				// ready for the next jump.
				if (Input.GetKeyDown(KeyCode.UpArrow)) {
					DeactivateCrouch();
				}
				if (Input.GetKeyUp(KeyCode.UpArrow)) {
					ActivateCrouch();
				}
				if (Input.GetKeyDown(KeyCode.R)) {
					GameManager.Instance.RestartGame();
				}
				if (Input.GetKeyDown(KeyCode.Escape)) {
					GameManager.Instance.PauseGame();
				}
			}
		}

		if (!Alive) {
			if (!GameManager.Instance.LevelComplete) {
				// deathGameOverDelayElapsed is still 0 only on the first dead frame, so the hidden
				// token is revoked at most once per death.
				if (deathGameOverDelayElapsed == 0f && GameManager.Instance.HiddenTokenFound) {
					GameManager.Instance.UnawardHiddenToken();
				}

				deathGameOverDelayElapsed += Time.deltaTime;

				// After DeathGameOverDelay seconds dead, for example 4 s after drowning, the game
				// restarts automatically.
				if (deathGameOverDelayElapsed >= DeathGameOverDelay) {
					deathGameOverDelayElapsed = 0f;
					GameManager.Instance.RestartGame();
				}
			}
		}

		// These run every frame, even while dead.
		UpdateLegSprings();

		UpdateRoll();

		UpdateEffects();

		// Keeps the root in the XY plane, allowing rotation only about Z.
		transform.localEulerAngles = new Vector3(0f, 0f, transform.localEulerAngles.z);
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
		
	}

	private void UpdateEffects() {

		timeSinceLastJump += Time.deltaTime;
		JumpTrail.time = TimeAfterJumpVsJumpTrailLength.Evaluate(timeSinceLastJump);
		transform.localScale = new Vector3(transform.localScale.x, TimeAfterJumpVsYScale.Evaluate(timeSinceLastJump), transform.localScale.z);

		if (headIsInWater) {
			drownElapsed += Time.deltaTime;
			// Drowning time grows only while the head is underwater; leaving the water resets both
			// the drowning and bubble timers.
			UpdateBubbleEmission();
		}
		else {
			drownElapsed = 0f;
			bubbleTimer = 0f;
		}

		// Kill acts only while Alive, so repeated calls on later frames do nothing.
		if (drownElapsed > drownDeathTime) {
			Kill(4f, VoiceType.Silence, DeathType.Drowning);
		}
		
	}

	private void UpdateBubbleEmission() {
		Debug.Log(drownElapsed);
		bubbleRate = DrownTimeVsBubbleEmitRate.Evaluate(drownElapsed);
		bubbleTimer += Time.deltaTime;
		// With a rate of 4 a bubble appears once more than 0.25 s have passed. A rate of 0 gives
		// an infinite interval, so no bubbles.
		if (bubbleTimer > 1f / bubbleRate) {
			GameObject newBubble = Instantiate(BubblePrefab, Head.transform.position, Quaternion.identity);
			float newSize = UnityEngine.Random.RandomRange(BubbleMinSize, BubbleMaxSize);
			newBubble.transform.localScale = Vector3.one * newSize;

			bubbleTimer = 0f;
		}
	}

	private void UpdateRoll() {
		if (Rolling) {
			float sign = 1f;
			if (RollingCW) {
				sign *= -1f;
			}

			if (Crouched) {
				CenterRigidBody.angularDrag = AngDragCrouching;
				CenterRigidBody.AddTorque(new Vector3(0f, 0f, RollTorqueCrouching * sign * Time.deltaTime), ForceMode.Impulse);
			}
			else {
				CenterRigidBody.angularDrag = AngDragStanding;
				CenterRigidBody.AddTorque(new Vector3(0f, 0f, RollTorqueStanding * sign * Time.deltaTime), ForceMode.Impulse);
			}
		}
	}

	/// <summary>
	/// JointSpring and JointLimits are structs, so each is copied, edited and assigned back to its
	/// joint.
	/// </summary>
	private void UpdateLegSprings() {
		JointSpring spring_L = LegJoint_Thigh_L.spring;
		JointSpring spring_R = LegJoint_Thigh_R.spring;
		JointSpring spring_Shin_L = LegJoint_Shin_L.spring;
		JointSpring spring_Shin_R = LegJoint_Shin_R.spring;

		if (Crouched) {
			spring_L.targetPosition = CrouchTarget_Thigh_L;
			spring_R.targetPosition = CrouchTarget_Thigh_R;
			spring_Shin_L.targetPosition = CrouchTarget_Shin_L;
			spring_Shin_R.targetPosition = CrouchTarget_Shin_R;
		}
		else {
			spring_L.targetPosition = StandTarget_Thigh_L;
			spring_R.targetPosition = StandTarget_Thigh_R;
			spring_Shin_L.targetPosition = StandTarget_Shin_L;
			spring_Shin_R.targetPosition = StandTarget_Shin_R;
		}

		spring_L.spring = LegSpringAmount;
		spring_R.spring = LegSpringAmount;
		spring_Shin_L.spring = LegSpringAmount;
		spring_Shin_R.spring = LegSpringAmount;

		LegJoint_Thigh_L.spring = spring_L;
		LegJoint_Thigh_R.spring = spring_R;
		LegJoint_Shin_L.spring = spring_Shin_L;
		LegJoint_Shin_R.spring = spring_Shin_R;

		JointLimits limits_L = LegJoint_Thigh_L.limits;
		JointLimits limits_R = LegJoint_Thigh_R.limits;
		JointLimits limits_Shin_L = LegJoint_Shin_L.limits;
		JointLimits limits_Shin_R = LegJoint_Shin_R.limits;

		// The limits span the crouch and stand targets, so the spring only moves each joint
		// between the two poses.
		limits_L.min = Mathf.Min(CrouchTarget_Thigh_L, StandTarget_Thigh_L);
		limits_R.min = Mathf.Min(CrouchTarget_Thigh_R, StandTarget_Thigh_R);
		limits_Shin_L.min = Mathf.Min(CrouchTarget_Shin_L, StandTarget_Shin_L);
		limits_Shin_R.min = Mathf.Min(CrouchTarget_Shin_R, StandTarget_Shin_R);

		limits_L.max = Mathf.Max(CrouchTarget_Thigh_L, StandTarget_Thigh_L);
		limits_R.max = Mathf.Max(CrouchTarget_Thigh_R, StandTarget_Thigh_R);
		limits_Shin_L.max = Mathf.Max(CrouchTarget_Shin_L, StandTarget_Shin_L);
		limits_Shin_R.max = Mathf.Max(CrouchTarget_Shin_R, StandTarget_Shin_R);

		LegJoint_Thigh_L.limits = limits_L;
		LegJoint_Thigh_R.limits = limits_R;
		LegJoint_Shin_L.limits = limits_Shin_L;
		LegJoint_Shin_R.limits = limits_Shin_R;
	}
	#endregion

	#region actions
	/// <summary>
	/// Has no InputEnabled or Alive guard, unlike the other actions.
	/// </summary>
	public void ActivateCrouch() {
		Crouched = true;
	}

	public void DeactivateCrouch() {
		DeactivateCrouch(true);
	}

	public void DeactivateCrouch(bool playSound) {
		if (!InputEnabled)
			return;

		if (!Alive) {
			return;
		}

		// This runs, and the body unfreezes, before the cooldown check, so a press rejected by the
		// cooldown still starts movement and the timer.
		GameManager.Instance.EnableTimer();

		if (!movementStarted) { //the ball has not started rolling yet, so enable its movements (e.g rigidbody)
			GetComponent<Rigidbody>().isKinematic = false;
			movementStarted = true;
		}

		if (CrouchCooldownElapsed < CrouchCooldown)
			return;

		Crouched = false;
		// Either ground contact or feet in water counts as grounded.
		if (GroundChecker.Collided || feetAreInWater) {
			timeSinceLastJump = 0f;


			//if the player is on top of a wallJumpable object, push it like one would while moonwalking on a wall
			foreach(Collider coll in GroundChecker.CollidingObjects) {
				if (coll.GetComponent<WallJumpable>() != null) {
					CenterRigidBody.velocity = new Vector3(CenterRigidBody.velocity.x, 0f, CenterRigidBody.velocity.z); //cancel down
					CenterRigidBody.AddForce(0f, WallJumpAssistForce, 0f, ForceMode.Impulse);

					break;
				}
			}

			// Relative force, so the jump pushes along the body's local up axis, which tilts as it
			// rolls.
			CenterRigidBody.AddRelativeForce(0f, JumpForce, 0f, ForceMode.Impulse);

			if (playSound) {
				audioSource.pitch = 1f;
				audioSource.PlayOneShot(SE_Jump, 1f);

				PlayVoiceSound(VoiceType.JumpSuccess);
			}

			if (JumpParticles.gameObject.activeSelf) {
				JumpParticles.Play(true);
			}

			JumpCount += 1;
		}
		else {
			if (playSound) {
				audioSource.PlayOneShot(SE_JumpFail, 1f);
				PlayVoiceSound(VoiceType.JumpFail);
			}
		}

		// Reached on both success and failure, so a failed jump also restarts the cooldown.
		CrouchCooldownElapsed = 0f;


	}

	public void ActivateRollCW() {
		if (!InputEnabled)
			return;

		// Checks InputEnabled but not Alive; Update calls it only while alive.
		GameManager.Instance.EnableTimer();
		Rolling = true;
		RollingCW = true;

		if (!movementStarted) { //the ball has not started rolling yet, so enable its movements (e.g rigidbody)
			GetComponent<Rigidbody>().isKinematic = false;
			movementStarted = true;
		}
	}

	public void ActivateRollCCW() {
		if (!InputEnabled)
			return;

		GameManager.Instance.EnableTimer();
		Rolling = true;
		RollingCW = false;

		if (!movementStarted) { //the ball has not started rolling yet, so enable its movements (e.g rigidbody)
			GetComponent<Rigidbody>().isKinematic = false;
			movementStarted = true;
		}
	}

	public void DeactivateRoll() {
		if (!InputEnabled)
			return;

		Rolling = false;
	}
	#endregion

	#region Collision
	/// <summary>
	/// Plays a collision sound on every contact, scaled by impact speed; the voice is added only at
	/// or above ImpactSpeedThreshold.
	/// </summary>
	private void OnCollisionEnter(Collision collision) {
		float impact = collision.relativeVelocity.magnitude;
		


		audioSource.PlayOneShot(SE_Collision, CollisionSpeedVsVolume.Evaluate(impact));
		

		if (DebugCollision) {
			Debug.Log("Player collided with " + collision.collider.name + ", relativeVelMag: " + collision.relativeVelocity.magnitude);
		}

		if (collision.relativeVelocity.magnitude >= ImpactSpeedThreshold) {
			PlayVoiceSound(VoiceType.Impact);
		}
	}
	#endregion

	#region Death / Ragdoll functions
	/// <summary>
	/// Inflicts bleeding, playing the sound that was given
	/// </summary>
	public void InflictBleeding(Vector3 bleedPosition, int bloodCount, VoiceType voice) {
		// Forwards with a bleed velocity of Vector3.one.
		InflictBleeding(bleedPosition, Vector3.one, bloodCount, voice);
	}

	public void InflictBleeding(Vector3 bleedPosition, Vector3 bleedVelocity, int bloodCount, VoiceType voiceSound) {
		// The checks run in order: grace period, bleed interval, the blood preference, then the
		// scream interval. GetInt returns 0 for a missing "blood" key, so blood is emitted only
		// when it is set to 1.
		if (invincibilityTimeElapsed < InvincibilityTime)
			return;

		if (timeSinceLastBleed >= MinTimeBetweenBleeds) {
			timeSinceLastBleed = 0f;
			BloodEmitter.transform.position = bleedPosition;
			BloodEmitter.worldVelocity = bleedVelocity;

			if (PlayerPrefs.GetInt("blood") == 1) {
				BloodEmitter.Emit(bloodCount);
			}

			// The scream timer resets even when dead, but the voice plays only while Alive.
			if (screamTimerElapsed >= MinTimeBetweenScreams) {
				screamTimerElapsed = 0f;
				if (Alive) {
					PlayVoiceSound(voiceSound);
				}
			}
		}
		
	}

	public void Kill(float delayToGameOver, VoiceType voice, DeathType deathType) {
		// Only the first Kill per life acts; later calls, such as from repeated drowning frames,
		// are ignored.
		if (Alive) {
			DeathGameOverDelay = delayToGameOver;

			// Called before Alive is cleared; DeactivateRoll checks InputEnabled only.
			DeactivateRoll();
			ActivateRagdollMode();
			Alive = false;
			PlayVoiceSound(voice);
			PlayerCamera.Instance.target = null;
			GameManager.Instance.DisableTimer();

			//report level and deathtype to unity analytics
			Dictionary<string, object> eventParams = new Dictionary<string, object> {
				{ "Level", GameManager.Instance.LevelNumber},
				{ "DeathType", deathType.ToString()},
				{ "PosX", transform.position.x },
				{ "PosY", transform.position.y }
			};
			// Reports level, death type and position as a Unity Analytics custom event.
			Analytics.CustomEvent("PlayerDeath", eventParams);
		}
	}

	/// <summary>
	/// Hands control to the ragdoll: poses and centre velocity are copied so it continues the
	/// motion, and the blood emitter is reparented so bleeding follows the ragdoll.
	/// </summary>
	public void ActivateRagdollMode() {
		

		//copy all transforms from the player model to the ragdoll model
		CopyTransform(Chest, Ragdoll.Chest);
		CopyTransform(Head, Ragdoll.Head);
		CopyTransform(ArmUpper_L, Ragdoll.ArmUpper_L);
		CopyTransform(ArmUpper_R, Ragdoll.ArmUpper_R);

		CopyTransform(Hips, Ragdoll.Hips);
		CopyTransform(LegJoint_Thigh_L.gameObject, Ragdoll.Thigh_L);
		CopyTransform(LegJoint_Thigh_R.gameObject, Ragdoll.Thigh_R);
		CopyTransform(LegJoint_Shin_L.gameObject, Ragdoll.Shin_L);
		CopyTransform(LegJoint_Shin_R.gameObject, Ragdoll.Shin_R);

		//copy the velocities from main to ragdoll chest
		CopyRigidbodyVelocities(CenterRigidBody, Ragdoll.Chest.GetComponent<Rigidbody>());

		//Set the main body's blood emitter to be a child of the ragdoll
		BloodEmitter.transform.parent = Ragdoll.transform;

		//Set the ragdoll model to the Default layer
		Ragdoll.gameObject.layer = LayerMask.NameToLayer("Default");
		foreach (Transform t in Ragdoll.GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = LayerMask.NameToLayer("Default");
		}

		//Set the main body to the HideFromPhysicsAndRender layer, so physics won't interact for it
		gameObject.layer = LayerMask.NameToLayer("HideFromPhysicsAndRender");
		foreach (Transform t in GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = LayerMask.NameToLayer("HideFromPhysicsAndRender");
		}

		//disable the main body physics
		Ragdoll.GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().isKinematic = true;
		// Both the root body and the centre body are frozen, and movementStarted is cleared. A
		// restart unfreezes the centre body in DeactivateRagdollMode; the root body waits for the
		// first input again.
		CenterRigidBody.isKinematic = true;
		movementStarted = false;

		// The camera switches to following the ragdoll.
		PlayerCamera.Instance.target = Ragdoll.CameraTarget;
	}

	/// <summary>
	/// Reverses ActivateRagdollMode's layers, parenting, kinematic flags and camera target. It does
	/// not copy poses back, and OnRestart repositions the ragdoll instead.
	/// </summary>
	public void DeactivateRagdollMode() {

		//Set the player model's blood emitter back to being a child of the main body
		BloodEmitter.transform.parent = transform;

		Ragdoll.gameObject.layer = LayerMask.NameToLayer("HideFromPhysicsAndRender");
		
		foreach (Transform t in Ragdoll.GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = LayerMask.NameToLayer("HideFromPhysicsAndRender");
		}
		
		gameObject.layer = LayerMask.NameToLayer("Default");
		foreach (Transform t in GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = LayerMask.NameToLayer("Default");
		}
		
		Ragdoll.GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Rigidbody>().isKinematic = false;
		CenterRigidBody.isKinematic = false;

		PlayerCamera.Instance.target = CameraTarget;
	}

	/// <summary>
	/// Copies world position and rotation only; scale is left unchanged.
	/// </summary>
	void CopyTransform(GameObject copyFrom, GameObject copyTo) {
		copyTo.transform.position = copyFrom.transform.position;
		copyTo.transform.rotation = copyFrom.transform.rotation;
	}

	void CopyRigidbodyVelocities(Rigidbody copyFrom, Rigidbody copyTo) {
		// If either body is null, nothing is copied.
		if (copyFrom != null && copyTo != null) {
			copyTo.velocity = copyFrom.velocity;
			copyTo.angularVelocity = copyFrom.angularVelocity;
		}
	}

	public void SetWaterState_Feet(bool _isInWater) {
		feetAreInWater = _isInWater;
	}

	public void SetWaterState_Head(bool _isInWater) {
		headIsInWater = _isInWater;
	}

	#endregion

	#region Voice

	/// <summary>
	/// Plays the sound effect by stepping the emitter's reset and voice type parameters, one step per frame.
	/// </summary>
	/// <param name="soundEffectIndex">Sound effect index.</param>
	IEnumerator<float> DoVoiceSound(int soundEffectIndex) {
		float stepCount = 4f;
		// The loop runs steps 1 to 4, since step < 5, yielding once after each parameter change.
		for (int step = 1; step < stepCount + 1f; step++) {
			if (step == 1) {
				audioEmitter.SetParameter("Reset", 1f);
			}
			if (step == 2) {
				audioEmitter.SetParameter("Reset", 0f);
			}
			if (step == 3) {
				audioEmitter.SetParameter("VoiceType", soundEffectIndex);
			}
			if (step == 4) {
				audioEmitter.SetParameter("VoiceType", 0f);
			}

			yield return 0f;
		}
	}

	/// <summary>
	/// Maps the voice type to a clip list. Silence stops the voice with no replacement, and a long
	/// scream also starts its volume curve.
	/// </summary>
	void PlayVoiceSound(VoiceType voice) {
		List<AudioClip> clipList = null;


		if (voice == VoiceType.Impact) {
			clipList = V_Impact;
		}
		if (voice == VoiceType.ImpaleLethal) {
			clipList = V_ImpaleLethal;
		}
		if (voice == VoiceType.ImpaleNonLethal) {
			clipList = V_ImpaleNonLethal;
		}
		if (voice == VoiceType.JumpFail) {
			clipList = V_JumpFail;
		}
		if (voice == VoiceType.JumpSuccess) {
			clipList = V_JumpSuccess;
		}
		if (voice == VoiceType.ScreamLong) {
			clipList = V_ScreamLong;

			// The curve starts before the interruption check below, so it also runs when the new
			// scream is refused.
			Timing.StartProcess(DoVoiceVolumeCurve(LongScreamVolumeFalloff));
		}
		if (voice == VoiceType.ScreamShort) {
			clipList = V_ScreamShort;
		}
		if (voice == VoiceType.Silence) {
			clipList = null;
			VoiceAudioSource.Stop();
		}


		// If an impale or scream clip is still playing, only ImpaleLethal or Silence may interrupt
		// it.
		if (V_ImpaleNonLethal.Contains(VoiceAudioSource.clip) || V_ImpaleLethal.Contains(VoiceAudioSource.clip) ||
					V_ScreamShort.Contains(VoiceAudioSource.clip) || V_ScreamLong.Contains(VoiceAudioSource.clip)) {
			if (VoiceAudioSource.isPlaying && voice != VoiceType.ImpaleLethal && voice != VoiceType.Silence) {
				return;
			}
		}

		if (clipList != null) {
			// Picks a random clip and pitch from the configured ranges; volume starts at
			// soundEffectsVolume.
			int random = UnityEngine.Random.Range(0, clipList.Count);
			VoiceAudioSource.Stop();
			VoiceAudioSource.clip = clipList[random];
			VoiceAudioSource.volume = soundEffectsVolume;
			VoiceAudioSource.pitch = UnityEngine.Random.Range(MinVoicePitch, MaxVoicePitch);
			VoiceAudioSource.Play();
		}
	}

	/// <summary>
	/// Runs until elapsed time divided by the curve's Duration() reaches 1, setting the voice
	/// volume each frame to the curve value times soundEffectsVolume.
	/// </summary>
	IEnumerator<float> DoVoiceVolumeCurve(AnimationCurve curve) {
		float timeElapsed = 0f;
		float curveDuration = curve.Duration();

		while (timeElapsed / curveDuration < 1f) {
			timeElapsed += Time.deltaTime;
			VoiceAudioSource.volume = curve.Evaluate(timeElapsed) * soundEffectsVolume;

			yield return 0f;
		}
	}
	#endregion
}
