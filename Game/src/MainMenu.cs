/*
 * Runs the main menu: switches between animated panels, loads levels after a short loading
 * animation, and shows the rating and special-offer dialogs on timers. It also keeps the
 * full-version purchase state and the price labels in step with ASGlobal. The static fields
 * outlive scene loads, so returning to the menu restores the last open panel and reuses cached
 * prices. Those static fields also let the special offer appear at most once per run. Update polls
 * purchase results every frame and refreshes the buttons when the full-version state changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MainMenu : Singleton<MainMenu> 
{
	const float PlayTimeToRate = 2000.0f;
	
	public UIPanel InitialLabel;
	public UILabel LoadingLabel;
	public UIPanel ExitDialog;
	public UIPanel RateDialog;
	public UIPanel ThanksDialog;
	
	public UIButton PurchaseButton;
	public UIButton RestorePurchasesButton;
	
	public UIPanel PurchaseSODialog;
	public UILabel Full_SODialogTextLabel;
	public UILabel FullPriceLabel;
	
	public GameObject AnyPurchaseLabel;
	public Animation RemoveMenuAnimation;
	
	
	
	private UIPanel activePanel;
	
	private static string LastActivePanelName = null;
	private static float lastPriceUpdateTime = 0;
	private static bool   showedSpecialOffer     = false;
	
	private static string normalPrice = null;
	private static string specialOfferPrice = null;
	
	/// <summary>
	/// Activating the already active panel does nothing. The old panel plays its disable animation
	/// and is turned off when it ends. The new panel is rewound, its first child's transform is
	/// reset to identity, and it is enabled and played in reverse. Passing null only hides the
	/// current panel and keeps LastActivePanelName.
	/// </summary>
	public void ActivatePanel(UIPanel p)
	{		
		if(activePanel == p)
			return;
		
		
		if(activePanel != null)
		{
			ActiveAnimation.Play(activePanel.GetComponent<Animation>(), 
				"GameWindowDisableAnimation", 
				AnimationOrTween.Direction.Forward, 
				AnimationOrTween.EnableCondition.DoNothing, 
				AnimationOrTween.DisableCondition.DisableAfterForward); 			
		}
		
		
		if(p != null)
		{
			p.GetComponent<Animation>().Rewind();
			
			// reset animation stuff
			Transform t = p.transform.GetChild(0);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(1,1,1);
			
			ActiveAnimation.Play(p.GetComponent<Animation>(), 
				"GameWindowEnableAnimation", 
				AnimationOrTween.Direction.Reverse, 
				AnimationOrTween.EnableCondition.EnableThenPlay, 
				AnimationOrTween.DisableCondition.DoNotDisable); 
		}
		
		activePanel = p;
		
		if(p != null)
		{
			LastActivePanelName = p.gameObject.name;
		}
	}
	
	public void UpdateAllButtonsAndLists()
	{
		// The restore button is hidden in both branches; only the purchase button depends on the
		// full-version state.
		if(TwoPlayerFunSettings.GetFullVersion())
		{
			PurchaseButton.gameObject.SetActive(false);
			RestorePurchasesButton.gameObject.SetActive(false);
			
		}else
		{
 			PurchaseButton.gameObject.SetActive(true);
			RestorePurchasesButton.gameObject.SetActive(false);
		}
	}
	
	
	public void StartLoadingLevel(string levelname)
	{
		StartCoroutine(DoLoading(levelname));
	}
	
	
	private IEnumerator DoLoading(string levelname)
	{
		StartLoadingAnimation();		
		
		// The one-second wait lets the loading label and the menu removal animation show before
		// the level loads.
		yield return new WaitForSeconds(1.0f);
		
		Application.LoadLevel(levelname);
	}
	
	
	
	
	private void StartLoadingAnimation()
	{
		LoadingLabel.gameObject.SetActive(true);
		RemoveMenuAnimation.Play();
	}
	
	
	private void Awake()
	{	
		// Runs before Start and Update, which later read the day count through the special-offer
		// check.
		TwoPlayerFunSettings.UpdateStartDayCount();
	}
	
	private void Start()
	{
		
		// The updater is created only once and kept across scene loads, so reopening the menu does
		// not add another one.
		if(FindObjectOfType(typeof(SpecialOfferUpdater))==null)
		{
			GameObject g = new GameObject("SpecialOfferUpdater");			
			g.AddComponent<SpecialOfferUpdater>();
			GameObject.DontDestroyOnLoad(g);
		}
		
		
		
		Application.targetFrameRate = 60;		
		
		PFGameButton[] buttons = (PFGameButton[])FindObjectsOfType(typeof(PFGameButton));
		foreach(PFGameButton b in buttons)
		{
			if(b.GamePanel != null)
				b.GamePanel.gameObject.SetActive(false);
		}
			
		
		ASGlobal.Instance.TrackPageView(Application.loadedLevelName);		
		{
			UIPanel startpanel = InitialLabel;
			// Reopens the panel that was last shown before the scene changed, matched by
			// GameObject name among the game buttons' panels. It falls back to InitialLabel when
			// no name matches.
			if(LastActivePanelName != null)
			{
				print(LastActivePanelName);
				
				buttons = (PFGameButton[])FindObjectsOfType(typeof(PFGameButton));
				foreach(PFGameButton b in buttons)
				{
					if(b.GamePanel != null && b.GamePanel.name == LastActivePanelName)
					{
						startpanel = b.GamePanel;
					}	
				}
			}	
			
			PurchaseButton.gameObject.SetActive(!TwoPlayerFunSettings.GetFullVersion());
			ActivatePanel(startpanel);		
			UpdatePriceTags();		
			
			// The two SKUs call SetFullVersion with different first arguments. The button refresh
			// below runs after this, so it sees the result.
			if(ASGlobal.Instance.GetIsPurchased("action424_full"))
			{
				TwoPlayerFunSettings.SetFullVersion(false, true);
			}else if(ASGlobal.Instance.GetIsPurchased("action424_full_sp"))
			{
				TwoPlayerFunSettings.SetFullVersion(true, true);
			}
			
			UpdateAllButtonsAndLists();
		}
	}
	
	
	
		
	/// <summary>
	/// Marking rating as done and saving stops the rate dialog from reappearing on later loads.
	/// </summary>
	public void OnRateNeverPressed()
	{
		ASGlobal.Instance.TrackEvent("Rating","Pressed","Never",1);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();	
	}
	
	public void OnRateAllreadyPressed()
	{
		ThanksDialog.gameObject.SetActive(true);
		ASGlobal.Instance.TrackEvent("Rating","Pressed","AllreadyDone",1);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();	
	}
	
	/// <summary>
	/// Only tracks the event, so the rate dialog can appear again on a later load.
	/// </summary>
	public void OnRateAnotherTimePressed()
	{
		ASGlobal.Instance.TrackEvent("Rating","Pressed","AnotherTime",1);
	}
	
	public void OnRateButtonPressed()
	{		
		ASGlobal.Instance.TrackEvent("Rating","Pressed","Rate",1);
		TwoPlayerFunSettings.SetRatingDone();
		MyPlayerPrefs.Save();
		ASGlobal.Instance.OpenGooglePlaySite();	
	}
	
	
	
	private void OnExitPressed()
	{
		print("Quitting!");
		Application.Quit();	
	}
	
	private void UpdatePriceTags()
	{
		if(normalPrice != null)
			FullPriceLabel.text = normalPrice;
		else
			FullPriceLabel.text = string.Empty;
			
		if(specialOfferPrice != null)			
			Full_SODialogTextLabel.text = 	"Uprade to the Full Version now and pay just  "+
				"[FFFF00]"+specialOfferPrice+"[-] !!";			
		else
			Full_SODialogTextLabel.text = string.Empty;
	}
	
	void Update() 
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{			
			ExitDialog.gameObject.SetActive(!ExitDialog.gameObject.activeSelf);						
		}
		
		bool updated = false;
		
		// Drains the queue of completed purchases; any popped purchase hides AnyPurchaseLabel.
		string purchsku = ASGlobal.Instance.PopNextPurchasedItem();
		while(purchsku != null)
		{			
			if(UpdateBoughtItem(purchsku, true))
				updated = true;
			
			purchsku = ASGlobal.Instance.PopNextPurchasedItem();
			AnyPurchaseLabel.SetActive(false);
		}
		
		string cancelsku = ASGlobal.Instance.PopNextCanceledItem();
		while(purchsku != null)
		{			
			
			if(UpdateBoughtItem(cancelsku, false))
				updated = true;
			
			cancelsku = ASGlobal.Instance.PopNextCanceledItem();	
		}
		
		if(updated)
		{
			UpdateAllButtonsAndLists();
		
		}
		
		// The rate dialog is set active each frame between 0.5 and 1.5 s after the level loads,
		// but only while rating is not done and the rate timer exceeds PlayTimeToRate.
		if(Time.timeSinceLevelLoad < 1.5f 
			&& Time.timeSinceLevelLoad >0.5f 
			&& !TwoPlayerFunSettings.IsRatingDone() 
			&& TwoPlayerFunSettings.GetRateTimer() > PlayTimeToRate)
		{
			RateDialog.gameObject.SetActive(true);
		}
		
		if(!TwoPlayerFunSettings.GetFullVersion())
		{
			float curtime = Time.realtimeSinceStartup;			
			// Prices refresh on the first pass, when lastPriceUpdateTime is 0, and then every 300
			// seconds of real time. The cached prices change only when both prices are available.
			// Purchases are restored only on refreshes after the first.
			if(curtime - lastPriceUpdateTime > 5*60 || lastPriceUpdateTime == 0)
			{
				string p1 = ASGlobal.Instance.GetPrice("action424_full");
				string p2 = ASGlobal.Instance.GetPrice("action424_full_sp");
				
				
				if(p1 != null && p2 != null)
				{
					normalPrice = p1;
					specialOfferPrice = p2;	
				}
				
				UpdatePriceTags();
				
				if(lastPriceUpdateTime != 0)
					ASGlobal.Instance.RestorePurchases();
				
				lastPriceUpdateTime = curtime;
			}
			
			// The special offer shows between 2 and 10 s after load, only if no rating dialog is
			// up, an offer price is known, its timer exceeds PlayTimeToRate and more than three
			// start days have passed. The flag and counter resets make it wait for the next run.
			if(Time.timeSinceLevelLoad > 2.0f && 
				Time.timeSinceLevelLoad < 10.0f &&
				!RateDialog.gameObject.activeInHierarchy && 
				!ThanksDialog.gameObject.activeInHierarchy &&
				!showedSpecialOffer &&
				specialOfferPrice != null &&
				RateDialog.gameObject &&
				TwoPlayerFunSettings.GetSpecialOfferTimer() > PlayTimeToRate&& 
				TwoPlayerFunSettings.GetStartDays() > 3)
			{				
				showedSpecialOffer = true;
				TwoPlayerFunSettings.ResetStartDayCounter();
				TwoPlayerFunSettings.ResetSpecialOfferTimer();
				
				TwoPlayerFunSettings.IncSpecialOfferCounter();
				PurchaseSODialog.gameObject.SetActive(true);
			}
			
		}
	}
	
	public void OnSpecialOfferCancel()
	{
		ASGlobal.Instance.TrackEvent("PurchaseTracking", "SpecialOffer", "OfferNo_"+TwoPlayerFunSettings.GetSpecialOfferCount(), 0);
	}
	
	public void PurchaseFullVersion()
	{
		ASGlobal.Instance.StartPurchase("action424_full");
	}
	
	public void PurchaseFullVersionSO()
	{
		ASGlobal.Instance.TrackEvent("PurchaseTracking", "SpecialOffer", "OfferNo_"+TwoPlayerFunSettings.GetSpecialOfferCount(), 1);
		
		ASGlobal.Instance.StartPurchase("action424_full_sp");
	}
	
	/// <summary>
	/// Only the two full-version SKUs can change anything, and the result is true when
	/// SetFullVersion returns true. Any other SKU returns false.
	/// </summary>
	private bool UpdateBoughtItem(string sku, bool purchased)
	{						
		bool updated = false;
		
		if(sku == "action424_full")
			if(TwoPlayerFunSettings.SetFullVersion(false,true))
				updated = true;
		if(sku == "action424_full_sp")
			if(TwoPlayerFunSettings.SetFullVersion(true,true))
				updated = true;	
		
		return updated;
	}
}
