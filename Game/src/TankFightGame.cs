using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main game class for the two tanks game
/// </summary>
public class TankFightGame : MonoBehaviour
{
    /// <summary>
    /// Tarjet score mode
    /// </summary>
    public enum ScoreMode
    {
        /// <summary>
        /// The round is won when the other one has been hit
        /// </summary>
        Survivor,
        /// <summary>
        /// Each hit gives a tank a point
        /// </summary>
        IndividualHits,
    }

    public bool RecflectShots;
    public bool FriendlyFire;
    public int PointLimit = 1;
    public int MaxGameTime = 180;

    /// <summary>
    /// Ends a round when only 1 player or team is alive (ignoring shells)
    /// </summary>
    public bool HasRounds = true;
    public float ShellSpeed = 50f;
    public float MaxShellSpeed = 150f;
    /// <summary>
    /// The shells on this game
    /// </summary>
    private HashSet<TankShell> currentShells = new HashSet<TankShell>();
    public TwoPlayerFunSettings.PlayerFunMode PlayerMode;

    /// <summary>
    /// Prefab for the controls of each tank
    /// </summary>
    public GameObject ControlPrefab;

    /// <summary>
    /// Prefab of the tank
    /// </summary>
    public GameObject TankPrefab;
    private TankFightGame.ScoreMode scoreMode;
    /// <summary>
    /// Available spawn points
    /// </summary>
    private List<TankStartPoint> startPoints;
    /// <summary>
    /// Controlled tanks on this sample
    /// </summary>
    private List<TankPhysics> tanks;
    /// <summary>
    /// For each team, the starting points availalbe to them
    /// </summary>
    private List<List<TankStartPoint>> teamStartPoints;
    /// <summary>
    /// Object needed to synchronize the outputs
    /// </summary>
    private TankFight_OutputSync output;

    private bool gameRunning;

    private float gameTimeLeft;
    private float PlayTime;
    private bool gameFinished;
    private float gameFinishedTime;

    private float waitingTime;

    /// <summary>
    /// Points made by each team
    /// </summary>
    private int[] teamPoints;

    private bool isLocalGame;

    ///Needed for the result pannels
    private A42GameResultHelper gameResult;

    /// <summary>
    /// Called by a shell to add him to the list of shells
    /// </summary>
    /// <param name="s">The shell</param>
    public void AddShell(TankShell s)
    {
        currentShells.Add(s);
    }

    /// <summary>
    /// Called by a shell to remove him from the list of shells
    /// </summary>
    /// <param name="s">The shell</param>
    public void RemoveShell(TankShell s)
    {
        currentShells.Remove(s);
    }

    /// <summary>
    /// Returns the current numbers of shells not from the specified major team
    /// </summary>
    /// <returns></returns>
    public int GetCurrentShellCountNotFromTeam(int teamid)
    {
        // Counts live shells whose owner is not on the given team. Null entries, ownerless shells
        // and shells older than 10 seconds are skipped, so an old shell never holds up a round.
        int count = 0;
        foreach (var shell in currentShells)
        {
            if (shell == null)
            {
                continue;
            }

            if (shell.GetLifeTime() > TankShell.MaxLifeTime)
            {
                continue;
            }

            if (shell.Owner == null)
            {
                continue;
            }

            // A team id of -1 matches no tank, so StartNextRound uses it to count every live owned
            // shell.
            if (shell.Owner.TeamID == teamid)
            {
                continue;
            }

            ++count;
        }
        return count;
    }

    /// <summary>
    /// Called by a tank to register as a possible spawn point for the tanks
    /// </summary>
    /// <param name="t">The TankStartPoint</param>
    public void AddStartPoint(TankStartPoint t)
    {
        if (startPoints == null)
        {
            startPoints = new List<TankStartPoint>();
        }

        startPoints.Add(t);
    }

