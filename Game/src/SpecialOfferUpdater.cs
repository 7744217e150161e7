/*
 * Each frame advances the rating timer until rating is done, and advances the special-offer timer
 * while the full version is unowned.
 */
using UnityEngine;

public class SpecialOfferUpdater : MonoBehaviour 
{
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!TwoPlayerFunSettings.IsRatingDone())
		{
			TwoPlayerFunSettings.UpdateRateTime();
		}
		if(!TwoPlayerFunSettings.GetFullVersion())
			TwoPlayerFunSettings.UpdateSpecialOfferTime();
	}
}
