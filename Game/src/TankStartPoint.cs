using UnityEngine;

public class TankStartPoint : MonoBehaviour
{
	/// <summary>
	/// The start point group.
	/// 
	/// Hint: Spaming of tanks is not really good and should be avoided. But is not that easy todo at
	/// the server side...
	/// Thats why the StartPointGroup is introduced. 
	/// 
	/// </summary>
	public int StartPointGroup=0;

	// Use this for initialization
	void Awake ()
	{
	}

	void Start()
	{

	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
