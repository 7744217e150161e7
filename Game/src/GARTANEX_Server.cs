using UnityEngine;

public class GARTANEX_Server : Singleton<GARTANEX_Server>
{

    public bool ReliableOutput;
    public bool ReliableInput;

    /// <summary>
    /// The zone name.
    /// Leave blank for server picks global free server.
    /// Empty or OFFLINE for single PC testing.
    /// </summary>
    public string ZoneName;

    /// <summary>
    /// The server port.
    /// Only for testing, if no ports are defined the regular port ranges will be scanned.
    /// </summary>
    public int ServerPort;

    /// <summary>
    /// How many rooms are allowed on this server?
    /// </summary>
    private int MaxRooms = 30;

    /// <summary>
    /// Penalty per opponent beaten; a negative value takes points away.
    /// </summary>
    public const float DisconnectPenaltyPoints = -1;//if a player should disconnect he will receive this many points for each person he had beaten(might be negative!)

    private const float GarbageCollectInterval = 30;//every x seconds old rooms and rooms with disconnected players will be deleted


    public const float DisconnectPlayersAfterGameFinished = 10;//Time to disconnect the players after finishing a game
    public const float DestroyGameAfterFinshed = 15;//Time delay till the gameobject and room is destroyed and reset

    public const float MaxGameLifeTime = 900; //if no game has been finished after this number of seconds, the room gets destroyed and players get kicked.
    public const float MaxWaitForGameStartTime = 30;//a game has for a maxmimum this time to launch itself

    #region helper Functions

    /// <summary>
    /// Allows 0.5% slack past the half extents before clamping, then clamps to the exact box edge.
    /// The collider is read in the game's local space.
    /// </summary>
    public static void CheckAndFixGameObjectOutsideOfAllowedBox(GameObject game, GameObject gameobject)
    {
        if (game == null) return;
        BoxCollider collider = game.GetComponent<BoxCollider>();
        Vector3 pos = game.transform.InverseTransformPoint(gameobject.transform.position) - collider.center;
        if (Mathf.Abs(pos.x) > collider.size.x * 0.505f || Mathf.Abs(pos.y) > collider.size.y * 0.505f)
        {

            MonoBehaviour.print("Object " + gameobject.name + " in " + game.name + " outside of allowed box:forcing to stop at max position " + pos.x + ":" + pos.y);
            pos.x = Mathf.Clamp(pos.x, -collider.size.x * 0.5f, collider.size.x * 0.5f);
            pos.y = Mathf.Clamp(pos.y, -collider.size.y * 0.5f, collider.size.y * 0.5f);
            pos += collider.center;
            pos = game.transform.TransformPoint(pos);
            // The physics body must be moved as well, otherwise the next simulation step puts the
            // transform back.
            FSBodyComponent fsbody = gameobject.GetComponent<FSBodyComponent>();
            if (fsbody != null)
            {
                fsbody.body.SetTransform(pos.Vector3ToFVector2(), fsbody.body.Rotation);
            }
            gameobject.transform.position = pos;
        }
    }
    #endregion


    void Start()
    {
        MonoBehaviour.print("Need A42Server define to start server!");
    }


}
