/*
 * Runs one race car: its 2D physics body, its engine and tire sounds, and its progress along the
 * track spline. FixedUpdate works only on the instance that holds the FSBodyComponent. It turns
 * steering input into angular velocity, adds forward thrust, cancels part of the sideways slide,
 * caps speed and tracks SplineT to catch driving the wrong way or getting stuck, then puts the car
 * back on the spline when needed. UpdateSounds, which is skipped on network clients, smooths the
 * engine and tire values, and Update copies them to the audio sources on non-server instances.
 * DeactivateCar destroys the body component, which stops all later simulation, while LateUpdate
 * turns the body-less copies of the car to the controller's heading.
 */
using FarseerPhysics.Dynamics;
using UnityEngine;

public class CarPhysics : MonoBehaviour
{
	public RaceGame Game;
	public RaceTeamState Team;
	public AudioClip SpawnSound;
	public AudioClip HitClip;
	public GameObject SpawnParticlesPrefab;
	public RaceGame_InputSync Controller;
	public Color MainColor;
	public Color TeamColor;
	public GameObject TeamColorCodeObject;
	public RageSpline DirectionArrow;
	public MeshRenderer meshRenderer;
	public bool lastSteering;
	public int PlayerID;
	public int TeamID;
	public Transform VisiblePoint;
	public Transform TrackPoint;
	public bool ControlsOn;
	public bool RaceFinished;
	public float FinishTime;
	public int FinishPosition;
	public int CurrentRound;
	public float lapStartTime;
	public float bestLapTime;
	public AudioSource EngineSound;
	public AudioSource TiresSound;
	/// <summary>
	/// Start sets the timer to this value, so a hit in the first fixed step can already play the
	/// crash sound.
	/// </summary>
	private const float MinCrashSoundTimeDelta = 0.7f;
	private float SplineT;
	/// <summary>
	/// Respawn accumulator: the car is put back on the track once it reaches 1. It rises at 0.25
	/// per second, so it takes 4 seconds of stuck or wrong-way driving, and leaving the game box
	/// sets it straight to 1.
	/// </summary>
	private float setCarBackOnTrack;
	private bool wrongDirection;
	/// <summary>
	/// Seconds since controls came on or since the last respawn. It holds off steering for 0.7 s,
	/// ramps thrust up and blocks stuck checks for the first 2.5 s.
	/// </summary>
	private float engineOnTime;
	public float enginePitch;
	public float engineVolume;
	public float tireVolume;
	private bool isDeactivated;
	private float lastCarSpeed;
	private Microsoft.Xna.Framework.FVector2 lastTotalVelocity;
	private float timeSinceLastCrashSound;

	private void Start()
	{
		this.timeSinceLastCrashSound = MinCrashSoundTimeDelta;
		this.UpdateSounds();
		this.CurrentRound = -1;
		this.ControlsOn = false;
		this.lapStartTime = 0f;
		// Only non-server instances add the car to the camera's framing; OnDestroy and
		// DeactivateCar take both points out again.
		if (!Network.isServer)
		{
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(base.transform);
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(this.VisiblePoint);
		}
		this.meshRenderer.material.color = this.MainColor;
		// Every RageSpline under the team marker gets the team outline color, and each is
		// refreshed after the change.
		foreach (RageSpline rageSpline in this.TeamColorCodeObject.GetComponentsInChildren<RageSpline>())
		{
			rageSpline.outlineColor1 = this.TeamColor;
			rageSpline.RefreshMesh(false, false, false);
		}
		this.setCarBackOnTrack = 0f;
		this.wrongDirection = false;
		this.engineOnTime = 0f;
		this.enginePitch = 0f;
		this.engineVolume = 0f;
		this.tireVolume = 0f;
		if (!TwoPlayerFunSettings.GetSoundOn())
		{
			if (this.EngineSound != null)
			{
				this.EngineSound.Stop();
			}
			if (this.TiresSound != null)
			{
				this.TiresSound.Stop();
			}
		}
		if (this.Game != null)
		{
			// The first spline search starts at parameter 0, and later searches continue from the
			// previous SplineT.
			this.SplineT = this.Game.GetSpline().GetNextCloseSplineParameter(this.TrackPoint.position, 0f);
		}
	}

