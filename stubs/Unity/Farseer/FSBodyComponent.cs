// Stand-in for FarseerUnity's FSBodyComponent (not the real one): owns an FSBody built from its FSShapeComponents and moves the transform with it.
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using UnityEngine;

public class FSBodyComponent : MonoBehaviour
{
	public BodyType Type = BodyType.Dynamic;
	FSBody built;
	bool destroyed;

	public FSBody PhysicsBody
	{
		get
		{
			if (built == null && !destroyed)
				built = BodyFactory.Build(this);
			return built;
		}
	}

	public FSBody body { get { return PhysicsBody; } }

	void Start()
	{
		FSBody b = PhysicsBody;
	}

	void FixedUpdate()
	{
		FSWorld.StepOnce();
	}

	void OnDestroy()
	{
		destroyed = true;
		if (built != null)
			FSWorld.Remove(built);
		built = null;
	}

	// The transform is placed on the body's pose at once, dropping any in-between pose (used after teleports).
	public void ResetInterpolation()
	{
		if (built == null)
			return;
		transform.position = new Vector3(built.Position.X, built.Position.Y, transform.position.z);
		transform.rotation = Quaternion.AngleAxis(built.Rotation * Mathf.Rad2Deg, Vector3.forward);
	}

	internal bool IsActive()
	{
		for (Transform t = transform; t != null; t = t.parent)
			if (!t.gameObject.activeSelf)
				return false;
		return true;
	}
}