    private void Awake()
    {
        gameFinished = false;
        gameRunning = false;
        PlayTime = 0f;
        //Indexing all posible spawn points of the level
        startPoints = new List<TankStartPoint>();
        // Start points placed under this object are collected and hidden here. Points added later
        // through AddStartPoint are appended to the same list.
        TankStartPoint[] foundStartPoints = transform.GetComponentsInChildren<TankStartPoint>();
        foreach (TankStartPoint p in foundStartPoints)
        {
            startPoints.Add(p);
            p.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Creates an effect
    /// </summary>
    /// <param name="pos">Position of the effect</param>
    /// <param name="effect">The effect object</param>
    /// <param name="scalevolume">The effect size</param>
    /// <param name="ttl">The time this effect lives</param>
    public void InstantiateEffect(Vector3 pos, Object effect, float scalevolume, float ttl)
    {
        float pitch = 1f;
        if (Network.isServer)
        {
        }
        else
        {
            Singleton<GARTANEX_GameCreator>.Instance.CreateEffect(Singleton<GARTANEX_GameCreator>.Instance.GetEffectID(effect), pos, scalevolume, pitch, ttl);
        }
    }

    private void OnDestroy()
    {
        string gameparameters = Application.loadedLevelName + " reflect:" + (RecflectShots ? 1 : 0);//The name of the scene, the reflect
        TwoPlayerFunGlobal.TrackGameSetup("TankFightGame", gameparameters,
            Time.timeSinceLevelLoad);
    }

    /// <summary>
    /// Assings spawn points on a per-team basis
    /// </summary>
    public void InitTeamStartPoints()
    {
        //Indexing the startpoints
        List<List<TankStartPoint>> indexStartPoints = new List<List<TankStartPoint>>();

        // StartPointGroup is used directly as a list index, so groups must be zero or more. A gap
        // in the numbering leaves an empty group, which still takes a turn in the deal below.
        int largestgroup = 0;
        foreach (TankStartPoint p in startPoints)
        {
            largestgroup = Mathf.Max(p.StartPointGroup, largestgroup);
        }

        for (int i = 0; i <= largestgroup; ++i)
        {
            indexStartPoints.Add(new List<TankStartPoint>());
        }

        foreach (TankStartPoint p in startPoints)
        {
            indexStartPoints[p.StartPointGroup].Add(p);
        }

        //Shuffle positions to another index
        teamStartPoints = new List<List<TankStartPoint>>();

        // teamPoints sets how many team lists exist, so LocalStart must create it before this
        // runs.
        for (int i = 0; i < teamPoints.Length; ++i)
        {
            teamStartPoints.Add(new List<TankStartPoint>());
        }

        int index = 0;

        // Whole groups are dealt to teams round robin in random order, so the points of one group
        // always go to the same team. With 5 groups and 2 teams, one team gets 3 groups and the
        // other gets 2.
        while (indexStartPoints.Count > 0)
        {
            int groupIndex = Random.Range(0, indexStartPoints.Count);
            List<TankStartPoint> group = indexStartPoints[groupIndex];
            indexStartPoints.Remove(group);

            teamStartPoints[index].AddRange(group);

            ++index;
            index %= teamStartPoints.Count;
        }
    }

    /// <summary>
    /// Initializes local game
    /// </summary>
    public void LocalStart()
    {
        isLocalGame = true;

        tanks = new List<TankPhysics>();

        int playercount = 0;

        // Any mode other than Two or Three gives four players, and that includes Teams.
        if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Two)
        {
            playercount = 2;
        }
        else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Three)
        {
            playercount = 3;
        }
        else
        {
            playercount = 4;
        }

        bool isTeamMode = PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams;

        if (isTeamMode)
        {
            // In team mode the four players are split over two score slots. Team id is the player
            // index modulo 2.
            teamPoints = new int[2];
        }
        else
        {
            teamPoints = new int[playercount];
        }

        if (isTeamMode)
        {
            scoreMode = ScoreMode.Survivor;
        }
        else
        {
            scoreMode = ScoreMode.IndividualHits;
        }

        if (isTeamMode)
        {
            // Team start points are only dealt in team mode. SetTeamStartPoint reads
            // teamStartPoints, so it depends on this call.
            InitTeamStartPoints();
        }

        gameResult = new A42GameResultHelper(null, null);

        for (int i = 0; i < playercount; ++i)
        {
            GameObject control = Instantiate(ControlPrefab);
            VehicleControls ct = control.GetComponent<VehicleControls>();
            TankFight_InputSync sync = TankFight_InputSync.Create(NetworkViewID.unassigned, false, ct, this);

            ColliderButton c = ct.GetComponent<ColliderButton>();

            // With two players each pad sits on its own side and is turned by plus or minus 90
            // degrees, so the collider's x and y extents are swapped to match.
            if (playercount == 2)
            {
                //Horizontal
                c.HorizontalAlign = (i == 0) ? ColliderButton.HorizontalAlignType.Left : ColliderButton.HorizontalAlignType.Right;
                c.VerticalAlign = (i == 1) ? ColliderButton.VerticalAlignType.Bottom : ColliderButton.VerticalAlignType.Top;
                //Each control has to rotate
                c.transform.rotation = Quaternion.EulerRotation(0, 0, -Mathf.PI / 2.0f + i * Mathf.PI);

                BoxCollider bc = c.GetComponent<BoxCollider>();
                bc.extents = new Vector3(bc.extents.y, bc.extents.x, bc.extents.z);
            }
            else
            {
                // With three or four players, index / 2 picks the left or right side and index % 2
                // picks the bottom or top. Top pads are turned 180 degrees. Player 0 is bottom
                // left and player 3 is top right.
                c.HorizontalAlign = (i / 2 == 0) ? ColliderButton.HorizontalAlignType.Left : ColliderButton.HorizontalAlignType.Right;
                c.VerticalAlign = (i % 2 == 0) ? ColliderButton.VerticalAlignType.Bottom : ColliderButton.VerticalAlignType.Top;

                if (i % 2 == 1)
                {
                    c.transform.rotation = Quaternion.EulerRotation(0, 0, Mathf.PI);
                }
            }

            TankPhysics t = Instantiate(TankPrefab).GetComponent<TankPhysics>();
            t.SetGame(this);

            //Modifying the controls of the tank
            t.ControllerInput = sync;

            if (!isTeamMode)
            {
                ct.InputColor = TwoPlayerFunSettings.GetPlayerColor(i);
                ct.SecondaryColor = Color.black;

                //Modifying the color of the tank
                t.MainBodyColor = ct.InputColor;
                t.TurretColor = Color.gray;
                ct.InfoText.GetComponent<Renderer>().material.color = t.MainBodyColor;

                t.PlayerID = i;
                t.TeamID = i;
            }
            else
            {
                int team = i % 2;
                ct.InputColor = TwoPlayerFunSettings.GetPlayerColor(team);
                // Both players of a team share the team colour. The first pair gets black input
                // accents and a dark turret, and the second pair gets white, so teammates can be
                // told apart.
                ct.SecondaryColor = ((i / 2 == 0) ? Color.black : Color.white);

                //Modifying the color of the tank
                t.MainBodyColor = ct.InputColor;
                t.TurretColor = (i / 2 == 0) ? new Color(0.35f, 0.35f, 0.35f) : Color.white;
                ct.InfoText.GetComponent<Renderer>().material.color = t.MainBodyColor;

                t.PlayerID = i;
                t.TeamID = team;
            }

            //Init the result display
            gameResult.AddOrSetTeam(t.TeamID, t.MainBodyColor, 0.0f);
            // Result rows are keyed by team id. In team mode both teammates write the same entry.
            gameResult.AddOrSetClient(TwoPlayerFunSettings.GetPlayerName(t.TeamID), string.Empty + t.TeamID, t.TeamID);

            ct.UpdateColors();//Updating color of controls

            tanks.Add(t);
            // Tanks stay inactive until their player touches Ready. FixedUpdate then places each
            // one at a start point.
            t.gameObject.SetActive(false);
            ct.SetMode(VehicleControls.Mode.WaitReady);
        }

        UpdateScoreText();

        //If we have 2 players, the central text should be rotated
        if (playercount == 2)
        {
            Singleton<CentralText>.Instance.transform.rotation = Quaternion.EulerAngles(0f, 0f, Mathf.PI / 2f);
        }

        SetCentralText("Touch Ready!", true, true);
    }

