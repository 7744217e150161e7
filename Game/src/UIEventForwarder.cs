using UnityEngine;

public class UIEventForwarder : MonoBehaviour
{
    /// <summary>
    /// Relays an NGUI OnClick message to whatever delegate has been assigned in code.
    /// </summary>
    public delegate void OnClickFwd();
    public OnClickFwd onClick;
    
    public void OnClick()
    {
        // Clicks are ignored when no handler is assigned.
        if (onClick != null)
            onClick();
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