	private void OnDestroy()
	{
		// The camera singleton may already be gone during teardown, so its existence is checked
		// first.
		if (!Network.isServer && Singleton<TwoPlayerFunCamera>.IsThereInstance())
		{
			Singleton<TwoPlayerFunCamera>.Instance.RemoveVisibleObject(base.transform);
			Singleton<TwoPlayerFunCamera>.Instance.RemoveVisibleObject(this.VisiblePoint);
		}
	}

	public float GetSplinePosition()
	{
		return this.SplineT;
	}

	private void FixedUpdate()
	{
		// Without the body component this copy is a remote replica, so no physics or sound work is
		// done here.
		if (!this.IsSimulationLocal())
		{
			return;
		}
		if (this.isDeactivated)
		{
			return;
		}
		this.UpdateSounds();
		// The car's forward axis is local +Y; sideways is that axis turned 90° and is the
		// direction used for grip.
		Microsoft.Xna.Framework.FVector2 forward = FSHelper.Vector3ToFVector2(base.transform.rotation * new Vector3(0f, 1f, 0f));
		Microsoft.Xna.Framework.FVector2 sideways = new Microsoft.Xna.Framework.FVector2(-forward.Y, forward.X);
		FSBody body = base.GetComponent<FSBodyComponent>().body;
		// With controls off the car only coasts under heavy damping and sideways grip, with no
		// thrust or steering.
		if (!this.ControlsOn)
		{
			body.LinearDamping = 1.9f;
			Microsoft.Xna.Framework.FVector2 linearVelocity = body.LinearVelocity;
			float sidewaysSpeed = Microsoft.Xna.Framework.FVector2.Dot(body.LinearVelocity, sideways);
			// Grip removes the fraction dt × adhesion of the sideways speed each step; if adhesion
			// were 10 and dt 0.02, 20% of the slide would go.
			linearVelocity -= sidewaysSpeed * sideways * Time.fixedDeltaTime * this.Game.GetTireAdhesion();
			body.LinearVelocity = linearVelocity;
			return;
		}
		base.GetComponent<FSBodyComponent>().body.LinearDamping = 0f;
		this.engineOnTime += Time.fixedDeltaTime;
		bool steering = false;
		float steerSpeed = (!(this.Game != null)) ? 3.5f : this.Game.GetMaxSteerSpeed();
		if (this.engineOnTime < 0.7f)
		{
			steerSpeed = 0f;
		}
		bool steerLeft = false;
		bool steerRight = false;
		if (this.Controller != null)
		{
			if (this.Controller.IsLocal())
			{
				steerLeft = this.Controller.leftTouched;
				// Only player 0 can also steer with the arrow keys, added on top of the touch
				// flags.
				if (this.PlayerID == 0)
				{
					steerLeft |= Input.GetKey(KeyCode.LeftArrow);
				}
				steerRight = this.Controller.rightTouched;
				if (this.PlayerID == 0)
				{
					steerRight |= Input.GetKey(KeyCode.RightArrow);
				}
			}
			else
			{
				// A remote controller sends a target heading, and the car steers toward it.
				float directionControlAngle = this.Controller.GetDirectionControlAngle();
				float z = base.transform.rotation.eulerAngles.z;
				float angleError = directionControlAngle - z;
				// Wraps the error into [-180, 180]: a target of 350° with z = 10° gives 340, then
				// -20, so the car steers right.
				if (angleError > 180f)
				{
					angleError -= 360f;
				}
				if (angleError < -180f)
				{
					angleError += 360f;
				}
				// Angular rate in rad/s that would close the error in one step; near the target
				// the steer speed drops to 20% of it so the car does not overshoot. With a 2°
				// error, dt 0.02 and max 3.5: 1.745 < 7, so the steer speed becomes 0.349.
				float neededTurnRate = Mathf.Abs(angleError) * Mathf.Deg2Rad / Time.fixedDeltaTime;
				if (neededTurnRate < steerSpeed * 2f)
				{
					steerSpeed = neededTurnRate * 0.2f;
				}
				// A 0.5° dead zone stops jitter around the target.
				if (angleError > 0.5f)
				{
					steerLeft = true;
				}
				else if (angleError < -0.5f)
				{
					steerRight = true;
				}
			}
		}
		float targetAngularVelocity = 0f;
		if (steerLeft)
		{
			steering = true;
			targetAngularVelocity = steerSpeed;
		}
		else if (steerRight)
		{
			steering = true;
			targetAngularVelocity = -steerSpeed;
		}
		float angularVelocity = body.AngularVelocity;
		// The step is 5 × the gap, clamped to [0.05, 0.6] per fixed step; going from 0 to 3.5
		// gives 17.5, clamped to 0.6.
		float turnRateStep = Mathf.Clamp(Mathf.Abs(angularVelocity - targetAngularVelocity) * 5f, 0.05f, 0.6f);
		body.AngularVelocity = Mathf.MoveTowards(angularVelocity, targetAngularVelocity, turnRateStep);
		// Leaving the track raises damping from 0.1 to 1.3, which slows the car.
		bool onTrack = this.Game.GetTrack().IsOnTrack(this);
		if (onTrack)
		{
			base.gameObject.GetComponent<FSBodyComponent>().body.LinearDamping = 0.1f;
		}
		else
		{
			base.gameObject.GetComponent<FSBodyComponent>().body.LinearDamping = 1.3f;
		}
		// Thrust grows by 0.3 per second of engine time and reaches full GetMaxAccel after about
		// 3.33 s.
		float thrust = Mathf.Clamp01(this.engineOnTime * 0.3f) * this.Game.GetMaxAccel();
		if (steering)
		{
			base.GetComponent<FSBodyComponent>().body.LinearVelocity += forward * thrust * Time.fixedDeltaTime;
		}
		else
		{
			base.GetComponent<FSBodyComponent>().body.LinearVelocity += forward * thrust * Time.fixedDeltaTime;
		}
		// The speed cap applies only in non-local games, and scaling the vector keeps its
		// direction.
		if (!this.Game.IsLocalGame())
		{
			Microsoft.Xna.Framework.FVector2 linearVelocity = body.LinearVelocity;
			float speed = linearVelocity.Length();
			float maxSpeed = this.Game.GetMaxSpeed();
			if (speed > maxSpeed)
			{
				body.LinearVelocity = linearVelocity * (maxSpeed / speed);
			}
		}
		// Letting go of steering stops any spin at once.
		if (!steering && this.lastSteering)
		{
			base.GetComponent<FSBodyComponent>().body.AngularVelocity = 0f;
		}
		this.lastSteering = steering;
		Microsoft.Xna.Framework.FVector2 velocity = base.GetComponent<FSBodyComponent>().body.LinearVelocity;
		float slideSpeed = Microsoft.Xna.Framework.FVector2.Dot(velocity, sideways);
		// Grip is applied after thrust and the speed cap, so each step ends with the slide
		// reduced.
		velocity -= slideSpeed * sideways * Time.fixedDeltaTime * this.Game.GetTireAdhesion();
		base.GetComponent<FSBodyComponent>().body.LinearVelocity = velocity;
		// A smaller parameter marks wrong-way driving and a larger one clears it; an equal value
		// leaves the flag as it was.
		float nextCloseSplineParameter = this.Game.GetSpline().GetNextCloseSplineParameter(this.TrackPoint.position, this.SplineT);
		if (nextCloseSplineParameter < this.SplineT)
		{
			this.wrongDirection = true;
		}
		if (nextCloseSplineParameter > this.SplineT)
		{
			this.wrongDirection = false;
		}
		this.SplineT = nextCloseSplineParameter;
		// After 2.5 s of engine time, driving the wrong way or going slower than 2 counts as
		// stuck.
		bool stuckOrWrongWay = this.engineOnTime > 2.5f && (this.wrongDirection || body.LinearVelocity.Length() < 2f);
		if (stuckOrWrongWay)
		{
			this.setCarBackOnTrack += 0.25f * Time.fixedDeltaTime;
		}
		else
		{
			this.setCarBackOnTrack -= 0.25f * Time.fixedDeltaTime;
			if (this.setCarBackOnTrack < 0f)
			{
				this.setCarBackOnTrack = 0f;
			}
		}
		if (this.Game != null)
		{
			// Only x and y are checked against the game's BoxCollider, measured from the game
			// position plus the box center.
			BoxCollider box = this.Game.GetComponent<BoxCollider>();
			Vector3 p = base.transform.position - this.Game.transform.position - box.center;
			if (Mathf.Abs(p.x) > box.size.x * 0.5f || Mathf.Abs(p.y) > box.size.y * 0.5f)
			{
				if (Network.isServer)
				{
					MonoBehaviour.print(string.Concat(new object[]
					{
						"Car outside of allowed Box! Track:",
						this.Game.name,
						" CarPos:",
						base.transform.position - this.Game.transform.position,
						" GamePosition",
						this.Game.transform.position
					}));
				}
				this.setCarBackOnTrack = 1f;
			}
		}
		// Respawn: SetCarOnTrack teleports the car, Game.SpawnCar is told, and the accumulator is
		// cleared.
		if (this.setCarBackOnTrack >= 1f)
		{
			this.SplineT = nextCloseSplineParameter;
			this.SetCarOnTrack();
			if (this.Game != null)
			{
				this.Game.SpawnCar(this);
			}
			this.setCarBackOnTrack = 0f;
		}
	}

