/*
 * Drives the running scenes from text commands. Execute splits a line into a verb and the rest and
 * acts on the scene through Input, GUI.TypedText or SendMessage. It then runs the player loop for
 * the command's time and answers with the screen lines that changed. Screens come from Snapshot, a
 * walk over every active root object, and objects are looked up by name or path with Find. An
 * instance keeps the last screen, the fingers held by name and the last tapped text input between
 * calls, so each answer is measured against the previous one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

// A person's commands, one a line; each answers with what it changed on the screen.
public class Commands
{
	/// <summary>
	/// CommandTime is how long the loop runs after a command that sets no time itself; only wait
	/// changes it.
	/// </summary>
	public const float FrameTime = 1f / 60f, CommandTime = 0.1f;
	const string Help = "commands: tap NAME, hold NAME, release [NAME], drag NAME DX DY, slide NAME VALUE, key KEY, keydown KEY, keyup KEY, type TEXT, wait SECONDS, show, quit";
	/// <summary>
	/// Cache, shared by all instances, of whether a component type declares an OnClick method;
	/// Clickable fills it once per type.
	/// </summary>
	static readonly Dictionary<Type, bool> clickable = new Dictionary<Type, bool>();
	/// <summary>
	/// Name of each held object to its touch finger id: Hold adds, Release removes, Drag reads.
	/// </summary>
	readonly Dictionary<string, int> fingers = new Dictionary<string, int>();
	/// <summary>
	/// The screen of the last answer, which Changes compares against; owner is the line of the
	/// enclosing dialog, or null.
	/// </summary>
	List<(string owner, string line)> screen = new List<(string, string)>();
	/// <summary>
	/// The UIInput last tapped; type writes into it while it is still active in the hierarchy.
	/// </summary>
	UIInput typing;

	// Loads the first scene (or the named one), lets one second pass and returns the screen.
	public string Start(string scene = null)
	{
		if (scene == null)
			Application.LoadLevel(0);
		else
			Application.LoadLevel(scene);
		PlayerLoop.Run(1f, FrameTime);
		return Execute("show");
	}

	public string Execute(string line)
	{
		// At most two parts, the verb and the rest, so "type hello world" keeps its spaces; the
		// rest is trimmed before use.
		string[] w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # answer nothing and let no time pass.
		if (w.Length == 0 || w[0].StartsWith("#"))
			return "";
		string arg = w.Length > 1 ? w[1].Trim() : "";
		float time = CommandTime;
		string error;
		switch (w[0])
		{
			case "show":
				// show only replaces the kept screen and runs no frames, so the next command's
				// changes are counted from here.
				screen = Snapshot();
				return string.Concat(screen.Select(l => l.line + "\n"));
			case "tap":
				error = Tap(arg);
				break;
			case "hold":
				error = Hold(arg);
				break;
			case "release":
				error = Release(arg);
				break;
			case "drag":
				error = Drag(arg);
				break;
			case "slide":
				error = Slide(arg);
				break;
			case "key":
			case "keydown":
			case "keyup":
				// Key names match case-insensitively and None is refused; the error lists every
				// name except the first.
				error = Enum.TryParse(arg, true, out KeyCode key) && key != KeyCode.None ? null : "unknown key " + arg + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode)).Skip(1)) + ")";
				// key both presses and releases, keydown only presses, keyup only releases; in
				// every case the frames run afterwards.
				if (error == null && w[0] != "keyup")
					Input.PressKey(key);
				if (error == null && w[0] != "keydown")
					Input.ReleaseKey(key);
				break;
			case "type":
				// Text goes to the last tapped input while it is active; otherwise it goes to
				// GUI.TypedText.
				if (typing != null && typing.gameObject.activeInHierarchy)
					typing.text = arg;
				else
					GUI.TypedText = arg;
				error = null;
				break;
			case "wait":
				// A failed parse leaves an error, so the zero that TryParse writes into time is
				// never run.
				error = float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out time) && time >= 0f ? null : "wait needs seconds";
				break;
			case "quit":
				// quit sets the flag and returns at once, without running frames or reporting
				// changes.
				PlayerLoop.QuitRequested = true;
				return "";
			default:
				error = Help;
				break;
		}
		// Errors return before any frame runs, so a rejected command lets no time pass.
		if (error != null)
			return error + "\n";
		PlayerLoop.Run(time, FrameTime);
		// Adds a quit line when something during those frames asked the loop to quit.
		return Changes() + (PlayerLoop.QuitRequested ? "quit\n" : "");
	}

	string Tap(string name)
	{
		GameObject go = Find(name);
		if (go == null)
			return "no active object " + name;
		UIButton button = go.GetComponent<UIButton>();
		// A disabled UIButton is refused, but only when the object has a UIButton at all.
		if (button != null && !button.isEnabled)
			return name + " is disabled";
		// Remembers a tapped text input so that a later type command fills it.
		if (go.GetComponent<UIInput>() != null)
			typing = go.GetComponent<UIInput>();
		// Objects with an OnClick component get the message directly; all others get a touch on a
		// free finger for one frame, which is then released.
		if (Clickable(go))
			go.SendMessage("OnClick");
		else
		{
			int finger = FreeFinger();
			Input.SetTouch(finger, ScreenPosition(go));
			PlayerLoop.RunFrame(FrameTime);
			Input.ReleaseTouch(finger);
		}
		return null;
	}

	string Hold(string name)
	{
		GameObject go = Find(name);
		if (go == null)
			return "no active object " + name;
		// One finger per name; the touch stays down across commands until release.
		if (fingers.ContainsKey(name))
			return name + " is already held";
		fingers[name] = FreeFinger();
		Input.SetTouch(fingers[name], ScreenPosition(go));
		return null;
	}

	string Release(string name)
	{
		// An empty name releases every held finger.
		if (name != "" && !fingers.ContainsKey(name))
			return name + " is not held";
		// Keys are copied with ToList because entries are removed inside the loop.
		foreach (string held in fingers.Keys.Where(k => name == "" || k == name).ToList())
		{
			Input.ReleaseTouch(fingers[held]);
			fingers.Remove(held);
		}
		return null;
	}

	// Moves a held finger (or holds the object first) by DX, DY screen pixels over 10 frames.
	string Drag(string arg)
	{
		// The name may contain spaces: the last two words are DX and DY, so "drag Fire#2 30 -10"
		// holds Fire#2.
		string[] p = arg.Split(' ');
		if (p.Length < 3 || !float.TryParse(p[p.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx) || !float.TryParse(p[p.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy))
			return "drag needs NAME DX DY";
		string name = string.Join(" ", p, 0, p.Length - 2);
		// An object that is not held yet is held first and stays held after the drag, until
		// release.
		if (!fingers.ContainsKey(name) && Hold(name) is string error)
			return error;
		int finger = fingers[name];
		Vector2 start = Input.touches.First(t => t.fingerId == finger).position;
		// Each of the 10 frames runs before the finger moves i/10 of the way, so with DX 50 it
		// steps 5, 10 … 50 px; the command's own time runs after this.
		for (int i = 1; i <= 10; i++)
		{
			PlayerLoop.RunFrame(FrameTime);
			Input.SetTouch(finger, start + new Vector2(dx, dy) * (i / 10f));
		}
		return null;
	}

	string Slide(string arg)
	{
		// The value is after the last space; with no space cut is -1, no object is looked up and
		// the error is returned.
		int cut = arg.LastIndexOf(' ');
		GameObject go = cut > 0 ? Find(arg.Substring(0, cut)) : null;
		UISlider slider = go != null ? go.GetComponent<UISlider>() : null;
		if (slider == null || !float.TryParse(arg.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
			return "slide needs the name of an active slider and a value from 0 to 1";
		slider.sliderValue = value;
		return null;
	}

	/// <summary>
	/// The lowest id not held by name and not in Input.touches: with 0 and 1 in use it returns 2.
	/// </summary>
	int FreeFinger()
	{
		int f = 0;
		while (fingers.ContainsValue(f) || Input.touches.Any(t => t.fingerId == f))
			f++;
		return f;
	}

	static Vector2 ScreenPosition(GameObject go)
	{
		BoxCollider c = go.GetComponent<BoxCollider>();
		// A BoxCollider's centre is preferred over the transform position.
		Vector3 p = c != null ? c.bounds.center : go.transform.position;
		Camera cam = UnityEngine.Camera.main;
		// Without a main camera the touch goes to the screen centre, using integer division.
		return cam != null ? (Vector2)cam.WorldToScreenPoint(p) : new Vector2(Screen.width / 2, Screen.height / 2);
	}

	static IEnumerable<Transform> Roots()
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null);
	}

	/// <summary>
	/// Depth-first, parent before children, with paths joined by "/"; an inactive object and its
	/// subtree are skipped unless all is set.
	/// </summary>
	static IEnumerable<(GameObject go, string path)> Active(Transform t, string path, bool all = false)
	{
		if (!all && !t.gameObject.activeSelf)
			yield break;
		path = path == null ? t.name : path + "/" + t.name;
		yield return (t.gameObject, path);
		for (int i = 0; i < t.childCount; i++)
			foreach (var x in Active(t.GetChild(i), path, all))
				yield return x;
	}

	// The first active object, in scene order, whose name is NAME or whose path ends with NAME ("Parent/Child"); NAME#2 is the
	// second such object counting hidden ones too (so Fire#2 stays the second player's while the first player's pad is hidden).
	public static GameObject Find(string name)
	{
		int hash = name.LastIndexOf('#'), n = 1;
		// A # at the start or with a non-number after it is kept as part of the name; "Fire#2"
		// gives Fire with n = 2.
		bool numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out n);
		if (numbered)
			name = name.Substring(0, hash);
		// Skip(n - 1) picks the nth match; with no match the default tuple has a null go.
		GameObject go = Roots().SelectMany(r => Active(r, null, numbered)).Where(x => x.path == name || x.path.EndsWith("/" + name)).Skip(n - 1).FirstOrDefault().go;
		// Numbered searches also count hidden objects, so the picked object is returned only if it
		// is active in the hierarchy.
		return go != null && go.activeInHierarchy ? go : null;
	}

	static bool Clickable(GameObject go)
	{
		// Only components on the object itself count, inactive ones included; children's
		// components are filtered out.
		foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject == go))
		{
			Type type = mb.GetType();
			if (!clickable.TryGetValue(type, out bool yes))
				clickable[type] = yes = type.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null;
			if (yes)
				return true;
		}
		return false;
	}

	static bool IsItem(GameObject go)
	{
		return Clickable(go) || go.GetComponent<UISlider>() != null || go.GetComponent<UIInput>() != null || go.GetComponent<ColliderButton>() != null || go.GetComponent<RankingEntry>() != null;
	}

	static string TextOf(GameObject go)
	{
		string text = go.GetComponent<UILabel>()?.text;
		TextMesh mesh = go.GetComponent<TextMesh>();
		Renderer r = go.GetComponent<Renderer>();
		// A TextMesh's text wins over a UILabel's when its renderer is enabled or missing.
		if (mesh != null && (r == null || r.enabled))
			text = mesh.text;
		// Newlines become " / " so each item stays on one screen line; empty text counts as none.
		return string.IsNullOrEmpty(text) ? null : text.Replace("\n", " / ");
	}

	static string State(GameObject go)
	{
		UICheckbox box = go.GetComponent<UICheckbox>();
		UISlider slider = go.GetComponent<UISlider>();
		UIButton button = go.GetComponent<UIButton>();
		// For example " [x] = 0.50 (disabled)"; a ranking row is marked own when its highlight
		// sprite is red above 0.9 and blue below 0.1.
		return (box != null ? box.isChecked ? " [x]" : " [ ]" : "") + (slider != null ? " = " + slider.sliderValue.ToString("0.00", CultureInfo.InvariantCulture) : "") + (button != null && !button.isEnabled ? " (disabled)" : "")
			+ (go.GetComponent<RankingEntry>() is RankingEntry row && row.HighLightBox.GetComponent<UISprite>().color is Color k && k.r > 0.9f && k.b < 0.1f ? " (own)" : "");
	}

	// The screen as lines: the scene, active dialogs ([Dialog...]), tappable items with their texts and state, other texts.
	public static List<(string owner, string line)> Snapshot()
	{
		List<(string, string)> lines = new List<(string, string)> { (null, "scene " + Application.loadedLevelName) };
		foreach (Transform root in Roots())
			Walk(root.gameObject, "", null, null, lines);
		return lines;
	}

	static void Walk(GameObject go, string indent, string owner, List<string> texts, List<(string owner, string line)> lines)
	{
		// Inactive objects and everything under them are left out.
		if (!go.activeSelf)
			return;
		string text = TextOf(go);
		// A Dialog line becomes the owner of every line under it; texts is reset so texts inside
		// the dialog get lines of their own.
		if (go.name.StartsWith("Dialog"))
		{
			lines.Add((owner, indent + "[" + go.name + "]"));
			owner = indent + "[" + go.name + "]";
			indent += "  ";
			texts = null;
			if (text != null)
				lines.Add((owner, indent + text));
		}
		else if (IsItem(go))
		{
			List<string> own = new List<string>();
			if (text != null)
				own.Add(text);
			// A placeholder keeps the item's line ahead of its children's lines; the children's
			// texts are gathered into own.
			int at = lines.Count;
			lines.Add(default);
			for (int i = 0; i < go.transform.childCount; i++)
				Walk(go.transform.GetChild(i).gameObject, indent + "  ", owner, own, lines);
			string state = State(go);
			// Ranking rows with no text and no state are dropped, so empty rows of the ranking
			// page don't show.
			if (own.Count == 0 && state == "" && go.GetComponent<RankingEntry>() != null)
				lines.RemoveAt(at);
			else
				lines[at] = (owner, indent + go.name + state + (own.Count > 0 ? ": " + string.Join(" | ", own) : ""));
			// Children were already walked above, so the walk at the end is skipped.
			return;
		}
		else if (text != null)
		{
			// Inside an item, texts are joined onto the item's line instead of getting lines of
			// their own.
			if (texts != null)
				texts.Add(text);
			else
				lines.Add((owner, indent + go.name + ": " + text));
		}
		for (int i = 0; i < go.transform.childCount; i++)
			Walk(go.transform.GetChild(i).gameObject, indent, owner, texts, lines);
	}

	// Lines gone ("- ", left out when their dialog went too) and lines new ("+ ") since the last screen.
	string Changes()
	{
		List<(string owner, string line)> now = Snapshot(), after = now.ToList(), before = screen.ToList();
		StringBuilder sb = new StringBuilder();
		// Removing from copies matches duplicate lines one for one: two old "a" lines against one
		// new one give a single "- a".
		foreach (var old in screen)
			if (!after.Remove(old) && (old.owner == null || now.Any(l => l.line == old.owner)))
				sb.Append("- ").Append(old.line).Append('\n');
		foreach (var l in now)
			if (!before.Remove(l))
				sb.Append("+ ").Append(l.line).Append('\n');
		screen = now;
		return sb.Length > 0 ? sb.ToString() : "(no change)\n";
	}
}
