/*
 * Runs a physics-driven soccer ball. The visual model spins around an axis taken from its per-step
 * movement. Outside a network client, the ball also plays a hit sound when its velocity jumps
 * sharply while nobody owns it. Collision callbacks record whether the last contact was a player,
 * which sets that sound's pitch, and SetBallOwner, called from outside, tracks the owner, the
 * owner's team and the time since ownership changed.
 */
using UnityEngine;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

using N2D = Microsoft.Xna.Framework;

public class SoccerBall : MonoBehaviour
{
    public SoccerGame Game;
    public SoccerPlayer LastTouched;
    public GameObject SoccerBallModel;
    public AudioClip ballShotClip;
    private Vector3 lastPosition;
    private SoccerPlayer owningPlayer;
    private float timeSinceOwned;
    private Vector3 currentRotAxis;
    /// <summary>
    /// Stays -1 until a non-null owner is set, and a later null owner does not reset it.
    /// </summary>
    int lastTeamID = -1;
    private float GamePlayDampening;
    N2D.FVector2 lastVelocity;
    bool lastCollisionWasPlayer = false;
    
    private void Start()
    {
        lastCollisionWasPlayer = false;
        if (Singleton<TwoPlayerFunCamera>.IsThereInstance())
        {
            Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(transform);
        }
        lastPosition = SoccerBallModel.transform.position;
        if (GetComponent<FSBodyComponent>().body != null)
        {
            GamePlayDampening = 1.2f;
          
            GetComponent<FSBodyComponent>().body.LinearDamping = GamePlayDampening;
        }
        lastVelocity = new N2D.FVector2();

        RegisterCollisionEvent();
    }

    void RegisterCollisionEvent()
    {
        FSBodyComponent[] fSBodies = gameObject.GetComponentsInChildren<FSBodyComponent>();
        foreach (FSBodyComponent fSBodyComponent in fSBodies)
        {
            fSBodyComponent.PhysicsBody.OnCollision += OnCollisionEvent;
        }
    }

    public void SetAfterGoalFriction()
    {
        // With the gameplay damping of 1.2, this gives 6, so the ball slows quickly after a goal.
        GetComponent<FSBodyComponent>().body.LinearDamping = GamePlayDampening * 5f; 
    }

    public void SetGameplayFriction()
    {
        GetComponent<FSBodyComponent>().body.LinearDamping = GamePlayDampening; 
    }

    private void FixedUpdate()
    {
        Vector3 diff = SoccerBallModel.transform.position - lastPosition;
        lastPosition = SoccerBallModel.transform.position;
        // Crossing the planar displacement with +Z gives an in-plane axis perpendicular to the
        // motion, whose length grows with speed.
        Vector3 rotAxis = Vector3.Cross(diff,new Vector3(0f,0f,1f));
        // Blends 70% of the previous axis with 30% of the new one to smooth the spin.
        currentRotAxis = currentRotAxis * 0.7f + rotAxis * 0.3f;
        
        // Clients keep the spin axis but skip the box check, sound and timer.
        if (Network.isClient) return;

        N2D.FVector2 velocity = GetComponent<FSBodyComponent>().body.LinearVelocity;
        float lengthdiff = (velocity - lastVelocity).Length();
        
        GARTANEX_Server.CheckAndFixGameObjectOutsideOfAllowedBox(Game.gameObject, gameObject);

        // For example, a velocity change of 40 gives a volume and intensity of 0.2, so a player
        // hit sounds at pitch 1.1 - 0.04*0.2 = 1.092.
        if ((lengthdiff > 20.0f) && (owningPlayer == null))
        {
            // don't create sound, if the owner/kicker changed.
            
            float volume = lengthdiff / 200f;
            float intensity = Mathf.Min(lengthdiff / 200f, 1f);
            float pitch = 1.0f;
            if (lastCollisionWasPlayer)
            {
                pitch = 1.1f - intensity*intensity*0.2f;
            }
            else
            {
                pitch = 1.8f;
            }
            if (Game != null)
            {
                Game.InstantiateEffect(transform.position, ballShotClip, volume, pitch, 0f);
            }
        }

        timeSinceOwned += Time.fixedDeltaTime;
        lastVelocity = velocity;
    }

    public SoccerPlayer GetOwningPlayer()
    {
        return owningPlayer;
    }

    public int GetLastOwningTeam()
    {
        return lastTeamID;
    }

    public float GetTimeSinceLastOwned()
    {
        return timeSinceOwned;
    }

    public void SetBallOwner(SoccerPlayer newowner)
    {
        // Passing the current owner again does not reset the timer.
        if (owningPlayer != newowner)
        {
            owningPlayer = newowner;
            timeSinceOwned = 0.0f;
            if (newowner != null)
            {
                lastTeamID = newowner.TeamID;
            }
        }
    }

    private void Update()
    {
        // The spin angle scales with the axis length, so faster movement spins the model faster.
        SoccerBallModel.transform.RotateAround(currentRotAxis, currentRotAxis.magnitude * Time.deltaTime * 20f);
    }

    private bool OnCollisionEvent(FSFixture fixtureA, FSFixture fixtureB, Contact contact)
    {
        SoccerPlayer player = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<SoccerPlayer>();
        lastCollisionWasPlayer = (player!=null);
        return true;
    }


}
