/*
 * Refreshes the not-purchased overlays of child items each time the panel is enabled.
 */
using UnityEngine;

public class PlayerCountPanelControl : MonoBehaviour 
{
	PFPurchasableItem[] purchasableItems;

	void Awake()
	{
		// Cached once; by default only children that are active at Awake are found.
		purchasableItems = GetComponentsInChildren<PFPurchasableItem>();
	}

	void OnEnable()
	{
		bool boughtgame = TwoPlayerFunSettings.GetFullVersion();
		foreach(PFPurchasableItem p in purchasableItems)
		{
			p.SetPurchased(boughtgame);
		}
	}

	void Update () 
	{
		
	}
}
