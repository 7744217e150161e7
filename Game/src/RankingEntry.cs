using UnityEngine;

// One row of the ranking page; HighLightBox carries the UISprite that colours the row.
public class RankingEntry : MonoBehaviour
{
	public UILabel Position;
	public UILabel TeamName;
	public UILabel Point;
	public UILabel Games;
	public UILabel WinPercent;
	public GameObject HighLightBox;
}
