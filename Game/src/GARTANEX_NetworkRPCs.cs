/*
 * Holds the connection-level RPC handlers; of these, only CreateGameReceiver acts, building the
 * client's view of a game the server announced.
 */
using UnityEngine;

public class GARTANEX_NetworkRPCs : MonoBehaviour
{
    #region Watching Client RPCs
    [RPC]
    void Client_WatchingClientLogin(string roomuuid,  NetworkMessageInfo info)
    {


    }
    #endregion




    [RPC]
    void Client_Login(string uuid, NetworkMessageInfo info)
    {


    }


    #region Playing Client RPCs
    [RPC]
    void CouldNotStartGame(NetworkMessageInfo info)
    {
        MonoBehaviour.print("Could not start game Not yet implemented!");
    }



    [RPC]
    void CreateGameReceiver(string gamename, int totalplayers, int mapid, NetworkViewID recvnvid, bool reliable, float gamerotation, NetworkMessageInfo info)
    {
        if (Network.isServer) return;
        // Accepts the call only from the first connection, as the handlers in GARTANEX_GameRPCS
        // do.
        if (info.sender != Network.connections[0]) return;
        Singleton<GARTANEX_Client>.Instance.SetGameCreated();
        // The game type arrives as a string and is mapped back to the enum; CreateClientGame
        // prints and ignores a type it doesn't support.
        TwoPlayerFunGlobal.GameType gametype = TwoPlayerFunGlobal.String2GameType(gamename);
        Singleton<GARTANEX_GameCreator>.Instance.CreateClientGame(gametype, totalplayers, mapid, gamerotation, recvnvid,reliable);
    }
    #endregion
}
