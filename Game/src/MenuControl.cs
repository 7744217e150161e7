using UnityEngine;

public class MenuControl : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Escape maps to the Android back button, so this quits the app.
        if (Input.GetKeyUp(KeyCode.Escape))
            Application.Quit();
    }
}
