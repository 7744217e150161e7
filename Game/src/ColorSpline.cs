/*
 * Holds three spline coloring flags; its Start and Update do nothing.
 */
using UnityEngine;

public class ColorSpline : MonoBehaviour
{
	public bool ColorOutline;
	public bool ColorFill;
	public bool IsSecondaryColor;
	
	private void Start()
	{
		
	}
	
	private void Update()
	{
		
	}
}