	public void UpdateSounds()
	{
		if (Network.isClient)
		{
			return;
		}
		Microsoft.Xna.Framework.FVector2 forward = FSHelper.Vector3ToFVector2(base.transform.rotation * new Vector3(0f, 1f, 0f));
		Microsoft.Xna.Framework.FVector2 velocity = base.GetComponent<FSBodyComponent>().body.LinearVelocity;
		float forwardSpeed = Microsoft.Xna.Framework.FVector2.Dot(forward, velocity);
		// Sideways speed is taken before backward speed is clamped to 0, so reversing still counts
		// toward tire squeal.
		float sidewaysSpeed = (velocity - forwardSpeed * forward).Length();
		if (forwardSpeed < 0f)
		{
			forwardSpeed = 0f;
		}
		// At forward speed 20 the target pitch is 1.8, and enginePitch moves 10% toward it on each
		// call.
		float pitch = 0.8f + forwardSpeed * 0.05f;
		float volume = 0f;
		// Speeding up gives a louder base (0.3) than slowing down (0.1). At speed 20 while
		// speeding up the target is 0.3 × 0.3 = 0.09, and engineVolume moves 20% toward it.
		if (forwardSpeed > this.lastCarSpeed)
		{
			volume = 0.3f;
		}
		else
		{
			volume = 0.1f;
		}
		volume *= 0.1f + forwardSpeed * 0.01f;
		this.engineVolume = this.engineVolume * 0.8f + volume * 0.2f;
		this.enginePitch = this.enginePitch * 0.9f + pitch * 0.1f;
		this.lastCarSpeed = forwardSpeed;
		float squealVolume = 0f;
		// Squeal starts above sideways speed 12; at 20 its target is 0.2 × 1.4 = 0.28.
		if (sidewaysSpeed > 12f)
		{
			squealVolume = 0.2f * (1f + sidewaysSpeed * 0.02f);
		}
		this.tireVolume = 0.9f * this.tireVolume + squealVolume * 0.1f;
		float velocityChange = (velocity - this.lastTotalVelocity).Length();
		this.timeSinceLastCrashSound += Time.fixedDeltaTime;
		// A velocity change over 3 in one step counts as a hit, at most once per 0.7 s; a change
		// of 8 gives volume 0.3.
		if (velocityChange > 3f && this.timeSinceLastCrashSound > MinCrashSoundTimeDelta)
		{
			float crashVolume = 0.1f + velocityChange / 40f;
			if (this.Game != null)
			{
				this.Game.InstantiateEffect(base.transform.position, this.HitClip, crashVolume, 0f);
			}
			this.timeSinceLastCrashSound = 0f;
		}
		this.lastTotalVelocity = velocity;
	}

