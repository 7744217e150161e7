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
	private const float MinCrashSoundTimeDelta = 0.7f;
	private float SplineT;
	private float setCarBackOnTrack;
	private bool wrongDirection;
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
		this.timeSinceLastCrashSound = 0.7f;
		this.UpdateSounds();
		this.CurrentRound = -1;
		this.ControlsOn = false;
		this.lapStartTime = 0f;
		if (!Network.isServer)
		{
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(base.transform);
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(this.VisiblePoint);
		}
		this.meshRenderer.material.color = this.MainColor;
		RageSpline[] componentsInChildren = this.TeamColorCodeObject.GetComponentsInChildren<RageSpline>();
		RageSpline[] array = componentsInChildren;
		foreach (RageSpline rageSpline in array)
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
			this.SplineT = this.Game.GetSpline().GetNextCloseSplineParameter(this.TrackPoint.position, 0f);
		}
	}

	private void OnDestroy()
	{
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
		if (!this.IsSimulationLocal())
		{
			return;
		}
		if (this.isDeactivated)
		{
			return;
		}
		this.UpdateSounds();
		// The car's forward axis is local +Y; fvector is that axis turned 90° and is the sideways
		// direction used for grip.
		Microsoft.Xna.Framework.FVector2 a = FSHelper.Vector3ToFVector2(base.transform.rotation * new Vector3(0f, 1f, 0f));
		Microsoft.Xna.Framework.FVector2 fvector = new Microsoft.Xna.Framework.FVector2(-a.Y, a.X);
		FSBody body = base.GetComponent<FSBodyComponent>().body;
		if (!this.ControlsOn)
		{
			// With controls off the car coasts to a stop under heavy damping, but tyre grip still
			// removes sideways slide.
			body.LinearDamping = 1.9f;
			Microsoft.Xna.Framework.FVector2 linearVelocity = body.LinearVelocity;
			float num = Microsoft.Xna.Framework.FVector2.Dot(body.LinearVelocity, fvector);
			// Removes a share of sideways velocity each step; for example, adhesion 10 at dt 0.02
			// removes 20% of it.
			linearVelocity -= num * fvector * Time.fixedDeltaTime * this.Game.GetTireAdhesion();
			body.LinearVelocity = linearVelocity;
			return;
		}
		base.GetComponent<FSBodyComponent>().body.LinearDamping = 0f;
		this.engineOnTime += Time.fixedDeltaTime;
		bool flag = false;
		float num2 = (!(this.Game != null)) ? 3.5f : this.Game.GetMaxSteerSpeed();
		// Steering stays locked for the first 0.7 s after the engine starts or the car is
		// respawned.
		if (this.engineOnTime < 0.7f)
		{
			num2 = 0f;
		}
		bool flag2 = false;
		bool flag3 = false;
		if (this.Controller != null)
		{
			if (this.Controller.IsLocal())
			{
				flag2 = this.Controller.leftTouched;
				if (this.PlayerID == 0)
				{
					flag2 |= Input.GetKey(KeyCode.LeftArrow);
				}
				flag3 = this.Controller.rightTouched;
				if (this.PlayerID == 0)
				{
					flag3 |= Input.GetKey(KeyCode.RightArrow);
				}
			}
			else
			{
				float directionControlAngle = this.Controller.GetDirectionControlAngle();
				float z = base.transform.rotation.eulerAngles.z;
				// The heading error is wrapped into [-180, 180]; for example, target 10° from
				// current 350° gives -340°, then +20°.
				float num3 = directionControlAngle - z;
				if (num3 > 180f)
				{
					num3 -= 360f;
				}
				if (num3 < -180f)
				{
					num3 += 360f;
				}
				// This is the turn rate in rad/s needed to close the error in one step. Below
				// twice the maximum, 20% of it is used so the car eases onto the target instead of
				// overshooting.
				float num4 = Mathf.Abs(num3) * 0.0174532924f / Time.fixedDeltaTime;
				if (num4 < num2 * 2f)
				{
					num2 = num4 * 0.2f;
				}
				// A 0.5° dead zone stops left/right flicker around the target.
				if (num3 > 0.5f)
				{
					flag2 = true;
				}
				else if (num3 < -0.5f)
				{
					flag3 = true;
				}
			}
		}
		float num5 = 0f;
		if (flag2)
		{
			flag = true;
			num5 = num2;
		}
		else if (flag3)
		{
			flag = true;
			num5 = -num2;
		}
		float angularVelocity = body.AngularVelocity;
		// Each step moves the turn rate by five times its error, clamped to 0.05–0.6 rad/s.
		float num6 = Mathf.Clamp(Mathf.Abs(angularVelocity - num5) * 5f, 0.05f, 0.6f);
		body.AngularVelocity = Mathf.MoveTowards(angularVelocity, num5, num6);
		bool flag4 = this.Game.GetTrack().IsOnTrack(this);
		if (flag4)
		{
			base.gameObject.GetComponent<FSBodyComponent>().body.LinearDamping = 0.1f;
		}
		else
		{
			base.gameObject.GetComponent<FSBodyComponent>().body.LinearDamping = 1.3f;
		}
		// Thrust ramps up over about 3.3 s after the engine starts (0.3 per second until it
		// reaches 1).
		float num7 = Mathf.Clamp01(this.engineOnTime * 0.3f) * this.Game.GetMaxAccel();
		if (flag)
		{
			base.GetComponent<FSBodyComponent>().body.LinearVelocity += a * num7 * Time.fixedDeltaTime;
		}
		else
		{
			base.GetComponent<FSBodyComponent>().body.LinearVelocity += a * num7 * Time.fixedDeltaTime;
		}
		// Speed is capped only in networked games.
		if (!this.Game.IsLocalGame())
		{
			FSBody body2 = base.GetComponent<FSBodyComponent>().body;
			Microsoft.Xna.Framework.FVector2 linearVelocity2 = body2.LinearVelocity;
			float num8 = linearVelocity2.Length();
			float maxSpeed = this.Game.GetMaxSpeed();
			if (num8 > maxSpeed)
			{
				body2.LinearVelocity = linearVelocity2 * (maxSpeed / num8);
			}
		}
		// Releasing steering stops any remaining spin at once.
		if (!flag && this.lastSteering)
		{
			base.GetComponent<FSBodyComponent>().body.AngularVelocity = 0f;
		}
		this.lastSteering = flag;
		Microsoft.Xna.Framework.FVector2 linearVelocity3 = base.GetComponent<FSBodyComponent>().body.LinearVelocity;
		float num9 = Microsoft.Xna.Framework.FVector2.Dot(linearVelocity3, fvector);
		linearVelocity3 -= num9 * fvector * Time.fixedDeltaTime * this.Game.GetTireAdhesion();
		base.GetComponent<FSBodyComponent>().body.LinearVelocity = linearVelocity3;
		// A falling spline parameter marks wrong-way driving and a rising one clears it; an equal
		// value keeps the last state.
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
		// After 2.5 s of engine time, driving the wrong way or below speed 2 fills the reset meter
		// at 0.25/s, so 4 s triggers a reset. Otherwise it drains at the same rate and stops at 0.
		bool flag5 = this.engineOnTime > 2.5f && (this.wrongDirection || body.LinearVelocity.Length() < 2f);
		if (flag5)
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
			BoxCollider component = this.Game.GetComponent<BoxCollider>();
			// Leaving the XY extent of the game's box collider forces an immediate reset.
			Vector3 p = base.transform.position - this.Game.transform.position - component.center;
			if (Mathf.Abs(p.x) > component.size.x * 0.5f || Mathf.Abs(p.y) > component.size.y * 0.5f)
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
		Microsoft.Xna.Framework.FVector2 vector = FSHelper.Vector3ToFVector2(base.transform.rotation * new Vector3(0f, 1f, 0f));
		Microsoft.Xna.Framework.FVector2 vector2 = base.GetComponent<FSBodyComponent>().body.LinearVelocity;
		float num = Microsoft.Xna.Framework.FVector2.Dot(vector, vector2);
		// Sideways speed is taken before negative forward speed is clamped, so tyre noise still
		// sounds while reversing.
		float num2 = (vector2 - num * vector).Length();
		if (num < 0f)
		{
			num = 0f;
		}
		// Pitch is 0.8 at standstill and rises 0.05 per unit of forward speed; speed 8 gives 1.2.
		float num3 = 0.8f + num * 0.05f;
		float num4 = 0f;
		// The engine is louder while gaining speed (0.3) than while holding or losing it (0.1).
		if (num > this.lastCarSpeed)
		{
			num4 = 0.3f;
		}
		else
		{
			num4 = 0.1f;
		}
		num4 *= 0.1f + num * 0.01f;
		// Smoothed readings move 20% (volume) and 10% (pitch) toward the new target each step.
		this.engineVolume = this.engineVolume * 0.8f + num4 * 0.2f;
		this.enginePitch = this.enginePitch * 0.9f + num3 * 0.1f;
		this.lastCarSpeed = num;
		float num5 = 0f;
		// Tyres squeal only when sideways speed is above 12.
		if (num2 > 12f)
		{
			num5 = 0.2f * (1f + num2 * 0.02f);
		}
		this.tireVolume = 0.9f * this.tireVolume + num5 * 0.1f;
		// A velocity change over 3 in one step counts as a crash, at most once every 0.7 s. Volume
		// is 0.1 + change/40, so a change of 8 gives 0.3.
		float num6 = (vector2 - this.lastTotalVelocity).Length();
		this.timeSinceLastCrashSound += Time.fixedDeltaTime;
		if (num6 > 3f && this.timeSinceLastCrashSound > 0.7f)
		{
			float num7 = 0.1f + num6 / 40f;
			float num8 = Mathf.Min(num6 / 200f, 1f);
			if (this.Game != null)
			{
				this.Game.InstantiateEffect(base.transform.position, this.HitClip, num7, 0f);
			}
			this.timeSinceLastCrashSound = 0f;
		}
		this.lastTotalVelocity = vector2;
	}

	private void DoSpawnParticles(Vector3 p)
	{
		// Spawn effects always appear at depth -10, whatever z is passed in.
		p.z = -10f;
		if (this.Game != null)
		{
			this.Game.InstantiateEffect(p, this.SpawnParticlesPrefab, 1f, 2.5f);
			this.Game.InstantiateEffect(p, this.SpawnSound, 0.5f, 0f);
		}
	}

	public bool IsDrivingWrongDirection()
	{
		// The wrong-way warning waits until the reset meter passes 0.25, about 1 s.
		return this.wrongDirection && this.setCarBackOnTrack > 0.25f;
	}

	private void SetCarOnTrack()
	{
		Vector3 v = Vector3.zero;
		Vector3 from = Vector3.zero;
		this.Game.GetSpline().GetSplinePosition(this.SplineT, out v, out from);
		this.engineOnTime = 0f;
		float num = Mathf.Atan2(from.x, -from.y) + 1.57079637f;
		num *= 57.29578f;
		base.transform.rotation = Quaternion.AngleAxis(num, new Vector3(0f, 0f, 1f));
		base.transform.position = v;
		FSBody body = base.GetComponent<FSBodyComponent>().body;
		// The transform and the physics body are both set so they agree on the new pose.
		body.Position = FSHelper.Vector3ToFVector2(v);
		body.Rotation = num * 0.0174532924f;
		body.LinearVelocity = new Microsoft.Xna.Framework.FVector2(0f, 0f);
		body.AngularVelocity = 0f;
		base.GetComponent<FSBodyComponent>().ResetInterpolation();
		TwoPlayerFunGlobal.PlayClip(this.SpawnSound, base.transform.position, 0.35f);
		v.z -= 10f;
		this.DoSpawnParticles(v);
	}

	private bool IsSimulationLocal()
	{
		return base.GetComponent<FSBodyComponent>() != null;
	}

	public void DeactivateCar(bool deactivaterenderers)
	{
		// Without a physics body there is nothing to deactivate, and repeated calls do nothing.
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
			MeshRenderer[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshRenderer>();
			MeshRenderer[] array = componentsInChildren;
			foreach (MeshRenderer meshRenderer in array)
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
		// The server plays no car audio.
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
		if (this.Controller != null && this.Controller.GetMode() == VehicleControls.Mode.WaitReady && this.Controller.GetClickedReady())
		{
			this.Controller.SetMode(VehicleControls.Mode.Play);
		}
	}

	private void LateUpdate()
	{
		// Copies that are not simulated locally take their heading straight from the controller.
		if (!this.IsSimulationLocal() && this.Controller != null)
		{
			float directionControlAngle = this.Controller.GetDirectionControlAngle();
			base.transform.rotation = Quaternion.Euler(0f, 0f, directionControlAngle);
		}
	}
}
