/*
 * Drives one soccer player on its Farseer body each fixed step. It reads aim and push input from
 * its controller, or keeps the public controllerAim and controllerIsTouched values when there is
 * none, and turns pushes into velocity changes. In sticky-ball mode it decides on contact who owns
 * the ball and carries an owned ball in front of the player. OnCollisionEvent queues a rebound in
 * ExtraBallSpeed, and AfterCollisionEvent adds it to the ball once the contact is solved. The same
 * step scales and turns the aim arrow, swings the figure on a damped spring and plays an impact
 * sound. The push code, figure spring and sound check all use lastVelocity, so their order
 * matters.
 */
using System.Collections.Generic;
using UnityEngine;

using FarseerPhysics.Dynamics;
using FSVector2 = Microsoft.Xna.Framework.FVector2;

public class SoccerPlayer : MonoBehaviour
{

	public SoccerGame Game;
	public Soccer_InputSync Controller;
	public Color FillColor;
	public AudioClip PlayerSoundClip;
	public MeshRenderer Capsule;
	public Color OutlineColor;
	public GameObject Arrow;
	public GameObject PlayerFigure;
	public SoccerGoal Goal;
	/// <summary>
	/// Unit aim direction, updated only while smoothed intensity exceeds 0.1, so it keeps its last
	/// value after the stick is released; FixedUpdate turns an owned ball toward it.
	/// </summary>
	public Vector2 currentDesiredBallControlDirection;
	
	public Vector2 controllerAim;
	public bool controllerIsTouched;
	public bool controllerIsInShotAimMode = false;
	/// <summary>
	/// Written to PlayerFigure every fixed step; during replay it is read back from the figure
	/// instead.
	/// </summary>
	public Quaternion simulatedFigureRotation;
	
	private Vector2 lastPos;
	private Vector2 startPos;
	private float lastPosTime;
	private bool lastTouched;
	/// <summary>
	/// Smoothed aim vector whose length is the intensity; it trails the raw controllerAim in both
	/// direction and length.
	/// </summary>
	private Vector2 currentAimDir;
	
	//for net:
	public int PlayerID;
	public int TeamPlayerID;
	public int TeamID;
	
	/// <summary>
	/// Unit tilt of the figure; (0,0,1) is upright, and a spring pulls it back there while the
	/// stick is untouched.
	/// </summary>
	private Vector3 figureDirection;
	private Vector3 figureVelocity;
	/// <summary>
	/// Yaw about Z from the last touched aim, applied after the tilt.
	/// </summary>
	public Quaternion figureRotZ;
	
	/// <summary>
	/// Start sets this MinTimeBetweenPushes in the past so the first dash is not blocked.
	/// </summary>
	private float lastPushTransfer;
	
	const float MinTimeBetweenPushes = 0.6f;
	/// <summary>
	/// IgnorePushTime is the delay after a dash before a new sticky-mode push is taken, and the
	/// wait before a loose ball can be picked up (half of it for the team that last owned it).
	/// </summary>
	const float IgnorePushTime = 0.2f;
	
	public float SoccerBallPickUpSpeed = 0.2f;
	
	
	/// <summary>
	/// Pending push; it stays set until a branch in FixedUpdate uses and zeroes it, so a push
	/// blocked by the cooldown waits for a later step.
	/// </summary>
	private FSVector2 lastpush = new FSVector2(0,0);

	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		RageSpline spline = gameObject.GetComponent<RageSpline>();
		spline.outlineColor1 = OutlineColor;
		spline.outlineColor1.a = 1f;
		spline.outlineColor2 = OutlineColor;
		spline.outlineColor2.a = 1f;
		spline.RefreshMesh(false, false, false);
		
		float Factor = 0.5f;
		if (Capsule != null)
		{
			// Half fill colour, half gray: pure red (1,0,0) gives (0.75,0.25,0.25).
			Capsule.material.color = FillColor * Factor + Color.gray * (1f-Factor);
		}
		
		spline = Arrow.GetComponent<RageSpline>();
		// The arrow takes the player's colours but keeps its own alpha values.
		Color NewCol = FillColor;
		NewCol.a = spline.fillColor1.a;
		spline.fillColor1 = NewCol;
		
