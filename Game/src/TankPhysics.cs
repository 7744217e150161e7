/*
 * Drives one tank in the fight. Each physics step FixedUpdate reads the TankFight_InputSync,
 * advances reload progress, fires shells, turns and pushes the physics body, damps sideways
 * sliding and smooths engine pitch and volume, which Update then applies to the AudioSource. The
 * TankFightGame reference set by SetGame is used for effects, shell parenting and the running
 * check. SetEngines gates all movement and firing, and SpawnTank and DoExplode move the transform
 * and the physics body together so they stay at the same place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls a tank in the tank fight game
/// </summary>
public class TankPhysics : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by every tank: it caps forward speed, 0.92 of it caps reverse speed,
    /// and 0.9 of it caps the speed used for engine sound.
    /// </summary>
    public static float MaxTankSpeed = 17f;
    /// <summary>
    /// Seconds for ready2Fire to climb from 0 to 1; with a fixedDeltaTime of 0.02 each step adds
    /// 0.004, so a full reload takes 250 steps.
    /// </summary>
    public const float ReloadTime = 5f;
    public AudioClip SpawnSound;
    public AudioClip FireSound;
    public AudioClip ReloadSound;
    private bool enginesOn;

    ///Prefaba and visibles objects on the tank
    public GameObject Shell;
    public GameObject SpawnParticlesPrefab;
    public Transform ShellStart;
    public Transform VisiblePoint;
    ///Input object
    public TankFight_InputSync ControllerInput;
    //Colors of my tank
    public Color MainBodyColor;
    public Color TurretColor;
    public int PlayerID;
    public int TeamID;
    public MeshRenderer TankBody;
    public MeshRenderer TankTurret;
    public MeshRenderer TankCanon;

    public GameObject ExplosionPrefab;

    public GameObject DirectionArrow;

    private TankFightGame game;
    /// <summary>
    /// Reload progress as a fraction; firing needs at least 1, and it is reset to 0 on firing and
    /// on respawn.
    /// </summary>
    private float ready2Fire;
    /// <summary>
    /// Whether the previous step steered, so angular velocity is zeroed on the first step without
    /// steering and the tank stops turning at once.
    /// </summary>
    private bool laststeered;

    /// <summary>
    /// Smoothed engine values written in FixedUpdate and pushed to the AudioSource in Update.
    /// </summary>
    public float enginePitch;
    public float engineVolume;

    /// <summary>
    /// Lets the reload clip play once per reload; cleared whenever a shell is fired.
    /// </summary>
    private bool playedReloadSound;

    private void Awake()
    {

    }

    /// <summary>
    /// sets the game for this tank
    /// </summary>
    /// <param name="g"></param>
    public void SetGame(TankFightGame g)
    {
        game = g;
    }

    // Use this for initialization
    void Start()
    {
        if (Network.isServer)
        {
            ///Server does not need sound
            Destroy(gameObject.GetComponent<AudioSource>());
        }

        playedReloadSound = false;

        if (Singleton<TwoPlayerFunCamera>.IsThereInstance())
        {
            Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(transform);
        }

        //Set the colors of the tank
        TankBody.material.color = MainBodyColor;
        TankTurret.material.color = TurretColor;
        TankCanon.material.color = TurretColor;

        ready2Fire = 0.0f;
        laststeered = false;
        
        if (!TwoPlayerFunSettings.GetSoundOn())
        {
            GetComponent<AudioSource>().Stop();
        }
    }

    private void DoSpawnParticles(Vector3 p)
    {
        // Effects are placed at a fixed depth of -10 whatever the start point's z is.
        p.z = -10f;
        game.InstantiateEffect(p, SpawnParticlesPrefab, 1f, 2.5f);
        game.InstantiateEffect(p, SpawnSound, 0.5f, 0.0f);
    }

    /// <summary>
    /// Spawns an explosion, and deactivates the Tank/FSBody's
    /// </summary>
    public void DoExplode()
    {
        game.InstantiateEffect(transform.position, ExplosionPrefab, 1f, 3f);
        // Deactivating the tank is what makes the game's activeSelf checks count it as out, both
        // for ending a round and for choosing spawn points.
        gameObject.SetActive(false);
        //Update the position of the tank to be as far as posible of view
        transform.position = new Vector3(1000000f, 1000000f, 0f);
        //Update position of the FSBody
        FarseerPhysics.Dynamics.FSBody fsb = GetComponent<FSBodyComponent>().body;

        if (fsb != null)
        {
            // The physics body is moved to the same far point, so it stops occupying the spot
            // where the tank died; a null body is skipped.
            fsb.Position = FSHelper.Vector3ToFVector2(transform.position);
        }
    }

    public void SetEngines(bool v)
    {
        // Only the flag changes here; FixedUpdate then starts or stops the engine audio to match
        // it.
        if (enginesOn == v)
        {
            return;
        }

        enginesOn = v;
    }

    public IEnumerator SpawnTank(TankStartPoint p, Quaternion rot)
    {
        DoSpawnParticles(p.transform.position);

        gameObject.SetActive(true);
        transform.rotation = rot;
        // The transform and the body both get the start position, and the body's rotation is the
        // quaternion's z angle converted from degrees to radians.
        transform.position = p.transform.position;
        FarseerPhysics.Dynamics.FSBody tankFSBody = GetComponent<FSBodyComponent>().body;

        if (tankFSBody != null)
        {
            tankFSBody.Position = FSHelper.Vector3ToFVector2(p.transform.position);
            tankFSBody.Rotation = rot.eulerAngles.z * Mathf.Deg2Rad;
            GetComponent<FSBodyComponent>().ResetInterpolation();
        }

        // Clears reload progress, so a respawned tank must wait the full ReloadTime before it can
        // fire.
        TankReEnteredGame();

        ///some hiding magic
        GetComponent<Renderer>().enabled = false;
        // The renderer stays hidden for 0.2 seconds after the spawn.
        yield return new WaitForSeconds(0.2f);
        GetComponent<Renderer>().enabled = true;
    }

    public TankFightGame GetGame()
    {
        return game;
    }

    private void FixedUpdate()
    {
        if (TwoPlayerFunSettings.GetSoundOn() && !Network.isServer)
        {
            // The AudioSource is compared with enginesOn each step, so the sound follows
            // SetEngines without a separate call.
            if (enginesOn != GetComponent<AudioSource>().isPlaying)
            {
                if (enginesOn)
                {
                    GetComponent<AudioSource>().Play();
                }
                else
                {
                    GetComponent<AudioSource>().Stop();
                }
            }
        }

        if (ControllerInput == null)
        {
            return;
        }

        if (GetComponent<FSBodyComponent>() == null)
        {
            return;
        }

        // The game keeps engines off until the fight starts and after it ends, so nothing below
        // runs while players are waiting.
        if (!enginesOn)
        {
            return;
        }

        bool steerd = false;
        bool forward = false;

        //Check if a tank has escaped its bounds
        GARTANEX_Server.CheckAndFixGameObjectOutsideOfAllowedBox(game.gameObject, gameObject);

        ready2Fire += Time.fixedDeltaTime / TankPhysics.ReloadTime;

        if (!playedReloadSound)
        {
            if (ready2Fire > 1f)
            {
                TwoPlayerFunGlobal.PlayClip(ReloadSound, transform.position, 1f);
                playedReloadSound = true;
            }
        }

        // The tank's forward is its local +y; speedincr is 180 times the step along it, for
        // example 3.6 units/s per step at 0.02.
        Vector3 DirV = transform.rotation * new Vector3(0.0f, 1.0f, 0.0f);
        Microsoft.Xna.Framework.FVector2 dir = FSHelper.Vector3ToFVector2(DirV);
        Microsoft.Xna.Framework.FVector2 speedincr = dir * 180f * Time.fixedDeltaTime;
        float maxspeed = MaxTankSpeed;

        Microsoft.Xna.Framework.FVector2 speed = GetComponent<FSBodyComponent>().body.LinearVelocity;

        //How fast we are going on the direction we are going
        //dot computes the dot product. if a.dot(b) = 0 it means they are perpendicular
        float forwardSpeed = Microsoft.Xna.Framework.FVector2.Dot(speed, dir);

        // Firing needs a fire click, a full reload and a running game; holding fire during a
        // reload does nothing.
        if (ControllerInput.GetClickedFire() && ready2Fire >= 1.0f && game.IsGameRunning())
        {
            ///Create the rigidbody of the shell
            GameObject shell = Instantiate(Shell, ShellStart.position, Quaternion.identity);
            shell.transform.parent = game.transform;
            shell.transform.position = ShellStart.position;

            TankShell tankShell = shell.GetComponent<TankShell>();
            tankShell.Owner = this;
            playedReloadSound = false;

            // The shell starts with local +y times game.ShellSpeed, for example 50 units/s with
            // the default.
            tankShell.SetInitSpeed(((UnityEngine.Vector2)(transform.rotation * new UnityEngine.Vector3(0f,1f,0f))) * game.ShellSpeed);
            game.InstantiateEffect(transform.position, FireSound, 0.5f, 0f);

            ready2Fire = 0f;

            ControllerInput.SetReloadTime(ReloadTime);
        }

        float steericrement = 20f * Time.fixedDeltaTime;
        float maxanglespeed = 2.8f; //Radians per second

        bool steerLeft = false;
        bool steerRight = false;

        // Local input reads the touch flags, and player 0 can also use the arrow keys; other input
        // steers toward the control's target angle.
        if (ControllerInput.IsLocal())
        {
            if (PlayerID == 0)
            {
                //Keyboard controls
                steerLeft = ControllerInput.leftTouched | Input.GetKey(KeyCode.LeftArrow);
                steerRight = ControllerInput.rightTouched | Input.GetKey(KeyCode.RightArrow);
            }
            else
            {
                steerLeft = ControllerInput.leftTouched;
                steerRight = ControllerInput.rightTouched;
            }
        }
        else
        {
            //Get the angle we desire
            float angle = ControllerInput.GetDirectionControlAngle();

            float angle_my = transform.rotation.eulerAngles.z;

            //Get the substraction
            float angle_diff = angle - angle_my;

            ///Normalize that angle
            if (angle_diff > 180f)
            {
                // The difference is wrapped into about -180..180 degrees; for example a target of
                // 10 and a heading of 350 gives -340, wrapped to +20, so the tank steers left
                // (positive angular velocity).
                angle_diff -= 360f;
            }

            if (angle_diff < -180f)
            {
                angle_diff += 360f;
            }

            // This is the turn rate that would close the gap in one step. Below 5.6 rad/s the cap
            // drops to 20% of it, slowing the turn near the target; for example 2 degrees at 0.02
            // gives 1.745, so the cap becomes 0.349.
            float angle_diff_rad = Mathf.Abs(angle_diff) * Mathf.Deg2Rad / Time.fixedDeltaTime;

            if (angle_diff_rad < maxanglespeed * 2f)
            {
                maxanglespeed = angle_diff_rad * 0.2f;
            }

            // A 0.5 degree dead zone keeps the tank from jittering around the target angle.
            if (angle_diff > 0.5f)
            {
                steerLeft = true;
            }
            else if (angle_diff < -0.5f)
            {
                steerRight = true;
            }
        }

        if (steerLeft)
        {
            // Each steering step adds 20 times the step to angular velocity, 0.4 rad/s at 0.02,
            // clamped to maxanglespeed.
            GetComponent<FSBodyComponent>().body.AngularVelocity += steericrement;

            if (GetComponent<FSBodyComponent>().body.AngularVelocity > maxanglespeed)
            {
                GetComponent<FSBodyComponent>().body.AngularVelocity = maxanglespeed;
            }

            steerd = true;
        }

        if (steerRight)
        {
            GetComponent<FSBodyComponent>().body.AngularVelocity -= steericrement;

            if (GetComponent<FSBodyComponent>().body.AngularVelocity < -maxanglespeed)
            {
                GetComponent<FSBodyComponent>().body.AngularVelocity = -maxanglespeed;
            }

            steerd = true;
        }


        // Forward and back only accelerate while not steering, so a tank turns in place.
        if (!steerd)
        {
            if (ControllerInput.forwardTouched)
            {
                forward = true;

                if (forwardSpeed < maxspeed)
                {
                    GetComponent<FSBodyComponent>().body.LinearVelocity += speedincr;
                }
            }

            if (ControllerInput.backTouched)
            {
                forward = true;

                // Reverse is capped at 0.92 of MaxTankSpeed, 15.64 with the default 17.
                if (forwardSpeed > -maxspeed * 0.92f)
                {
                    GetComponent<FSBodyComponent>().body.LinearVelocity -= speedincr;
                }
            }
        }

        if (laststeered)
        {
            if (!steerd)
            {
                GetComponent<FSBodyComponent>().body.AngularVelocity = 0f;
            }
        }

        laststeered = steerd;

        // Rotating speedincr by 90 degrees gives the unit vector across the tank's heading.
        Microsoft.Xna.Framework.FVector2 perpendicularspeedincr = new Microsoft.Xna.Framework.FVector2(-speedincr.Y, speedincr.X);
        perpendicularspeedincr.Normalize();

        // Reduce friction absolute value speed
        speed = GetComponent<FSBodyComponent>().body.LinearVelocity;
        float comp = Microsoft.Xna.Framework.FVector2.Dot(speed, perpendicularspeedincr);
        // Removes 10 times the step of the sideways velocity each step, 20% at 0.02, so the tank
        // grips instead of drifting.
        speed -= comp * perpendicularspeedincr * 10f * Time.fixedDeltaTime;
        GetComponent<FSBodyComponent>().body.LinearVelocity = speed;

        //Update speed visuals
        if (enginesOn)
        {
            float speedVisual = GetComponent<FSBodyComponent>().body.LinearVelocity.Length();
            if (steerd)
            {
                speedVisual += 10f;
            }

            if (speedVisual > MaxTankSpeed * 0.9f)
            {
                speedVisual = MaxTankSpeed * 0.9f;
            }

            // For example, driving forward at full capped speed (15.3) without steering gives a
            // pitch of 0.5 + 0.153 + 0.5 = 1.153.
            float targetEnginePitch = 0.5f + (speedVisual * 0.01f) + (forward ? 0.5f : 0f) + (steerd ? 0.2f : 0f);
            float targetEngineVol = (forward ? 1f : 0.5f) * ((speedVisual * 0.025f) + 0.5f);

            // Each step moves 10% of the way toward the target, so sound changes ease in rather
            // than jump.
            enginePitch = (0.1f * targetEnginePitch) + (0.9f * enginePitch);
            engineVolume = (0.1f * targetEngineVol) + (0.9f * engineVolume);
        }
    }

    private void TankReEnteredGame()
    {
        ready2Fire = 0.0f;
    }

    private void Update()
    {
        if (Network.isServer)
        {
            return;
        }

        if (DirectionArrow.gameObject.activeSelf && ControllerInput != null)
        {
            //Get the angle we desire
            float angle = ControllerInput.GetDirectionControlAngle();

            // The arrow shows the control's target angle, not the tank's actual heading.
            DirectionArrow.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }

        if (TwoPlayerFunSettings.GetSoundOn())
        {
            gameObject.GetComponent<AudioSource>().pitch = enginePitch;
            // Volume is clamped to 0..1 before the global multiplier is applied.
            gameObject.GetComponent<AudioSource>().volume = Mathf.Clamp01(engineVolume) * TwoPlayerFunSettings.GetVolumeMultiplier();
        }
    }
}
