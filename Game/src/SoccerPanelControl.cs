/*
 * Soccer setup panel whose only option, ball control, is shown offline and persisted under a fixed
 * settings key. NeedToBuy always returns false, so StartBuyDialogIfNeeded never opens a purchase
 * for this panel.
 */
using UnityEngine;

public class SoccerPanelControl : PFGamePanelControl<SoccerPanelControl> 
{
	public GameObject RankingButton;
	public UICheckbox BallControlCheckBox;

	/// <summary>
	/// Unlike the race panel, offline and online play share this name and therefore its saved
	/// settings.
	/// </summary>
	public override string GetInternalGameName()
	{
		return "TabletSoccerGame";
	}
	public override string GetDisplayedGameName()
	{
		return "Tablet Soccer";
	}
	
	public override void UpdateButtonsAndLists()
	{
		bool boughtgame = IsBought();
		// Ranking is online-only.
		RankingButton.gameObject.SetActive(!OnlineSetupControl.IsOfflineGame);

		BallControlCheckBox.gameObject.SetActive(OnlineSetupControl.IsOfflineGame);

		BallControlCheckBox.isChecked = TwoPlayerFunSettings.GetCheckBox("Settings_Soccer_BallControl",false);
	}
	
	public override bool NeedToBuy()
	{
		bool needToBuy = false;
		
		return needToBuy;
	}
	
	void Awake()
	{

	}
	
	void OnEnable()
	{
		UpdateButtonsAndLists();
	}

	public bool IsBallControlMode()
	{
		return BallControlCheckBox.isChecked;
	}
	public void OnDisable()
	{
		TwoPlayerFunSettings.SetCheckBox("Settings_Soccer_BallControl", BallControlCheckBox.isChecked);
	}
}
