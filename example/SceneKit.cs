/*
 * Each builder creates its object through Child, parented when a parent is given and placed at a
 * local x, y on the z = 0 plane, then adds and returns the component the caller wires up. Add is
 * the base of the other helpers: Text, Label, Button, Checkbox and Slider hang their parts on it,
 * Box sizes a collider, and Camera makes a root object.
 */
using UnityEngine;

// Small builders for the scenes: named GameObjects with the components the scripts look up; no art.
public static class SceneKit
{
	public static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the scene root, so the local position set next is
		// also its world position.
		if (parent != null)
			go.transform.parent = parent.transform;
		// This is set after parenting so that x and y are taken relative to the parent.
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	public static T Add<T>(GameObject parent, string name, float x = 0f, float y = 0f) where T : Component
	{
		return Child(parent, name, x, y).AddComponent<T>();
	}

	public static Camera Camera(string name = "Main Camera", float size = 5f)
	{
		Camera cam = Add<Camera>(null, name);
		// The MainCamera tag is what lets Camera.main find this camera.
		cam.gameObject.tag = "MainCamera";
		cam.orthographicSize = size;
		// At z = -10 the default view direction looks along +z, so objects built at z = 0 lie in
		// front of it.
		cam.transform.position = new Vector3(0f, 0f, -10f);
		return cam;
	}

	public static UILabel Label(GameObject parent, string name, string text, float x = 0f, float y = 0f)
	{
		UILabel label = Add<UILabel>(parent, name, x, y);
		label.text = text;
		return label;
	}

	public static TextMesh Text(GameObject parent, string name, string text, float x = 0f, float y = 0f)
	{
		TextMesh mesh = Add<TextMesh>(parent, name, x, y);
		// A TextMesh draws only through a MeshRenderer on the same object.
		mesh.gameObject.AddComponent<MeshRenderer>();
		mesh.text = text;
		return mesh;
	}

	// An NGUI button: a tap sends function to target (or its own object) with the button as argument.
	public static GameObject Button(GameObject parent, string name, string text, GameObject target, string function, float x = 0f, float y = 0f)
	{
		GameObject go = Child(parent, name, x, y);
		go.AddComponent<UIButton>();
		UIButtonMessage msg = go.AddComponent<UIButtonMessage>();
		msg.target = target;
		msg.functionName = function;
		// A null text gives a button with no Label child.
		if (text != null)
			Label(go, "Label", text);
		return go;
	}

	public static UICheckbox Checkbox(GameObject parent, string name, string text, GameObject receiver = null, string function = "OnActivate")
	{
		UICheckbox box = Add<UICheckbox>(parent, name);
		box.checkSprite = Add<UISprite>(box.gameObject, "Check");
		box.eventReceiver = receiver;
		box.functionName = function;
		Label(box.gameObject, "Label", text);
		return box;
	}

	public static UISlider Slider(GameObject parent, string name, string text)
	{
		UISlider slider = Add<UISlider>(parent, name);
		Label(slider.gameObject, "Label", text);
		return slider;
	}

	// A box collider of the given world size, e.g. for ColliderButtons and touch fields.
	public static BoxCollider Box(GameObject parent, string name, float x, float y, float width, float height)
	{
		BoxCollider box = Add<BoxCollider>(parent, name, x, y);
		// Depth is fixed at 1, so Box(parent, "Fire", 4, -13, 8, 8) gives an 8 by 8 square centred
		// at (4, -13).
		box.size = new Vector3(width, height, 1f);
		return box;
	}
}
