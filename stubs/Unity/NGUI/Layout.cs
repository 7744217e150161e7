// Stand-in for NGUI's layout and scrolling classes UIPanel, UIGrid, UIDraggablePanel, UIDragPanelContents, SpringPanel and NGUIMath (not the real plug-in).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	// Visible area in the panel's local space; a zero size on an axis means no clipping on it.
	public Vector2 clipCenter;
	public Vector2 clipSize;

	public Vector3 CalculateConstrainOffset(Vector3 min, Vector3 max)
	{
		return new Vector3(Constrain(min.x, max.x, clipCenter.x, clipSize.x, false), Constrain(min.y, max.y, clipCenter.y, clipSize.y, true), 0f);
	}

	// Offset that brings [lo, hi] into the clip range; when it does not fit, the low (x) or high (y) edge wins.
	static float Constrain(float lo, float hi, float center, float size, bool keepHigh)
	{
		if (size <= 0f)
			return 0f;
		float a = center - size * 0.5f, b = center + size * 0.5f, o = 0f;
		if (keepHigh)
		{
			if (lo < a) o = a - lo;
			if (hi + o > b) o = b - hi;
		}
		else
		{
			if (hi > b) o = b - hi;
			if (lo + o < a) o = a - lo;
		}
		return o;
	}

	// Moves the contents while the visible window stays in place.
	internal void Move(Vector3 delta)
	{
		transform.localPosition += delta;
		clipCenter -= new Vector2(delta.x, delta.y);
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;

	void Start()
	{
		Reposition();
	}

	public void Reposition()
	{
		List<Transform> cells = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf)
				cells.Add(t);
		}
		if (sorted)
			cells.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		int x = 0, y = 0;
		foreach (Transform t in cells)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public enum DragEffect { None, Momentum, MomentumAndSpring }

	public DragEffect dragEffect = DragEffect.MomentumAndSpring;

	public void MoveRelative(Vector3 relative)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.Move(relative);
		else
			transform.localPosition += relative;
	}

	// Scrolls back so the contents' top-left corner meets the clip area's top-left corner.
	public void ResetPosition()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null || GetComponentsInChildren<UIWidget>().Length == 0)
			return;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		float dx = panel.clipSize.x > 0f ? panel.clipCenter.x - panel.clipSize.x * 0.5f - b.min.x : 0f;
		float dy = panel.clipSize.y > 0f ? panel.clipCenter.y + panel.clipSize.y * 0.5f - b.max.y : 0f;
		MoveRelative(new Vector3(dx, dy, 0f));
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		for (Transform t = transform; draggablePanel == null && t != null; t = t.parent)
			draggablePanel = t.GetComponent<UIDraggablePanel>();
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
			sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		float f = 1f - MathF.Exp(-strength * Time.deltaTime);
		Vector3 after = before + (target - before) * f;
		if ((target - after).magnitude < 0.01f)
		{
			after = target;
			enabled = false;
		}
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.Move(after - before);
		else
			transform.localPosition = after;
	}
}

public static class NGUIMath
{
	// A widget covers the unit square around its pivot, scaled by its transform (NGUI 2 style).
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0)
			return new Bounds(Vector3.zero, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			for (int i = 0; i < 4; i++)
			{
				Vector3 p = root.InverseTransformPoint(w.transform.TransformPoint(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, 0f)));
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}