    private IEnumerator WaitAndSpawn(TankPhysics spawn)
    {
        yield return new WaitForSeconds(3f);

        // A respawn that is still waiting when the game ends is dropped, so no tank appears on the
        // results screen.
        if (gameFinished)
        {
            yield break;
        }

        SetMaxDistStartPoint(spawn);
    }

    /// <summary>
    /// Returns if the game has started
    /// </summary>
    /// <returns>True if the game has started, false otherwise</returns>
    public bool IsGameRunning()
    {
        return gameRunning;
    }

    private IEnumerator StartNextRound()
    {
        //Player who is still alive
        TankPhysics winner = null;
        //Reset starting positions
        InitTeamStartPoints();

        //Wait for shells to go
        bool shellsflying = GetCurrentShellCountNotFromTeam(-1) > 0;

        // The survivor is not announced until every owned shell has expired or been removed,
        // because a late shell can still kill the last tank.
        while (shellsflying)
        {
            yield return new WaitForSeconds(1f);
            shellsflying = GetCurrentShellCountNotFromTeam(-1) > 0;
        }

        foreach (TankPhysics t in tanks)
        {
            if (t.ControllerInput != null)
            {
                t.ControllerInput.SetMode(VehicleControls.Mode.WaitForNextRound);
            }

            // When several tanks are active, as with teammates, the last one in the list is named,
            // and only its team is shown in team mode.
            if (t.gameObject.activeSelf)
            {
                winner = t;
            }
        }

        string textString = string.Empty;

        /// Who won?
        if (winner == null)
        {
            //Nobody survived
            textString = "Nobody survived";
        }
        else
        {
            if (PlayerMode != TwoPlayerFunSettings.PlayerFunMode.Teams)
            {
                //Tank survived
                textString = TwoPlayerFunSettings.GetPlayerName(winner.PlayerID) + " survived!";
            }
            else
            {
                //Team survived
                textString = "Team " + TwoPlayerFunSettings.GetTeamName(winner.TeamID) + " survived!";
            }
        }

        SetCentralText(textString, true, false);
        yield return new WaitForSeconds(4f);

        SetCentralText("Touch Ready!", true, false);
        // The game stays not running after this. FixedUpdate restarts it once every player has
        // touched Ready again.
        SetEngines(false);

        ///Set all the tanks as non-controllable and non-playable
        foreach (TankPhysics t in tanks)
        {
            t.gameObject.SetActive(false);

            if (t.ControllerInput != null)
            {
                t.ControllerInput.SetMode(VehicleControls.Mode.WaitReady);
            }
        }
    }

