/*
 * Runs one fired shell on the authoritative side. Start colours the shell and registers it with
 * the owner's game, the camera and the physics collision callback. FixedUpdate gives the shell its
 * launch velocity, pushes it toward the game's maximum shell speed and times it out. The collision
 * handler chooses between hitting a tank, cancelling another shell, exploding on a wall or
 * bouncing once. A shell with no Owner counts as a client copy and skips all of this, and
 * OnDestroy removes the registrations.
 */
using System;
using UnityEngine;

public class TankShell : MonoBehaviour
{

	public const float MaxLifeTime=10.0f;

	public AudioClip TankExplosion;
	public AudioClip ShellExplosion;

	private Vector2 InitSpeed;

	private bool firstUpdate;

	// Use this for initialization
	void Start ()
	{
		// With no Owner the shell is a client-side copy: Start and FixedUpdate return at once, so
		// it gets no launch velocity, no collision handler and no registrations.
		isClientGame = (Owner == null);

		if( IsClientGame() )
			return;


		firstUpdate = true;

		LifeTime=0;


		RageSpline rs = GetComponent<RageSpline>();
		rs.fillColor1 = Owner.MainBodyColor;

		rs.RefreshMesh (false, false, false);


		if( Owner != null )
			Owner.GetGame().AddShell(this);

		CollisionCount=0;

		RegisterCollisionEvent();

		if( TwoPlayerFunCamera.IsThereInstance() )
			TwoPlayerFunCamera.Instance.AddVisibleObject( transform );

		// Starting at the threshold lets the first wall bounce count after a single fixed step,
		// because FixedUpdate raises 10 to 11, which is greater than 10.
		hitCounterEnabled=hitCounterEnableFrames;		
	}

	public TankPhysics Owner;

	public GameObject ExplosionPrefab;

	private int CollisionCount;

	const int hitCounterEnableFrames=10;
	int hitCounterEnabled;

	private float LifeTime;

	public float GetLifeTime()
	{
		return LifeTime;
	}

	/// <summary>
	/// Must be called before the first FixedUpdate, which copies this value into the physics body
	/// once.
	/// </summary>
	public void SetInitSpeed( Vector2 initspeed )
	{
		InitSpeed = initspeed;
	}

	private bool isClientGame;

	private bool exploded;

	public bool IsClientGame()
	{
		return isClientGame;
	}

	void FixedUpdate ()
	{


		if( IsClientGame() )
			return;


		LifeTime+=Time.fixedDeltaTime;


		if( Owner == null )
		{
			Destroy (gameObject);

			return;
		}


		GARTANEX_Server.CheckAndFixGameObjectOutsideOfAllowedBox(Owner.GetGame().gameObject, gameObject);


		if (LifeTime > MaxLifeTime)
		{
			
			Destroy (gameObject);

			return;
		}


		// After 4 s the shell explodes with sound. The exploded flag stops later steps from
		// repeating the effects before the deferred Destroy runs.
		if( LifeTime>4 )
		{
			DoExplosion(true);
			return;
		} 


		if( firstUpdate )
		{
			GetComponent<FSBodyComponent>().body.LinearVelocity = FSHelper.Vector2ToFVector2(InitSpeed);

			firstUpdate = false;
		}


		FarseerPhysics.Dynamics.FSBody fsb = gameObject.GetComponent<FSBodyComponent>().body;
		Microsoft.Xna.Framework.FVector2 vel = fsb.LinearVelocity;

		float speed = vel.Length();

		// Speed catch-up: the impulse adds a velocity change of fixedDeltaTime × shortfall ×
		// factor along the current direction. With MaxShellSpeed 20, speed 10, step 0.02 and
		// factor 2, the shell gains 0.02 × 10 × 2 = 0.4 speed this step.
		if (speed < Owner.GetGame().MaxShellSpeed)
		{
			vel.Normalize();

			float factor = 0;

			if( Owner.GetGame().RecflectShots )
				factor = 2.0f;
			else
				factor = 2.8f;


			vel *= Time.fixedDeltaTime * (Owner.GetGame().MaxShellSpeed - speed) * factor;

			// Multiplying by Mass turns the wanted velocity change into an impulse.
			fsb.ApplyLinearImpulse(vel * fsb.Mass);
		}



		// Counts fixed steps since the last counted bounce. A new bounce is only taken once this
		// exceeds hitCounterEnableFrames.
		hitCounterEnabled++;
	}

