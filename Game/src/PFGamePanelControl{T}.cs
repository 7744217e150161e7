/*
 * Singleton form of the game panel base that is aware of offline and online play. List elements
 * are shown or hidden per play mode, and the pay flag that is checked depends on the mode. A
 * restored selection falls back to the first visible element when it selects nothing, is hidden,
 * or is unpaid. Call UpdateList before LoadSelectedListElement, because the fallback checks the
 * activeSelf values that UpdateList sets.
 */
using UnityEngine;

public abstract class PFGamePanelControl<T> : Singleton<T> where T : MonoBehaviour
{
	public bool IsBought()
	{
		return TwoPlayerFunSettings.GetFullVersion();
	}
	public TwoPlayerFunSettings.PlayerFunMode GetGameMode(ASSingleSelectList playerslist)
	{
		string identifier = playerslist.GetSelectedIdentifier();
		if(identifier == "2")
			return TwoPlayerFunSettings.PlayerFunMode.Two;
		if(identifier == "3")
			return TwoPlayerFunSettings.PlayerFunMode.Three;
		if(identifier == "4")
			return TwoPlayerFunSettings.PlayerFunMode.Four;
		if(identifier == "Teams")
			return TwoPlayerFunSettings.PlayerFunMode.Teams;
		return TwoPlayerFunSettings.PlayerFunMode.Two;
	}
	public bool IsPaidOnlySelected(ASSingleSelectList list)
	{
		ASListElement e = list.GetSelected();
		PFPurchasableItem item = e.GetComponent<PFPurchasableItem>();
		if(item == null)
			return false;
		// Unlike GetNeedToPay, this reads the raw per-mode flag and ignores whether the full
		// version is owned.
		if(!OnlineSetupControl.IsOfflineGame)
			return item.NeedToPay_OnlineGame;
		else
			return item.NeedToPay_LocalGame;
	}
	public void LoadSelectedListElement(ASSingleSelectList l, string defaultid = "")
	{
		string listname = GetInternalGameName()+"_"+l.gameObject.name;
		string targetid = TwoPlayerFunSettings.GetPFListIdentifier(listname, defaultid);
		l.SetSelected(targetid);
		// Falls back when the saved id selects nothing, an element hidden for this mode, or one
		// that still needs payment.
		if(l.GetSelected() == null ||!l.GetSelected().gameObject.activeSelf ||
		   l.GetSelected ().GetComponent<PFPurchasableItem>().GetNeedToPay())
		{
			ASListElement select = null;
			foreach(ASListElement e in l.GetElements())
			{
				if(e.gameObject.activeSelf)
				{
					select = e;
					break;
				}
			}
			// If no element is active at all, null is passed on.
			l.OnListSelect(select);
		}
	}
	public void StoreSelectedListElement(ASSingleSelectList l)
	{
		string lname = l.gameObject.name;;
		TwoPlayerFunSettings.SetPFListIdentifier(GetInternalGameName()+"_"+lname,l.GetSelectedIdentifier());
	}
	public void UpdateList(ASSingleSelectList list)
	{
		// Update the state of one list
		bool boughtgame = IsBought ();
		
		bool localgame = OnlineSetupControl.IsOfflineGame;
		foreach(ASListElement item in list.GetElements())
		{
			PFPurchasableItem p = item.GetComponent<PFPurchasableItem>();
			if(localgame) 
			{
				item.gameObject.SetActive(p.Show_Local);
			}
			else
			{
				item.gameObject.SetActive(p.Show_Online);
			}
			if(p != null)
			{
				p.SetPurchased(boughtgame);
			}
		}
		
		// Resets scroll positions after elements were shown or hidden, so the list is not left
		// scrolled past its new content.
		UIDraggablePanel[] panels = list.gameObject.GetComponentsInChildren<UIDraggablePanel>();
		
		foreach(UIDraggablePanel panel in panels)
		{
			panel.ResetPosition();
		}
	}
	public abstract void UpdateButtonsAndLists();
	public abstract bool NeedToBuy();
	public abstract string GetInternalGameName();
	public abstract string GetDisplayedGameName();
	/// <summary>
	/// Returns true only after opening the purchase flow, which happens when the full version is
	/// unowned and a paid choice is selected.
	/// </summary>
	public bool StartBuyDialogIfNeeded()
	{
		bool boughtgame = IsBought();
		// Do not Show buy button if already bought
		if(boughtgame || !NeedToBuy())
			return false;		
		
		if(NeedToBuy())
		{
			MainMenu.Instance.PurchaseFullVersion();
			return true;
		}
		return false;
	}
}