		NewCol = OutlineColor;
		NewCol.a = spline.outlineColor1.a;
		spline.outlineColor1 = NewCol;
		
		lastPushTransfer = Time.time - MinTimeBetweenPushes;
		
		spline.RefreshMesh(false, false, false);
		
		RegisterCollisionEvent();
		
		if (TwoPlayerFunCamera.IsThereInstance())
		{
			TwoPlayerFunCamera.Instance.AddVisibleObject(transform);
		}
		
		currentAimDir = Vector3.zero;
		lastVelocity = new FSVector2(0f, 0f);
		figureDirection = new Vector3(0f, 0f, 1f);
		figureVelocity = Vector3.zero;
		figureRotZ = Quaternion.identity;
		
		// The arrow starts at zero length until FixedUpdate sets its real scale.
		Vector2 s = Arrow.transform.localScale;
		s.y = 0f;
		Arrow.transform.localScale = s;
	}
	
	/// <summary>
	/// Hooks OnCollision on every body in this object and its children, and AfterCollision on each
	/// fixture of those bodies.
	/// </summary>
	private void RegisterCollisionEvent()
	{
		// client objects won't work and aren't needed to:
		if (GARTANEX_Client.IsThereInstance())
		{
			return;
		}
		
		FSBodyComponent[] bodycomps = gameObject.GetComponentsInChildren<FSBodyComponent>();
		foreach (FSBodyComponent bodycomp in bodycomps)
		{
			List<FSFixture> fixtures = bodycomp.PhysicsBody.FixtureList;
			foreach (FSFixture fixture in fixtures)
			{
				fixture.AfterCollision += AfterCollisionEvent;
			}
		
			bodycomp.PhysicsBody.OnCollision += OnCollisionEvent;
		}
	}
	
	/// <summary>
	/// Runs after the contact is solved and adds the queued rebound to the ball. If fixtureB is not
	/// the ball, the queued value stays for a later contact.
	/// </summary>
	public void AfterCollisionEvent(FSFixture fixtureA, FSFixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		if (ExtraBallSpeed == FSVector2.Zero)
		{
			return;
		}
		
		SoccerBall ball = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<SoccerBall>();
		if (ball != null)
		{
			FSBody ballbody = ball.gameObject.GetComponent<FSBodyComponent>().body;
			
			ballbody.LinearVelocity += ExtraBallSpeed;
			ExtraBallSpeed = FSVector2.Zero;
		}
	}
	
	/// <summary>
	/// While this is nonzero, OnCollisionEvent returns at once, so only one rebound is queued at a
	/// time.
	/// </summary>
	FSVector2 ExtraBallSpeed;
	
	/// <summary>
	/// The return value tells Farseer whether to solve the contact; false lets the ball pass
	/// through, which sticky mode uses when this player holds or takes the ball.
	/// </summary>
	private bool OnCollisionEvent(FSFixture fixtureA, FSFixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		if (ExtraBallSpeed != FSVector2.Zero)
		{
			return true;
		}
		
		SoccerBall ball = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<SoccerBall>();
		
		if (Game.StickyBallMode)
		{
			SoccerPlayer otherPlayer = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<SoccerPlayer>();
			
			if (ball != null)
			{
				// No physical contact with the owned ball, because FixedUpdate places it.
				if (ball.GetOwningPlayer() == this)
				{
					return false;
				}
				
				// Ball last held by this team: a loose ball is taken after 0.1 s, and a ball held
				// by a teammate just bounces.
				if (ball.GetLastOwningTeam() == this.TeamID)
				{
					if (ball.GetOwningPlayer() == null)
					{
						if (ball.GetTimeSinceLastOwned() > IgnorePushTime/2f)
						{
							ball.SetBallOwner(this);
							return false;
						}
						else
						{
							return true;
						}
					}
					else
					{
						return true;	
					}
				}
				else
				{
					// no owner:
					if (ball.GetOwningPlayer() == null)
					{
						// Ball last held by the other team: a loose ball can be taken after 0.2 s,
						// and touching it while an opponent holds it knocks it loose.
						float TimeSinceLastOwner = ball.GetTimeSinceLastOwned();
						
						if (TimeSinceLastOwner < IgnorePushTime)
						{
							return true;
						}
						
						ball.SetBallOwner(this);
						return false;
					}
					// other owner:
					else
					{
						ball.SetBallOwner(null);
						return true;
					}
				}
			}
			else if (otherPlayer != null)
			{
				// Body check: if the other player holds the ball and the closing speed exceeds 50,
				// the ball is knocked loose; the players collide either way.
				ball = Game.GetBall().GetComponent<SoccerBall>();
				if (ball.GetOwningPlayer() == otherPlayer)
				{
					if ((fixtureA.Body.LinearVelocity - fixtureB.Body.LinearVelocity).Length() > 50f)
					{
						ball.SetBallOwner(null);
					}
					
					return true;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		
		
		
		// handling non sticky mode:
		if (ball != null)
		{
			ball.LastTouched = this;
			
			FSBody playerbody = gameObject.GetComponent<FSBodyComponent>().body;
			FSBody ballbody = ball.gameObject.GetComponent<FSBodyComponent>().body;
			
			// c points from player to ball, and Dot is the relative speed along it. A negative Dot
			// means they are closing, and 20% of that speed is queued as a push away from the
			// player. A resting ball hit at 10 gives Dot -10 and ExtraBallSpeed 2 along c.
			FSVector2 c = ballbody.Position - playerbody.Position;
			c.Normalize();
			
			FSVector2 collisionspeed = ballbody.LinearVelocity - playerbody.LinearVelocity;
			
			float Dot = FSVector2.Dot(collisionspeed, c);
			if (Dot < 0f)
			{
				ExtraBallSpeed = -Dot * c * 0.2f;
			}
		}
		
		
		return true;
	}
	
	
	private void Update()
	{
	}
	
	FSVector2 lastVelocity = new FSVector2(0.0f, 0.0f);
	
	void FixedUpdate()
	{
		
		
		Vector3 ArrowScale = Arrow.transform.localScale;
		
		if (Controller != null)
		{
			controllerAim = Controller.GetCurrentAim(out controllerIsInShotAimMode);
			controllerIsTouched = Controller.IsTouched();
		}
		
		
		Vector2 nextAimDir = controllerAim;
		bool nextIsTouched = controllerIsTouched;
		// The stick length is the intensity, and the normalized input is the direction.
		float nextIntensity = nextAimDir.magnitude;
		nextAimDir.Normalize();
		
		
		float lastIntensity = currentAimDir.magnitude;
		
		// Intensity moves at most 20 per second; at a 0.02 s step that is 0.4 per step, so 0 to 1
		// takes three steps.
		float maxMaxChange = Time.fixedDeltaTime * 20f;
		float maxChange = Mathf.Clamp(nextIntensity - lastIntensity, -maxMaxChange, maxMaxChange);
		
		nextIntensity = lastIntensity + maxChange;
		
		// calculate acceleration:
		float maxRotSpeed = 0.6f;
 		// The equal weights average the new and old directions, turning the aim about halfway per
 		// step. Opposite directions cancel, and Normalize then leaves zero.
 		nextAimDir = nextAimDir * maxRotSpeed + currentAimDir.normalized * maxRotSpeed;
		nextAimDir.Normalize();
		
		// apply:
		currentAimDir = nextAimDir * nextIntensity;
		
		// remember ball player direction for ball control after shooting:
		if (nextIntensity > 0.1f)
		{
			currentDesiredBallControlDirection = nextAimDir;
		}
		
		// The arrow is the stick length times 5.72, capped at 1, in sticky mode, or times 3.74
		// otherwise. Shot-aim mode overrides both with 4.4 and width 1.
		float relfactor = 2.2f;
		
		// set arrow shooting size: (relative to player size)
		if (Game == null || Game.StickyBallMode)
		{
			float maxlen = this.controllerAim.magnitude;
			if (maxlen > 1f)
			{
				maxlen = 1f;
			}
			
			ArrowScale.y = maxlen * relfactor * 2.6f;
		}
		else
		{
			ArrowScale.y = controllerAim.magnitude * relfactor * 1.7f;
		}
		
		ArrowScale.x = 2.2f;
		
		if (controllerIsInShotAimMode)
		{
			ArrowScale.y = controllerAim.magnitude * relfactor * 2f;
			ArrowScale.x = 1.0f;
		}
		
		Arrow.transform.localScale = ArrowScale;
		Arrow.transform.rotation = Quaternion.FromToRotation(new Vector3(0f, 1f, 0f), currentAimDir.normalized);
		
		
		FSBody body = GetComponent<FSBodyComponent>() != null ? GetComponent<FSBodyComponent>().body : null;
		if (body != null)
		{
			GARTANEX_Server.CheckAndFixGameObjectOutsideOfAllowedBox(Game.gameObject, this.gameObject);
			
			if (Controller != null)
			{
				// The shot area is shown only to the player holding the ball.
				Controller.ShowBallShotArea(Game.GetBall().GetOwningPlayer() == this);
			}
			
#region implement stickyness / friction
			if (Game.StickyBallMode)
			{
				if (Game.GetBall().GetOwningPlayer() == this)
				{
					// The ball holder gets slightly more damping, 3.85 against 3.5.
					body.LinearDamping = 3.85f;
				}
				else
				{
					body.LinearDamping = 3.5f;
				}
			}
			else
			{
				body.LinearDamping = 3.5f;
			}
#endregion
			
			// handle input:
			bool insideShotArea = false;
			if (Controller != null)
			{
				// In sticky mode a push is taken only 0.2 s after the last dash, capped at length
				// 1 and scaled by 1.8. Otherwise it is stored raw, and a newer push replaces a
				// pending one.
				FSVector2 controllerPush = FSHelper.Vector2ToFVector2(Controller.GetLastPush(out insideShotArea));
				if (controllerPush.Length() > 0.001)
				{
					if (!Game.StickyBallMode)
					{
						lastpush = controllerPush;
					}
					else
					{
						if (Time.time - lastPushTransfer > IgnorePushTime)
						{
							lastpush = controllerPush;
							float controllerPushLength = lastpush.Length();
							float maxLen = 1.0f;
							if (controllerPushLength > maxLen)
							{
								lastpush *= maxLen / controllerPushLength;
							}
							
							lastpush *= 1.8f;
						}
					}
				}
			}
			
#region apply force:
			// there is a new input:
			if (lastpush.Length() > 0.0001)
			{
				// normal physics behaviour, no magnetic effects and grabbing and whatever:
				if (!Game.StickyBallMode)
				{
					FSVector2 acceleration = lastpush * 140.0f;
					
					body.LinearVelocity += acceleration;
					// Saving the velocity right after the impulse keeps the push itself out of the
					// figure-sway and impact-sound checks, which compare against lastVelocity.
					lastVelocity = body.LinearVelocity;
					
					lastpush = FSVector2.Zero;
				}
				else if (insideShotArea && Game.GetBall().GetOwningPlayer() == this && lastpush.Length() > 0.2f)
				{
					FSVector2 acceleration = lastpush * 140.0f;
					
					FSBody ballbody = Game.GetBall().GetComponent<FSBodyComponent>().body;
					
					Game.GetBall().SetBallOwner(null);
					body.LinearVelocity += acceleration * 0.25f;
					lastVelocity = body.LinearVelocity;
					ballbody.LinearVelocity += acceleration * 1.3f;
					lastVelocity = body.LinearVelocity;
					
					lastpush = FSVector2.Zero;
				}
				else if (lastpush.Length() > 0.001 && Time.time - lastPushTransfer > MinTimeBetweenPushes)
				{
					lastPushTransfer = Time.time;
					
					FSVector2 acceleration;
					if (Game.GetBall().GetOwningPlayer() == this)
					{
						acceleration = lastpush * 130.0f;
					}
					else
					{
						acceleration = lastpush * 130.0f;
					}
					
					body.LinearVelocity += acceleration;
					lastVelocity = body.LinearVelocity;
					
					lastpush = FSVector2.Zero;
				}
			}
#endregion
			
			// keep the owned ball in front of the player:
			if (Game.StickyBallMode && Game.GetBall().GetOwningPlayer() == this)
			{
				// The owned ball matches the player's velocity and sits 9 units from its centre.
				// Its bearing turns at most 30 degrees per step toward
				// currentDesiredBallControlDirection, and the cross product gives the turn axis.
				FSBody ballbody = Game.GetBall().GetComponent<FSBodyComponent>().body;
				ballbody.LinearVelocity = body.LinearVelocity;
				
				Vector3 playertoballdir = FSHelper.FVector2ToVector3(ballbody.Position - body.Position);
				playertoballdir.Normalize();
				
				// rotate pulling direction towards shooting direction:
				float angle = Vector3.Angle(playertoballdir, currentDesiredBallControlDirection);
				angle = Mathf.Clamp(angle, -30f, 30f);
				Vector3 rotaxis = Vector3.Cross(playertoballdir, currentDesiredBallControlDirection);
				playertoballdir = Quaternion.AngleAxis(angle, rotaxis) * playertoballdir;
				
				ballbody.Position = body.Position + FSHelper.Vector2ToFVector2(playertoballdir*9.0f);
			}
		}
		
		
		// handle figure rotation:
		if (controllerIsInShotAimMode && nextIsTouched == true)
		{
			// Blinks: the arrow is shown for 0.15 s of every 0.2 s.
			Arrow.SetActive(Mathf.Repeat(Time.time, 0.2f) > 0.05f);
		}
		else
		{
			Arrow.SetActive(nextIsTouched);
		}
		
		
		
		if (Game != null && Game.GetIsReplaying())
		{
			simulatedFigureRotation = PlayerFigure.transform.rotation;
		}
		else
		{
			if (nextIsTouched)
			{
				figureDirection = new Vector3(currentAimDir.x, currentAimDir.y, 1.0f);
				figureDirection.Normalize();
				figureVelocity = Vector3.zero;
				
				// Vector2.Angle has no sign, so the cross product's Z supplies it: aim (0,1) gives
				// 90 and Z -1, so the yaw is -90 degrees.
				float angle = Vector2.Angle(new Vector3(-1.0f, 0f), currentAimDir);
				if (Vector3.Cross(new Vector3(-1.0f, 0f, 0f), currentAimDir).z > 0)
				{
					figureRotZ = Quaternion.AngleAxis(angle, new Vector3(0f, 0f, 1f));
				}
				else
				{
					figureRotZ = Quaternion.AngleAxis(-angle, new Vector3(0f, 0f, 1f));
				}
				
				// Without a controller, simulatedFigureRotation keeps the value set from outside.
				if (Controller != null)
				{
					simulatedFigureRotation = Quaternion.FromToRotation(new Vector3(0f, 0f, 1f), figureDirection) * figureRotZ;
				}
			}
			else if (body != null)
			{
				// A spring with stiffness 200 pulls the tilt upright, pushed by 0.2 of the body's
				// acceleration since lastVelocity, and the velocity keeps 80% per step.
				Vector3 figureAcceleration = new Vector3(0f, 0f, 1f) - figureDirection;
				
				figureAcceleration *= 200f;
				
				Vector3 playerAcceleration = FSHelper.FVector2ToVector3(body.LinearVelocity - lastVelocity) / Time.fixedDeltaTime;

				figureAcceleration += playerAcceleration * 0.2f;

				figureVelocity += figureAcceleration * Time.fixedDeltaTime;

				figureVelocity *= 0.8f;
				figureDirection += figureVelocity * Time.fixedDeltaTime;
				figureDirection.Normalize();
				
				simulatedFigureRotation = Quaternion.FromToRotation(new Vector3(0f, 0f, 1f), figureDirection) * figureRotZ;
			}
		}
		PlayerFigure.transform.rotation = simulatedFigureRotation;
		
		if (body != null)
		{
			FSVector2 vel = body.LinearVelocity;
			FSVector2 accel = (vel - lastVelocity);
			float acceleration = accel.Length();
			
			// The sound plays when velocity changed by more than 60 in one step. Volume is
			// change/400 capped at 0.25, so a change of 80 plays at 0.2.
			if (acceleration > 60f)
			{
				float effectVol = acceleration / 400f;
				float effectPitch = 1f;
				if (effectVol > 0.25f)
				{
					effectVol = 0.25f;
				}
				
				if (Game != null)
				{
					Game.InstantiateEffect(transform.position, PlayerSoundClip, effectVol, effectPitch, 0f);
				}
			}
			
			lastVelocity = body.LinearVelocity;
		}
	}
}
