/*
 * Runs a local soccer match on one shared screen. LocalStart spawns the ball, then one touch
 * control and one player per seat, and ties each player to a goal and a team before recording
 * transforms for replay. While play is live, FixedUpdate passes a ball-to-goal distance to the
 * sound control, advances play time and checks the limits. When a goal reports the ball inside,
 * FixedUpdate credits the opposite goal and starts the after-goal sequence: score text, a
 * half-second delay, then a replay. Update enters a waiting state once the replay runs, and
 * SetPlayModeIfReady resets positions and resumes recording. The flags gameFinished,
 * WaitingForStart and JustScored, together with the replay state, decide whether play is live.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

public class SoccerGame : MonoBehaviour
{
    /// <summary>
    /// Time limit in seconds, compared with playTime; zero or below disables both the time check
    /// and the countdown text.
    /// </summary>
    public float TimeLimit;
    /// <summary>
    /// Selects the small ball prefab instead of the normal one when the ball is spawned.
    /// </summary>
    public bool StickyBallMode = true;
    /// <summary>
    /// The game ends once any team's goal holds this many points; zero or below disables the check.
    /// </summary>
    public int PointsLimit = 1;

    /// <summary>
    /// Ordered by GoalID, so index 0 holds the goal with ID 0 and index 1 the goal with ID 1; code
    /// elsewhere uses these indices as team indices.
    /// </summary>
    private List<SoccerGoal> Goals;

    public GameObject ControlPrefab;
    public GameObject SoccerPlayerPrefab;
    private Soccer_OutputSync output;

    SoccerBall ball;

    List<SoccerPlayer> players;

    /// <summary>
    /// Indexed by team ID and filled by AddPlayerToTeam.
    /// </summary>
    List<List<SoccerPlayer>> teams;

    public TwoPlayerFunSettings.PlayerFunMode PlayerMode;

    /// <summary>
    /// Only advanced in FixedUpdate while play is live, so waiting and replays do not use up the
    /// time limit.
    /// </summary>
    float playTime = 0f;

    /// <summary>
    /// True before each kickoff; cleared in SetPlayModeIfReady, and WaitingForStartTime counts how
    /// long the wait has lasted.
    /// </summary>
    bool WaitingForStart = false;
    float WaitingForStartTime = 0f;

    /// <summary>
    /// Set on a goal and cleared only at the next kickoff; it stops GetIsPlaying, so a ball still
    /// flagged inside the goal is not scored again on every fixed step.
    /// </summary>
    bool JustScored = false;
    string JustScoredText = "";

    bool gameFinished = false;

    ReplayScript replayScript;

    bool isLocalGame = false;

    A42GameResultHelper gameResult;

    public float SoundBallGoalDistance = 1;

    void Awake()
    {
      
    }

    public SoccerBall GetBall()
    {
        return ball;
    }

    /// <summary>
    /// Must run before play: every other method expects players, Goals, ball and replayScript to
    /// exist.
    /// </summary>
    public void LocalStart()
    {
        isLocalGame = true;
        replayScript = gameObject.AddComponent<ReplayScript>();
        // The first kickoff goes through the same waiting path as a kickoff after a goal.
        WaitingForStart = true;
        WaitingForStartTime = 0f;
        bool isHorizontal = true;
        players = new List<SoccerPlayer>();

        Goals = new List<SoccerGoal>();
        // Each pass takes the first child goal whose ID matches; if an ID is missing, that slot is
        // absent and later indexing shifts.
        var childgoals = transform.GetComponentsInChildren<SoccerGoal>();
        //sort goals Red,Blue
        for (int i = 0; i < 2; i++)
        {
            foreach (var goal in childgoals)
            {
                if (goal.GoalID == i)
                {
                    Goals.Add(goal);
                    break;
                }
            }
        }
        


        GameObject ballprefab = StickyBallMode ?
            GARTANEX_GameCreator.Instance.SoccerGamePrefab_BallSmall : GARTANEX_GameCreator.Instance.SoccerGamePrefab_Ball;

        ball = Object.Instantiate(ballprefab).GetComponent<SoccerBall>();
        ball.transform.parent = transform;
        // The ball starts at the game object's origin.
        ball.transform.localPosition = Vector3.zero;
        ball.Game = this;

        gameResult = new A42GameResultHelper(null, null);

        // Teams mode creates four players; team is i % 2 and the slot within the team is i / 2.
        if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i == 3 && (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Three))
                {
                    //dont make 4th player only 3
                    break;
                }
                var newcontrol = Instantiate(ControlPrefab);
                var fieldcontrol = newcontrol.GetComponent<TouchField>();

                if(isHorizontal)
                {
                    // Integer division keeps the viewport at 0 or 1: i=0 gives (0,1), i=1 gives
                    // (0,0), i=2 gives (1,1) and i=3 gives (1,0), so team 0 sits in the top
                    // corners rotated 180 and team 1 in the bottom corners rotated 360.
                    fieldcontrol.ControlRotation = 180 + 180* (i %2);
                    fieldcontrol.ViewportPos = new Vector2(i / 2, 1 - (i % 2));
                } else
                {
                    fieldcontrol.ControlRotation = 180 * (i % 2);
                    if(i/2 == 0)
                    {
                        fieldcontrol.ViewportPos = new Vector2(0.5f, i % 2);
                    }else
                    {
                        fieldcontrol.ViewportPos = new Vector2(i % 2, 0.5f);
                    }
                }
                    
                
                // The control is given the ball's model transform.
                fieldcontrol.GameBall = ball.SoccerBallModel.transform;

                SoccerPlayer player = Object.Instantiate(SoccerPlayerPrefab).GetComponent<SoccerPlayer>();
                player.transform.parent = transform;
                player.Game = this;

                player.Controller = Soccer_InputSync.Create(
                    NetworkViewID.unassigned,
                    true,
                    fieldcontrol,
                    null
                    );

                if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams)
                {
                    // Teammates share a fill color, so the outline tells them apart: white for
                    // slot 0 and black for slot 1. For example, i=3 is team 1, slot 1, black
                    // outline, goal Goals[1].
                    Color outlinecolor = ((i/2)==0)? Color.white : Color.black;
                    Color fillcolor = TwoPlayerFunSettings.GetPlayerColor(i % 2);
                    player.OutlineColor = outlinecolor;
                    player.Goal = Goals[i % 2];
                    player.FillColor = fillcolor;
                    player.TeamID = i % 2;
                    player.TeamPlayerID = i / 2;
                    AddPlayerToTeam(player, i % 2);

                    fieldcontrol.OutlineColor = player.OutlineColor;
                    fieldcontrol.FillColor = player.FillColor;
                }
                else
                {
                    Color fillcolor = TwoPlayerFunSettings.GetPlayerColor(i);
                    player.Goal = Goals[i];
                    player.OutlineColor = fillcolor;
                    AddPlayerToTeam(player, i);
                    player.FillColor = fillcolor;
                    fieldcontrol.OutlineColor = fillcolor;
                    fieldcontrol.FillColor = fillcolor;
                }

                // PlayerID equals the player's index in players.
                player.PlayerID = players.Count;

                players.Add(player);

                // Called for every player, so in Teams mode each team ID is passed twice.
                gameResult.AddOrSetTeam(player.TeamID, TwoPlayerFunSettings.GetPlayerColor(player.TeamID));
                gameResult.AddOrSetClient(TwoPlayerFunSettings.GetTeamName(player.TeamID), "" + player.TeamID, player.TeamID);
            }
        }
        else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.One)
        {
            // One-player-per-side mode: two players, each its own team, with index i used for
            // color, goal and team.
            for (int i = 0; i < 2; i++)
            {
                var newcontrol = Instantiate(ControlPrefab);
                var fieldcontrol = newcontrol.GetComponent<TouchField>();
                var fillcolor = TwoPlayerFunSettings.GetPlayerColor(i);

                fieldcontrol.GameBall = ball.SoccerBallModel.transform;
                fieldcontrol.OutlineColor = fillcolor;
                // Controls sit at the left (0, 0.5) and right (1, 0.5) screen edges.
                fieldcontrol.ViewportPos = new Vector2(i, 0.5f);

                fieldcontrol.FillColor = fieldcontrol.OutlineColor;
               

                var player = Object.Instantiate(SoccerPlayerPrefab).GetComponent<SoccerPlayer>();
                player.transform.parent = transform;
                player.Controller = Soccer_InputSync.Create(
                    NetworkViewID.unassigned,
                    true,
                    fieldcontrol,
                    null
                    );

                player.FillColor = fieldcontrol.OutlineColor;
                player.TeamID = i%2;
                player.TeamPlayerID = 0;

                Color outlinecolor = fillcolor;
                // The outline is the fill color at half transparency.
                outlinecolor.a = 0.5f;
                player.OutlineColor = outlinecolor;
                player.PlayerID = players.Count;
                player.Game = this;
                player.Goal = Goals[i];
                // Rotations are -90 for the left control and 90 for the right one.
                fieldcontrol.ControlRotation = -90 + 180 * (i);

                players.Add(player);
                AddPlayerToTeam(player,i);


                gameResult.AddOrSetTeam(player.TeamID, TwoPlayerFunSettings.GetPlayerColor(i));
                gameResult.AddOrSetClient(TwoPlayerFunSettings.GetTeamName(player.TeamID), "" + player.TeamID, player.TeamID);
            }
        }
        
        ColorGoals();
        // Only transforms are moved here; the physics bodies are reset at kickoff, when
        // SetPlayModeIfReady calls ResetPositions(false).
        ResetPositions(true);
        // The ball and every player are registered for recording before recording starts.
        replayScript.AddTransform(ball.transform, true);
        foreach(var p in players)
        {
            replayScript.AddTransform(p.transform,true);
        }
        replayScript.StartRecord();
    }

    /// <summary>
    /// Colors each goal by its GoalID team color, using 0.8 alpha for the goal mesh and 0.5 for its
    /// lines; RefreshMesh is called so the new colors are shown.
    /// </summary>
    private void ColorGoals()
    {
        foreach(var goal in Goals)
        {
            Color gc = TwoPlayerFunSettings.GetTeamColor(goal.GoalID);
            gc.a = 0.8f;
            goal.GoalMesh.fillColor1 = gc;
            goal.GoalMesh.RefreshMesh();

            gc.a = 0.5f;
            foreach (var line in goal.ColoredLines)
            {
                line.outlineColor1 = gc;
                line.RefreshMesh();
            }
        }
    }

   

    public bool IsFinished()
    {
        return gameFinished;
    }
    
    /// <summary>
    /// Off the server, the effect is looked up by ID and created at pos with the given volume
    /// scale, pitch and lifetime.
    /// </summary>
    public void InstantiateEffect(Vector3 pos, Object effect, float scalevolume, float pitch, float ttl)
    {
        if (Network.isServer)
        {

        }
        else
        {
            GARTANEX_GameCreator.Instance.CreateEffect(GARTANEX_GameCreator.Instance.GetEffectID(effect), pos, scalevolume, pitch, ttl);
        }
    }

    /// <summary>
    /// Grows the team list with empty teams until teamid is a valid index; for example, teamid 1 on
    /// an empty list adds two lists. teamid must be non-negative.
    /// </summary>
    public void AddPlayerToTeam(SoccerPlayer sp, int teamid)
    {
        if(teams == null)
        {
            teams = new List<List<SoccerPlayer>>();
        }
        while(teamid >= teams.Count)
        {
            teams.Add(new List<SoccerPlayer>());
        }
        teams[teamid].Add(sp);
    }

   

    /// <summary>
    /// The top text stays empty until some goal has nonzero points, then lists each side's name and
    /// points; the result is pushed to every controller.
    /// </summary>
    public void UpdateScoreText()
    {
        string textTop = string.Empty;

        bool hasScore = false;
        foreach (var goal in Goals)
        {
            if(goal.Points != 0)
            {
                hasScore = true;
                break;
            }
        }

        if (hasScore)
        {
            // Produces "name0 points0   name1 points1", with points read from Goals by index.
            if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams || PlayerMode == TwoPlayerFunSettings.PlayerFunMode.One)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (i>0)
                    {
                        textTop += "   ";
                    }
                    string pname = TwoPlayerFunSettings.GetPlayerName(i);
                    textTop += pname + " " + Goals[i].Points;
                }
            }
            else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Three)
            {
                // Three-player order puts player 1 first, then 0, then 2, with points read from
                // each player's own goal.
                int[] swapuiplayers = new int[3] { 1, 0, 2 };
                for (int i = 0; i < 3; i++)
                {
                    if (i != 0)
                    {
                        textTop += "   ";
                    }
                    textTop += TwoPlayerFunSettings.GetPlayerName(swapuiplayers[i]) + " " + players[swapuiplayers[i]].Goal.Points;
                }
            }
            else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Four)
            {
                // Builds two rows: a wide gap precedes the 2nd and 4th entries and a newline
                // precedes the 3rd, giving "P1 x   P3 y" over "P0 z   P2 w".
                int[] swapuiplayers = new int[4] { 1, 3, 0, 2 };
                for (int i = 0; i < 4; i++)
                {
                    if (i % 2 == 1)
                    {
                        textTop += "         ";
                    }

                    if (i == 2)
                    {
                        textTop += "\n";
                    }
                    textTop += TwoPlayerFunSettings.GetPlayerName(swapuiplayers[i]) + " " + players[swapuiplayers[i]].Goal.Points;
                }


            }
        }

        foreach (var p in players)
        {
            if(p.Controller != null)
                p.Controller.Server_SetText(TouchField.TextPosition.Top,textTop, true);
        }
    }

    
    /// <summary>
    /// Updates the score before the finish check so the final score is shown, shows the scorer text
    /// only if the game goes on, and starts the replay after 0.5 s.
    /// </summary>
    IEnumerator AfterGoalCoroutine()
    {
        UpdateScoreText();

        CheckGameFinished();
        if (!gameFinished)
        {
            SetCentralText(JustScoredText, true, false);
        }
        yield return new WaitForSeconds(.5f);
        
        DoReplay();
    }

    /// <summary>
    /// Raises JustScored, which halts scoring in FixedUpdate, and switches the ball to after-goal
    /// friction before the coroutine runs.
    /// </summary>
    void AfterGoalAction()
    {
        PlayGoalSound();
        JustScored = true;
        ball.SetAfterGoalFriction();
        StartCoroutine(AfterGoalCoroutine());
    }


    public bool IsLocalGame()
    {
        return isLocalGame;
    }

    /// <summary>
    /// Central text is only shown in a local game.
    /// </summary>
    public void SetCentralText(string text, bool show, bool blink, float sizemul = 1f)
    {
        if (IsLocalGame())
        {
            Singleton<CentralText>.Instance.SetText(text, show, blink, sizemul);
        }
    }

    void DoReplay()
    {
        replayScript.StartReplay();
    }

    /// <summary>
    /// With onlytransforms false, the Farseer bodies are also moved, their velocities are zeroed
    /// and the ball gets gameplay friction back; with true, only transforms move.
    /// </summary>
    void ResetPositions(bool onlytransforms)
    {
        UpdateScoreText();
        ball.transform.localPosition = Vector3.zero;
        ball.SetBallOwner(null);
        if(!onlytransforms)
        {
            var ballbody = ball.GetComponent<FSBodyComponent>().body;
            // The ball body goes to the game's world position, which matches the ball transform's
            // local zero under its parent.
            ballbody.Position = FSHelper.Vector3ToFVector2(transform.position);
            ballbody.AngularVelocity = 0;
            ballbody.LinearVelocity = new FVector2();
            ball.SetGameplayFriction();
        }

        if(PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams)
        {
            // Teams layout: team 0 at y=+42 and team 1 at y=-42. Slots are spread 20 apart around
            // x=0, so with 2 per team x is -10 for slot 0 and 10 for slot 1, and the result is
            // rotated and offset by the game transform.
            int playersPerTeam = players.Count / 2;

            for (int i = 0; i < players.Count; i++)
            {
                float goalDistance = 42f;
                float playerDistanceSidewards = 20f;

                Vector3 playerpos = new Vector3();
                playerpos.y = goalDistance - 2 * players[i].TeamID * goalDistance;
                playerpos.x = (-((float)playersPerTeam - 1f) * playerDistanceSidewards * 0.5f) + players[i].TeamPlayerID * playerDistanceSidewards;

                playerpos = transform.rotation * playerpos + transform.position;

                players[i].transform.position = playerpos;
                // Turns the figure from the -x axis toward the direction from playerpos to the
                // origin.
                players[i].figureRotZ = Quaternion.FromToRotation(new Vector3(-1, 0, 0), -playerpos);

                if (!onlytransforms)
                {
                    var playerbody = players[i].GetComponent<FSBodyComponent>().body;
                    playerbody.Position = FSHelper.Vector3ToFVector2(playerpos);
                    playerbody.AngularVelocity = 0;
                    playerbody.LinearVelocity = new FVector2();
                }
            }
        }else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.One)
        {
            for (int i = 0; i < 2; i++)
            {
                float goalDistance = 42f;
                // One mode places player 0 at x=-42 and player 1 at x=+42 from the game position,
                // without rotation.
                Vector3 playerpos = new Vector3(i * goalDistance * 2 - goalDistance, 0);
                playerpos += transform.position;
                players[i].transform.position = playerpos;

                if (!onlytransforms)
                {
                    var playerbody = players[i].GetComponent<FSBodyComponent>().body;
                    playerbody.Position = FSHelper.Vector3ToFVector2(playerpos);
                    playerbody.AngularVelocity = 0;
                    playerbody.LinearVelocity = new FVector2();
                }
            }
        }else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Four)
        {
            for (int i = 0; i < 4; i++)
            {
                float goalDistance = 70f;
                // Four mode uses square corners 70 apart around the world origin: i=0 (-35,-35),
                // i=1 (-35,35), i=2 (35,-35), i=3 (35,35).
                Vector3 playerpos = new Vector3((i/2)*goalDistance - goalDistance*.5f, ((i%2)*goalDistance) - goalDistance * .5f);

                players[i].transform.position = playerpos;

                if (!onlytransforms)
                {
                    var playerbody = players[i].GetComponent<FSBodyComponent>().body;
                    playerbody.Position = FSHelper.Vector3ToFVector2(playerpos);
                    playerbody.AngularVelocity = 0;
                    playerbody.LinearVelocity = new FVector2();
                }
            }
        }else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Three)
        {
            for (int i = 0; i < 3; i++)
            {
                float dist = 60f;
                Vector3 playerpos = Vector3.zero;
                // Three mode uses a circle of radius 60 with 120 degrees between players: i=1 at
                // 90 degrees, (0,60); i=0 at -150 degrees, about (-52,-30); i=2 at -30 degrees,
                // about (52,-30).
                float sectorstart = .5f;

                if(i == 1)
                {
                    float rad = Mathf.PI * sectorstart;
                    playerpos.x = dist * Mathf.Cos(rad);
                    playerpos.y = dist * Mathf.Sin(rad);
                }else if(i == 0)
                {
                    float rad = Mathf.PI * (sectorstart - (4.0f/3f));
                    playerpos.x = dist * Mathf.Cos(rad);
                    playerpos.y = dist * Mathf.Sin(rad);
                }else if(i == 2)
                {
                    float rad = Mathf.PI * (sectorstart - (2.0f / 3f));
                    playerpos.x = dist * Mathf.Cos(rad);
                    playerpos.y = dist * Mathf.Sin(rad);
                }

                players[i].transform.position = playerpos;

                if (!onlytransforms)
                {
                    var playerbody = players[i].GetComponent<FSBodyComponent>().body;
                    playerbody.Position = FSHelper.Vector3ToFVector2(playerpos);
                    playerbody.AngularVelocity = 0;
                    playerbody.LinearVelocity = new FVector2();
                }
            }
        }
    }

    /// <summary>
    /// Ready means every player has a controller and each connected client is in Waiting_Others;
    /// after 8 seconds of waiting, play starts regardless.
    /// </summary>
    void SetPlayModeIfReady()
    {
        bool ready = true;
        foreach (var p in players)
        {
            if (p.Controller == null)
            {
                if (!IsLocalGame() && WaitingForStartTime > 8f)
                {
                }
                ready = false;
                break;
            }

            if (p.Controller.IsClientConnected())
            {
                if (p.Controller.GetMode() != TouchField.FieldMode.Waiting_Others)
                {
                    ready = false;
                    break;
                }
            }
        }

        if (ready || WaitingForStartTime > 8f)
        {
            foreach (var p in players)
            {
                if (p.Controller != null)
                {
                    p.Controller.SetMode(TouchField.FieldMode.Playing);
                }

                // Clears the goal flag that caused the pause, so the next live fixed step does not
                // score it again.
                p.Goal.SetBallInGoalFalse();
            }
            StartGameSound();
            WaitingForStart = false;
            SetCentralText(string.Empty, false, false);
            // Resets bodies as well as transforms, and only then clears JustScored, so play
            // resumes from the kickoff layout.
            ResetPositions(false);
            JustScored = false;
            replayScript.StartRecord();
        }
    }

    /// <summary>
    /// Runs once; a repeated call returns at the guard. Points from Goals[0] and Goals[1] become
    /// the results of teams 0 and 1.
    /// </summary>
    void SetGameFinished()
    {
        if (gameFinished)
            return; // avoid server + host doing stuff

        gameFinished = true;
        foreach (var p in players)
        {
            if (p.Controller != null)
            {
                p.Controller.Deactivate();
            }
        }
    
        int[] playersPoints = new int[] { Goals[0].Points, Goals[1].Points };
        for (int i = 0; i < teams.Count; i++)
        {
            gameResult.SetFinalTeamResult(i, "" + playersPoints[i] + " Goals", playersPoints[i]);
        }
        gameResult.SendFinishedClientResults();
        gameResult.SetupGameResultsWindows();
    }

    /// <summary>
    /// The time limit is checked before the points limit; each team's points are read from its
    /// first member's goal.
    /// </summary>
    public bool CheckGameFinished()
    {
        if (!gameFinished)
        {
            if (TimeLimit > 0f)
            {
                if(playTime >= TimeLimit)
                {
                    SetGameFinished();
                    return gameFinished;
                }
            }
            if(PointsLimit > 0)
            {
                foreach(var team in teams)
                {
                    if(team[0].Goal.Points >= PointsLimit)
                    {
                        SetGameFinished();
                        return gameFinished;
                    }
                }
            }  
        }
        return gameFinished;
    }

    void FixedUpdate()
    {
        bool isplaying = GetIsPlaying();
        if (!isplaying)
            return;

        // The sound input is the nearest goal-to-ball distance divided by the largest goal
        // distance from the world origin. For example, goals 50 from the origin and the ball 10
        // from the nearest goal give 0.2.
        float maxGoalDistance = 0;
        float minBallDistance = Mathf.Infinity;

        foreach(var g in Goals)
        {
            Vector3 gpos = g.transform.position;
            minBallDistance = Mathf.Min(Vector3.Distance(gpos, ball.transform.position), minBallDistance);
            maxGoalDistance = Mathf.Max(gpos.magnitude, maxGoalDistance);
        }
        SetMinBallGoalDistance(minBallDistance/ maxGoalDistance);

        playTime += Time.fixedDeltaTime;

        CheckGameFinished();

        // A ball inside Goals[i] scores for the other side: Goals[1 - i] gains the point and its
        // name appears in the text. Only Teams and One modes score here.
        if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Goals[i].IsBallInGoal())
                {
                    JustScoredText = "" +
                            TwoPlayerFunSettings.GetPlayerName(1 - i)
                            + " scores!";

                    Goals[1 - i].Points++;

                    AfterGoalAction();
                }
            }
        }
        else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.One)
        {
            for (int i = 0; i < 2; i++)
            {
                if (Goals[i].IsBallInGoal())
                {
                    JustScoredText = "" +
                            TwoPlayerFunSettings.GetPlayerName(1 - i)
                            + " scores!";

                    Goals[1 - i].Points++;

                    AfterGoalAction();
                }
            }
        }
    }

    public bool GetIsReplaying()
    {
        return replayScript.IsReplaying();
    }

    public bool GetIsPlaying()
    {
        // Play is live only when the game is not finished, not waiting, not replaying, not just
        // scored and the time scale is above zero.
        return !gameFinished && !WaitingForStart && !replayScript.IsReplaying() && Time.timeScale > 0 && !JustScored;
    }

    /// <summary>
    /// Negative time is clamped to zero and the value is formatted as minutes and seconds, so 75.4
    /// gives "1:15"; "m" is the minute field, so whole hours drop out.
    /// </summary>
    string GetTimeLeftString(float timeleft)
    {
        if (timeleft < 0)
        {
            timeleft = 0;
        }
        System.DateTime d = new System.DateTime(1, 1, 1, 0, 0, 0);
        d = d.AddSeconds(timeleft);

        return d.ToString("m:ss");
    }

    /// <summary>
    /// Reports the game name and the time since the level loaded when the game object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        TwoPlayerFunGlobal.TrackGameSetup("TabletSoccerGame", "None", Time.timeSinceLevelLoad);
    }

    void Update()
    {
        // The bottom text is rebuilt every frame. For example, TimeLimit 120, playTime 45 and
        // PointsLimit 3 give "1:15      Scorelimit 3".
        string timetext = string.Empty;
        
        if (TimeLimit > 0f)
        {
            float timeleft = TimeLimit - playTime;
            if (timeleft < 0)
            {
                timeleft = 0;
            }
            timetext = GetTimeLeftString(timeleft);

        }

        if(PointsLimit > 0)
        {
            timetext += "      Scorelimit " + PointsLimit;
        }

        foreach (var p in players)
        {
            if (p.Controller != null)
            {
                p.Controller.Server_SetText(TouchField.TextPosition.Bottom, timetext, true);
            }
        }

        if (!GetIsPlaying() && !gameFinished)
        {
            // Once a replay has run for more than 0.25 s, the game enters waiting and switches
            // every controller to Waiting_Continue; each later frame adds to the wait time and
            // tests readiness.
            if (replayScript.IsReplaying() && replayScript.GetReplayTime() > 0.25f)
            {
                if (!WaitingForStart)
                {
                    WaitingForStart = true;
                    WaitingForStartTime = 0f;

                    foreach (var p in players)
                    {
                        p.Controller.SetMode(TouchField.FieldMode.Waiting_Continue);
                    }
                }
            }

            if (WaitingForStart)
            {
                WaitingForStartTime += Time.deltaTime;
                SetPlayModeIfReady();
            }
        }

        // Continue loads the setup scene. Restart reloads the current level, except on a network
        // client, which goes to the setup scene.
        if (IsLocalGame())
        {
            var results = Singleton<GameResults>.Instance;
            if (results.ContinueButton.GetClicked())
            {
                Application.LoadLevel("OnlineGameSetup");
            }else if (results.RestartButton.GetClicked())
            {
                if (!Network.isClient)
                {
                    Application.LoadLevel(Application.loadedLevelName);
                }
                else
                {
                    Application.LoadLevel("OnlineGameSetup");
                }
            }
        }
    }

    void PlayGoalSound()
    {
        if (IsLocalGame())
        {
            Singleton<SoccerSoundControl>.Instance.Goal();
        }else if(output!= null)
        {
        }
    }

    void StartGameSound()
    {
        if (IsLocalGame())
        {
            Singleton<SoccerSoundControl>.Instance.StartGame();
        }
        else if (output != null)
        {
        }
    }

    /// <summary>
    /// Stores the distance ratio in the public field and, in a local game, passes it to the sound
    /// control.
    /// </summary>
    void SetMinBallGoalDistance(float d)
    {
        SoundBallGoalDistance = d;
        if (IsLocalGame())
        {
            Singleton<SoccerSoundControl>.Instance.SetMinBallGoalDistance(d);
        }
    }
}
