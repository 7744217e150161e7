/*
 * Receives server-sent RPCs that update the client's UI singletons (teams text, central text and
 * results screen) and signal when the client may leave. Every handler first drops the call unless
 * this instance is a client and the sender is the first connection, which on a client is the
 * server it joined.
 */
using UnityEngine;

public class GARTANEX_GameRPCS : MonoBehaviour
{
    [RPC]
    void RPC_SetTeamsTextVisibility(bool v, NetworkMessageInfo info)
    {
        if (!Network.isClient) return;
        if (info.sender != Network.connections[0])return;
        

        Singleton<TeamsText>.Instance.SetVisibility(v);
    }

    [RPC]
    void RPC_SetTeamsTextRotation(float rotation, bool flip, NetworkMessageInfo info)
    {
        if (!Network.isClient) return;
        if (info.sender != Network.connections[0]) return;
     


        Singleton<TeamsText>.Instance.BaseRotation = rotation;
        // BaseRotation is stored and is also applied at once as the z rotation.
        Singleton<TeamsText>.Instance.transform.eulerAngles = new Vector3(0, 0, rotation);
        Singleton<TeamsText>.Instance.Flip = flip;
    }

    [RPC]
    void RPC_SetTeamsTextText(int teamid, string names, Vector3 color, NetworkMessageInfo info)
    {
        if (!Network.isClient) return;
        if (info.sender != Network.connections[0]) return;

        Singleton<TeamsText>.Instance.SetTeam(teamid, names, NetworkUtils.ToColor(color));
    }

    [RPC]
    void Client_SetCentralText(string text, bool show, bool blink, bool showshadow, float sizemul, NetworkMessageInfo info)
    {
        if (Network.isServer) return;
        if (info.sender != Network.connections[0]) return;
        Singleton<CentralText>.Instance.ShowShadow(false,showshadow);
        Singleton<CentralText>.Instance.SetText(text, show, blink, sizemul);
    }


    [RPC]
    void Client_AllowToExit(NetworkMessageInfo info)
    {
        if (Network.isServer) return;
        if (info.sender != Network.connections[0]) return;
        Singleton<GARTANEX_Client>.Instance.AllowToExit();
    }

    [RPC]
    void Client_StartMoveResultsToFinalPosition(NetworkMessageInfo info)
    {

        if (Network.isServer) return;
        if (info.sender != Network.connections[0]) return;
        // Hides the restart button before the results slide to their final position, and also
        // allows exit, as Client_AllowToExit does.
        Singleton<GameResults>.Instance.RestartButton.gameObject.SetActive(false);
        Singleton<GameResults>.Instance.StartMoveToFinalPosition();
        Singleton<GARTANEX_Client>.Instance.AllowToExit();
    }

    [RPC]
    void RPC_SetScorePlaceText(int posid, string place, string name, string resulttext, string rankingtext, string disconnected, Vector3 color, NetworkMessageInfo info)
    {
        if (!Network.isClient) return;
        if (info.sender != Network.connections[0]) return;

        // The color travels as a Vector3 because legacy RPC parameters don't accept Color;
        // NetworkUtils.ToColor converts it back.
        Singleton<GameResults>.Instance.SetPlace(posid, place, name, resulttext, rankingtext, disconnected,NetworkUtils.ToColor(color));
    }
}
