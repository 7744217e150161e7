/*
 * Builds the Tank Fight prefabs and puts them on the game creator. Explosion, sparks and sound
 * clips are made once, listed in EffectsAndSounds and shared by the shell and the tank. The shell
 * is built before the tank, which keeps a reference to it. Maps are static wall bodies with start
 * points, all built by TankMap.
 */
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using UnityEngine;

// Tank Fight prefabs of the local game scene: maps (allowed area 140 x 100, walls, start points in four groups),
// tank, shell, control pad and effects.
public static partial class LocalGameScene
{
	/// <summary>
	/// Four rectangles x0, y0, x1, y1 around the box: the first, x -80 to -70, y -60 to 60, is the
	/// left wall just outside x = -70.
	/// </summary>
	static readonly float[] TankOuter = { -80, -60, -70, 60, 70, -60, 80, 60, -70, 50, 70, 60, -70, -60, 70, -50 };
	/// <summary>
	/// Triplets x, y, group: eight start points, two for each group 0 to 3, such as (-58, 38) in
	/// group 0.
	/// </summary>
	static readonly float[] TankStarts = { -58, 38, 0, -58, -38, 0, 58, 38, 1, 58, -38, 1, -30, 0, 2, 0, 40, 2, 30, 0, 3, 0, -40, 3 };

	static void AddTankPrefabs(GARTANEX_GameCreator creator)
	{
		GameObject explosion = PlayerLoop.CreatePrefab("Explosion"), sparks = PlayerLoop.CreatePrefab("SpawnParticles");
		AudioClip spawn = Clip("TankSpawn"), fire = Clip("TankFire"), shellBoom = Clip("ShellExplosion");
		creator.EffectsAndSounds.AddRange(new Object[] { explosion, sparks, spawn, fire, shellBoom });
		creator.TankFightPrefab_Control = ControlPad("TankControl", true);
		// Must exist before the tank prefab, which copies it from creator.TankFightPrefab_Shell.
		creator.TankFightPrefab_Shell = PlayerLoop.CreatePrefab("TankShell", go =>
		{
			TankShell s = go.AddComponent<TankShell>();
			go.AddComponent<RageSpline>();
			go.AddComponent<FSBodyComponent>();
			go.AddComponent<FSShapeComponent>().CircleRadius = 1f;
			s.TankExplosion = Clip("TankExplosion");
			s.ShellExplosion = shellBoom;
			s.ExplosionPrefab = explosion;
		});
		creator.TankFightPrefab_Tank = PlayerLoop.CreatePrefab("Tank", go =>
		{
			TankPhysics t = go.AddComponent<TankPhysics>();
			t.TankBody = go.AddComponent<MeshRenderer>();
			go.AddComponent<AudioSource>().loop = true;
			go.AddComponent<FSBodyComponent>();
			// The tank's body is a 6 by 8 box around its centre.
			go.AddComponent<FSShapeComponent>().PolygonCoordinates = Box(-3f, -4f, 3f, 4f);
			t.TankTurret = SceneKit.Add<MeshRenderer>(go, "Turret");
			// The canon hangs under the turret, 3 units ahead, and the shell start is 6 units
			// ahead of the tank.
			t.TankCanon = SceneKit.Add<MeshRenderer>(t.TankTurret.gameObject, "Canon", 0f, 3f);
			t.ShellStart = SceneKit.Child(go, "ShellStart", 0f, 6f).transform;
			t.VisiblePoint = go.transform;
			t.DirectionArrow = SceneKit.Child(go, "DirectionArrow");
			t.DirectionArrow.SetActive(false);
			t.Shell = creator.TankFightPrefab_Shell;
			t.SpawnParticlesPrefab = sparks;
			t.ExplosionPrefab = explosion;
			t.SpawnSound = spawn;
			t.FireSound = fire;
			t.ReloadSound = Clip("TankReload");
		});
		GameObject arena = TankMap("Arena");
		// Arena is the same prefab at index 0 and at index 4.
		creator.TankFightGamePrefabs = new List<GameObject>
		{
			arena,
			TankMap("Bunkers", -31, 14, -19, 26, 19, 14, 31, 26, -31, -26, -19, -14, 19, -26, 31, -14),
			TankMap("Maze", -45, 12, -15, 20, 15, -20, 45, -12, -6, 12, 6, 30, -6, -30, 6, -12),
			TankMap("Islands", -10, -10, 10, 10, 39, 14, 51, 26, -51, -26, -39, -14),
			// GARTANEX_LocalGame.MapID starts at 4.
			arena
		};
	}

	static AudioClip Clip(string name)
	{
		return new AudioClip { name = name };
	}

	static Vector2[] Box(float x0, float y0, float x1, float y1)
	{
		return new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
	}

	// Outer walls around the allowed box plus the given obstacles (x0, y0, x1, y1 each), in one static body.
	static GameObject TankMap(string name, params float[] blocks)
	{
		return PlayerLoop.CreatePrefab("TankMap_" + name, go =>
		{
			go.AddComponent<BoxCollider>().size = new Vector3(140f, 100f, 10f);
			GameObject walls = SceneKit.Child(go, "Walls");
			walls.AddComponent<FSBodyComponent>().Type = BodyType.Static;
			// All walls, outer ones first, are shapes on one static Walls body: one
			// FSShapeComponent per four numbers.
			foreach (float[] r in new[] { TankOuter, blocks })
				for (int i = 0; i < r.Length; i += 4)
					SceneKit.Add<FSShapeComponent>(walls, "Wall").PolygonCoordinates = Box(r[i], r[i + 1], r[i + 2], r[i + 3]);
			// Every map gets the same start points; the group is the third value cast to int.
			for (int i = 0; i < TankStarts.Length; i += 3)
				SceneKit.Add<TankStartPoint>(go, "StartPoint", TankStarts[i], TankStarts[i + 1]).StartPointGroup = (int)TankStarts[i + 2];
		});
	}
}
