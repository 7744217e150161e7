using UnityEngine;

// A button hit through its BoxCollider. With an alignment it keeps its collider at that screen
// edge, and its size on screen, while the camera moves and zooms; None leaves it where it is.
public class ColliderButton : MonoBehaviour
{
	public enum HorizontalAlignType
	{
		Left,
		Right,
		None
	}

	public enum VerticalAlignType
	{
		Top,
		Bottom,
		Center,
		None
	}

	public HorizontalAlignType HorizontalAlign = HorizontalAlignType.None;
	public VerticalAlignType VerticalAlign = VerticalAlignType.None;

	private Vector3 startScale;
	private float startOrthoSize;

	void Start()
	{
		startScale = transform.localScale;
		startOrthoSize = Camera.main.orthographicSize;
	}

	void LateUpdate()
	{
		if (HorizontalAlign == HorizontalAlignType.None && VerticalAlign == VerticalAlignType.None)
			return;

		Camera cam = Camera.main;
		transform.localScale = startScale * (cam.orthographicSize / startOrthoSize);

		// The collider's world bounds are moved so their edge meets the viewport edge.
		Bounds b = GetComponent<BoxCollider>().bounds;
		Vector3 min = cam.ViewportToWorldPoint(Vector3.zero);
		Vector3 max = cam.ViewportToWorldPoint(Vector3.one);
		Vector3 pos = transform.position;

		if (HorizontalAlign == HorizontalAlignType.Left)
			pos.x += min.x - b.min.x;
		else if (HorizontalAlign == HorizontalAlignType.Right)
			pos.x += max.x - b.max.x;

		if (VerticalAlign == VerticalAlignType.Top)
			pos.y += max.y - b.max.y;
		else if (VerticalAlign == VerticalAlignType.Bottom)
			pos.y += min.y - b.min.y;
		else if (VerticalAlign == VerticalAlignType.Center)
			pos.y += (min.y + max.y) * 0.5f - b.center.y;

		transform.position = pos;
	}

	private bool IsHit(Vector3 screenpos)
	{
		RaycastHit hit;
		return GetComponent<BoxCollider>().Raycast(Camera.main.ScreenPointToRay(screenpos), out hit, 1000);
	}

	// True while any touch or the held mouse button is over the collider.
	public bool IsTouched()
	{
		foreach (Touch t in Input.touches)
		{
			if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled && IsHit(t.position))
				return true;
		}
		return Input.GetMouseButton(0) && IsHit(Input.mousePosition);
	}

	// True in the frame a touch or the mouse button is released over the collider, so every
	// caller in that frame sees the same click; a click in a frame without a physics step also
	// counts in the first physics step after it (the tank game reads Ready and Fire there).
	public bool GetClicked()
	{
		return ClickedNow() || Time.inFixedTimeStep && pendingClick > Time.time - Time.fixedDeltaTime;
	}

	private float pendingClick = -1f;

	void Update()
	{
		if (ClickedNow() && Time.fixedTime <= Time.time - Time.deltaTime)
			pendingClick = Time.time;
	}

	private bool ClickedNow()
	{
		foreach (Touch t in Input.touches)
		{
			if (t.phase == TouchPhase.Ended && IsHit(t.position))
				return true;
		}
		return Input.GetMouseButtonUp(0) && IsHit(Input.mousePosition);
	}
}
