/*
 * Reports which cars touched the track during the current physics step. Start hooks the collision
 * callback of every FSBodyComponent under the track, and each callback adds the CarPhysics on
 * fixtureB's object to a set. FixedUpdate empties that set, and IsOnTrack checks membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Joints;

using UnityEngine;

public class TrackScript : MonoBehaviour
{
	private HashSet<CarPhysics> carsFound;
	
	void Start ()
	{
		carsFound = new HashSet<CarPhysics>();
		
		RegisterCollisionEvent();
	}
	
	void RegisterCollisionEvent()
	{
		var childs = gameObject.GetComponentsInChildren<FSBodyComponent>();
			
		foreach (var c in childs)
		{
			c.PhysicsBody.OnCollision += OnCollisionEvent;
		}
	}

	public bool IsOnTrack(CarPhysics c)
	{
		return carsFound.Contains(c);
	}
	
	bool OnCollisionEvent(FSFixture fixtureA, FSFixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		var c = fixtureB.Body.UserFSBodyComponent.gameObject.GetComponent<CarPhysics>();
		if (c != null)
		{
			carsFound.Add(c);
		}
		// Returning false tells Farseer to disable this contact, so touching the track is recorded
		// without the track pushing the car.
		return false;
	}
	
	public void FixedUpdate()
	{
		carsFound.Clear();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
