using UnityEngine;

/// <summary>
/// Holds the labels for a single zone entry; ZoneData stays null while the button is hidden.
/// </summary>
public class ZoneButton : MonoBehaviour {

    public UILabel UIZoneName;
    public UILabel UIPlayer;
    public UILabel UIPing;
    public ZoneData ZoneData;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
