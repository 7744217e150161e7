/*
 * Base for game setup panels that keeps list selections per game and gates paid options behind the
 * full version. Subclasses name the game and report whether the current choice needs buying. The
 * base stores selections under keys built from that name, and StartBuyDialogIfNeeded combines
 * ownership with NeedToBuy to open the purchase flow.
 */
using UnityEngine;

public abstract class PFGamePanelControl : MonoBehaviour
{
   
   public abstract void UpdateButtonsAndLists();
   public abstract bool NeedToBuy();
   public abstract string GetInternalGameName(); // used to identify selection
   public abstract string GetDisplayedGameName();
	
	
   public bool IsBought()
   {
      return TwoPlayerFunSettings.GetFullVersion();
   }
   
   /// <summary>
   /// Maps the selected identifier "2", "3", "4" or "Teams" to a mode; any other identifier yields
   /// Two.
   /// </summary>
   public TwoPlayerFunSettings.PlayerFunMode GetGameMode( ASSingleSelectList playerslist )
	{
		string pm = playerslist.GetSelectedIdentifier() ;					
		if ( pm == "2" )
		{
			return TwoPlayerFunSettings.PlayerFunMode.Two;
		}
		if ( pm == "3" )
		{
			return TwoPlayerFunSettings.PlayerFunMode.Three;
		}

		if ( pm == "4" )
		{			
			return TwoPlayerFunSettings.PlayerFunMode.Four;
		}
		

		if ( pm == "Teams" )
		{
			return TwoPlayerFunSettings.PlayerFunMode.Teams;
		}
 		return TwoPlayerFunSettings.PlayerFunMode.Two; // should never happen			
	}

   public bool IsPaidOnlySelected( ASSingleSelectList list ) {
	   
	
	    ASListElement el = list.GetSelected();
		
	    // Elements without a purchasable component count as free.
	    PFPurchasableItem pfitem = el.gameObject.GetComponent<PFPurchasableItem>();
		if ( pfitem == null )
		{
		    return false;
		}
		return pfitem.GetNeedToPay();
	}
	
   public void LoadSelectedListElement(ASSingleSelectList l, string defaultid = "" ) {
      // The key is the internal game name plus the list object's name, e.g. "CarRaceGame_Tracks"
      // for a list named Tracks; StoreSelectedListElement writes under the same key.
      string settingid = GetInternalGameName() +"_"+l.gameObject.name;
      string id = TwoPlayerFunSettings.GetPFListIdentifier(settingid , defaultid);
       l.SetSelected(id);
    }
	
   public void StoreSelectedListElement(ASSingleSelectList l) {
      string elname = l.gameObject.name;
      TwoPlayerFunSettings.SetPFListIdentifier(GetInternalGameName()+"_"+elname , l.GetSelectedIdentifier());
   }
   
   public void UpdateList(ASSingleSelectList list)
   {      
      bool bought = IsBought();
      
      foreach( ASListElement el in list.GetElements() )
      {
         PFPurchasableItem pfitem = el.gameObject.GetComponent<PFPurchasableItem>();
		 
         if ( pfitem != null )
		 {
		   
            pfitem.SetPurchased(bought);
		 }
      }
   }
   
   /// <summary>
   /// Returns true only when the full version is missing and the subclass reports that the choice
   /// needs buying, after opening the purchase flow.
   /// </summary>
   public bool StartBuyDialogIfNeeded()
   {
      bool bought = IsBought();
      
      if ( bought || !NeedToBuy() )
      {
         return false;
      }
      
      
      
      if ( NeedToBuy() )
      {
         Singleton<MainMenu>.Instance.PurchaseFullVersion();
		 
		 
         return true;
      }
      return false;
   }
   
}
