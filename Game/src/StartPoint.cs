using UnityEngine;

public class StartPoint : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{
		// Only the start point's transform is read, so the object hides itself.
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