    /// <summary>
    /// Sets the central text
    /// </summary>
    /// <param name="text"></param>
    /// <param name="show"></param>
    /// <param name="blink"></param>
    /// <param name="sizemul"></param>
    public void SetCentralText(string text, bool show, bool blink, float sizemul = 1.0f)
    {
        if (IsLocalGame())
        {
            Singleton<CentralText>.Instance.SetText(text, show, blink, sizemul);
        }
    }

    public bool IsLocalGame()
    {
        return isLocalGame;
    }

    /// <summary>
    /// Called by a shells when it hits a tank
    /// </summary>
    /// <param name="hit">The tank it has hit</param>
    /// <param name="shellowner">The owner of the shell</param>
    public void Hit(TankPhysics shellowner, TankPhysics hit)
    {
        // The tank explodes even after the game has ended, but score and round state are left
        // unchanged from then on.
        hit.DoExplode();

        if (gameFinished)
        {
            return;
        }

        if (HasRounds)
        {
            if (hit.ControllerInput != null)
            {
                hit.ControllerInput.SetMode(VehicleControls.Mode.WaitForNextRound);
            }
        }
        else
        {
            // Without rounds the hit tank respawns after 3 seconds at a start point away from
            // other tanks.
            StartCoroutine(WaitAndSpawn(hit));
        }

        /// We have a target, its each hit one point
        if (scoreMode == ScoreMode.IndividualHits)
        {
            // Hitting a teammate or yourself takes one point off the shooter's team, so the score
            // can go below zero.
            if (shellowner.TeamID == hit.TeamID)
            {
                //Self damage
                teamPoints[shellowner.TeamID]--;
            }
            else
            {
                //Enemy damage
                teamPoints[shellowner.TeamID]++;

                //Is close to win
                if (PointLimit > 0)
                {
                    int pointsLeft = PointLimit - teamPoints[shellowner.TeamID];

                    // The hint only shows when 1 to 3 points are missing. With PointLimit 10 and 8
                    // points it reads "needs 2 more".
                    if (pointsLeft <= 3 && pointsLeft > 0)
                    {
                        string typeOfPlayer;

                        if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams)
                        {
                            typeOfPlayer = "Team " + TwoPlayerFunSettings.GetTeamName(shellowner.TeamID);
                        }
                        else
                        {
                            typeOfPlayer = TwoPlayerFunSettings.GetPlayerName(shellowner.PlayerID);
                        }

                        string hurryUpString = string.Empty;

                        if (pointsLeft == 1)
                        {
                            hurryUpString = typeOfPlayer + " needs one more!";
                        }
                        else
                        {
                            hurryUpString = typeOfPlayer + " needs " + pointsLeft + " more";
                        }

                        Singleton<CentralText>.Instance.SetText(hurryUpString, true, false);
                        Singleton<CentralText>.Instance.SetAutoFadeOutTime(2f);
                    }
                }
            }

            UpdateScoreText();
        }
    }

    /// <summary>
    /// Sets the team start point for a given tank
    /// </summary>
    /// <param name="st">The tank to update its startpoints</param>
    private void SetTeamStartPoint(TankPhysics st)
    {
        List<TankStartPoint> available = teamStartPoints[st.TeamID];

        // The chosen point is removed so that teammates never share a spawn. If a team runs out of
        // points, Random.Range(0, 0) returns 0 and the indexing fails.
        TankStartPoint point = available[Random.Range(0, available.Count)];
        available.Remove(point);

        BoxCollider world = GetComponent<BoxCollider>();

        // The tank faces the arena centre. World position and BoxCollider centre are taken from
        // this game object, and a prefab forward of -Y is turned toward that direction.
        Vector3 direction = ((point.transform.position - transform.position) - world.center);
        direction.z = 0; direction.Normalize();

        Quaternion firstRotation = Quaternion.FromToRotation(new Vector3(0.0f, -1.0f, 0.0f), direction);

        StartCoroutine(st.SpawnTank(point, firstRotation));
    }

    /// <summary>
    /// Sets the startpoint that is the farest away from any tank
    /// </summary>
    /// <param name="st">Tank we are updating the start point</param>
    private void SetMaxDistStartPoint(TankPhysics st)
    {
        /// Maximize distance to non-active tanks
        TankStartPoint currentMaxPoint = startPoints[0];

        List<TankStartPoint> availablePoints = new List<TankStartPoint>();
        // Only points more than 30 units from every other active tank are candidates. If none
        // qualify, any start point is used.
        float minDistance = 30f;

        foreach (TankStartPoint p in startPoints)
        {
            // With no other active tank the distance stays at MaxValue, so every point is a
            // candidate.
            float minDistToTank = float.MaxValue;

            foreach (TankPhysics t in tanks)
            {
                if (t == st)
                {
                    continue;
                }

                if (!t.gameObject.activeSelf)
                {
                    continue;
                }

                float dist = (p.transform.position - t.transform.position).magnitude;

                if (minDistToTank > dist)
                {
                    minDistToTank = dist;
                }
            }

            if (minDistToTank > minDistance)
            {
                availablePoints.Add(p);
            }
        }

        if (availablePoints.Count > 0)
        {
            currentMaxPoint = availablePoints[Random.Range(0, availablePoints.Count)];
        }
        else
        {
            currentMaxPoint = startPoints[Random.Range(0, startPoints.Count)];
        }

        float angle = Random.value * 360f;
        Quaternion firstRotation = Quaternion.AngleAxis(angle, new Vector3(0f, 0f, 1f));

        StartCoroutine(st.SpawnTank(currentMaxPoint, firstRotation));
    }

    public float GetGameFinishedTime()
    {
        return gameFinishedTime;
    }

    private void FixedUpdate()
    {
        if (!gameRunning && !gameFinished)
        {
            ///Starts waiting for all the tanks

            bool notAllReady = false;

            if (!IsLocalGame())
            {
                // Only games that are not local build up waiting time. After 8 seconds, players
                // who have not touched Ready are forced into play.
                waitingTime += Time.deltaTime;
            }

            foreach (TankPhysics t in tanks)
            {
                // A tank with no input never lets the fight start, because notAllReady is set to true
                // while checking. The same happens for any tank not yet in Play mode.
                if (t.ControllerInput == null)
                {
                    notAllReady = true;
                }
                else
                {
                    if (t.ControllerInput.GetMode() == VehicleControls.Mode.WaitReady)
                    {
                        if (t.ControllerInput.GetClickedReady() || waitingTime > 8f)
                        {
                            t.ControllerInput.SetMode(VehicleControls.Mode.Play);

                            if (IsLocalGame() && PlayerMode != TwoPlayerFunSettings.PlayerFunMode.Teams)
                            {
                                SetMaxDistStartPoint(t);
                            }
                            else
                            {
                                SetTeamStartPoint(t);
                            }
                        }
                    }

                    if (t.ControllerInput.GetMode() != VehicleControls.Mode.Play)
                    {
                        notAllReady = true;
                    }
                }
            }

            if (!notAllReady)
            {
                // This runs once, when every tank has reached Play, and turns the wait for players
                // into the fight.
                gameRunning = true;
                StartCoroutine(StartFight());
            }
        }
        else
        {
            waitingTime = 0f;
        }

        if (gameFinished)
        {
            gameFinishedTime += Time.deltaTime;
        }

        if (gameRunning && !gameFinished)
        {
            ///Game is running

            if (MaxGameTime != 0)
            {
                // MaxGameTime 0 means no time limit. PlayTime only advances in games that are not
                // local, so a local game never hits the limit.
                float timeLeft = MaxGameTime - PlayTime;

                if (timeLeft <= 0)
                {
                    SetGameFinished();
                    return;
                }
            }

            if (PointLimit != 0)
            {
                foreach (TankPhysics t in tanks)
                {
                    if (teamPoints[t.TeamID] >= PointLimit)
                    {
                        SetGameFinished();
                        return;
                    }
                }
            }

            ///If only 1 tank is active, we stop the game
            if (HasRounds)
            {
                // This counts changes of team id along the tank list, not distinct teams. In team
                // mode the tanks go 0,1,0,1, so two live teammates who are not next to each other
                // count as 2.
                int lastTeamID = -1;
                int activecount = 0;

                foreach (TankPhysics t in tanks)
                {
                    if (t.gameObject.activeSelf)
                    {
                        if (lastTeamID != t.TeamID)
                        {
                            ++activecount;
                            lastTeamID = t.TeamID;
                        }
                    }
                }

                if (activecount <= 1)
                {
                    // The round waits while an enemy shell is still in flight, since it could
                    // still take out the last survivor.
                    if (GetCurrentShellCountNotFromTeam(lastTeamID) == 0)
                    {
                        if (activecount == 1)
                        {
                            if (scoreMode == ScoreMode.Survivor)
                            {
                                ///Scoring team survived
                                teamPoints[lastTeamID]++;
                                UpdateScoreText();

                                // In Survivor mode the game can end right here, before a next
                                // round starts.
                                if (PointLimit != 0 && teamPoints[lastTeamID] >= PointLimit)
                                {
                                    SetGameFinished();
                                    return;
                                }
                            }
                        }

                        gameRunning = false;
                        StartCoroutine(StartNextRound());
                        return;
                    }
                }
            }

            if (!gameFinished)
            {
                if (!IsLocalGame())
                {
                    PlayTime += Time.fixedDeltaTime;
                }
            }
        }
    }

    private void SetEngines(bool v)
    {
        foreach (TankPhysics t in tanks)
        {
            t.SetEngines(v);
        }
    }

    /// <summary>
    /// Closes the game and pop up the game result windows
    /// </summary>
    private void SetGameFinished()
    {
        if (gameFinished)
        {
            return;
        }

        gameFinished = true;
        // The return at the top keeps results from being sent twice when several end conditions
        // fire in the same step.
        SetEngines(false);

        for (int i = 0; i < teamPoints.Length; ++i)
        {
            // The label follows HasRounds while the scoring follows scoreMode. A local non-team
            // game with rounds scores hits but shows "Rounds Won".
            if (!HasRounds)
            {
                gameResult.SetFinalTeamResult(i, string.Empty + teamPoints[i] + " Points", teamPoints[i]);
            }
            else
            {
                gameResult.SetFinalTeamResult(i, string.Empty + teamPoints[i] + " Rounds Won", teamPoints[i]);
            }
        }

        gameResult.SendFinishedClientResults();
        gameResult.SetupGameResultsWindows();
    }

    private IEnumerator StartFight()
    {
        SetEngines(true);

        foreach (TankPhysics t in tanks)
        {
            if (t.ControllerInput != null)
            {
                t.ControllerInput.SetMode(VehicleControls.Mode.Play);
                t.ControllerInput.SetReloadTime(TankPhysics.ReloadTime);
            }
        }

        SetCentralText("GO", true, false, 2f);

        yield return new WaitForSeconds(1.2f);

        SetCentralText(string.Empty, false, false, 1f);

        UpdateScoreText();
    }

    private string GetTimeString(float timeleft)
    {
        if (timeleft < 0)
        {
            timeleft = 0f;
        }

        // Seconds are added to the minimum DateTime and formatted as m:ss, so 75 seconds shows as
        // 1:15. Minutes wrap after an hour.
        System.DateTime dt = new System.DateTime(0001, 1, 1, 0, 0, 0);
        dt = dt.AddSeconds(timeleft);
        return dt.ToString("m:ss");
    }

    public short GetGameTimeLeft()
    {
        // The result is clamped at zero and cast to short. Above 32767 seconds the value would
        // wrap.
        return (short)Mathf.Max(Mathf.RoundToInt(MaxGameTime - PlayTime), 0);
    }

    public bool HasGameStarted()
    {
        return gameRunning;
    }

    private void Update()
    {
        if (gameFinished)
        {
            if (!Network.isServer)
            {
                if (Singleton<GameResults>.Instance.RestartButton.GetClicked())
                {
                    Application.LoadLevel(Application.loadedLevelName);
                }
                else if (Singleton<GameResults>.Instance.ContinueButton.GetClicked())
                {
                    Application.LoadLevel("OnlineGameSetup");
                }
            }
        }
    }

    /// <summary>
    /// Updates the score text of tanks
    /// </summary>
    private void UpdateScoreText()
    {
        if (Network.isServer)
        {
            return;
        }

        for (int i = 0; i < tanks.Count; ++i)
        {
            // Every tank shows its team's total, so teammates show the same number.
            string teampointsString = string.Empty + teamPoints[tanks[i].TeamID];

            if (PointLimit != 0)
            {
                teampointsString += " of " + PointLimit;
            }

            if (tanks[i].ControllerInput != null)
            {
                tanks[i].ControllerInput.SetScoreText(teampointsString);
            }
        }
    }
}
