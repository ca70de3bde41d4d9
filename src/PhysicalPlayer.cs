/*
 * Drives the player's rigidbody along a track. Each physics step it raycasts for the track surface
 * to build a track frame, then applies buoyancy righting, steering, drive, water flow and power-up
 * lift, and finally a stabilizing pull toward the track plane. Star-count stats are turned into
 * values through MapStat and the serialized ranges. While airborne it sums flip rotation to report
 * stunts and bank boost charges, which become a timed super turbo once contact resumes. Power-ups
 * run as coroutines one at a time, guarded by activePowerupRoutine, and collision callbacks count
 * contacts and emit wake, trail and impact effects.
 */
using System;
using System.Collections;
using ExtensionMethods;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PhysicalPlayer : MonoBehaviour
{
	private const float MaxRaycastDistance = 2f;

	public bool IsMenuPlayer;

	public bool IsPreviewPlayer;

	public Ride Ride;

	public Character Character;

	public GhostRecorder Recorder;

	public Transform CenterOfMass;

	public Transform CenterOfMassFloating;

	public RideBounce RideBounce;

	[Header("Stat Ranges")]
	public Vector2 StatRangeSpeed;

	public Vector2 StatRangeAcceleration;

	public Vector2 StatRangeBalance;

	public Vector2 StatRangeAngularDrift;

	public Vector2 StatRangeBoost;

	public Vector2 StatRangeStrength;

	[Header("Power-ups")]
	[SerializeField]
	private float SuperTurbo;

	[SerializeField]
	private float SuperTurboDuration;

	[SerializeField]
	private Animation ParachuteAnimation;

	[SerializeField]
	private float ParachuteDuration;

	[SerializeField]
	private Animation BalloonAnimation;

	[SerializeField]
	private float BalloonDuration;

	[Header("Misc")]
	public SphereCollider ShieldCollider;

	public Rigidbody Rigidbody;

	public float RightingForce = 1f;

	[SerializeField]
	private Collider[] colliders;

	private Matrix4x4 trackFrame;

	private Vector3 currentUpVector = Vector3.up;

	private Vector3 previousUpVector = Vector3.up;

	private Transform _transform;

	private Ray trackRay;

	private RaycastHit hit;

	private float waterSpeed;

	private bool fallen;

	private int stuntBoostCounter;

	private float airbornRotation;

	private int airbornFullRotations;

	/// <summary>
	/// Assigned in Awake, replacing the inertia tensor Unity would compute from the colliders.
	/// </summary>
	private Vector3 inertiaTensor = new Vector3(0.0185f, 0.266f, 0.2685f);

	[HideInInspector]
	public int ContactPoints;

	[HideInInspector]
	public float Submersion;

	[HideInInspector]
	public bool IsGrounded;

	[HideInInspector]
	public bool IsOnWaterTrack;

	private bool isSuperTurboEnabled;

	private bool isBalloonEnabled;

	private bool isParachuteEnabled;

	private float maxSubmersion;

	private bool fullySubmersed;

	private Coroutine activePowerupRoutine;

	public PlayerData PlayerData
	{
		get
		{
			return global::GameController.PlayerData;
		}
	}

	private GameController GameController
	{
		get
		{
			return Singleton<GameController>.Instance;
		}
	}

	private InputController InputController
	{
		get
		{
			return Singleton<InputController>.Instance;
		}
	}

	[HideInInspector]
	public float FurthestDistance { get; private set; }

	private void Awake()
	{
		// Registration is split: Awake registers with the input controller, and Start applies the
		// tilt setting and registers with the level manager.
		Singleton<InputController>.Instance.PhysicsPlayer = this;
		_transform = base.transform;
		if (Rigidbody == null)
		{
			Rigidbody = GetComponent<Rigidbody>();
		}
		// Removes Unity's default angular speed cap so flips can spin as fast as torque drives
		// them.
		Rigidbody.maxAngularVelocity = float.PositiveInfinity;
		trackFrame = _transform.localToWorldMatrix;
		Rigidbody.centerOfMass = CenterOfMass.localPosition;
		Rigidbody.inertiaTensor = inertiaTensor;
		// With no colliders assigned, all colliders on this object are used; their summed Volume()
		// is stored in maxSubmersion.
		if (colliders.Length < 1)
		{
			colliders = GetComponents<Collider>();
		}
		for (int i = 0; i < colliders.Length; i++)
		{
			maxSubmersion += colliders[i].Volume();
		}
		FurthestDistance = 0f;
	}

	private void Start()
	{
		bool inputEnabled = false;
		if (PlayerData != null)
		{
			inputEnabled = (PlayerData.activeControlType == PlayerControlType.Tilt);
		}
		InputController.SetTilt(inputEnabled);
		SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer = this;
	}

	public void Release()
	{
		Rigidbody.isKinematic = false;
	}

	private void FixedUpdate()
	{
		// Set before the alive check, so it updates even when the character is dead or missing.
		Shader.SetGlobalVector(UphillRushHash.SHADER_UNIVERSALFLAME, Vector3.up * 0.5f - Rigidbody.velocity * 0.25f);
		if (Character == null || !Character.IsAlive || Ride == null)
		{
			return;
		}
		if (IsMenuPlayer && Rigidbody.isKinematic)
		{
			Rigidbody.isKinematic = false;
		}
		UpdateTrackFrame();
		// Submersion is halved, so a Submersion of 2 gives a ratio of 1 and 1 gives 0.5.
		float submersionRatio = Submersion * 0.5f;
		// The XOR is true only when the ratio-equals-one test disagrees with fullySubmersed, so
		// bubbles start or stop once per change instead of every step.
		if (submersionRatio == 1f ^ fullySubmersed)
		{
			fullySubmersed = !fullySubmersed;
			if (fullySubmersed)
			{
				Ride.EffectsManager.EmitDiveBubbles();
			}
			else
			{
				Ride.EffectsManager.StopDiveBubbles();
			}
		}
		// The deeper the body sits, the further the center of mass moves toward the floating point
		// and the stronger the torque that turns its up axis toward world up.
		Rigidbody.centerOfMass = Vector3.Lerp(CenterOfMass.localPosition, CenterOfMassFloating.localPosition, submersionRatio);
		Vector3 torque = Vector3.Cross(Rigidbody.transform.up, Vector3.up) * RightingForce * submersionRatio;
		Rigidbody.AddTorque(torque, ForceMode.Acceleration);
		// Steering shrinks with submersion: full at ratio 0, one twentieth at ratio 1.
		float steerFactor = Mathf.Pow(20f, -submersionRatio);
		// The stat ranges are in degrees; multiplying by pi/180 gives the radians that AddTorque
		// expects.
		Vector3 driftTorque = trackFrame.Bitangent() * MapStat(Character.Balance, StatRangeAngularDrift) * ((float)Math.PI / 180f);
		Vector3 steerTorque = Vector3.back * InputController.Rotation * steerFactor * MapStat(Character.Balance, StatRangeBalance) * ((float)Math.PI / 180f);
		Vector3 turnTorque = steerTorque + driftTorque;
		Rigidbody.AddTorque(turnTorque, ForceMode.Acceleration);
		// Drive and flow forces apply only while touching something, grounded on the track or
		// submerged.
		if (ContactPoints > 0 || IsGrounded || Submersion > 0f)
		{
			float forwardSpeed = Vector3.Dot(trackFrame.Tangent(), Rigidbody.velocity);
			if (RideBounce != null)
			{
				RideBounce.speed = forwardSpeed;
			}
			if (!IsPreviewPlayer && !IsMenuPlayer)
			{
				float turboFactor = (!isSuperTurboEnabled) ? 1f : SuperTurbo;
				// Super turbo forces full throttle and multiplies both top speed and acceleration
				// by SuperTurbo.
				float throttle = (!isSuperTurboEnabled) ? InputController.Movement : 1f;
				Vector3 driveDirection = trackFrame.Tangent() * throttle;
				float topSpeed = MapStat(Ride.Speed, StatRangeSpeed) * turboFactor;
				float speed = Vector3.Dot(driveDirection, Rigidbody.velocity);
				if (speed < topSpeed)
				{
					// Acceleration fades as speed nears topSpeed: a gap of 1 gives a factor of 1 -
					// e^-1 ≈ 0.63, a gap of 5 about 0.99. With negative throttle the direction and
					// measured speed are both backward.
					float acceleration = (1f - Mathf.Exp(-(topSpeed - speed))) * MapStat(Ride.Acceleration, StatRangeAcceleration) * turboFactor;
					Rigidbody.AddForce(driveDirection * acceleration, ForceMode.Acceleration);
				}
			}
			// Pushes along the track tangent at waterSpeed with drag of half the velocity; the
			// menu player gets this as an instant velocity change instead of an acceleration.
			Vector3 force = trackFrame.Tangent() * waterSpeed - Rigidbody.velocity * 0.5f;
			ForceMode mode = (!IsMenuPlayer) ? ForceMode.Acceleration : ForceMode.VelocityChange;
			Rigidbody.AddForce(force, mode);
			if (stuntBoostCounter > 0 && !isSuperTurboEnabled && activePowerupRoutine == null)
			{
				// Banked stunt charges become one super turbo lasting the Boost value times the
				// charge count, e.g. 2 charges at 1.5 seconds give 3 seconds.
				float duration = MapStat(Character.Boost, StatRangeBoost) * stuntBoostCounter;
				activePowerupRoutine = StartCoroutine(PerformSuperTurbo(duration));
				stuntBoostCounter = 0;
			}
			// Partial flips are dropped once contact resumes, so only full turns within one jump
			// count.
			airbornRotation = 0f;
		}
		else if (!IsPreviewPlayer)
		{
			if (RideBounce != null)
			{
				RideBounce.speed = 0f;
			}
			currentUpVector = _transform.localToWorldMatrix.Normal();
			// Asin of the cross of this and the last step's up vector, taken along the side axis,
			// gives the signed pitch change in radians, converted to degrees and summed. Above 360
			// counts as a front flip, below -360 as a back flip.
			airbornRotation += Mathf.Asin(Vector3.Dot(Vector3.Cross(currentUpVector, previousUpVector), _transform.localToWorldMatrix.Bitangent())) * 57.29578f;
			if (airbornRotation > 360f)
			{
				SingleSceneSingleton<LevelManager>.Instance.OnPlayerDidStunt("stunt_front360");
				airbornRotation = 0f;
				airbornFullRotations++;
				stuntBoostCounter++;
			}
			else if (airbornRotation < -360f)
			{
				SingleSceneSingleton<LevelManager>.Instance.OnPlayerDidStunt("stunt_back360");
				airbornRotation = 0f;
				airbornFullRotations--;
				stuntBoostCounter++;
			}
			if (stuntBoostCounter > 0)
			{
				// Charges are capped at the character's MaxBoostChain.
				int boostStackCount = Character.MaxBoostChain;
				stuntBoostCounter = Mathf.Clamp(stuntBoostCounter, 0, boostStackCount);
			}
			// airbornFullRotations is not reset anywhere in this class, so it is a net count of
			// flips over the object's life; three the same way reach the 1080 achievement.
			if (airbornFullRotations >= 3 || airbornFullRotations <= -3)
			{
				AchievementUtil.SetAchievementProgress(UphillRushAchievement.UR_1080, 100.0, false, delegate (bool success)
				{
					if (success)
					{
						Singleton<GameController>.Instance.SavePlayerData(false);
					}
				});
			}
		}
		previousUpVector = currentUpVector;
		if (!IsGrounded)
		{
			if (isBalloonEnabled || isParachuteEnabled)
			{
				// Lift acts at a point 2.5 units up the body's local y axis and cancels gravity,
				// then the balloon adds 4 upward and the parachute removes 1. Damping is half the
				// point velocity, and movement input pushes along world x at 5 per unit.
				Vector3 liftPoint = _transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(0f, 2.5f, 0f));
				Vector3 pointVelocity = Rigidbody.GetPointVelocity(liftPoint);
				Vector3 lift = -Physics.gravity;
				if (isBalloonEnabled)
				{
					lift.y += 4f;
				}
				if (isParachuteEnabled)
				{
					lift.y -= 1f;
				}
				Vector3 drift = new Vector3(5f, 0f, 0f) * InputController.Movement;
				Vector3 damping = -0.5f * pointVelocity;
				Rigidbody.AddForceAtPosition(lift + damping + drift, liftPoint, ForceMode.Acceleration);
			}
		}
		// Only one power-up runs at a time. The tutorial flag forces super turbo and is consumed,
		// an empty selection also falls back to super turbo, and an identifier matching no case
		// starts no routine.
		if (activePowerupRoutine == null && (InputController.DidPressPowerup || InputController.menuPowerupUsedTutorial))
		{
			if (InputController.menuPowerupUsedTutorial)
			{
				PlayerData.Powerups.selectedPowerupIdentifier = "PU_SuperTurbo";
				InputController.menuPowerupUsedTutorial = false;
			}
			if (string.IsNullOrEmpty(PlayerData.Powerups.selectedPowerupIdentifier))
			{
				PlayerData.Powerups.selectedPowerupIdentifier = "PU_SuperTurbo";
			}
			SingleSceneSingleton<LevelManager>.Instance.OnPowerupUsed(PlayerData.Powerups.selectedPowerupIdentifier, true);
			string powerupIdentifier = PlayerData.Powerups.selectedPowerupIdentifier;
			switch (powerupIdentifier)
			{
			case "PU_SuperTurbo":
				activePowerupRoutine = StartCoroutine(PerformSuperTurbo(SuperTurboDuration));
				break;
			case "PU_Parachute":
				activePowerupRoutine = StartCoroutine(PerformParachute());
				break;
			case "PU_HotAirBalloon":
				activePowerupRoutine = StartCoroutine(PerformBalloon());
				break;
			}
		}
		if (GameController.IsEndlessMode())
		{
			SingleSceneSingleton<TrackManager>.Instance.EndlessUpdate(_transform.position);
		}
		// fallen makes the below-level game over fire only once.
		if (!IsMenuPlayer && !IsPreviewPlayer && !fallen && !SingleSceneSingleton<TrackManager>.Instance.CheckPlayerInsideBounds(_transform.position))
		{
			fallen = true;
			SingleSceneSingleton<LevelManager>.Instance.OnGameOver(GameOverReason.BelowLevel);
		}
		Stabilize();
		// Cleared each step, so Submersion only holds what is added before the next FixedUpdate.
		Submersion = 0f;
		// Tracks the largest world x the body has reached.
		FurthestDistance = Mathf.Max(FurthestDistance, Rigidbody.position.x);
	}

	public float MapStat(int stars, Vector2 range)
	{
		// Maps 1 star to range.x and 20 stars to range.y: 10 stars gives t = 9/19 ≈ 0.47.
		// Mathf.Lerp clamps t, so counts outside 1 to 20 give the end values.
		float t = (stars - 1) / 19f;
		return Mathf.Lerp(range.x, range.y, t);
	}

	private void UpdateTrackFrame()
	{
		// Casts from the center of mass along the average of the body's and the last frame's down
		// directions, up to 2 units, against track, obstacle and destructible layers, ignoring
		// triggers.
		trackRay = new Ray(Rigidbody.worldCenterOfMass, (-_transform.localToWorldMatrix.Normal() - trackFrame.Normal()).normalized);
		int layerMask = (1 << UphillRushHash.LAYER_TRACK) | (1 << UphillRushHash.LAYER_OBSTACLE) | (1 << UphillRushHash.LAYER_DESTRUCTIBLE);
		bool rayHit = Physics.Raycast(trackRay, out hit, MaxRaycastDistance, layerMask, QueryTriggerInteraction.Ignore);
		if (rayHit && hit.collider.gameObject.layer == UphillRushHash.LAYER_TRACK)
		{
			Matrix4x4 hitFrame = hit.Frame();
			Vector3 hitNormal = hitFrame.Normal();
			float facing = Vector3.Dot(hitNormal, trackRay.direction);
			// Only a hit whose normal faces against the ray becomes the new frame; a back-face hit
			// is treated as a miss.
			if (facing < 0f)
			{
				trackFrame = hitFrame;
			}
			else
			{
				rayHit = false;
			}
		}
		if (rayHit && hit.collider.gameObject.layer == UphillRushHash.LAYER_TRACK)
		{
			// The hit's UVs carry track data: uv.y is the flow speed, uv2.x above 0.5 marks
			// ground, but only with the hit within 1 unit of the body, and uv2.y above 0.5 marks
			// water track.
			Vector2 textureCoord = hit.textureCoord;
			Vector2 textureCoord2 = hit.textureCoord2;
			waterSpeed = textureCoord.y;
			IsGrounded = (textureCoord2.x > 0.5f && Vector3.Distance(hit.point, Rigidbody.position) < 1f);
			IsOnWaterTrack = (textureCoord2.y > 0.5f);
		}
		else
		{
			// Without a usable track hit the frame falls back to world axes placed at the body,
			// with no flow and not grounded; IsOnWaterTrack keeps its last value.
			trackFrame = Matrix4x4.identity;
			trackFrame.SetColumn(3, Rigidbody.position);
			trackFrame.m33 = 1f;
			waterSpeed = 0f;
			IsGrounded = false;
		}
	}

	private float Tanh(float x)
	{
		return (Mathf.Exp(2f * x) - 1f) / (Mathf.Exp(2f * x) + 1f);
	}

	private void Stabilize()
	{
		// Works in track-frame space: position and velocity along local z are pulled to zero and
		// angular velocity keeps only its z part, holding motion to the track plane. The strength
		// is 1/(d²+2) for distance d from the frame origin, e.g. 0.5 at the origin and 1/6 at 2
		// units. When grounded, height, vertical velocity and spin are also eased to zero.
		Matrix4x4 toTrack = Matrix4x4.Inverse(trackFrame);
		Vector3 bitangent = trackFrame.Bitangent();
		Vector3 normal = trackFrame.Normal();
		Quaternion frameRotation;
		if (IsGrounded)
		{
			frameRotation = Quaternion.LookRotation(bitangent, normal);
		}
		else
		{
			frameRotation = Quaternion.LookRotation(bitangent, _transform.up);
		}
		Quaternion inverseFrameRotation = Quaternion.Inverse(frameRotation);
		Vector3 localPosition = toTrack.MultiplyPoint3x4(Rigidbody.position);
		Vector3 localVelocity = toTrack.MultiplyVector(Rigidbody.velocity);
		Vector3 localAngularVelocity = toTrack.MultiplyVector(Rigidbody.angularVelocity);
		Quaternion localRotation = inverseFrameRotation * Rigidbody.rotation;
		Vector3 targetPosition = localPosition;
		Vector3 targetVelocity = localVelocity;
		Vector3 targetAngularVelocity = localAngularVelocity;
		targetPosition.z = 0f;
		targetVelocity.z = 0f;
		targetAngularVelocity.x = 0f;
		targetAngularVelocity.y = 0f;
		float blend = 1f / (localPosition.sqrMagnitude + 2f);
		// Velocity is zeroed and then rebuilt from the blended local velocity, so it is replaced,
		// not added to.
		Rigidbody.velocity = Vector3.zero;
		if (IsGrounded)
		{
			targetPosition.y = Mathf.Lerp(localPosition.y, 0f, blend);
			targetVelocity.y = Mathf.Lerp(localVelocity.y, 0f, blend);
			targetAngularVelocity.z = Mathf.Lerp(localAngularVelocity.z, 0f, blend);
		}
		localPosition = Vector3.Lerp(localPosition, targetPosition, blend);
		localVelocity = Vector3.Slerp(localVelocity, targetVelocity, blend);
		localAngularVelocity = Vector3.Slerp(localAngularVelocity, targetAngularVelocity, blend);
		localRotation = Quaternion.Slerp(localRotation, Quaternion.identity, blend);
		Rigidbody.MovePosition(trackFrame.MultiplyPoint3x4(localPosition));
		Rigidbody.velocity += trackFrame.MultiplyVector(localVelocity);
		Rigidbody.angularVelocity = trackFrame.MultiplyVector(localAngularVelocity);
		Rigidbody.MoveRotation(frameRotation * localRotation);
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		OnCollision(collisionInfo);
		// ContactPoints counts collisions entered minus exited; when it returns to zero the wheel
		// trail is turned off.
		ContactPoints++;
	}

	private void OnCollisionStay(Collision collisionInfo)
	{
		OnCollision(collisionInfo);
	}

	private void OnCollisionExit(Collision collisionInfo)
	{
		ContactPoints--;
		if (Ride != null && ContactPoints == 0)
		{
			Ride.EffectsManager.SetTrail(Effects.WheelEffect, enabled: false);
		}
	}

	private void OnCollision(Collision collisionInfo)
	{
		// Wakes appear only above 2 units per second of speed and are emitted in pairs half a unit
		// either side along the side axis.
		float wakeStrength = Rigidbody.velocity.magnitude - 2f;
		Vector3 wakeOffset = _transform.localToWorldMatrix.Bitangent() * 0.5f;
		for (int i = 0; i < collisionInfo.contacts.Length; i++)
		{
			if (Ride != null && collisionInfo.contacts[i].otherCollider.gameObject.layer == UphillRushHash.LAYER_TRACK && IsOnWaterTrack)
			{
				Ride.EffectsManager.SetTrail(Effects.WheelEffect, enabled: true);
			}
			ContactPoint contact = collisionInfo.contacts[i];
			// Everything below applies only to contacts with the track while on water track.
			if (!Ride || contact.otherCollider.gameObject.layer != UphillRushHash.LAYER_TRACK || !IsOnWaterTrack)
			{
				continue;
			}
			Vector3 point = contact.point;
			Vector3 normal = contact.normal;
			float impulse = collisionInfo.impulse.magnitude;
			float normalVelocity = Vector3.Dot(collisionInfo.relativeVelocity, normal);
			Vector3 backward = (-Rigidbody.transform.forward).normalized;
			float backwardVelocity = Vector3.Dot(collisionInfo.relativeVelocity, backward);
			Vector3 side = (-Vector3.Cross(normal, backward)).normalized;
			float sideVelocity = Vector3.Dot(collisionInfo.relativeVelocity, side);
			if (wakeStrength > 0f)
			{
				Ride.EffectsManager.EmitWake(point + wakeOffset, normal, wakeStrength, 0f);
				Ride.EffectsManager.EmitWake(point - wakeOffset, normal, wakeStrength, 0.01f);
			}
			float normalSpeed = Mathf.Abs(normalVelocity);
			float backwardSpeed = Mathf.Abs(backwardVelocity);
			float sideSpeed = Mathf.Abs(sideVelocity);
			// An impact is emitted only when the speed along the contact normal is above 3 and
			// larger than both the backward and sideways components.
			if (Ride != null && collisionInfo.contacts[i].otherCollider.gameObject.layer == UphillRushHash.LAYER_TRACK && normalSpeed > 3f && normalSpeed > backwardSpeed && normalSpeed > sideSpeed)
			{
				Quaternion rotation = Quaternion.LookRotation(trackFrame.Normal());
				Ride.EffectsManager.EmitImpact(point, rotation, impulse);
			}
		}
	}

	private IEnumerator PerformSuperTurbo(float duration)
	{
		// The immediate kick scales velocity by 1 + SuperTurbo × 0.05, e.g. a SuperTurbo of 4
		// gives 20% more speed.
		Rigidbody.velocity *= 1f + SuperTurbo * 0.05f;
		SingleSceneSingleton<LevelManager>.Instance.MainCamera.Shake(new MainCamera.Shaker(10f, 50f, 50f, 20f));
		isSuperTurboEnabled = true;
		Ride.EffectsManager.SetTrail(true);
		AudioController.Play("sfx_booster_speed");
		yield return CoroutineUtil.WaitForSeconds(duration);
		isSuperTurboEnabled = false;
		Ride.EffectsManager.SetTrail(false);
		// Each power-up routine clears this when it ends, letting FixedUpdate start the next one.
		activePowerupRoutine = null;
	}

	private IEnumerator PerformParachute()
	{
		ParachuteAnimation.PlayQueued("Inflate", QueueMode.PlayNow);
		isParachuteEnabled = true;
		AudioController.Play("sfx_booster_parachute");
		yield return CoroutineUtil.WaitForSeconds(ParachuteDuration);
		ParachuteAnimation.PlayQueued("Deflate", QueueMode.PlayNow);
		isParachuteEnabled = false;
		activePowerupRoutine = null;
	}

	private IEnumerator PerformBalloon()
	{
		BalloonAnimation.PlayQueued("Inflate", QueueMode.PlayNow);
		isBalloonEnabled = true;
		AudioController.Play("sfx_booster_balloon");
		yield return CoroutineUtil.WaitForSeconds(BalloonDuration);
		BalloonAnimation.PlayQueued("Deflate", QueueMode.PlayNow);
		isBalloonEnabled = false;
		activePowerupRoutine = null;
	}
}