	void RegisterCollisionEvent()
	{
		FSBodyComponent[] fsbcs = gameObject.GetComponentsInChildren<FSBodyComponent>();

		foreach(FSBodyComponent fsbc in fsbcs)
		{
			fsbc.PhysicsBody.OnCollision += OnCollisionEvent;
		}
	}


	void Update ()
	{
		
	}

	void DoExplosion( bool sound )
	{
		// Both shells' handlers fire for one contact and Destroy is deferred, so explode once.
		if( exploded )
			return;
		exploded = true;
		if( sound )
			Owner.GetGame().InstantiateEffect(transform.position, ShellExplosion,   0.4f, 0.0f);
		Owner.GetGame().InstantiateEffect(transform.position, ExplosionPrefab, 1.0f, 2.0f);

		Destroy (gameObject);

	}

	void OnDestroy()
	{
		if(Owner != null )
		Owner.GetGame().RemoveShell(this);

		if( TwoPlayerFunCamera.IsThereInstance() )
			TwoPlayerFunCamera.Instance.RemoveVisibleObject( transform );
	}



	bool OnCollisionEvent(FarseerPhysics.Dynamics.FSFixture fixtureA, FarseerPhysics.Dynamics.FSFixture fixtureB,  FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		// The handler treats fixtureA as this shell and fixtureB as whatever it touched.
		TankPhysics otherhit = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<TankPhysics>() ;

		if( otherhit != null )

		{
			if( Owner.GetGame().FriendlyFire || Owner.TeamID != otherhit.TeamID )
			{
				Owner.GetGame().Hit(Owner, otherhit);

				DoExplosion (false);

				TwoPlayerFunGlobal.PlayClip (TankExplosion, otherhit.transform.position, 0.5f);

				// Returning false from the Farseer callback cancels the contact, so the hit tank
				// is not pushed by the shell's body.
				return false;
			}
			else
			{
				DoExplosion(true);

				// A teammate hit without friendly fire still explodes the shell, but lets the
				// contact resolve normally.
				return true;
			}
		}
		else
		{
			TankShell othershell = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<TankShell>() ;

			if( othershell != null )

			{


				DoExplosion(true);

				othershell.DoExplosion(true);

				return false;
			}
			else
			{
				// now we hit wall or obstacle

				if ( !Owner.GetGame().RecflectShots )
				{
					DoExplosion (true);
					return false;
				}
				else
				{
					FarseerPhysics.Common.FixedArray2<Microsoft.Xna.Framework.FVector2> res;
					Microsoft.Xna.Framework.FVector2 norm;

					contact.GetWorldManifold(out norm, out res);

					// calc reflection
					Microsoft.Xna.Framework.FVector2 incident = fixtureA.Body.LinearVelocity;


					// The manifold normal is replaced by the direction from the first contact
					// point to the shell's centre.
					norm = fixtureA.Body.Position-res[0];

					norm.Normalize();

					float dot = Microsoft.Xna.Framework.FVector2.Dot(incident, norm);

					// reflect only when dot product negative

					if (dot < 0)
					{

						if (hitCounterEnabled > hitCounterEnableFrames)
						{
							hitCounterEnabled = 0;

							// Only one bounce is allowed: a second counted wall contact explodes
							// the shell.
							if (CollisionCount > 0)
							{
								DoExplosion(true);
								return false;
							}

							CollisionCount++;

							if (Owner.GetGame().RecflectShots && CollisionCount < 2)
							{
								TwoPlayerFunGlobal.PlayClip(ShellExplosion, transform.position, 0.1f);
							}

							// Mirror reflection v − 2(v·n)n, then halved. For v (10,0) and n
							// (−1,0), dot is −10, giving (10,0) − (20,0) = (−10,0), which is
							// halved to (−5,0).
							Microsoft.Xna.Framework.FVector2 newVel = incident - 2 * norm * dot;

							newVel *= 0.5f;
							

							fixtureA.Body.LinearVelocity = newVel;
							
						}
					}
					
				}



				// Every wall branch returns false, so the engine's own contact response is
				// suppressed and only the velocity set above applies.
				return false;
			}

		}

	}
}