	private void DoSpawnParticles(Vector3 p)
	{
		// The z value passed in is replaced by -10.
		p.z = -10f;
		if (this.Game != null)
		{
			this.Game.InstantiateEffect(p, this.SpawnParticlesPrefab, 1f, 2.5f);
			this.Game.InstantiateEffect(p, this.SpawnSound, 0.5f, 0f);
		}
	}

	public bool IsDrivingWrongDirection()
	{
		// Wrong way is reported only once the accumulator is past 0.25, which takes at least one
		// second of stuck or wrong-way driving.
		return this.wrongDirection && this.setCarBackOnTrack > 0.25f;
	}

	private void SetCarOnTrack()
	{
		Vector3 v = Vector3.zero;
		Vector3 from = Vector3.zero;
		// The second output becomes the heading: atan2(x, -y) + π/2, in degrees for the transform
		// and radians for the body.
		this.Game.GetSpline().GetSplinePosition(this.SplineT, out v, out from);
		// Resetting engine time restarts the steering delay, the thrust ramp and the 2.5 s stuck
		// grace period.
		this.engineOnTime = 0f;
		float angle = Mathf.Atan2(from.x, -from.y) + 1.57079637f;
		angle *= Mathf.Rad2Deg;
		base.transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0f, 0f, 1f));
		base.transform.position = v;
		FSBody body = base.GetComponent<FSBodyComponent>().body;
		body.Position = FSHelper.Vector3ToFVector2(v);
		body.Rotation = angle * Mathf.Deg2Rad;
		body.LinearVelocity = new Microsoft.Xna.Framework.FVector2(0f, 0f);
		body.AngularVelocity = 0f;
		// The body stops all motion and its interpolation is reset after the teleport.
		base.GetComponent<FSBodyComponent>().ResetInterpolation();
		TwoPlayerFunGlobal.PlayClip(this.SpawnSound, base.transform.position, 0.35f);
		v.z -= 10f;
		this.DoSpawnParticles(v);
	}

	private bool IsSimulationLocal()
	{
		// Having the body component is what marks the copy that runs the simulation, and
		// DeactivateCar removes it.
		return base.GetComponent<FSBodyComponent>() != null;
	}

	public void DeactivateCar(bool deactivaterenderers)
	{
		// With no body the car is a replica or already deactivated, and isDeactivated also blocks
		// repeated calls.
		if (base.GetComponent<FSBodyComponent>() == null)
		{
			return;
		}
		if (this.isDeactivated)
		{
			return;
		}
		this.isDeactivated = true;
		if (!Network.isServer && Singleton<TwoPlayerFunCamera>.IsThereInstance())
		{
			Singleton<TwoPlayerFunCamera>.Instance.RemoveVisibleObject(base.transform);
			Singleton<TwoPlayerFunCamera>.Instance.RemoveVisibleObject(this.VisiblePoint);
		}
		UnityEngine.Object.Destroy(base.GetComponent<FSBodyComponent>());
		this.enginePitch = 1f;
		this.engineVolume = 0f;
		this.tireVolume = 0f;
		if (this.TiresSound.isPlaying)
		{
			this.TiresSound.Stop();
		}
		if (this.EngineSound.isPlaying)
		{
			this.EngineSound.Stop();
		}
		if (deactivaterenderers)
		{
			// Hides every child mesh and plays the spawn effect where the car was.
			foreach (MeshRenderer meshRenderer in base.gameObject.GetComponentsInChildren<MeshRenderer>())
			{
				meshRenderer.enabled = false;
			}
			Vector3 position = base.transform.position;
			position.z -= 10f;
			this.DoSpawnParticles(position);
		}
	}

	private void Update()
	{
		// Applies the values that UpdateSounds computed; the tire loop plays only while tireVolume
		// is above 0.
		if (!Network.isServer && TwoPlayerFunSettings.GetSoundOn())
		{
			float volumeMultiplier = TwoPlayerFunSettings.GetVolumeMultiplier();
			this.EngineSound.pitch = this.enginePitch;
			this.EngineSound.volume = Mathf.Clamp01(this.engineVolume) * volumeMultiplier;
			if (this.tireVolume > 0f)
			{
				if (!this.TiresSound.isPlaying)
				{
					this.TiresSound.Play();
				}
				this.TiresSound.volume = Mathf.Clamp01(this.tireVolume) * volumeMultiplier;
			}
			else if (this.TiresSound.isPlaying)
			{
				this.TiresSound.Stop();
			}
		}
		if (!this.IsSimulationLocal())
		{
			return;
		}
		// A ready click moves the controller from WaitReady to Play, only on the simulating copy.
		if (this.Controller != null && this.Controller.GetMode() == VehicleControls.Mode.WaitReady && this.Controller.GetClickedReady())
		{
			this.Controller.SetMode(VehicleControls.Mode.Play);
		}
	}

	private void LateUpdate()
	{
		// Replicas take their rotation straight from the controller's heading after all other
		// updates.
		if (!this.IsSimulationLocal() && this.Controller != null)
		{
			float directionControlAngle = this.Controller.GetDirectionControlAngle();
			base.transform.rotation = Quaternion.Euler(0f, 0f, directionControlAngle);
		}
	}
}
