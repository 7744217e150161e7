/*
 * Shows team name labels on a holder object. Each label stays hidden until SetTeam fills it, and
 * the whole holder starts hidden and is switched on and off by SetVisibility.
 */
using UnityEngine;

public class TeamsText : Singleton<TeamsText> {

    public Transform RotscaleTransform;
    public TextMesh[] Teams;
    public float BaseRotation;
    public bool Flip;
    // Use this for initialization

    void Awake () {
        foreach (TextMesh text in Teams) {
            text.gameObject.SetActive(false);
        }
        RotscaleTransform.gameObject.SetActive(false);
    }

    public void SetVisibility(bool v) {
        RotscaleTransform.gameObject.SetActive(v);
    }

    public void SetTeam(int teamid, string names, Color color) {
        // teamid indexes Teams directly, so it must be within the array's length.
        TextMesh tm = Teams[teamid];
        tm.gameObject.SetActive(true);
        tm.text = names;
        tm.color = color;
    }

    // Update is called once per frame
    void Update () {
        if(!RotscaleTransform.gameObject.activeSelf) return;
        if(Flip) {
            // PingPong moves from 0 to 1 and back every 3.33 s of scaled time; rounding turns that
            // into 0 or 1, so the text flips by 180 degrees first after about 1.67 s and then
            // every 3.33 s.
            float halfTurns =Mathf.RoundToInt( Mathf.PingPong(Time.time*0.3f, 1));
            RotscaleTransform.rotation = Quaternion.Euler(0,0,BaseRotation+180*halfTurns);
        }
    }
}
