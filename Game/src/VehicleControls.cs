using UnityEngine;

// One player's touch pad for a tank or a car: Ready before play, drive buttons during play, and a
// direction dial that Left and Right turn for games where the host steers toward an angle.
public class VehicleControls : MonoBehaviour
{
	public enum Mode
	{
		None,
		WaitReady,
		Play,
		Finished,
		WaitForNextRound
	}

	public ColliderButton Ready;
	public ColliderButton Fire;
	public ColliderButton Forward;
	public ColliderButton Back;
	public ColliderButton Left;
	public ColliderButton Right;

	public TextMesh InfoText;
	public TextMesh TimeText;
	public TextMesh[] TeamScoreText;

	public Color InputColor = Color.white;
	public Color SecondaryColor = Color.black;

	// Degrees, degrees per second and degrees per second squared.
	public float DirectionControlAngle;
	public float DirectionControlMaxAngleVelocity;
	public float DirectionControlAcceleration;

	private Mode mode = Mode.None;
	private float angleVelocity;
	private float lastReadyToFire = -1;

	public Mode GetMode()
	{
		return mode;
	}

	// Ready shows only while waiting for it and the drive buttons only during play; a car pad has
	// no Fire, Forward or Back.
	public void SetMode(Mode m)
	{
		mode = m;
		angleVelocity = 0;
		bool play = m == Mode.Play;
		Show(Ready, m == Mode.WaitReady);
		Show(Fire, play);
		Show(Forward, play);
		Show(Back, play);
		Show(Left, play);
		Show(Right, play);
	}

	private static void Show(ColliderButton b, bool v)
	{
		if (b != null)
		{
			b.gameObject.SetActive(v);
		}
	}

	// Fills take the input colour and outlines the secondary colour; each keeps its own alpha.
	public void UpdateColors()
	{
		foreach (RageSpline rs in GetComponentsInChildren<RageSpline>(true))
		{
			Color c = InputColor;
			c.a = rs.fillColor1.a;
			rs.fillColor1 = c;
			c = SecondaryColor;
			c.a = rs.outlineColor1.a;
			rs.outlineColor1 = c;
			rs.RefreshMesh(false, false, false);
		}
	}

	// 0 right after a shot, 1 or more when loaded: the Fire button fades from grey to the input
	// colour.
	public void SetReadyToFire(float f)
	{
		f = Mathf.Clamp01(f);
		if (f == lastReadyToFire)
		{
			return;
		}
		lastReadyToFire = f;
		RageSpline rs = Fire.GetComponent<RageSpline>();
		Color c = InputColor * f + Color.gray * (1 - f);
		c.a = rs.fillColor1.a;
		rs.fillColor1 = c;
		rs.RefreshMesh(false, false, false);
	}

	void Update()
	{
		// Holding Left turns the dial counter-clockwise, Right clockwise; the turn rate eases
		// toward its target at DirectionControlAcceleration.
		float target = 0;
		if (mode == Mode.Play)
		{
			if (Left.IsTouched())
			{
				target += DirectionControlMaxAngleVelocity;
			}
			if (Right.IsTouched())
			{
				target -= DirectionControlMaxAngleVelocity;
			}
		}
		angleVelocity = Mathf.MoveTowards(angleVelocity, target, DirectionControlAcceleration * Time.deltaTime);
		DirectionControlAngle = Mathf.Repeat(DirectionControlAngle + angleVelocity * Time.deltaTime, 360);
	}
}
