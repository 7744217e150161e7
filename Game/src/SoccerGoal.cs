/*
 * Detects when the ball touches the goal. Start subscribes a handler on each child physics body,
 * and the handler sets a flag when the other fixture's body carries a SoccerBall. The flag stays
 * set until SetBallInGoalFalse clears it. SoccerGame reads GoalID for ordering and color, and
 * keeps the score in Points.
 */
using UnityEngine;
using System.Collections.Generic;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

public class SoccerGoal : MonoBehaviour
{
    public RageSpline GoalMesh;
    public List<RageSpline> ColoredLines;
    public int GoalID;
    public int Points;

    bool ballInGoal;

    public bool IsBallInGoal()
    {
        return ballInGoal;
    }

    void Start()
    {
        RegisterCollisionEvent();
    }

    public void SetBallInGoalFalse()
    {
        ballInGoal = false;
    }

    void RegisterCollisionEvent()
    {
        var cachedFSBodycomponents = gameObject.GetComponentsInChildren<FSBodyComponent>();
        foreach (FSBodyComponent fsBodyComponent in cachedFSBodycomponents)
        {
            fsBodyComponent.PhysicsBody.OnCollision += new OnCollisionEventHandler(OnCollisionEvent);
        }
    }

    void Update()
    {

    }

    bool OnCollisionEvent(FSFixture fixtureA, FSFixture fixtureB, Contact contact)
    {
        SoccerBall ball = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<SoccerBall>();
        if (ball != null)
        {
            ballInGoal = true;
        }
        // Returning false from a Farseer OnCollision handler cancels the contact, so nothing
        // collides physically with the goal body.
        return false;
    }
}
