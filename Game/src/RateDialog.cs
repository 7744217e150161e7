/*
 * Component with empty startup and per-frame handlers that adds no behaviour of its own.
 */
using UnityEngine;

public class RateDialog : MonoBehaviour 
{
	void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}
}
