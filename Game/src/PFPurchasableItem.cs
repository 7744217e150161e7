/*
 * Marks a list element as paid or visible per offline and online play, and shows its not-purchased
 * overlay to match.
 */
using UnityEngine;

public class PFPurchasableItem : MonoBehaviour 
{
	public GameObject ShowIfNotPurchased;
	public bool NeedToPay_LocalGame = true;
	public bool NeedToPay_OnlineGame = true;

	public bool Show_Local = true;
	public bool Show_Online = true;
	
	void Awake()
	{
	}
	
	/// <summary>
	/// The overlay shows only when the item is not purchased and the current mode's pay flag is
	/// set; a purchase always hides it.
	/// </summary>
	public void SetPurchased(bool purchased)
	{
		if(ShowIfNotPurchased != null)
		{
			if(!purchased)
			{
				if(OnlineSetupControl.IsOfflineGame)
				{
					ShowIfNotPurchased.SetActive(NeedToPay_LocalGame);					
				}
				else
				{
					ShowIfNotPurchased.SetActive(NeedToPay_OnlineGame);
				}
			}
			else
			{
				ShowIfNotPurchased.SetActive(false);
			}
		}
	}
	/// <summary>
	/// The full version makes everything free; otherwise the current mode's flag decides.
	/// </summary>
	public bool GetNeedToPay()
	{
		if(TwoPlayerFunSettings.GetFullVersion())
			return false;
		if(OnlineSetupControl.IsOfflineGame)
		{
			return NeedToPay_LocalGame;
		}
		else
		{
			return NeedToPay_OnlineGame;
		}
	}
	void Update () 
	{
		
	}
}
